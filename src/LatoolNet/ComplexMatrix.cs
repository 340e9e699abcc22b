/*
 * Public complex matrix that forwards every operation to an internal IComplexMatrix, whose
 * concrete storage class (general, Hermitian, packed, band or tridiagonal) is fixed by the
 * constructor. Indexer access is range-checked here before reaching the internal class.
 * Arithmetic, row and column extraction and Load build new general matrices element by element
 * through the indexer, while Inv works in place on this object's internal matrix. Text output and
 * file I/O go through MatrixFormatter. Native memory held by the internal matrix is released by
 * Dispose or, failing that, by the finalizer.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace LatoolNet
{
	/// <summary>
	/// ComplexMatrix クラスは、複素行列型を定義しています。
	/// </summary>
	public class ComplexMatrix : IDisposable
	{
        /// <summary>
        /// The class chosen for this field depends only on which constructor ran.
        /// </summary>
        private IComplexMatrix m_mat; // base matrix

        /// \if ja_JP
        /// <summary>
        /// ComplexMatrix クラスのインスタンスを初期化します.
        /// </summary>
        /// <param name="rownum">行数</param>
        /// <param name="colnum">列数</param>
        /// <param name="type">行列のタイプ</param>
        /// \endif
        public ComplexMatrix(int rownum, int colnum, MatrixType type)
        {
            // Only these three types are handled here; band types need the constructors that take
            // band widths, and anything else throws.
            if (type == MatrixType.ComplexGeneral)
            {
                m_mat = new ComplexGeneralMatrix(rownum, colnum);
            }
            else if (type == MatrixType.ComplexHermitian)
            {
                m_mat = new ComplexHermitianMatrix(rownum, colnum);
            }
            else if (type == MatrixType.ComplexHermitianTridiagonal)
            {
                m_mat = new ComplexHermitianTridiagonalMatrix(rownum, colnum);
            }
            else
            {
                throw new LatoolException("Not yet implemented.");
            }
        }

        /// Primary Complex Matrix Constructors
        /// Define general type tri diagonal matrix
        /// 行列の主対角成分に平行な対角成分が1本ずつある場合にのみ利用できる
        public ComplexMatrix(int rownum, int colnum, int bandWidth)
        {
            // bandWidth counts all diagonals: 3 selects the tridiagonal class, another odd width w
            // gives (w-1)/2 diagonals on each side (5 gives kl=ku=2), and an even width cannot be
            // split evenly, so it throws.
            if (bandWidth == 3)
            {
                m_mat = new ComplexGeneralTridiagonalMatrix(rownum, colnum);
            }
            else if (bandWidth % 2 != 0)
            {
                int nDiag = (bandWidth - 1) / 2;
                m_mat = new ComplexGeneralBandMatrix(rownum, colnum, nDiag, nDiag);
            }
            else
            {
                throw new LatoolException("Please specify both super and sub diagonals.");
            }
        }


        /// <summary>
        /// Builds Matrix using specified parameters
        /// </summary>
        /// <param name="rownum">Row size of matrix</param>
        /// <param name="colnum">Column size of matrix</param>
        /// <param name="type">Type of matrix</param>
        /// <param name="subnum">Lower Bandwidth Parameter(For Tridiagonal Matrix, It represends diagonalization result)</param>
        /// <param name="supernum">Uperr Bandwidth Parameter</param>
        public ComplexMatrix(int rownum, int colnum, MatrixType type, int subnum, int supernum)
        {
            // For the Hermitian band type, its constructor also requires a square size and subnum
            // equal to supernum.
            if ( type == MatrixType.ComplexHermitianBand )
            {
                m_mat = new ComplexHermitianBandMatrix(rownum, colnum, subnum, supernum);
            }
            else if (type == MatrixType.ComplexGeneralBand)
            {
                m_mat = new ComplexGeneralBandMatrix(rownum, colnum, subnum, supernum);
            }
            else
            {
                throw new LatoolException("Not yet implemented.");
            }
        }

        /// <summary>
        /// Builds a band matrix whose factorized type is general
        /// </summary>
        /// <param name="rownum">row num</param>
        /// <param name="colnum">column num</param>
        /// <param name="subnum">sub diagonal num(lower band width)</param>
        /// <param name="supernum">uper band num(uppper band width)</param>
        public ComplexMatrix(int rownum, int colnum, int subnum, int supernum)
        {
            // Same result as the type-based overload with ComplexGeneralBand.
            m_mat = new ComplexGeneralBandMatrix(rownum, colnum, subnum, supernum);
        }

		/// <summary>
		/// ComplexMatrix クラスのインスタンスを初期化します。
		/// </summary>
		/// <param name="rownum">行の数</param>
		/// <param name="colnum">列の数</param>
		public ComplexMatrix(int rownum, int colnum)
        {
            m_mat = new ComplexGeneralMatrix(rownum, colnum);
        }

		/// <summary>
		/// ComplexMatrix クラスのインスタンスを初期化します。
		/// </summary>
		/// <param name="imat">複素行列オブジェクト</param>
		private ComplexMatrix(IComplexMatrix imat)
		{
			// Wraps an existing internal matrix without copying it; Clone passes in a fresh copy.
			m_mat = imat;
		}

        internal IComplexMatrix GetInternalMatrix()
        {
            return m_mat;
        }



		/// <summary>
		/// Frees the internal matrix's native memory if Dispose was never called; an explicit
		/// Dispose suppresses this.
		/// </summary>
		~ComplexMatrix()
		{
			Dispose(false);
		}


		#region インデクサ
		/// <summary>
		/// 行列["行", "列"]で指定したインデックスを取り出す.
		/// </summary>
		public Complex this[int i, int j]
		{
			get
			{
				// Bounds are checked here because the internal indexers compute raw pointer
				// offsets without checking them.
				Validator.CheckMatrixRange(m_mat, i, j);
				return m_mat[i, j];
			}
			set
			{
				Validator.CheckMatrixRange(m_mat, i, j);
				// Depending on the type, the internal class may store the value, reject it with an
				// exception or drop it silently when it does not fit the structure.
				m_mat[i, j] = value;
			}
		}
		#endregion

		#region プロパティ
		/// <summary>
		/// 実際の行列のタイプを取得する.
		/// </summary>
		public MatrixType Type
		{
			get { return m_mat.Type; }
		}

		/// <summary>
		/// 現在の行('row')の数を取得する.
		/// </summary>
		public int RowNum
		{
			get { return m_mat.RowNum; }
		}

		/// <summary>
		/// 現在の列('column')の数を取得する .
		/// </summary>
		public int ColNum
		{
			get { return m_mat.ColNum; }
		}

        /// <summary>
        /// Return whether or not the matrix factorized.
        /// </summary>
        public bool IsFactorized
        {
            get
            {
                return m_mat.IsFactorized;
            }
        }

		#endregion

		#region メソッド

		/// <summary>
		/// 逆行列
		/// </summary>
		public ComplexMatrix Inv()
		{
            // Inversion works on the factors, so the matrix is factorized first unless that is
            // already done.
            if (!m_mat.IsFactorized)
            {
                m_mat.Factorize();
            }

            // Overwrites this matrix with its inverse and returns the same object, not a copy; the
            // band and tridiagonal classes throw from Invert.
            m_mat.Invert();
			return this;
		}

		/// <summary>
		/// 複製
		/// </summary>
		public ComplexMatrix Clone()
		{
			// Deep copy through the internal Clone, which duplicates native memory, factors and
			// flags.
			return new ComplexMatrix(this.m_mat.Clone());
		}

		/// <summary>
		/// 実スカラ（左辺）との掛け算
		/// </summary>
		public static ComplexMatrix operator *(double lhs, ComplexMatrix rhs)
		{
			int i, j;
			int rownum = rhs.m_mat.RowNum;
			int colnum = rhs.m_mat.ColNum;
            // The result is always a general matrix, whatever the type of rhs, and every element,
            // including structural zeros, is read through the indexer.
            ComplexMatrix m = new ComplexMatrix(rownum, colnum);

			for (i = 0; i < rownum; ++i)
			{
				for (j = 0; j < colnum; ++j)
				{
                    m[i, j] = lhs * rhs[i, j];
				}
			}

			return m;
		}

		/// <summary>
		/// 複素スカラ（左辺）との掛け算
		/// </summary>
		public static ComplexMatrix operator *(Complex lhs, ComplexMatrix rhs)
		{
			int i, j;
			int rownum = rhs.m_mat.RowNum;
			int colnum = rhs.m_mat.ColNum;
            // Same element-wise scaling with a complex factor, again into a general matrix.
            ComplexMatrix m = new ComplexMatrix(rownum, colnum);

			for (i = 0; i < rownum; ++i)
			{
				for (j = 0; j < colnum; ++j)
				{
                    m[i, j] = lhs * rhs[i, j];
				}
			}

			return m;
		}

		/// <summary>
		/// 積
		/// </summary>
		public static ComplexMatrix operator *(ComplexMatrix lhs, ComplexMatrix rhs)
		{
			// Sizes must chain: (r x n) times (n x c) gives r x c.
			if (lhs.m_mat.ColNum != rhs.m_mat.RowNum)
			{
				throw new LatoolException("Column size of left matrix must be equal to row size of right matrix.");
			}

			int i, j, k;
			int rownum = lhs.m_mat.RowNum;
			int colnum = rhs.m_mat.ColNum;
            int count = lhs.m_mat.ColNum;
            ComplexMatrix m = new ComplexMatrix(rownum, colnum);

			for (i = 0; i < rownum; ++i)
			{
				for (j = 0; j < colnum; ++j)
				{
                    // Each entry starts at zero before summing, so the result does not depend on
                    // what the new matrix initially holds.
                    m[i, j] = new Complex(0.0, 0.0);

					for (k = 0; k < count; ++k)
					{
                        // Triple loop through the checked indexers: rownum*colnum*count
                        // multiplications, e.g. two 100x100 matrices take one million.
                        m[i, j] += lhs[i, k] * rhs[k, j];
					}
				}
			}

			return m;
		}


		/// <summary>
		/// 文字列に変換する
		/// </summary>
		public string ToString(MatrixFormatter format)
		{
			// Formatting is fully delegated to MatrixFormatter with the caller's settings.
			string matrixString = MatrixFormatter.FormatString(this.m_mat, format);
			return matrixString;
		}

		/// <summary>
		/// 文字列に変換する
		/// </summary>
		public string ToString(int numDigit)
		{
			MatrixFormatter format = new MatrixFormatter();
			// Differs from the default formatter only in the digit count.
			format.NumberOfDigit = numDigit;
			string matrixString = MatrixFormatter.FormatString(this.m_mat, format);
			return matrixString;
		}

        public override string ToString()
        {
            string matrixString = MatrixFormatter.FormatString(this.m_mat, new MatrixFormatter());
            return matrixString;
        }

        /// <summary>
        /// 行列をファイルに保存する.
        /// </summary>
        public static void Save(ComplexMatrix mat, MatrixFormatter format, string outfile)
        {
            using StreamWriter sw = File.CreateText(outfile);

            string matString = MatrixFormatter.FormatString(mat.m_mat, format);
            sw.WriteLine(matString);

            // Closing flushes the text to the file; the using declaration also disposes the writer
            // when the method ends, including when formatting throws.
            sw.Close();
        }

        /// <summary>
        /// 行列をファイルに保存する.
        /// </summary>
        public static void Save(ComplexMatrix mat, int numDigit, string outfile)
        {
            using StreamWriter sw = File.CreateText(outfile);
            MatrixFormatter format = new MatrixFormatter();
            format.NumberOfDigit = numDigit;
            string matString = MatrixFormatter.FormatString(mat.m_mat, format);
            sw.WriteLine(matString);
            sw.Close();
        }

        /// <summary>
        /// 行列をファイルに保存する.
        /// </summary>
        public static void Save(ComplexMatrix mat, string outfile)
        {
            using StreamWriter sw = File.CreateText(outfile);
            // Writes the default-format text produced by ToString().
            sw.WriteLine(mat.ToString());
            sw.Close();
        }

        /// <summary>
        /// ファイルから行列を取得する
        /// </summary>
        /// <param name="loadFile">入力ファイル名(ファイルの先頭から読み込まれる)</param>
        /// <param name="format">入力ファイルのフォーマット</param>
        /// <returns></returns>
        public static ComplexMatrix Load(string loadFile, MatrixFormatter format)
        {
            using StreamReader sr = File.OpenText(loadFile);
            // One parsed row per nonblank line; rows may differ in length.
            List<Complex[]> vectors = new List<Complex[]>();

            // Get the whole map data
            if (sr.Peek() != -1)
            {
                do
                {
                    string readLine = sr.ReadLine();
                    // Skip blank lines
                    if (!readLine.Trim().Equals(""))
                    {
                        // Lines that are empty or whitespace only are skipped, so blank lines do
                        // not produce empty rows.
                        vectors.Add((MatrixFormatter.ParseComplexLine(readLine, format)));
                    }
                } while (sr.Peek() != -1);
            }

            sr.Close();

            // Get matrix size
            int rownum = vectors.Count;
            // Column count is the longest row; e.g. rows of 3, 2 and 4 values give a 3x4 matrix.
            int colnum = 0;
            int count = 0;
            int lineNum;

            for (; count < rownum; ++count)
            {
                lineNum = vectors[count].Length;
                if (colnum < lineNum)
                {
                    colnum = lineNum;
                }
            }

            // Build the matrix
            ComplexMatrix tempMat = new ComplexMatrix(rownum, colnum);

            for (count = 0; count < rownum; ++count)
            {
                Complex[] values = vectors[count];
                for (int col = 0; col < values.Length; ++col)
                {
                    // A short row fills only its leading columns; columns past its end are not
                    // written here.
                    tempMat[count, col] = values[col];
                }
            }

            return tempMat;
        }

        /// <summary>
        /// スペース区切りの行列ファイルから行列を取得する
        /// </summary>
        /// <param name="loadFile">入力ファイル名(ファイルの先頭から読み込まれる)</param>
        /// <returns></returns>
        public static ComplexMatrix Load(string loadFile)
        {
            return Load(loadFile, new MatrixFormatter());
        }

        /// <summary>
        /// 指定した行から行列の行ベクトルを取得する
        /// </summary>
        public static ComplexMatrix RowVector(ComplexMatrix mat, int rownum)
        {
            int i;
            int colnum = mat.m_mat.ColNum;
            // Copies row rownum into a new 1 x colnum general matrix; the indexer on mat checks
            // that rownum is in range.
            ComplexMatrix rowmatrix = new ComplexMatrix(1, colnum);
            for (i = 0; i < mat.m_mat.ColNum; ++i)
            {
                rowmatrix[0, i] = mat[rownum, i];
            }
            return rowmatrix;
        }

        /// <summary>
        /// 指定した列から行列の列ベクトルを取得する
        /// </summary>
        public static ComplexMatrix ColVector(ComplexMatrix mat, int colnum)
        {
            int i;
            // Copies column colnum into a new RowNum x 1 general matrix, range-checked through
            // mat's indexer.
            ComplexMatrix colmatrix = new ComplexMatrix(mat.m_mat.RowNum, 1);
            for (i = 0; i < mat.m_mat.RowNum; ++i)
            {
                colmatrix[i, 0] = mat[i, colnum];
            }
            return colmatrix;
        }
		#endregion
		#region IDisosable の実装

		/// <summary>
		/// Both branches dispose the internal matrix, so its native memory is released whether the
		/// call comes from Dispose or from the finalizer.
		/// </summary>
		protected virtual void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (m_mat as IDisposable != null)
				{
					((IDisposable)m_mat).Dispose();
				}
			}
			else
			{
				if (m_mat as IDisposable != null)
				{
					((IDisposable)m_mat).Dispose();
				}
			}
		}

		public void Dispose()
		{
			// Once Dispose has run, the finalizer is suppressed, so along this path the internal
			// matrix is disposed only once.
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		#endregion
	}
}
