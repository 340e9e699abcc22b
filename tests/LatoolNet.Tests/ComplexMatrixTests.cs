/*
 * Checks ComplexMatrix across general, tridiagonal, band and Hermitian kinds. The tests cover the
 * Type each constructor picks, the rules for reading and writing elements, arithmetic, text and
 * file round trips, solving, factorizing, inverting, and the errors raised. Most solving tests
 * share one 3x3 Hermitian, positive definite, tridiagonal system from Fill, RightHandSide and
 * AssertSolution, so every storage kind must give the same exact solution (1, i, 1-i). Fill's two
 * flags let a Hermitian kind receive just one triangle and depend on the matrix to supply the
 * conjugate mirror.
 */
using System.IO;
using Xunit;

namespace LatoolNet.Tests
{
    public class ComplexMatrixTests
    {
        static Complex C(double real, double imag)
        {
            return new Complex(real, imag);
        }

        /// <summary>
        /// Each part must agree to 10 decimal places, using xUnit's rounding comparison for
        /// doubles.
        /// </summary>
        static void AssertNear(Complex expected, Complex actual)
        {
            Assert.Equal(expected.Real, actual.Real, 10);
            Assert.Equal(expected.Imag, actual.Imag, 10);
        }

        // Hermitian positive definite and tridiagonal:
        // A = [4, 1+i, 0; 1-i, 3, i; 0, -i, 2], x = (1, i, 1-i), b = A x = (3+i, 2+3i, 3-2i).
        // The diagonal, then the elements above it, then those below it.
        static ComplexMatrix Fill(ComplexMatrix a, bool upper, bool lower)
        {
            // The diagonal is always written and is real, as a Hermitian diagonal must be.
            a[0, 0] = C(4, 0);
            a[1, 1] = C(3, 0);
            a[2, 2] = C(2, 0);
            // Both flags set gives the full matrix for the general kinds; a single flag gives only
            // one triangle.
            if (upper)
            {
                a[0, 1] = C(1, 1);
                a[1, 2] = C(0, 1);
            }
            if (lower)
            {
                a[1, 0] = C(1, -1);
                a[2, 1] = C(0, -1);
            }
            return a;
        }

        /// <summary>
        /// The values follow from A x. Row 0 is 4 + (1+i)i = 3+i. Row 1 is (1-i) + 3i + i(1-i) =
        /// 2+3i. Row 2 is (-i)i + 2(1-i) = 3-2i.
        /// </summary>
        static ComplexMatrix RightHandSide()
        {
            ComplexMatrix b = new ComplexMatrix(3, 1);
            b[0, 0] = C(3, 1);
            b[1, 0] = C(2, 3);
            b[2, 0] = C(3, -2);
            return b;
        }

        static void AssertSolution(ComplexMatrix x)
        {
            AssertNear(C(1, 0), x[0, 0]);
            AssertNear(C(0, 1), x[1, 0]);
            AssertNear(C(1, -1), x[2, 0]);
        }

        /// <summary>
        /// These are the plain general kind, the (3,3,3) form that the Type assertions show is
        /// tridiagonal, and a band form with one subdiagonal and one superdiagonal.
        /// </summary>
        static ComplexMatrix[] General()
        {
            return new ComplexMatrix[] { new ComplexMatrix(3, 3), new ComplexMatrix(3, 3, 3), new ComplexMatrix(3, 3, 1, 1) };
        }

        static ComplexMatrix[] Hermitian()
        {
            return new ComplexMatrix[] { new ComplexMatrix(3, 3, MatrixType.ComplexHermitian), new ComplexMatrix(3, 3, MatrixType.ComplexHermitianTridiagonal), new ComplexMatrix(3, 3, MatrixType.ComplexHermitianBand, 1, 1) };
        }

