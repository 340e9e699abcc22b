using System;
using System.Text;
using System.Collections.Generic;
using System.Globalization;

namespace LatoolNet
{
    /// <summary>
    /// Represents the format of matrix class.
    /// </summary>
    public class MatrixFormatter
    {
        string m_lineBeginsWith;
        string m_lineEndsWith;
        string m_elementSeparatedBy;
        /// <summary>
        /// Any value that is not positive, not only 0, falls back to the invariant-culture ToString
        /// with no rounding.
        /// </summary>
        int m_numberOfDigit; // if m_numberOfDigit == 0, infinite figure.

        string m_complexBeginsWith;
        string m_complexEndsWith;
        string m_complexValueSeparatedBy;

        #region static method

        /// <summary>
        /// Formats the string by line.
        /// </summary>
        /// <returns> The formatted string.</returns>
        /// <param name='mat'> Target matrix </param>
        /// <param name='formatter'> Matrix Formatter. </param>
        /// <param name='rowIndex'> Row index. </param>
        /// <remarks>
        /// <para> A formatter instance specifies the format style of matrix class.</para>
        /// <list type="Bullet">
        /// <item><term><see cref="MatrixFormatter.NumberOfDigit"/> </term>
        /// <description>  An integer which specifies the number of digit. ex) 2 [".##"], 4 [".####"]. </description></item> 
        /// <item><term><see cref="MatrixFormatter.LineBeginsWith"/> </term>
        /// <description> A string which specified the prefix character of the matrix ex) Oct-Matrix</description></item>
        /// <item><term><see cref="MatrixFormatter.LineEndsWith"/> </term>
        /// <description> A string which specified the suffix character of the matrix ex) Oct-Matrix</description></item>
        /// <item><term><see cref="MatrixFormatter.ElementSeparatedBy"/> </term>
        /// <description>  A string which specified the separator between each elements (exclude complex value). </description></item>
        /// <item><term><see cref="MatrixFormatter.ComplexBeginsWith"/> </term>
        /// <description>  A string which specified the prefix character of the complex value. ex) Oct-Matrix </description></item>
        /// <item><term><see cref="MatrixFormatter.ComplexEndsWith"/> </term>
        /// <description>  A string which specified the suffix character of the complex value. ex) Oct-Matrix </description></item>
        /// <item><term><see cref="MatrixFormatter.ComplexValueSepratedBy"/> </term>
        /// <description>  A string which specified the separator character of each complex values. (ex) LatoolNet-Matrix </description></item>
        /// </list>
        /// </remarks>
        internal static string FormatStringByLine(IComplexMatrix mat, MatrixFormatter formatter, int rowIndex)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(formatter.m_lineBeginsWith);
            
            // Each element is written as ComplexBeginsWith, real, ComplexValueSepratedBy,
            // imaginary, ComplexEndsWith. With the defaults, 1+2i at 4 digits becomes
            // "(1.0000,2.0000)".
            for(int ce = 0; ce < mat.ColNum; ce++)//Element in a line.
            {
                sb.Append(formatter.m_complexBeginsWith);// ( 

                // The format string is built as "{0:f" + digits + "}", e.g. 4 gives "{0:f4}", a
                // fixed-point format. InvariantCulture keeps '.' as the decimal point so that
                // ParseLine can read it back.
                if(formatter.m_numberOfDigit > 0)
                    sb.Append(string.Format(CultureInfo.InvariantCulture, @"{0:f" + formatter.m_numberOfDigit + "}", mat[rowIndex, ce].Real));
                else
                    sb.Append((mat[rowIndex, ce].Real).ToString(CultureInfo.InvariantCulture));

                sb.Append(formatter.m_complexValueSeparatedBy); //, 

                if(formatter.m_numberOfDigit > 0)
                    sb.Append(string.Format(CultureInfo.InvariantCulture, @"{0:f" + formatter.m_numberOfDigit + "}", mat[rowIndex, ce].Imag));
                else
                    sb.Append((mat[rowIndex, ce].Imag).ToString(CultureInfo.InvariantCulture));

                sb.Append(formatter.m_complexEndsWith);  // )

                // The separator goes only between elements, never after the last one.
                if(ce < mat.ColNum - 1)
                    sb.Append(formatter.m_elementSeparatedBy);  // ,
            }
            sb.Append(formatter.m_lineEndsWith);

