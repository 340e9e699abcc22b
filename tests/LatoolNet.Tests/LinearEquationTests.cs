/*
 * Checks the real solvers across the six Matrix kinds, using systems whose exact solutions were
 * worked by hand. The tests cover direct solves, factorizing once and then solving many times,
 * clearing the factorization on a write, refusal of bad input, least squares and polynomial
 * fitting. Fill writes every element, zeros included, so the band and tridiagonal kinds must
 * accept zero writes outside their band.
 */
using System;
using Xunit;

namespace LatoolNet.Tests
{
    public class LinearEquationTests
    {
        static Matrix Fill(Matrix mat, double[,] values)
        {
            for (int i = 0; i < mat.RowNum; i++)
            {
                for (int j = 0; j < mat.ColNum; j++)
                {
                    mat[i, j] = values[i, j];
                }
            }
            return mat;
        }

        static Matrix Column(params double[] values)
        {
            Matrix vec = new Matrix(values.Length, 1);
            for (int i = 0; i < values.Length; i++)
            {
                vec[i, 0] = values[i];
            }
            return vec;
        }

        static void AssertColumn(Matrix vec, params double[] expected)
        {
            for (int i = 0; i < expected.Length; i++)
            {
                Assert.Equal(expected[i], vec[i, 0], 10);
            }
        }

        // Symmetric positive definite and tridiagonal: x = (1, 2, 3) gives b = (6, 10, 8).
        static readonly double[,] s_symmetric = { { 4, 1, 0 }, { 1, 3, 1 }, { 0, 1, 2 } };

        [Fact]
        public void SolvesEachKind()
        {
            Matrix b = Column(7, 13, 1);
            // 2+2+3 = 7, 1+6+6 = 13, and 1 for the last row.
            LinearEquation.Solve(Fill(new Matrix(3, 3), new double[,] { { 2, 1, 1 }, { 1, 3, 2 }, { 1, 0, 0 } }), b);
            AssertColumn(b, 1, 2, 3);

            b = Column(0, 10, 16);
            // Tridiagonal: 2-2 = 0, 1+6+3 = 10, 4+12 = 16.
            LinearEquation.Solve(Fill(new Matrix(3, 3, 3), new double[,] { { 2, -1, 0 }, { 1, 3, 1 }, { 0, 2, 4 } }), b);
            AssertColumn(b, 1, 2, 3);

            b = Column(12, 18, 26, 15);
            // There is one subdiagonal and there are two superdiagonals: 4+2+6 = 12, 1+10+3+4 =
            // 18, 4+18+4 = 26, 3+12 = 15.
            Matrix band = new Matrix(4, 4, MatrixType.DoubleGeneralBand, 1, 2);
            LinearEquation.Solve(Fill(band, new double[,] { { 4, 1, 2, 0 }, { 1, 5, 1, 1 }, { 0, 2, 6, 1 }, { 0, 0, 1, 3 } }), b);
            AssertColumn(b, 1, 2, 3, 4);

            foreach (Matrix a in new Matrix[] { new Matrix(3, 3, MatrixType.DoubleSymmetric), new Matrix(3, 3, MatrixType.DoubleSymmetricTridiagonal), new Matrix(3, 3, MatrixType.DoubleSymmetricBand, 1, 1) })
            {
                b = Column(6, 10, 8);
                LinearEquation.Solve(Fill(a, s_symmetric), b);
                AssertColumn(b, 1, 2, 3);
            }

            // Not positive definite: solved by the indefinite routine.
            b = Column(3, 3);
            // [1,2;2,1] has eigenvalues 3 and -1, yet the DoubleSymmetric kind still solves it.
            LinearEquation.Solve(Fill(new Matrix(2, 2, MatrixType.DoubleSymmetric), new double[,] { { 1, 2 }, { 2, 1 } }), b);
            AssertColumn(b, 1, 1);
        }

        [Fact]
        public void SymmetricAndHermitianBandsHoldEverySuperDiagonal()
        {
            // Pentadiagonal: x = (1, 2, 3, 4) gives b = (11, 20, 25, 29).
            Matrix a = Fill(new Matrix(4, 4, MatrixType.DoubleSymmetricBand, 2, 2), new double[,] { { 6, 1, 1, 0 }, { 1, 6, 1, 1 }, { 1, 1, 6, 1 }, { 0, 1, 1, 6 } });
            // Elements two off the diagonal read back on both sides, and (0,3), outside the band,
            // reads zero.
            Assert.Equal(1, a[0, 2]);
            Assert.Equal(1, a[3, 1]);
            Assert.Equal(0, a[0, 3]);
            Matrix b = Column(11, 20, 25, 29);
            LinearEquation.Solve(a, b);
            AssertColumn(b, 1, 2, 3, 4);

            ComplexMatrix hermitian = new ComplexMatrix(3, 3, MatrixType.ComplexHermitianBand, 2, 2);
            hermitian[0, 2] = new Complex(5, 0);
            Assert.Equal(5, hermitian[0, 2].Real);
        }

