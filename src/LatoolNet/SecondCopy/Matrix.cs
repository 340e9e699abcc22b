using System;
using System.IO;
using System.Collections.Generic;

namespace LatoolNet
{
    /// <summary>
    /// Represents the matrix in LatoolNet.
    /// </summary>
    public class Matrix : IDisposable
    {
        #region static methods

        /// <summary>
        /// Saves the specified matrix with the specified format to the specified file.
        /// </summary>
        /// <param name='mat'> Target Matrix to save. </param>
        /// <param name='format'> Formatter which specifies the representation style (optional). </param>
         /// <param name='outfile'> Output file. </param>
        public static void Save(Matrix mat, MatrixFormatter format, string outfile)
        {
            using StreamWriter sw = File.CreateText(outfile);
            // FormatString already ends every row with a line break, so WriteLine leaves one blank
            // line at the end of the file. Load skips blank lines, so the file still reads back.
            string s = MatrixFormatter.FormatString(mat.m_mat, format);
            sw.WriteLine(s);
            sw.Close();
        }

        /// <summary>
        /// Saves the specified matrix with specifying the number digit.
        /// </summary>
        /// <param name='mat'> Target Matrix to save. </param>
        /// <param name='numDigit'> Number of the digit. </param>
        /// <param name='outfile'> Output file. </param>
        public static void Save(Matrix mat, int numDigit, string outfile)
        {
            using StreamWriter sw = File.CreateText(outfile);
            // Only the digit count differs from the default formatter. The brackets and comma
            // separators stay the same, so Load(file) with a default formatter can read this file.
            MatrixFormatter f = new MatrixFormatter();
            f.NumberOfDigit = numDigit;
            string s = MatrixFormatter.FormatString(mat.m_mat, f);
            
            sw.WriteLine(s);
            sw.Close();
        }

        /// <summary>
        /// Saves the specified matrix with default format.
        /// </summary>
        /// <param name='mat'> Target Matrix to save. </param>
        /// <param name='outfile'> Output file. </param>
        public static void Save(Matrix mat, string outfile)
        {
            using StreamWriter sw = File.CreateText(outfile);

            // ToString uses the default formatter, so this writes four fixed decimals per element,
            // e.g. 1.5 becomes "1.5000".
            sw.WriteLine(mat.ToString());
            sw.Close();
        }


        /// <summary>
        /// Loads the matrix.
        /// </summary>
        /// <returns> The loaded matrix.</returns>
        /// <param name='loadFile'> Load file. </param>
        /// <param name='format'> Formatter which specifies the original format. </param>
        public static Matrix Load(string loadFile, MatrixFormatter format)
        {
            using StreamReader sr = File.OpenText(loadFile);

            // Each non-blank line of the file becomes one row, in file order.
            List<double[]> vec = new List<double[]>();
            while (sr.Peek() != -1)
            {
                string line = sr.ReadLine();
                // Whitespace-only lines are skipped. This includes the trailing blank line that
                // Save writes, so they do not become empty rows.
                if (!(line.Trim().Equals("")))
                {
                    vec.Add(MatrixFormatter.ParseLine(line, format));
                }
            }
            sr.Close();


            // The column count is the longest parsed row. A file holding only blank lines gives 0
            // rows and 0 columns.
            int rowCount = vec.Count;
            int colCount = 0;
            for (int r = 0; r < rowCount; r++)
            {
                if (colCount < vec[r].Length)
                    colCount = vec[r].Length;
            }

            // The loaded matrix is always general, whatever type was saved. Entries past the end
            // of a shorter row are never written here.
            Matrix mat = new Matrix(rowCount, colCount);

            for (int r = 0; r < rowCount; r++)
            {
                double[] arr = vec[r];
                for (int c = 0; c < arr.Length; c++)
                {
                    Validator.CheckMatrixRange(mat.m_mat, r, c);
                    mat.m_mat[r, c] = arr[c];
                }
            }

            return mat;
        }

        /// <summary>
        /// Loads the matrix.
        /// </summary>
        /// <returns> The loaded matrix. </returns>
        /// <param name='loadFile'> Load file. </param>
        public static Matrix Load(string loadFile)
        {
            return Load(loadFile, new MatrixFormatter());
        }

        #endregion


