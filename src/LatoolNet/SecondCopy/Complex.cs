/*
 * A mutable complex number stored as two doubles. It can be mixed with plain doubles in arithmetic
 * and in Pow. Each mixed overload lifts the double to a Complex with a zero imaginary part and
 * passes both values to the Complex-only operator or Pow, so the arithmetic itself is written
 * once. ToString writes both parts in fixed-point form between chosen delimiters.
 */
namespace LatoolNet
{
    public partial struct Complex
    {
        double m_real;
        double m_imag;

        public Complex(double real, double imag)
        {
            m_real = real;
            m_imag = imag;
        }

        /// <summary>
        /// Complex is a struct, so setting Real or Imag on a copy, such as a value read from an
        /// indexer, changes only that copy.
        /// </summary>
        public double Real
        {
            set { m_real = value; }
            get { return m_real; }
        }

        public double Imag
        {
            set { m_imag = value; }
            get { return m_imag; }
        }

        static public bool operator == (Complex lhs, Complex rhs)
        {
            // This is an exact double comparison of both parts. Values that differ only by
            // rounding error compare unequal, a NaN part never matches, and 0.0 equals -0.0.
            if ((lhs.m_real == rhs.m_real) && (lhs.m_imag == rhs.m_imag))
                return true;
            else
                return false;
        }
        
        static public Complex operator * (Complex lhs, double d)
        {
            // The double becomes d + 0i, so the Complex-by-Complex operator does the work; the
            // same promotion repeats in each mixed overload below.
            Complex rhs;
            rhs.m_real = d;
            rhs.m_imag = 0.0;

            return lhs * rhs;
        }

        static public Complex operator * (double d, Complex rhs)
        {
            Complex lhs;
            lhs.m_real = d;
            lhs.m_imag = 0.0;

            return (lhs * rhs);
        }


        static public Complex operator / (Complex lhs, double d)
        {
            Complex rhs;
            rhs.m_real = d;
            rhs.m_imag = 0.0;

            return lhs / rhs;
        }

        static public Complex operator / (double d, Complex rhs)
        {
            Complex lhs;
            lhs.m_real = d;
            lhs.m_imag = 0.0;

            return lhs / rhs;
        }

        static public Complex operator + (Complex lhs, double d)
        {
            Complex rhs;
            rhs.m_real = d;
            rhs.m_imag = 0.0;

            return lhs + rhs;
        }

        static public Complex operator + (double d, Complex rhs)
        {
            Complex lhs;
            lhs.m_real = d;
            lhs.m_imag = 0.0;

            return lhs + rhs;
        }

        static public Complex operator -(Complex lhs, double d)
        {
            Complex rhs;
            rhs.m_real = d;
            rhs.m_imag = 0.0;

            return lhs - rhs;
        }

        static public Complex operator -(double d, Complex rhs)
        {
            Complex lhs;
            lhs.m_real = d;
            lhs.m_imag = 0.0;

            return lhs - rhs;
        }

        static public Complex Pow(double @base, Complex power)
        {
            Complex cbase;
            cbase.m_real = @base;
            cbase.m_imag = 0;

            return Pow(cbase, power);
        }
        
        static public Complex Pow(Complex @base, double power)
        {
            Complex cpower;
            cpower.m_real = power;
            cpower.m_imag = 0;

            return Pow(@base, cpower);
        }

        public string ToString(string beginStr, string separator, string endStr, int numDigit)
        {
            // For numDigit 4 this builds the format {0:f4}, so (1.5, -2) becomes 1.5000 and
            // -2.0000. string.Format here follows the current culture, so the decimal mark can
            // differ from MatrixFormatter's invariant output.
            string r = string.Format(@"{0:f" + numDigit + "}", m_real);
            string im = string.Format(@"{0:f" + numDigit + "}", m_imag);
                
            return beginStr + r + separator + im + endStr;
        }

        public string ToString(int numDigit)
        {
            return this.ToString("(", ",", ")", numDigit);
        }

        public override string ToString()
        { 
            // Four decimals matches MatrixFormatter's default NumberOfDigit.
            return this.ToString("(", ",", ")", 4);
        }
    }
}