        [Fact]
        public void FactorizeOnceThenSolveManyRightHandSides()
        {
            // Each kind is factorized once and reused for two right-hand sides; writing one
            // element must then clear IsFactorized.
            foreach (Matrix a in new Matrix[] { new Matrix(3, 3), new Matrix(3, 3, 3), new Matrix(3, 3, 1, 1), new Matrix(3, 3, MatrixType.DoubleSymmetric), new Matrix(3, 3, MatrixType.DoubleSymmetricTridiagonal), new Matrix(3, 3, MatrixType.DoubleSymmetricBand, 1, 1) })
            {
                Fill(a, s_symmetric);
                LinearEquation.Factorize(a);
                Assert.True(a.IsFactorized);
                Matrix b = Column(6, 10, 8);
                LinearEquation.Solve(a, b);
                AssertColumn(b, 1, 2, 3);
                b = Column(4, 1, 0);
                LinearEquation.Solve(a, b);
                AssertColumn(b, 1, 0, 0);
                a[0, 0] = 4;
                Assert.False(a.IsFactorized);
            }

            // Each column is solved separately: (6,10,8) gives (1,2,3), and (4,1,0) gives (1,0,0).
            Matrix twoColumns = Fill(new Matrix(3, 2), new double[,] { { 6, 4 }, { 10, 1 }, { 8, 0 } });
            LinearEquation.Solve(Fill(new Matrix(3, 3), s_symmetric), twoColumns);
            Assert.Equal(3, twoColumns[2, 0], 10);
            Assert.Equal(1, twoColumns[0, 1], 10);
        }

        [Fact]
        public void GeneralTridiagonalSolvesTwiceWithTheSameMatrix()
        {
            // Diagonal 4, above it -1, below it 1: x = (1, ..., 1) gives b = (3, 4, 4, 4, 4, 5),
            // x = (1, 2, ..., 6) gives b = (2, 6, 10, 14, 18, 29).
            Matrix a = new Matrix(6, 6, 3);
            // Every element of the 6x6 that is written lies on the diagonal or next to it, so the
            // tridiagonal kind holds all of them.
            ComplexMatrix c = new ComplexMatrix(6, 6, 3);
            for (int i = 0; i < 6; i++)
            {
                a[i, i] = 4;
                c[i, i] = new Complex(4, 0);
                if (i > 0)
                {
                    a[i, i - 1] = 1;
                    c[i, i - 1] = new Complex(1, 0);
                    a[i - 1, i] = -1;
                    c[i - 1, i] = new Complex(0, 1);
                }
            }
            Matrix b = Column(3, 4, 4, 4, 4, 5);
            // The second Solve with the same matrix must still be right, so the first one must not
            // leave the matrix unusable.
            LinearEquation.Solve(a, b);
            AssertColumn(b, 1, 1, 1, 1, 1, 1);
            b = Column(2, 6, 10, 14, 18, 29);
            LinearEquation.Solve(a, b);
            AssertColumn(b, 1, 2, 3, 4, 5, 6);

            // Above the diagonal i instead: x = (1, ..., 1) gives b = (4+i, 5+i, ..., 5+i, 5),
            // x = (0, 0, 1, 0, 0, 0) gives the third column (0, i, 4, 1, 0, 0).
            for (int round = 0; round < 2; round++)
            {
                ComplexMatrix x = new ComplexMatrix(6, 1);
                for (int i = 0; i < 6; i++)
                {
                    // Round 0 uses c times the all-ones vector: row 0 is 4+i, middle rows are
                    // 1+4+i, and the last row is 1+4 = 5. Round 1 uses column 2 of c, which is (0,
                    // i, 4, 1, 0, 0).
                    x[i, 0] = round == 0 ? new Complex(i == 5 ? 5 : i == 0 ? 4 : 5, i == 5 ? 0 : 1) : new Complex(i == 2 ? 4 : i == 3 ? 1 : 0, i == 1 ? 1 : 0);
                }
                LinearEquation.Solve(c, x);
                for (int i = 0; i < 6; i++)
                {
                    Assert.Equal(round == 0 || i == 2 ? 1 : 0, x[i, 0].Real, 10);
                    Assert.Equal(0, x[i, 0].Imag, 10);
                }
            }
        }

