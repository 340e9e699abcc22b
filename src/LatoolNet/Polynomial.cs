using System;

namespace LatoolNet
{
    /// <summary>
    /// Stores coefficients of powers of (x - offset), lowest power first.
    /// </summary>
    public class Polynomial
    {
        private double[] m_coef;
        private double m_offset;

        /// <summary>
        /// Convert to cannonical coefficient from coefficients of powers of (x - offset)
        /// </summary>
        /// <param name="dimension"></param>
        /// <param name="offset"></param>
        /// <param name="origcoefs"></param>
        /// <param name="modcoefs"></param>
        /// <returns></returns>
        private double[] ConvertCoefficients(int dimension, double offset, double[] origcoefs, double[] modcoefs)
        {
            // Returns the signed binomial coefficients of (x - offset)^dimension, x^0 first, and
            // adds origcoefs[dimension] times that expansion into modcoefs. Example: coefs {1, 2,
            // 3} with offset 2 give canonical {9, -10, 3}.
            if (dimension == 0)
            {
                modcoefs[0] = origcoefs[0];
                return new double[] { 1.0 };
            }
            else if (dimension == 1)
            {
                // Levels 0 and 1 assign rather than add, so they must run before any accumulation;
                // the recursion reaches them first.
                double[] chebpoly = 
            	{
                   -1.0,
                	1.0
            	};
            	modcoefs[0] = origcoefs[0] - origcoefs[1] * offset;
            	modcoefs[1] = origcoefs[1];

            	return chebpoly;
            }
            else
            {
                double[] lwndpoly = ConvertCoefficients(dimension - 1, offset, origcoefs, modcoefs);

                double[] upndpoly = new double[lwndpoly.Length + 1];

                double sgn = -1.0;
                upndpoly[upndpoly.Length - 1] = 1.0;
                // Builds the next Pascal row from absolute values with alternating signs, so {-1,
                // 1} becomes {1, -2, 1}.
                for (int i = (upndpoly.Length - 2); i > 0; --i)
                {
                    upndpoly[i] = (Math.Abs(lwndpoly[i]) + Math.Abs(lwndpoly[i - 1])) * sgn;
                    sgn = -sgn;
                }
                upndpoly[0] = sgn;

                double tmp = 1.0;
                // tmp grows from offset^0 as i falls from the top power, so x^i is scaled by
                // offset^(dimension - i).
                for (int i = upndpoly.Length - 1; i >= 0; --i)
                {
                    modcoefs[i] = upndpoly[i] * origcoefs[dimension] * tmp + modcoefs[i];
                    tmp *= offset;
                }

                return upndpoly;
            }
        }

        /// <summary>
        /// constructor for object of polynomial class
        /// </summary>
        /// <param name="coef"></param>
        /// <param name="offset"></param>
        public Polynomial(double[] coef, double offset)
        {
            // The array is kept by reference, so later changes by the caller alter this
            // polynomial.
            m_coef = coef;
            m_offset = offset;
        }

        /// <summary>
        /// constructor for object of polynomial class
        /// </summary>
        /// <param name="coef"></param>
        public Polynomial(double[] coef)
        {
            m_coef = coef;
            m_offset = 0.0;
        }

        /// <summary>
        /// This is a property which represent coefficient vector owned by polynomial class.
        /// NOTE: coefficients inside this property are those of powers of (x - offset).
        /// </summary>
        [Obsolete("This method is deprecated. Please use Coeffcients property instead.")]
        public double[] Coefs
        {
            // Returns the stored array itself, still in the shifted basis.
            get { return this.m_coef; }
        }

        /// <summary>
        /// This is a property which represent coefficient vector owned by polynomial class.
        /// </summary>
        public double[] Coeffcients
        {
            get
            {
                // Each get builds a new array, so changing it leaves the polynomial untouched. The
                // slot at index m_coef.Length - 1 is only added into, so it must start at zero.
                double[] m_cannonicalcoef = new double[m_coef.Length];
                for (int i = 0; i < m_cannonicalcoef.Length; ++i)
                {
                    m_cannonicalcoef[i] = 0.0;
                }

                ConvertCoefficients(m_coef.Length - 1, m_offset, m_coef, m_cannonicalcoef);

                return m_cannonicalcoef;
            }
        }

        /// <summary>
        /// Return offset value
        /// </summary>
        public double Offset
        {
            get { return this.m_offset; }
        }
        /// <summary>
        /// Return calculation result with assigned point
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public double Value(double x)
        {
            double result = 0.0;
            for (int i = 0; i < m_coef.Length; ++i)
            {
                // Evaluated in the shifted basis. Math.Pow(0, 0) is 1, so the constant term still
                // counts at x == offset.
                result = Math.Pow(x - m_offset, i) * m_coef[i] + result;
            }

            return result;
        }
    }
}