        [Fact]
        public void SixKindsElementsAndArithmetic()
        {
            Assert.Equal(MatrixType.ComplexGeneral, new ComplexMatrix(2, 2, MatrixType.ComplexGeneral).Type);
            Assert.Equal(MatrixType.ComplexGeneralTridiagonal, new ComplexMatrix(3, 3, 3).Type);
            // The same three-argument form gives the tridiagonal kind for (3,3,3) but the band
            // kind for (5,5,5).
            Assert.Equal(MatrixType.ComplexGeneralBand, new ComplexMatrix(5, 5, 5).Type);
            Assert.Equal(MatrixType.ComplexGeneralBand, new ComplexMatrix(4, 4, MatrixType.ComplexGeneralBand, 1, 2).Type);
            Assert.Equal(MatrixType.ComplexHermitian, Hermitian()[0].Type);
            Assert.Equal(MatrixType.ComplexHermitianTridiagonal, Hermitian()[1].Type);
            Assert.Equal(MatrixType.ComplexHermitianBand, Hermitian()[2].Type);

            // The trailing arguments act as subdiagonals, then superdiagonals. (0,2) lies two
            // above the diagonal, so it is inside ku = 2, while (3,0) lies three below it, outside
            // kl = 1.
            ComplexMatrix band = new ComplexMatrix(4, 4, 1, 2);
            band[0, 2] = C(5, 1);
            // Outside the band, reading gives zero and writing zero is accepted. Only a nonzero
            // write throws, as does an index past the last row.
            band[3, 0] = C(0, 0);
            AssertNear(C(5, 1), band[0, 2]);
            AssertNear(C(0, 0), band[3, 0]);
            Assert.Throws<LatoolException>(() => band[3, 0] = C(1, 0));
            Assert.Throws<LatoolException>(() => band[4, 0]);

            ComplexMatrix hermitian = new ComplexMatrix(2, 2, MatrixType.ComplexHermitian);
            // Writing below the diagonal of a Hermitian matrix makes the mirrored element read as
            // the conjugate, so 1+2i is read back as 1-2i.
            hermitian[1, 0] = C(1, 2);
            AssertNear(C(1, -2), hermitian[0, 1]);

            ComplexMatrix a = new ComplexMatrix(2, 2);
            a[0, 0] = C(1, 1);
            a[0, 1] = C(0, 2);
            a[1, 1] = C(3, 0);
            Assert.Equal(2, a.RowNum);
            Assert.Equal(2, a.ColNum);
            // Scaling works per element: 2(1+i) = 2+2i, and i times 2i = -2.
            AssertNear(C(2, 2), (2.0 * a)[0, 0]);
            AssertNear(C(-2, 0), (C(0, 1) * a)[0, 1]);

            ComplexMatrix b = new ComplexMatrix(2, 1);
            b[0, 0] = C(1, 0);
            b[1, 0] = C(0, 1);
            // Row 0 is (1+i)(1) + (2i)(i) = -1+i. Row 1 is 0 + 3i, since a[1,0] was never set. b*a
            // pairs a 2x1 with a 2x2, so the sizes clash and it throws.
            ComplexMatrix product = a * b;
            AssertNear(C(-1, 1), product[0, 0]);
            AssertNear(C(0, 3), product[1, 0]);
            Assert.Throws<LatoolException>(() => b * a);

            // Changing the clone leaves a unchanged, so Clone copies the elements.
            ComplexMatrix clone = a.Clone();
            clone[0, 0] = C(9, 9);
            AssertNear(C(1, 1), a[0, 0]);
            AssertNear(C(0, 2), ComplexMatrix.RowVector(a, 0)[0, 1]);
            AssertNear(C(3, 0), ComplexMatrix.ColVector(a, 1)[1, 0]);
            Assert.Equal(2, ComplexMatrix.ColVector(a, 1).RowNum);
        }

        [Fact]
        public void TextAndFiles()
        {
            ComplexMatrix a = new ComplexMatrix(1, 2);
            a[0, 0] = C(1, 2);
            a[0, 1] = C(0, -1.5);
            // Removing "\r" makes the comparison independent of the platform's line ending. The
            // default shows four digits and ToString(1) shows one.
            Assert.Equal("[(1.0000,2.0000),(0.0000,-1.5000)]\n", a.ToString().Replace("\r", ""));
            Assert.Equal("[(1.0,2.0),(0.0,-1.5)]\n", a.ToString(1).Replace("\r", ""));

            MatrixFormatter format = new MatrixFormatter();
            format.ComplexBeginsWith = "<";
            format.ComplexEndsWith = ">";
            format.ComplexValueSepratedBy = ";";
            format.NumberOfDigit = 2;
            Assert.Equal("[<1.00;2.00>,<0.00;-1.50>]\n", a.ToString(format).Replace("\r", ""));

            // A file written with a custom formatter is read back with the same formatter; the two
            // default Load calls read the default and one-digit text.
            string file = Path.GetTempFileName();
            ComplexMatrix.Save(a, file);
            AssertNear(C(0, -1.5), ComplexMatrix.Load(file)[0, 1]);
            ComplexMatrix.Save(a, 1, file);
            AssertNear(C(1, 2), ComplexMatrix.Load(file)[0, 0]);
            ComplexMatrix.Save(a, format, file);
            ComplexMatrix loaded = ComplexMatrix.Load(file, format);
            Assert.Equal(a.ToString(), loaded.ToString());
            File.Delete(file);
        }

        [Fact]
        public void SolvesEachKind()
        {
            foreach (ComplexMatrix a in General())
            {
                ComplexMatrix b = RightHandSide();
                LinearEquation.Solve(Fill(a, true, true), b);
                AssertSolution(b);
            }
            ComplexMatrix[] hermitian = Hermitian();
            // The Hermitian kinds get only one triangle, varying which, and are factorized
            // explicitly before Solve.
            Fill(hermitian[0], true, false);
            Fill(hermitian[1], false, true);
            Fill(hermitian[2], true, false);
            foreach (ComplexMatrix a in hermitian)
            {
                LinearEquation.Factorize(a);
                Assert.True(a.IsFactorized);
                ComplexMatrix b = RightHandSide();
                LinearEquation.Solve(a, b);
                AssertSolution(b);
            }
            // The Hermitian packed and band kinds also solve through LUFactorization with only
            // their upper triangle given.
            foreach (ComplexMatrix a in new ComplexMatrix[] { Hermitian()[0], Hermitian()[2] })
            {
                ComplexMatrix b = RightHandSide();
                LUFactorization.Solve(Fill(a, true, false), b);
                AssertSolution(b);
            }
            foreach (ComplexMatrix a in General())
            {
                LUFactorization.Factorize(Fill(a, true, true));
                ComplexMatrix b = RightHandSide();
                LUFactorization.Solve(a, b);
                AssertSolution(b);
            }
        }