        [Fact]
        public void ObsoleteLUFactorizationSolvesTheSame()
        {
            Matrix a = Fill(new Matrix(3, 3), s_symmetric);
            Matrix b = Column(6, 10, 8);
            LUFactorization.Solve(a, b);
            AssertColumn(b, 1, 2, 3);
            // LUFactorization.Solve leaves a factorized.
            Assert.True(a.IsFactorized);

            Matrix tridiagonal = Fill(new Matrix(3, 3, 3), s_symmetric);
            LUFactorization.Factorize(tridiagonal);
            b = Column(6, 10, 8);
            LUFactorization.Solve(tridiagonal, b);
            AssertColumn(b, 1, 2, 3);
        }

        [Fact]
        public void NonSquareSingularAndNotPositiveDefiniteAreRefused()
        {
            Assert.Throws<LatoolException>(() => LinearEquation.Solve(new Matrix(2, 3), Column(1, 2)));
            Assert.Throws<LatoolException>(() => LUFactorization.Solve(new Matrix(2, 3), Column(1, 2)));
            // [1,2;2,4] has a second row that is twice the first, so it is singular.
            Assert.Throws<LatoolException>(() => LinearEquation.Solve(Fill(new Matrix(2, 2), new double[,] { { 1, 2 }, { 2, 4 } }), Column(1, 2)));
            // All-zero tridiagonal and band matrices hit a zero pivot.
            Assert.Throws<LatoolException>(() => LinearEquation.Factorize(new Matrix(3, 3, 3)));
            Assert.Throws<LatoolException>(() => LinearEquation.Solve(new Matrix(3, 3, 1, 1), Column(1, 2, 3)));

            Matrix indefinite = Fill(new Matrix(2, 2, MatrixType.DoubleSymmetricTridiagonal), new double[,] { { 1, 2 }, { 2, 1 } });
            // The symmetric tridiagonal kind reports this matrix as not positive definite, while
            // the DoubleSymmetric kind solved the same values above.
            Assert.Contains("positive definite", Assert.Throws<LatoolException>(() => LinearEquation.Solve(indefinite, Column(3, 3))).Message);
            Matrix indefiniteBand = Fill(new Matrix(2, 2, MatrixType.DoubleSymmetricBand, 1, 1), new double[,] { { 1, 2 }, { 2, 1 } });
            Assert.Throws<LatoolException>(() => LinearEquation.Factorize(indefiniteBand));
        }

        [Fact]
        public void LeastSquares()
        {
            // The normal equations are A^T A = [2,1;1,2] and A^T b = (1,1), giving x = (1/3, 1/3)
            // in the first two rows of b.
            Matrix a = Fill(new Matrix(3, 2), new double[,] { { 1, 0 }, { 0, 1 }, { 1, 1 } });
            Matrix b = Column(1, 1, 0);
            LeastSquare.Solve(a, b);
            Assert.Equal(1.0 / 3, b[0, 0], 12);
            Assert.Equal(1.0 / 3, b[1, 0], 12);

            // A tridiagonal matrix is refused as A and as b.
            Assert.Throws<LatoolException>(() => LeastSquare.Solve(new Matrix(3, 3, 3), Column(1, 1, 1)));
            Assert.Throws<LatoolException>(() => LeastSquare.Solve(new Matrix(3, 2), new Matrix(3, 3, 3)));
        }

        [Fact]
        public void Polynomials()
        {
            // 1 + 2 (x - 1) + 3 (x - 1)^2 = 2 - 4 x + 3 x^2
            Polynomial p = new Polynomial(new double[] { 1, 2, 3 }, 1);
            // Value(2) = 1 + 2 + 3 = 6. Expanding gives 3x^2 - 6x + 3 + 2x - 2 + 1 = 2 - 4x +
            // 3x^2, while Coefs keeps the terms in (x - 1).
            Assert.Equal(6, p.Value(2));
            Assert.Equal(new double[] { 2, -4, 3 }, p.Coeffcients);
            Assert.Equal(new double[] { 1, 2, 3 }, p.Coefs);
            Assert.Equal(1, p.Offset);
            // (x - 1)^3 = -1 + 3x - 3x^2 + x^3.
            Assert.Equal(new double[] { -1, 3, -3, 1 }, new Polynomial(new double[] { 0, 0, 0, 1 }, 1).Coeffcients);

            // y = 1 + 2 x + x^2 sampled at 0..3
            Polynomial fit = PolynomialFitting.Fit(new double[] { 0, 1, 2, 3 }, new double[] { 1, 4, 9, 16 }, 2);
            // The offset 1.5 is the mean of the sample points 0 to 3. Coeffcients expands the fit
            // back to powers of x, and Value(4) = 1 + 8 + 16 = 25.
            Assert.Equal(1.5, fit.Offset);
            double[] coefficients = fit.Coeffcients;
            Assert.Equal(1, coefficients[0], 10);
            Assert.Equal(2, coefficients[1], 10);
            Assert.Equal(1, coefficients[2], 10);
            Assert.Equal(25, fit.Value(4), 10);
        }
    }
}