            return sb.ToString();
        }

        /// <summary>
        /// Formats the double string by line.
        /// </summary>
        /// <returns> The formatted string. </returns>
        /// <param name='mat'> Target matrix. </param>
        /// <param name='formatter'> Matrix Formatter. </param>
        /// <param name='rowIndex'> Row index. </param>
        internal static string FormatStringByLine(IDoubleMatrix mat, MatrixFormatter formatter, int rowIndex)
        {
            int ce;

            StringBuilder sb = new StringBuilder();
            sb.Append(formatter.m_lineBeginsWith);
            
            for(ce = 0; ce < mat.ColNum; ce++)
            {
                // This is the same fixed-point rule as the complex overload, e.g. 2 digits turns
                // -1.5 into "-1.50".
                if(formatter.m_numberOfDigit > 0)
                    sb.Append(string.Format(CultureInfo.InvariantCulture, @"{0:f" + formatter.m_numberOfDigit + "}", mat[rowIndex, ce]));
                else
                    sb.Append(mat[rowIndex, ce].ToString(CultureInfo.InvariantCulture));

                if(ce < mat.ColNum - 1)
                    sb.Append(formatter.m_elementSeparatedBy);
            }
            sb.Append(formatter.m_lineEndsWith);

            return sb.ToString();
        }


        /// <summary>
        /// Formats the string.
        /// </summary>
        /// <returns> The formatted string. </returns>
        /// <param name='mat'> Target Matrix. </param>
        /// <param name='formatter'> Matrix Formatter. </param>
        internal static string FormatString(IComplexMatrix mat, MatrixFormatter formatter)
        {
            StringBuilder sb = new StringBuilder();

            // Every row, including the last, ends with a line break. A matrix with no rows gives
            // an empty string.
            for(int i = 0; i < mat.RowNum; i++)
                sb.AppendLine(FormatStringByLine(mat, formatter, i));


            return sb.ToString();
        }

        /// <summary>
        /// Formats the string.
        /// </summary>
        /// <returns> The formatted string. </returns>
        /// <param name='mat'> Target matrix. </param>
        /// <param name='formatter'> Matrix Formatter. </param>
        internal static string FormatString(IDoubleMatrix mat, MatrixFormatter formatter)
        {
            StringBuilder sb = new StringBuilder();

            // Every row, including the last, ends with a line break. A matrix with no rows gives
            // an empty string.
            for(int i = 0; i < mat.RowNum; i++)
                sb.AppendLine(FormatStringByLine(mat, formatter, i));

            return sb.ToString();
        }

        /// <summary>
        /// Parses the line of string to matrix representation.
        /// </summary>
        /// <returns> the arrays which consisted by the string elements which are separated by element separator. </returns>
        /// <param name='line'> Target string.</param>
        /// <param name='formatter'> Matrix Formatter. </param>
        internal static double[] ParseLine(string line, MatrixFormatter formatter)
        {
            // Every occurrence of the prefix and suffix is removed, not only those at the ends of
            // the line. An empty prefix or suffix makes String.Replace throw.
            string s = line.Replace(formatter.m_lineBeginsWith, "").Replace(formatter.m_lineEndsWith, "");
            // Each character of the separator splits the line on its own, e.g. ", " splits on both
            // the comma and the space.
            string[] arr = s.Split(formatter.m_elementSeparatedBy.ToCharArray());

            List<double> vector = new List<double>();

            for(int i = 0; i < arr.Length; i++)
            {
                // Empty pieces, for example from two separators in a row, are skipped. Any other
                // piece that is not a number makes double.Parse throw. "[1.0000,2.5000]" gives
                // {1.0, 2.5}.
                if(!(arr[i].Trim().Equals("")))
                    vector.Add(double.Parse(arr[i], CultureInfo.InvariantCulture));
            }

            return vector.ToArray();
        }

