/*
 * Least-squares solving for real general matrices only: both internal matrices go to
 * DoubleGeneralMatrix.SolveLeastSquare, and any other type raises LatoolException.
 */
using System;

namespace LatoolNet
{
    public class LeastSquare
    {
        private LeastSquare() { }

        public static void Solve(Matrix a, Matrix b)
        {
            if (a.Type == MatrixType.DoubleGeneral && b.Type == MatrixType.DoubleGeneral)
            {
                DoubleGeneralMatrix aInternalMat = (DoubleGeneralMatrix)(a.GetInternalMatrix());
                aInternalMat.SolveLeastSquare( 78, b.GetInternalMatrix());
            }
            else
            {
                throw new LatoolException("Only double general matrix is supported.");
            }
        }
    }
}
