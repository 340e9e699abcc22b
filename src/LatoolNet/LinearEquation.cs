/*
 * Factorizes and solves square linear systems for complex and real matrices by unwrapping the
 * public wrappers to their internal matrices. Factorize runs the internal factorization only if it
 * has not been done yet. Solve checks that the matrix is square, then uses the stored factors if
 * present, or else the type's simple driver, which factors and solves in one call. The solution
 * replaces b, and the shown drivers leave their factors in a, so a later Solve with a new
 * right-hand side reuses them.
 */
namespace LatoolNet
{
    public class LinearEquation
    {
        /// <summary>
        /// Private constructor: the class is used only through its static methods.
        /// </summary>
        private LinearEquation() { }

        public static void Factorize(ComplexMatrix a)
        {
            IComplexMatrix iMat = a.GetInternalMatrix();

            if (!iMat.IsFactorized)
            {
                iMat.Factorize();
            }
        }

        public static void Factorize(Matrix a)
        {
            IDoubleMatrix iMat = a.GetInternalMatrix();

            if (!iMat.IsFactorized)
            {
                iMat.Factorize();
            }
        }

        static void Factorize(IComplexMatrix a)
        {
            if (!a.IsFactorized)
            {
                a.Factorize();
            }
        }

        static void Factorize(IDoubleMatrix a)
        {
            if (!a.IsFactorized)
            {
                a.Factorize();
            }
        }

        public static void Solve(ComplexMatrix a, ComplexMatrix b)
        {
            Solve(a.GetInternalMatrix(), b.GetInternalMatrix());
        }

        public static void Solve(Matrix a, Matrix b)
        {
            Solve(a.GetInternalMatrix(), b.GetInternalMatrix());
        }

        private static void Solve(IComplexMatrix a, IComplexMatrix b)
        {
            bool isFactorized = true;

            if (a.RowNum != a.ColNum)
            {
                throw new LatoolException("Matrix size m != n is not supported.");
            }

            // ComplexHermitianTridiagonalMatrix throws from its simple driver, so it reaches a
            // solution only through the factored branch.
            if (a.IsFactorized == isFactorized)
            {
                a.Solve(b);
            }
            else
            {
                a.SolveWithSimpleDriver(b);
            }
        }


        static void Solve(IDoubleMatrix a, IDoubleMatrix b)
        {
            bool isFactorized = true;

            if (a.RowNum != a.ColNum)
            {
                throw new LatoolException("Matrix size m != n is not supported.");
            }


            if (a.IsFactorized == isFactorized)
            {
                a.Solve(b);
            }
            else
            {
                a.SolveWithSimpleDriver(b);
            }
        }
    }



}