        [Fact]
        public void HermitianBandAndTridiagonalConjugateTheMirroredElement()
        {
            // For the tridiagonal and band Hermitian kinds, writing above the diagonal makes the
            // element below read as its conjugate.
            foreach (ComplexMatrix a in new ComplexMatrix[] { Hermitian()[1], Hermitian()[2] })
            {
                a[0, 1] = C(1, 2);
                AssertNear(C(1, 2), a[0, 1]);
                AssertNear(C(1, -2), a[1, 0]);
            }

            // The band kind solves without an explicit Factorize; the tridiagonal kind is
            // factorized first because ErrorPaths shows it refuses to solve otherwise.
            ComplexMatrix band = Fill(Hermitian()[2], true, true);
            ComplexMatrix b = RightHandSide();
            LinearEquation.Solve(band, b);
            AssertSolution(b);

            ComplexMatrix tridiagonal = Fill(Hermitian()[1], true, false);
            LinearEquation.Factorize(tridiagonal);
            b = RightHandSide();
            LinearEquation.Solve(tridiagonal, b);
            AssertSolution(b);
        }

        [Fact]
        public void ErrorPaths()
        {
            ComplexMatrix tridiagonal = Fill(Hermitian()[1], false, true);
            // The 2x3 matrix is not square, and the zero 2x2 matrix is singular, so both Solve
            // calls throw.
            Assert.Contains("factorize first", Assert.Throws<LatoolException>(() => LinearEquation.Solve(tridiagonal, RightHandSide())).Message);
            Assert.Throws<LatoolException>(() => LinearEquation.Solve(new ComplexMatrix(2, 3), new ComplexMatrix(2, 1)));
            Assert.Throws<LatoolException>(() => LinearEquation.Solve(new ComplexMatrix(2, 2), new ComplexMatrix(2, 1)));
            // On a Hermitian diagonal, a value with a nonzero imaginary part is refused.
            Assert.Throws<LatoolException>(() => tridiagonal[1, 1] = C(1, 1));
            // Inv is refused for the tridiagonal and band kinds, both general and Hermitian.
            foreach (ComplexMatrix a in new ComplexMatrix[] { General()[1], General()[2], Hermitian()[1], Hermitian()[2] })
            {
                Fill(a, true, false);
                Assert.Contains("not supported", Assert.Throws<LatoolException>(() => a.Inv()).Message, System.StringComparison.OrdinalIgnoreCase);
            }
        }

        [Fact]
        public void Inverse()
        {
            // [1, i; 0, 2]^-1 = [1, -i/2; 0, 1/2]
            ComplexMatrix general = new ComplexMatrix(2, 2);
            // Check: [1, i; 0, 2] times [1, -i/2; 0, 1/2] gives [1, 0; 0, 1]. After inverting,
            // IsFactorized must be false again.
            general[0, 0] = C(1, 0);
            general[0, 1] = C(0, 1);
            general[1, 1] = C(2, 0);
            general.Inv();
            Assert.False(general.IsFactorized);
            AssertNear(C(1, 0), general[0, 0]);
            AssertNear(C(0, -0.5), general[0, 1]);
            AssertNear(C(0, 0), general[1, 0]);
            AssertNear(C(0.5, 0), general[1, 1]);

            // [2, i; -i, 2]^-1 = [2, -i; i, 2] / 3
            ComplexMatrix positiveDefinite = new ComplexMatrix(2, 2, MatrixType.ComplexHermitian);
            // The determinant is 4 - (i)(-i) = 3, hence the division by 3.
            positiveDefinite[0, 0] = C(2, 0);
            positiveDefinite[0, 1] = C(0, 1);
            positiveDefinite[1, 1] = C(2, 0);
            positiveDefinite.Inv();
            AssertNear(C(2.0 / 3, 0), positiveDefinite[0, 0]);
            AssertNear(C(0, -1.0 / 3), positiveDefinite[0, 1]);
            AssertNear(C(0, 1.0 / 3), positiveDefinite[1, 0]);

            // [0, i; -i, 0] is its own inverse and not positive definite.
            ComplexMatrix indefinite = new ComplexMatrix(2, 2, MatrixType.ComplexHermitian);
            // Only the off-diagonal element is set, leaving a zero diagonal, yet Inv must still
            // succeed.
            indefinite[0, 1] = C(0, 1);
            indefinite.Inv();
            AssertNear(C(0, 0), indefinite[0, 0]);
            AssertNear(C(0, 1), indefinite[0, 1]);
            AssertNear(C(0, -1), indefinite[1, 0]);
        }
    }
}