        private IDoubleMatrix m_mat;

        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LatoolNet.Matrix"/> class.
        /// </summary>
        /// <param name='rownum'> Row number. </param>
        /// <param name='colnum'> Column number. </param>
        /// <param name='type'> Type of the matrix. </param>
        public Matrix(int rownum, int colnum, MatrixType type)
        {
            // Band types are not accepted here, because they need sub and super diagonal counts.
            // Use the five-argument constructor for them.
            switch (type)
            {
                case MatrixType.DoubleGeneral:
                    m_mat = new DoubleGeneralMatrix(rownum, colnum);
                    break;
                case MatrixType.DoubleGeneralTridiagonal:
                    m_mat = new DoubleGeneralTridiagonalMatrix(rownum, colnum);
                    break;
                case MatrixType.DoubleSymmetric:
                    m_mat = new DoubleSymmetricMatrix(rownum, colnum);
                    break;
                case MatrixType.DoubleSymmetricTridiagonal:
                    m_mat = new DoubleSymmetricTridiagonalMatrix(rownum, colnum);
                    break;
                default: throw new LatoolException("Not yet implemented.");
            }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="LatoolNet.Matrix"/> class.
        /// </summary>
        /// <param name='rownum'> Row number. </param>
        /// <param name='colnum'> Column number. </param>
        /// <param name='bandWidth'> The matrix's band width. </param>
        public Matrix(int rownum, int colnum, int bandWidth)
        {   
            // bandWidth counts the main diagonal plus equal numbers of sub and super diagonals.
            // Width 3 gets the dedicated tridiagonal storage.
            if (bandWidth == 3)
            {
                m_mat = new DoubleGeneralTridiagonalMatrix(rownum, colnum);
            }else if (0 == bandWidth % 2)
            {
                // An even width cannot be split evenly around the diagonal. Callers must use the
                // (sub, super) constructor instead.
                throw new LatoolException("Please specify both super and sub diagonals.");
            }else{
                // For an odd width w, each side gets (w - 1) / 2 diagonals, e.g. w = 5 gives 2 sub
                // and 2 super. w = 1 gives 0 and 0, the diagonal only.
                int ab = (bandWidth - 1) / 2;
                m_mat = new DoubleGeneralBandMatrix(rownum, colnum, ab, ab);
            }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="LatoolNet.Matrix"/> class.
        /// </summary>
        /// <param name='rownum'> Row number. </param>
        /// <param name='colnum'> Column number. </param>
        /// <param name='type'> Type of the matrix. </param>
        /// <param name='subnum'> The number of the subdiagonal lines. </param>
        /// <param name='supernum'> The number of the superdiagonal lines. </param>
        public Matrix(int rownum, int colnum, MatrixType type, int subnum, int supernum)
        {
            // Only the two band types are accepted. Every other MatrixType raises LatoolException.
            if (type == MatrixType.DoubleSymmetricBand)
                m_mat = new DoubleSymmetricBandMatrix(rownum, colnum, subnum, supernum);
            else if (type == MatrixType.DoubleGeneralBand)
                m_mat = new DoubleGeneralBandMatrix(rownum, colnum, subnum, supernum);
            else
                throw new LatoolException("Not yet implemented.");
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="LatoolNet.Matrix"/> class.
        /// </summary>
        /// <param name='rownum'> Row number. </param>
        /// <param name='colnum'> Column number. </param>
        /// <param name='subnum'> The number of the subdiagonal lines. </param>
        /// <param name='supernum'> The number of the superdiagonal lines. </param>
        public Matrix(int rownum, int colnum, int subnum, int supernum)
        {
            m_mat = new DoubleGeneralBandMatrix(rownum, colnum, subnum, supernum);
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="LatoolNet.Matrix"/> class.
        /// </summary>
        /// <param name='rownum'> Row number. </param>
        /// <param name='colnum'> Column number. </param>
        public Matrix(int rownum, int colnum)
        {
            m_mat = new DoubleGeneralMatrix(rownum, colnum);
        }

        /// <summary>
        /// Wraps the given storage without copying it. Clone and matrix multiplication use this to
        /// return a new Matrix around storage they built.
        /// </summary>
        private Matrix(IDoubleMatrix imat)
        {
            m_mat = imat;
        }
        #endregion


        #region instance methods

        /// <summary>
        /// Get internal Matrix. 
        /// </summary> 
        /// <remarks>
        /// GetInternalMatrix() methods originates the usage of the Matrix class.
        /// This matrix class wraps interface-typed Matrix class (ex. IMatrix m_mat;). 
        /// GetInternalMatrix() is usefull when you use interface method which hides the actual method  for internal use. (ex. lu factorization) 
        /// </remarks>
        internal IDoubleMatrix GetInternalMatrix()
        {
            // Returns the live storage, not a copy, so any change made through it also shows in
            // this Matrix.
            return this.m_mat;
        }

        public double this[int i, int j]
        {
            set
            {
                // Every access through the indexer is range-checked against the storage before it
                // is forwarded.
                Validator.CheckMatrixRange(m_mat, i, j);
                m_mat[i, j] = value;
            }

            get
            {
                Validator.CheckMatrixRange(m_mat, i, j);
                return m_mat[i, j];
            }
        }
        /// <summary>
        /// The type of the Matrix.
        /// </summary>
        public MatrixType Type
        {
            get { return m_mat.Type; }
        }

        /// <summary>
        /// Details how many rows it has.
        /// </summary>
        /// <value>The row number.</value>
        public int RowNum
        {
            get { return m_mat.RowNum; }
        }


        /// <summary>
        /// Details how many columns it has.
        /// </summary>
        /// <value>The column number.</value>
        public int ColNum
        {
            get { return m_mat.ColNum; }
        }


        /// <summary>
        /// Details the LU factorizing matrix is factorized or not.
        /// </summary>
        /// <value><c>true</c> if factorized; otherwise, <c>false</c>.</value>
        public bool IsFactorized
        {
            get { return m_mat.IsFactorized; }
        }


        /// <summary>
        /// Inversing the matrix.
        /// </summary>
        /// <returns>Inversed matrix.</returns>
        /// <remarks>
        /// <item><term> Important!!</term></item>
        /// <item><description> Please do not forget assigning the returned value. </description></item>
        /// <item><description> The original is changed automatically.</description></item>
        /// </remarks>
        public Matrix Inv()
        {
            // Factorizes only if that has not happened yet, then inverts the storage in place.
            if (!m_mat.IsFactorized)
                m_mat.Factorize();

            m_mat.Invert();
            
            // Returns this same instance, so after x = a.Inv() both x and a refer to the inverted
            // matrix.
            return this;
        }


        /// <summary>
        /// Makes a copy of the matrix.
        /// </summary>
        /// <returns>copied matrix.</returns>
        public Matrix Clone()
        {
            // The new Matrix owns whatever the storage's Clone returns, so the copy is exactly as
            // deep as that Clone makes it.
            return new Matrix(this.m_mat.Clone());
        }

        /// <summary>
        /// Matrix's operator Multiplies the specified lhs and rhs.
        /// </summary>
        /// <returns>Product of two arguments.</returns>
        /// <param name='lhs'> Left-Hand Side Matrix. </param>
        /// <param name='rhs'> Right-Hand Side Matrix. </param>
        public static Matrix operator *(double lhs, Matrix rhs)
        {
            // The result is always a general matrix, even when rhs uses band or symmetric storage.
            Matrix m = new Matrix(rhs.m_mat.RowNum, rhs.m_mat.ColNum);
            for(int ri = 0; ri < rhs.m_mat.RowNum; ri++)
            {
                for(int ci = 0; ci < rhs.m_mat.ColNum; ci++)
                {
                    Validator.CheckMatrixRange(rhs.m_mat, ri, ci);
                    double d = rhs.m_mat[ri, ci] * lhs;
                    Validator.CheckMatrixRange(m.m_mat, ri, ci);
                    m.m_mat[ri, ci] = d;
                }
            }
            return m;
        }
        
        /// <summary>
        /// Matrix's operator Multiplies the specified lhs and rhs.
        /// </summary>
        /// <returns> Product of two arguments.</returns>
        /// <param name='lhs'> Left-Hand Side Matrix. </param>
        /// <param name='rhs'> Right-Hand Side Matrix. </param>
        public static Matrix operator *(Matrix lhs, Matrix rhs)
        {
            // Shapes are checked before anything is allocated. (r x n) * (n x c) gives r x c, e.g.
            // 2x3 * 3x4 gives 2x4.
            if (lhs.m_mat.ColNum != rhs.m_mat.RowNum)
            {
                throw new LatoolException("Column size of left matrix must be equal to row size of right matrix.");
            }

            int row = lhs.m_mat.RowNum;
            int col = rhs.m_mat.ColNum;
            IDoubleMatrix m = new Matrix(row, col).m_mat;

            int n = lhs.m_mat.ColNum;
            for(int ri = 0; ri < row; ri++)
            {
                for(int ci = 0; ci < col; ci++)
                {
                    Validator.CheckMatrixRange(m, ri, ci);
                    // The cell is set to zero before the n products are summed into it.
                    m[ri, ci] = 0;
                    for(int toN = 0; toN < n; toN++)
                    {
                        // Reads go through the public indexers, so every lhs and rhs access is
                        // range-checked. Each cell sums n = lhs.ColNum products.
                        double d = lhs[ri, toN] * rhs[toN, ci];
                        m[ri, ci] = m[ri, ci] + d;
                    }
                }
            }

            return new Matrix(m);
        }

        /// <summary>
        /// Formats the string.
        /// </summary>
        /// <returns> String representation of Matrix. </returns>
        /// <param name='format'> Formatter which specifies the representation style. </param>
        public string ToString(MatrixFormatter format)
        {
            return MatrixFormatter.FormatString(m_mat, format);
        }

        /// <summary>
        /// Transforms the matrix to string.
        /// </summary>
        /// <returns> String representation of Matrix.</returns>
        /// <param name='numDigit'> Number of the digit. </param> 
        public string ToString(int numDigit)
        {
            MatrixFormatter f = new MatrixFormatter();
            f.NumberOfDigit = numDigit;

            return MatrixFormatter.FormatString(m_mat, f);
        }

        /// <summary>
        /// Transforms the matrix to string.
        /// </summary>
        /// <returns> String representation of Matrix. </returns>
        public override string ToString()
        {
            return MatrixFormatter.FormatString(m_mat, new MatrixFormatter());
        }

        /// <summary>
        /// Create a matrix which represents the specified matrix's row vector.
        /// </summary>
        /// <returns> Extracted row vector. </returns>
        /// <param name='mat'> Target matrix. </param>
        /// <param name='rownum'> Specified row index. </param>
        public static Matrix RowVector(Matrix mat, int rownum)
        {
            // The result is 1 x ColNum. An out-of-range rownum raises on the first read, unless
            // the matrix has no columns.
            Matrix m = new Matrix(1, mat.m_mat.ColNum);
            for(int i = 0; i < mat.m_mat.ColNum; i++)
            {
                Validator.CheckMatrixRange(mat.m_mat, rownum, i);
                double d = mat.m_mat[rownum, i];
                Validator.CheckMatrixRange(m.m_mat, 0, i);
                m.m_mat[0, i] = d;
            }
            return m;
        }

        /// <summary>
        /// Create a matrix which represents the specified matrix's col vector.
        /// </summary>
        /// <returns> Extracted column vector. </returns>
        /// <param name='mat'> Target matrix. </param>
        /// <param name='colnum'> Specified column index. </param>
        public static Matrix ColVector(Matrix mat, int colnum)
        {
            // The result is RowNum x 1. An out-of-range colnum raises on the first read, unless
            // the matrix has no rows.
            Matrix m = new Matrix(mat.m_mat.RowNum, 1);
            for(int i = 0; i < mat.m_mat.RowNum; i++)
            {
                Validator.CheckMatrixRange(mat.m_mat, i, colnum);
                double d = mat.m_mat[i, colnum];
                Validator.CheckMatrixRange(m.m_mat, i, 0);
                m.m_mat[i, 0] = d;

            }

            return m;
           
        }
        #endregion


        #region Dispose methods
        void ReleaseOnFinalize()
        {
            IDisposable m = m_mat as IDisposable;
            if(m != null)
                m.Dispose();
        }

        void ReleaseOnDispose()
        {
            IDisposable m = m_mat as IDisposable;
            if(m != null)
                m.Dispose();
        }

        /// <summary>
        /// Both branches end up disposing the storage, if it implements IDisposable, and release
        /// nothing else.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(disposing)
            { 
                IDisposable m = m_mat as IDisposable;
                if(m != null)
                    m.Dispose();
            }else{
                ReleaseOnFinalize();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Disposal has already been done here, so the finalizer is not needed for this
            // instance.
            System.GC.SuppressFinalize(this);
        }
        #endregion
    }
}
