using System;

namespace LatoolNet
{
    public class PolynomialFitting
    {
        private PolynomialFitting() { }

        /// <summary>
        /// Conducting least square fitting for polynomial.
        /// </summary>
        /// <param name="x">Variables</param>
        /// <param name="y">Observed Data</param>
        /// <param name="dimension">Order of polynomial</param>
        /// <returns>Object of Polynomial Class</returns>
        public static Polynomial Fit(double[] x, double[] y, int dimension)
        {
            // create argument matrix A for least square
            Matrix mat = new Matrix(x.Length, dimension + 1);
            Matrix vec = new Matrix(x.Length, 1);
            // Centering x on its mean keeps the powers in the design matrix small. For example, x
            // {1, 2, 3, 6} gives offset 3 and columns (x - 3)^k.
            double offset = 0.0;

            for (int i = 0; i < x.Length; i++ )
            {
                offset += x[i];
            }

            offset = offset / (double)x.Length;

            for (int j = 0; j < x.Length; j++)
            {
                for (int k = 0; k <= dimension; k++)
                {
                    mat[j, k] = Math.Pow(x[j] - offset, k);
                }
                vec[j, 0] = y[j];

            }

            LeastSquare.Solve(mat, vec); // Call least square solver

            double[] coefs = new double[dimension + 1];

            // The first dimension + 1 rows of vec are read back as the coefficients after the
            // solve.
            for (int i = 0; i <= dimension; i++)
            {
                coefs[i] = vec[i, 0];
            }

            if (mat != null)
                ((IDisposable)mat).Dispose();
            if (vec != null)
                ((IDisposable)vec).Dispose();


            // The offset is kept so that Value evaluates in the same centered basis.
            return new Polynomial(coefs, offset);
        }
    }


}