        /// <summary>
        /// Parses the complex line.
        /// </summary>
        /// <returns> The complex line. </returns>
        /// <param name='line'> Target string. </param>
        /// <param name='formatter'> Matrix Formatter. </param>
        internal static Complex[] ParseComplexLine(string line, MatrixFormatter formatter)
        {
            // Separators between elements turn into spaces, and the line is then cut at each
            // complex suffix. "[(1.0000,2.0000),(0.0000,-1.5000)]" becomes "(1.0000 2.0000)
            // (0.0000 -1.5000)", which splits into "(1.0000 2.0000", " (0.0000 -1.5000" and "".
            string s = line.Replace(formatter.m_lineBeginsWith, "")
                .Replace(formatter.m_lineEndsWith, "").Replace(formatter.m_elementSeparatedBy, " ");
            string[] arr = s.Split(formatter.m_complexEndsWith.ToCharArray());

            List<Complex> vec = new List<Complex>();
            for(int i = 0; i < arr.Length; i++)
            {
                if(!(arr[i].Trim().Equals("")))
                {
                    string s2 = arr[i].Replace(formatter.m_complexBeginsWith, "")
                        .Replace(formatter.m_complexValueSeparatedBy, " ");
                    // After trimming, the real and imaginary parts must be separated by one space,
                    // because a[0] and a[1] are read directly. A missing imaginary part makes a[1]
                    // throw IndexOutOfRangeException.
                    string[] a = s2.Trim().Split(" ".ToCharArray());

                    double re = double.Parse(a[0], CultureInfo.InvariantCulture);
                    double im = double.Parse(a[1], CultureInfo.InvariantCulture);

                    Complex cmp = new Complex(re, im);

                    vec.Add(cmp);
                }
            }

            return vec.ToArray();
        }

        
        #endregion
       

        #region instance method

        /// <summary>
        /// The defaults write a row as "[1.0000,2.0000]", and a complex element as
        /// "(1.0000,2.0000)".
        /// </summary>
        public MatrixFormatter()
        {
            m_lineBeginsWith = "[";
            m_lineEndsWith = "]";
            m_elementSeparatedBy = ",";
            m_numberOfDigit = 4;
            m_complexBeginsWith = "(";
            m_complexEndsWith = ")";
            m_complexValueSeparatedBy = ",";
        }


        /// <summary>
        /// Gets or sets the number of the digit of the value.
        /// </summary>
        /// <value>The number of the digit of the string representation. (default: 4)</value>
        public int NumberOfDigit
        {
            get { return m_numberOfDigit; }
            // The setter does not validate its value. Zero or a negative value selects the
            // unrounded output.
            set { m_numberOfDigit = value; }
        }

        /// <summary>
        /// Gets or sets a string which represents the line prefix of matrix.
        /// </summary>
        /// <value>The string which represents the line prefix of matrix. (default: [)</value>
        public string LineBeginsWith
        {
            get { return m_lineBeginsWith; }
            set { m_lineBeginsWith = value; }
        }

        /// <summary>
        /// Gets or sets a string which represents the suffix of the matrix.
        /// </summary>
        /// <value>The string which represents the suffix of the matrix. (default: ])</value>
        public string LineEndsWith
        {
            get { return m_lineEndsWith;}
            set { m_lineEndsWith = value; }
        }

        /// <summary>
        /// Gets or sets a string which is used for separating the elements.
        /// </summary>
        /// <value>The string which is user for. (default: ,)</value>
        public string ElementSeparatedBy
        {
            get { return m_elementSeparatedBy; }
            set { m_elementSeparatedBy = value; }
        }

        /// <summary>
        /// Gets or sets a string which represents the prefix of the complex value.
        /// </summary>
        /// <value>The string which represents the prefix of the complex value. (default: ()</value>
        public string ComplexBeginsWith
        {
            get { return m_complexBeginsWith; }
            set { m_complexBeginsWith = value; }
        }

        /// <summary>
        /// Gets or sets a string which represents the suffix of the complex value.
        /// </summary>
        /// <value>The string which represents the suffix of the complex value. (default: )</value>
        public string ComplexEndsWith
        {
            get { return m_complexEndsWith; }
            set { m_complexEndsWith = value; }
        }

        /// <summary>
        /// Gets or sets a string which is used for separating the real and imaginary part of the complex value.
        /// </summary>
        /// <value>The string which is used for separate the real and imaginary part of the complex value. (default: ,)</value>
        public string ComplexValueSepratedBy
        {
            get { return m_complexValueSeparatedBy; }
            set { m_complexValueSeparatedBy = value; }
        }
        #endregion
    }

}
