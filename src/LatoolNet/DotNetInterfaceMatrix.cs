/*
 * Provides the public matrix API: MatrixFormatter turns matrices into delimited text and parses it
 * back, and Matrix wraps a native-backed IDoubleMatrix picked by its constructor. Matrix checks
 * each index with Validator before delegating to the inner matrix. Its arithmetic, row and column
 * extraction, and Load build new general matrices. Save writes formatter text to a file and Load
 * reads it back line by line through ParseLine, so both need matching delimiters. Disposing a
 * Matrix, or finalizing it, disposes the inner matrix.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace LatoolNet
{
    /// <summary>
    /// Format for printing and loading matrix.
    /// </summary>
    public class MatrixFormatter
    {
        string m_lineBeginsWith;

        string m_lineEndsWith;

        string m_elementSeparatedBy;

        /// <summary>
        /// Digits after the decimal point; 0 or any negative value selects the default ToString
        /// text instead of fixed-point.
        /// </summary>
        int m_numberOfDigit;

        string m_complexBeginsWith;

        string m_complexEndsWith;

        string m_complexValueSeparatedBy;

        /// <summary>
        /// Format contents.
        /// </summary>
        internal static string FormatStringByLine(IComplexMatrix mat, MatrixFormatter formatter, int rowIndex)
        {
            // A row is LineBeginsWith, then each element as ComplexBeginsWith, real part,
            // ComplexValueSeparatedBy, imaginary part, ComplexEndsWith, then LineEndsWith. With
            // defaults, a row of 1+2i and 3-0.5i becomes [(1.0000,2.0000),(3.0000,-0.5000)].
            StringBuilder builder = new StringBuilder();
            builder.Append(formatter.m_lineBeginsWith);
            for (int i = 0; i < mat.ColNum; i++)
            {
                builder.Append(formatter.m_complexBeginsWith);
                if (formatter.m_numberOfDigit > 0)
                {
                    Complex element = mat[rowIndex, i];
                    int numberOfDigit = formatter.m_numberOfDigit;
                    // Builds a format such as {0:f4}; the invariant culture keeps the decimal mark
                    // a period, which both parse methods rely on.
                    builder.Append(string.Format(CultureInfo.InvariantCulture, @"{0:f" + numberOfDigit + @"}", element.Real));
                }
                else
                {
                    Complex element = mat[rowIndex, i];
                    builder.Append(element.Real.ToString(CultureInfo.InvariantCulture));
                }
                builder.Append(formatter.m_complexValueSeparatedBy);
                if (formatter.m_numberOfDigit > 0)
                {
                    Complex element = mat[rowIndex, i];
                    int numberOfDigit = formatter.m_numberOfDigit;
                    builder.Append(string.Format(CultureInfo.InvariantCulture, @"{0:f" + numberOfDigit + @"}", element.Imag));
                }
                else
                {
                    Complex element = mat[rowIndex, i];
                    builder.Append(element.Imag.ToString(CultureInfo.InvariantCulture));
                }
                builder.Append(formatter.m_complexEndsWith);
                // The element separator goes only between elements, so a one-column row has none.
                if (i < (mat.ColNum - 1))
                {
                    builder.Append(formatter.m_elementSeparatedBy);
                }
            }
            builder.Append(formatter.m_lineEndsWith);
            return builder.ToString();
        }

        /// <summary>
        /// Format contents.
        /// </summary>
        internal static string FormatStringByLine(IDoubleMatrix mat, MatrixFormatter formatter, int rowIndex)
        {
            // Same layout without the complex wrappers: with defaults, a row of 1 and 2.5 becomes
            // [1.0000,2.5000].
            StringBuilder builder = new StringBuilder();
            builder.Append(formatter.m_lineBeginsWith);
            for (int i = 0; i < mat.ColNum; i++)
            {
                if (formatter.m_numberOfDigit > 0)
                {
                    int numberOfDigit = formatter.m_numberOfDigit;
                    builder.Append(string.Format(CultureInfo.InvariantCulture, @"{0:f" + numberOfDigit + @"}", mat[rowIndex, i]));
                }
                else
                {
                    // Default text of the double in invariant culture, used when NumberOfDigit is
                    // not positive.
                    double value = mat[rowIndex, i];
                    builder.Append(value.ToString(CultureInfo.InvariantCulture));
                }

                if (i < (mat.ColNum - 1))
                {
                    builder.Append(formatter.m_elementSeparatedBy);
                }
            }
            builder.Append(formatter.m_lineEndsWith);
            return builder.ToString();
        }

        /// <summary>
        /// Format contents.
        /// </summary>
        internal static string FormatString(IComplexMatrix mat, MatrixFormatter formatter)
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < mat.RowNum; i++)
            {
                // AppendLine ends every row with a newline, the last row included.
                sb.AppendLine(FormatStringByLine(mat, formatter, i));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Format contents.
        /// </summary>
        internal static string FormatString(IDoubleMatrix mat, MatrixFormatter formatter)
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < mat.RowNum; i++)
            {
                sb.AppendLine(FormatStringByLine(mat, formatter, i));
            }

            return sb.ToString();
        }

        internal static double[] ParseLine(string line, MatrixFormatter formatter)
        {
            // If these are undefined, there will cause an error.
            string headRemoved = line.Replace(formatter.m_lineBeginsWith, "").Replace(formatter.m_lineEndsWith, "");

            // Each character of ElementSeparatedBy acts as a separator on its own, so a separator
            // of ", " also splits at the space; the empty pieces this leaves are dropped below.
            string[] elms = headRemoved.Split(formatter.m_elementSeparatedBy.ToCharArray());

            List<double> val = new List<double>();

            for (int i = 0; i < elms.Length; i++)
            {
                if (!elms[i].Trim().Equals(""))
                {
                    // A piece that is not a number makes Double.Parse throw FormatException.
                    val.Add(Double.Parse(elms[i], CultureInfo.InvariantCulture));
                }
            }

            return val.ToArray();
        }

        internal static Complex[] ParseComplexLine(string line, MatrixFormatter formatter)
        {
            // Element separators become spaces first; with the defaults the value separator is
            // also a comma, so [(1.0000,2.0000),(3.0000,-0.5000)] becomes (1.0000 2.0000) (3.0000
            // -0.5000) here.
            string headRemoved = 
                line.Replace(formatter.m_lineBeginsWith, "")
                    .Replace(formatter.m_lineEndsWith, "")
                    .Replace(formatter.m_elementSeparatedBy, " ");

            // Splitting on ComplexEndsWith yields one piece per element plus blank pieces, which
            // the loop skips.
            string[] elms = headRemoved.Split(formatter.m_complexEndsWith.ToCharArray());

            List<Complex> val = new List<Complex>();

            for (int i = 0; i < elms.Length; i++)
            {
                if (!elms[i].Trim().Equals(""))
                {
                    string removed = elms[i].Replace(formatter.m_complexBeginsWith, "")
                                            .Replace(formatter.m_complexValueSeparatedBy, " ");
                    // Once the opening delimiter is removed, the trimmed piece splits on spaces,
                    // and the first two tokens are the real and imaginary parts, such as 3.0000
                    // and -0.5000; a piece with fewer tokens throws IndexOutOfRangeException.
                    string[] complexVal = removed.Trim().Split(" ".ToCharArray());
                    string realStr = complexVal[0];
                    string imagStr = complexVal[1];
                    Complex complex = new Complex(Double.Parse(realStr, CultureInfo.InvariantCulture), Double.Parse(imagStr, CultureInfo.InvariantCulture));

                    val.Add(complex);
                }
            }

            return val.ToArray();
        }

        /// <summary>
        /// If "-1" is set to NumberOfDigit property, 
        /// matrix components are printed in default style
        /// (about 16 decimal place).
        /// </summary>
        public MatrixFormatter()
        {
            // Defaults give rows such as [1.0000,2.0000] and complex elements such as
            // (1.0000,2.0000).
            m_lineBeginsWith = "[";
            m_lineEndsWith = "]";
            m_elementSeparatedBy = ",";
            m_numberOfDigit = 4;
            m_complexBeginsWith = "(";
            m_complexEndsWith = ")";
            // Separater for complex valued element.
            m_complexValueSeparatedBy = ",";
        }

        /// <summary>
        /// Control the number of digit after decimal point. If -1 is set,
        /// there are about 16 decimal place.
        /// 
        /// </summary>
        public int NumberOfDigit
        {
            get
            {
                return m_numberOfDigit;
            }
            set
            {
                m_numberOfDigit = value;
            }
        }

        public string LineBeginsWith
        {
            get
            {
                return m_lineBeginsWith;
            }
            set
            {
                m_lineBeginsWith = value;
            }
        }

        public string LineEndsWith
        {
            get
            {
                return m_lineEndsWith;
            }
            set
            {
                m_lineEndsWith = value;
            }
        }

        /// <summary>
        /// Separator between elements.
        /// <example>, ; ."</example>
        /// </summary>
        /// <returns>Character(s) between elements</returns>
        public string ElementSeparatedBy
        {
            get
            {
                return m_elementSeparatedBy;
            }
            set
            {
                m_elementSeparatedBy = value;
            }
        }

        public string ComplexBeginsWith
        {
            get
            {
                return m_complexBeginsWith;
            }
            set
            {
                m_complexBeginsWith = value;
            }
        }

        public string ComplexEndsWith
        {
            get
            {
                return m_complexEndsWith;
            }
            set
            {
                m_complexEndsWith = value;
            }
        }

        public string ComplexValueSepratedBy
        {
            get
            {
                return m_complexValueSeparatedBy;
            }
            set
            {
                m_complexValueSeparatedBy = value;
            }
        }
    }

    /// <summary>
    /// Your .NET application interface.
    /// </summary>
    public class Matrix : IDisposable
    {
        /// <summary>
        /// Inner storage; its concrete type decides how writes, factoring and inversion behave, and
        /// this wrapper disposes it.
        /// </summary>
        IDoubleMatrix m_mat;

        public Matrix(int rownum, int colnum, MatrixType type)
        {
            // Only these four types are built here; band types need the overload that takes sub
            // and super counts, and any other type throws.
            if (type == MatrixType.DoubleGeneral)
            {
                m_mat = new DoubleGeneralMatrix(rownum, colnum);
            }
            else if (type == MatrixType.DoubleGeneralTridiagonal)
            {
                m_mat = new DoubleGeneralTridiagonalMatrix(rownum, colnum);
            }
            else if (type == MatrixType.DoubleSymmetric)
            {
                m_mat = new DoubleSymmetricMatrix(rownum, colnum);
            }
            else if (type == MatrixType.DoubleSymmetricTridiagonal)
            {
                m_mat = new DoubleSymmetricTridiagonalMatrix(rownum, colnum);
            }
            else
            {
                throw new LatoolException("Not yet implemented.");
            }
        }

        public Matrix(int rownum, int colnum, int bandWidth)
        {
            // Width 3 gives the tridiagonal type; any other odd width w gives a general band with
            // (w - 1) / 2 diagonals on each side, so 5 gives 2 and 2. An even width cannot split
            // evenly and throws.
            if (bandWidth == 3)
            {
                m_mat = new DoubleGeneralTridiagonalMatrix(rownum, colnum);
            }
            else if (bandWidth % 2 != 0)
            {
                int num = (bandWidth - 1) / 2;
                m_mat = new DoubleGeneralBandMatrix(rownum, colnum, num, num);
            }
            else
            {
                throw new LatoolException("Please specify both super and sub diagonals.");
            }
        }

        public Matrix(int rownum, int colnum, MatrixType type, int subnum, int supernum)
        {
            if (type == MatrixType.DoubleSymmetricBand)
            {
                // DoubleSymmetricBandMatrix throws unless rownum equals colnum and subnum equals
                // supernum.
                m_mat = new DoubleSymmetricBandMatrix(rownum, colnum, subnum, supernum);
            }
            else if (type == MatrixType.DoubleGeneralBand)
            {
                m_mat = new DoubleGeneralBandMatrix(rownum, colnum, subnum, supernum);
            }
            else
            {
                throw new LatoolException("Not yet implemented.");
            }
        }

        public Matrix(int rownum, int colnum, int subnum, int supernum)
        {
            m_mat = new DoubleGeneralBandMatrix(rownum, colnum, subnum, supernum);
        }

        public Matrix(int rownum, int colnum)
        {
            m_mat = new DoubleGeneralMatrix(rownum, colnum);
        }

        /// <summary>
        /// Wraps the given instance without copying; Clone uses it, and the new Matrix then owns
        /// and disposes that instance.
        /// </summary>
        Matrix(IDoubleMatrix imat)
        {
            // Copying constructor which exclude public interface.
            m_mat = imat;
        }

        internal IDoubleMatrix GetInternalMatrix()
        {
            // Returns the inner instance itself, so disposing this Matrix also frees the storage
            // the caller holds.
            return m_mat;
        }

        void ReleaseInternalMatrix()
        {
            IDisposable idis = m_mat as IDisposable;
            if (idis != null)
            {
                idis.Dispose();
            }
        }

        // Finalizer
        ~Matrix()
        {
            // Runs only when Dispose was never called, since Dispose suppresses finalization.
            Dispose(false);
        }

        public double this[int i, int j]
        {
            get
            {
                // Out-of-range indices throw LatoolException here, before reaching the inner
                // storage.
                Validator.CheckMatrixRange(m_mat, i, j);
                return m_mat[i, j];
            }
            set
            {
                Validator.CheckMatrixRange(m_mat, i, j);
                // With a symmetric band inner matrix, writing (i, j) also changes (j, i), because
                // one copy is stored, and writes outside the band are ignored.
                m_mat[i, j] = value;
            }
        }

        public MatrixType Type
        {
            get
            {
                return m_mat.Type;
            }
        }

        public int RowNum
        {
            get
            {
                return m_mat.RowNum;
            }
        }

        public int ColNum
        {
            get
            {
                return m_mat.ColNum;
            }
        }

        public bool IsFactorized
        {
            get
            {
                return m_mat.IsFactorized;
            }
        }

        /// <summary>
        /// Invert the matrix.
        /// </summary>
        public Matrix Inv()
        {
            // Factors first when needed; the matrix is inverted in place and this same object is
            // returned. A symmetric band inner matrix throws from Invert.
            if (!m_mat.IsFactorized)
            {
                m_mat.Factorize();
            }

            m_mat.Invert();
            return this;
        }

        public Matrix Clone()
        {
            // Clones the inner storage, factored state included, and wraps the copy.
            return new Matrix(m_mat.Clone());
        }

        /// <summary>
        /// Scalar multiplication.
        /// </summary>
        public static Matrix operator *(double lhs, Matrix rhs)
        {
            int rownum = rhs.m_mat.RowNum;
            int colnum = rhs.m_mat.ColNum;
            // The result is always a general matrix whatever the type of rhs; every (i, j) is
            // copied, zeros off any band included.
            Matrix matrix = new Matrix(rownum, colnum);
            for (int i = 0; i < rownum; i++)
            {
                for (int j = 0; j < colnum; j++)
                {
                    matrix[i, j] = rhs[i, j] * lhs;
                }
            }
            return matrix;
        }

        /// <summary>
        /// Matrix multiplication
        /// </summary>
        public static Matrix operator *(Matrix lhs, Matrix rhs)
        {
            if (lhs.m_mat.ColNum != rhs.m_mat.RowNum)
            {
                throw new LatoolException("Column size of left matrix must be equal to row size of right matrix.");
            }
            else
            {
                int rownum = lhs.m_mat.RowNum;
                int colnum = rhs.m_mat.ColNum;
                // Plain triple loop: a 2 × 3 times 3 × 1 product gives a 2 × 1 result whose
                // entries each sum 3 products, every access going through the checked indexer.
                Matrix matrix = new Matrix(rownum, colnum);
                int count = lhs.m_mat.ColNum;
                for (int i = 0; i < rownum; i++)
                {
                    for (int j = 0; j < colnum; j++)
                    {
                        matrix[i, j] = 0;
                        for (int k = 0; k < count; k++)
                        {
                            matrix[i, j] += lhs[i, k] * rhs[k, j];
                        }
                    }
                }
                return matrix;
            }
        }


        /// <summary>
        /// Returns string representing matrix in the given format.
        /// </summary>
        /// <param name="format">Format for printing.</param>
        public string ToString(MatrixFormatter format)
        {
            return MatrixFormatter.FormatString(m_mat, format);
        }

        /// <summary>
        /// Specify how many digits(after decimal point) are printed.
        /// -1 is given, all bits are printed up to double percision.
        /// </summary>
        public string ToString(int numDigit)
        {
            MatrixFormatter formatter = new MatrixFormatter();
            formatter.NumberOfDigit = numDigit;
            return MatrixFormatter.FormatString(m_mat, formatter);
        }

        /// <summary>
        /// Returns string representing matrix.
        /// </summary>
        public override string ToString()
        {
            return MatrixFormatter.FormatString(m_mat, new MatrixFormatter());
        }

        /// <summary>
        /// Save matrix to file
        /// </summary>
        public static void Save(Matrix mat, MatrixFormatter format, string outfile)
        {
            using StreamWriter sw = File.CreateText(outfile);
            // File.CreateText replaces any existing file; FormatString already ends in a newline,
            // so WriteLine adds a blank last line, which Load skips.
            string matrixStr = MatrixFormatter.FormatString(mat.m_mat, format);
            sw.WriteLine(matrixStr);
            sw.Close();
        }

        /// <summary>
        /// Save matrix to file
        /// </summary>
        public static void Save(Matrix mat, int numDigit, string outfile)
        {
            using StreamWriter sw = File.CreateText(outfile);
            MatrixFormatter formatter = new MatrixFormatter();
            formatter.NumberOfDigit = numDigit;
            // When numDigit is positive, values are rounded to that many places, so reloading
            // yields the rounded numbers.
            string matrixStr = MatrixFormatter.FormatString(mat.m_mat, formatter);
            sw.WriteLine(matrixStr);
            sw.Close();
        }

        /// <summary>
        /// Save matrix to file
        /// </summary>
        public static void Save(Matrix mat, string outfile)
        {
            using StreamWriter sw = File.CreateText(outfile);
            // ToString uses the default formatter, so values are saved with 4 decimal places and
            // lose any finer digits.
            sw.WriteLine(mat.ToString());
            sw.Close();
        }

        /// <summary>
        /// Read a text file generated by LaToolNet dll library, then convert this to
        /// a Matrix object. Note that this matrix is a DoubleGeneralMatrix. 
        /// </summary>
        public static Matrix Load(string loadFile, MatrixFormatter format)
        {
            // Lines from side
            using StreamReader sr = File.OpenText(loadFile);

            List<double[]> lines = new List<double[]>();

            // Blank lines are skipped, so trailing or separating empty lines never become rows.
            while (sr.Peek() != -1)
            {
                string line = sr.ReadLine();
                if (!line.Trim().Equals(""))
                {
                    lines.Add(MatrixFormatter.ParseLine(line, format));
                }
            }
            sr.Close();

            // Cols from up
            int rownum = lines.Count;

            // Try to discover matrix size
            int longestCol = 0;
            // The column count is the longest parsed row: lines [1,2,3] and [4] give a 2 × 3
            // matrix.
            for (int i = 0; i < rownum; i++)
            {
                int colSize = lines[i].Length;
                if (longestCol < colSize)
                {
                    longestCol = colSize;
                }
            }
            int colnum = longestCol;

            // Always a general matrix, whatever type was saved; a file with no non-blank lines
            // asks for 0 rows and 0 columns.
            Matrix mat = new Matrix(rownum, colnum);

            for (int i = 0; i < rownum; i++)
            {
                double[] values = lines[i];

                // Only as many entries as a row holds are written, so in the example above only
                // (1, 0) is set in the second row; the rest keep the values the new matrix starts
                // with.
                for (int j = 0; j < values.Length; j++)
                {
                    mat[i, j] = values[j];
                }
            }
            return mat;
        }

        /// <summary>
        /// <see cref="Load(string, MatrixFormatter)" />
        /// default format
        /// </summary>
        public static Matrix Load(string loadFile)
        {
            return Matrix.Load(loadFile, new MatrixFormatter());
        }

        public static Matrix RowVector(Matrix mat, int rownum)
        {
            int colnum = mat.m_mat.ColNum;
            Matrix vec = new Matrix(1, colnum);

            for (int i = 0; i < mat.m_mat.ColNum; i++)
            {
                // Reads go through the checked indexer, so an out-of-range rownum throws
                // LatoolException.
                vec[0, i] = mat[rownum, i];
            }

            return vec;
        }

        public static Matrix ColVector(Matrix mat, int colnum)
        {
            Matrix vec = new Matrix(mat.m_mat.RowNum, 1);
            for (int i = 0; i < mat.m_mat.RowNum; i++)
            {
                // An out-of-range colnum throws LatoolException from the checked indexer.
                vec[i, 0] = mat[i, colnum];
            }
            return vec;
        }

        /// <summary>
        /// Dispose()
        /// </summary>
        /// <param name="disposing">
        /// May be <paramref name="true"/> to indicate that the method
        /// is called by user.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The else branch does the same through ReleaseInternalMatrix, so both the
                // explicit and the finalizer path dispose the inner matrix.
                IDisposable iMat = m_mat as IDisposable;
                if (iMat != null)
                {
                    iMat.Dispose();
                }
            }
            else
            {
                // Disposed by GC
                ReleaseInternalMatrix();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization keeps the finalizer from disposing the inner matrix a
            // second time.
            GC.SuppressFinalize(this);
        }
    }
}
