/*
 * Tests for Matrix and ComplexMatrix covering each storage kind's construction and element access,
 * index and band errors, multiplication, cloning, row and column extraction, text formatting, file
 * round trips, disposal and in-place inversion. Make turns a two-dimensional array into a general
 * matrix for several tests. The tests share no fields. TextAndFiles reuses one temporary file
 * across its saves, and it changes the process-wide current culture, restoring it in a finally
 * block.
 */
using System.Globalization;
using System.IO;
using Xunit;

namespace LatoolNet.Tests
{
    public class MatrixTests
    {
        /// <summary>
        /// Builds a general matrix of the array's size and copies each element by index, so
        /// {{1,2},{3,4}} gives a 2x2 matrix with [1,0] equal to 3.
        /// </summary>
        static Matrix Make(double[,] values)
        {
            Matrix mat = new Matrix(values.GetLength(0), values.GetLength(1));
            for (int i = 0; i < values.GetLength(0); i++)
            {
                for (int j = 0; j < values.GetLength(1); j++)
                {
                    mat[i, j] = values[i, j];
                }
            }
            return mat;
        }

        [Fact]
        public void SixKindsKeepTheirElements()
        {
            // These asserts pin which kind each constructor overload yields: (3,3,3) is
            // tridiagonal and (5,5,5) is general band, while ConstructionAndAccessErrors shows
            // that (4,4,4) throws.
            Assert.Equal(MatrixType.DoubleGeneral, new Matrix(2, 3).Type);
            Assert.Equal(MatrixType.DoubleGeneral, new Matrix(2, 3, MatrixType.DoubleGeneral).Type);
            Assert.Equal(MatrixType.DoubleGeneralTridiagonal, new Matrix(3, 3, 3).Type);
            Assert.Equal(MatrixType.DoubleGeneralTridiagonal, new Matrix(3, 3, MatrixType.DoubleGeneralTridiagonal).Type);
            Assert.Equal(MatrixType.DoubleGeneralBand, new Matrix(5, 5, 5).Type);
            Assert.Equal(MatrixType.DoubleGeneralBand, new Matrix(5, 5, MatrixType.DoubleGeneralBand, 1, 2).Type);
            Assert.Equal(MatrixType.DoubleSymmetric, new Matrix(3, 3, MatrixType.DoubleSymmetric).Type);
            Assert.Equal(MatrixType.DoubleSymmetricTridiagonal, new Matrix(3, 3, MatrixType.DoubleSymmetricTridiagonal).Type);
            Assert.Equal(MatrixType.DoubleSymmetricBand, new Matrix(3, 3, MatrixType.DoubleSymmetricBand, 1, 1).Type);

            Matrix general = new Matrix(2, 3);
            Assert.Equal(2, general.RowNum);
            Assert.Equal(3, general.ColNum);
            general[1, 2] = 7;
            Assert.Equal(7, general[1, 2]);
            // An element that was never set reads back as zero.
            Assert.Equal(0, general[0, 2]);

            // Per these asserts, [0,2] and [1,0] lie inside this band and [3,0] lies outside it.
            // Writing zero outside the band is accepted, but writing a nonzero value there throws.
            Matrix band = new Matrix(4, 4, 1, 2);
            band[0, 2] = 5;
            band[1, 0] = -1;
            band[3, 0] = 0;
            Assert.Equal(5, band[0, 2]);
            Assert.Equal(-1, band[1, 0]);
            Assert.Equal(0, band[3, 0]);
            Assert.Throws<LatoolException>(() => band[3, 0] = 1);

            Matrix tridiagonal = new Matrix(3, 3, 3);
            tridiagonal[0, 1] = 2;
            tridiagonal[2, 1] = 3;
            Assert.Equal(2, tridiagonal[0, 1]);
            Assert.Equal(0, tridiagonal[1, 0]);
            Assert.Equal(3, tridiagonal[2, 1]);
            // [0,2] is two places off the diagonal, so it is outside the tridiagonal storage and a
            // nonzero write throws.
            Assert.Throws<LatoolException>(() => tridiagonal[0, 2] = 1);

            // For the symmetric kinds, a value written through one triangle reads back through the
            // mirrored index.
            Matrix symmetric = new Matrix(3, 3, MatrixType.DoubleSymmetric);
            symmetric[2, 0] = 4;
            Assert.Equal(4, symmetric[0, 2]);
            Matrix symmetricTridiagonal = new Matrix(3, 3, MatrixType.DoubleSymmetricTridiagonal);
            symmetricTridiagonal[1, 2] = 6;
            Assert.Equal(6, symmetricTridiagonal[2, 1]);
            Matrix symmetricBand = new Matrix(3, 3, MatrixType.DoubleSymmetricBand, 1, 1);
            symmetricBand[1, 0] = 8;
            Assert.Equal(8, symmetricBand[0, 1]);
            // A newly built matrix reports that it is not factorized.
            Assert.False(symmetricBand.IsFactorized);
        }

        [Fact]
        public void ConstructionAndAccessErrors()
        {
            Matrix general = new Matrix(2, 3);
            // Valid indices run from 0 to RowNum-1 and ColNum-1, so a row index of 2 in a 2-row
            // matrix throws, and so does a negative column index.
            Assert.Throws<LatoolException>(() => general[2, 0]);
            Assert.Throws<LatoolException>(() => general[0, -1] = 1);
            Assert.Throws<LatoolException>(() => new Matrix(4, 4, 4));
            // Symmetric kinds must be square, so a 2x3 shape throws.
            Assert.Throws<LatoolException>(() => new Matrix(2, 3, MatrixType.DoubleSymmetric));
            Assert.Throws<LatoolException>(() => new Matrix(2, 3, MatrixType.DoubleSymmetricBand, 1, 1));
        }

        [Fact]
        public void ArithmeticCloneAndVectors()
        {
            Matrix a = Make(new double[,] { { 1, 2 }, { 3, 4 } });
            Matrix b = Make(new double[,] { { 5 }, { 6 } });

            // The product is 2x2 times 2x1, giving [0,0] = 1*5+2*6 = 17 and [1,0] = 3*5+4*6 = 39.
            // Reversing the order puts a 2x1 before a 2x2, whose inner sizes 1 and 2 differ, so it
            // throws.
            Matrix product = a * b;
            Assert.Equal(17, product[0, 0]);
            Assert.Equal(39, product[1, 0]);
            Assert.Throws<LatoolException>(() => b * a);

            Matrix twice = 2 * a;
            Assert.Equal(2, twice[0, 0]);
            Assert.Equal(8, twice[1, 1]);

            // The clone has its own storage, so writing to it leaves the original unchanged.
            Matrix clone = a.Clone();
            clone[0, 0] = 9;
            Assert.Equal(1, a[0, 0]);
            Assert.Equal(4, clone[1, 1]);

            // The index is zero-based: RowVector gives a 1xColNum copy of row 1, {3,4}, and
            // ColVector gives a RowNum x 1 copy of column 1, {2,4}.
            Matrix row = Matrix.RowVector(a, 1);
            Assert.Equal(1, row.RowNum);
            Assert.Equal(3, row[0, 0]);
            Assert.Equal(4, row[0, 1]);
            Matrix col = Matrix.ColVector(a, 1);
            Assert.Equal(2, col.RowNum);
            Assert.Equal(2, col[0, 0]);
            Assert.Equal(4, col[1, 0]);
        }

        [Fact]
        public void TextAndFiles()
        {
            Matrix a = Make(new double[,] { { 1, -2.5 }, { 3, 4 } });
            // The default text puts each row in brackets, separates elements with commas, uses
            // four decimals and ends each row with a newline. Carriage returns are stripped so the
            // comparison holds on any line-ending convention.
            Assert.Equal("[1.0000,-2.5000]\n[3.0000,4.0000]\n", a.ToString().Replace("\r", ""));
            Assert.Equal("[1.0,-2.5]\n[3.0,4.0]\n", a.ToString(1).Replace("\r", ""));

            // With two digits, -2.5 prints as -2.50 inside the custom delimiters.
            MatrixFormatter format = new MatrixFormatter();
            format.LineBeginsWith = "{";
            format.LineEndsWith = "}";
            format.ElementSeparatedBy = ";";
            format.NumberOfDigit = 2;
            Assert.Equal("{1.00;-2.50}\n{3.00;4.00}\n", a.ToString(format).Replace("\r", ""));

            string file = Path.GetTempFileName();
            Matrix.Save(a, file);
            // Round trip at the default precision, compared as text.
            Assert.Equal(a.ToString(), Matrix.Load(file).ToString());
            Matrix.Save(a, 1, file);
            Assert.Equal(-2.5, Matrix.Load(file)[0, 1]);
            Matrix.Save(a, format, file);
            // The same formatter must be passed to Load so it can parse the custom delimiters and
            // separator.
            Matrix loaded = Matrix.Load(file, format);
            Assert.Equal(2, loaded.ColNum);
            Assert.Equal(-2.5, loaded[0, 1]);
            Assert.Equal(4, loaded[1, 1]);

            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo decimalComma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            decimalComma.NumberFormat.NumberDecimalSeparator = ",";
            // Under a culture with a decimal comma, numbers written with that comma would read as
            // -2,5 and split at the comma element separator. ColNum staying 2 and the value
            // staying -2.5 show both matrix kinds still round-trip.
            CultureInfo.CurrentCulture = decimalComma;
            try
            {
                Matrix.Save(a, file);
                loaded = Matrix.Load(file);
                Assert.Equal(2, loaded.ColNum);
                Assert.Equal(-2.5, loaded[0, 1]);
                ComplexMatrix complex = new ComplexMatrix(1, 1);
                complex[0, 0] = new Complex(0, -1.5);
                ComplexMatrix.Save(complex, file);
                Assert.True(new Complex(0, -1.5) == ComplexMatrix.Load(file)[0, 0]);
            }
            finally
            {
                // Restored in finally so later tests never run under the altered culture, even if
                // an assert above throws.
                CultureInfo.CurrentCulture = culture;
            }
            File.Delete(file);
        }

        [Fact]
        public void BandMatricesWiderThanTallHoldTheirLastColumns()
        {
            // Band matrices much wider than tall: all 40 columns of row 0 are set, then read back
            // from clones to check the last columns survive copying.
            Matrix real = new Matrix(2, 40, 0, 39);
            ComplexMatrix complex = new ComplexMatrix(2, 40, 0, 39);
            for (int j = 0; j < 40; j++)
            {
                real[0, j] = j + 1;
                complex[0, j] = new Complex(1, j);
            }
            Matrix realClone = real.Clone();
            ComplexMatrix complexClone = complex.Clone();
            for (int j = 0; j < 40; j++)
            {
                Assert.Equal(j + 1, realClone[0, j]);
                Assert.True(new Complex(1, j) == complexClone[0, j]);
            }

            // A non-square 4x5 tridiagonal, whose far-corner element [3,4] must survive cloning.
            Matrix tridiagonal = new Matrix(4, 5, 3);
            ComplexMatrix complexTridiagonal = new ComplexMatrix(4, 5, 3);
            tridiagonal[3, 4] = 7;
            complexTridiagonal[3, 4] = new Complex(7, 1);
            Assert.Equal(7, tridiagonal.Clone()[3, 4]);
            Assert.True(new Complex(7, 1) == complexTridiagonal.Clone()[3, 4]);
        }

        [Fact]
        public void DisposingTwiceFreesOnce()
        {
            // One matrix of each of the six real and six complex kinds. The test passes only if
            // calling Dispose a second time on each does not throw.
            Matrix[] real = { new Matrix(2, 2), new Matrix(3, 3, 3), new Matrix(3, 3, 1, 1), new Matrix(3, 3, MatrixType.DoubleSymmetric), new Matrix(3, 3, MatrixType.DoubleSymmetricTridiagonal), new Matrix(3, 3, MatrixType.DoubleSymmetricBand, 1, 1) };
            ComplexMatrix[] complex = { new ComplexMatrix(2, 2), new ComplexMatrix(3, 3, 3), new ComplexMatrix(3, 3, 1, 1), new ComplexMatrix(3, 3, MatrixType.ComplexHermitian), new ComplexMatrix(3, 3, MatrixType.ComplexHermitianTridiagonal), new ComplexMatrix(3, 3, MatrixType.ComplexHermitianBand, 1, 1) };
            for (int k = 0; k < 6; k++)
            {
                real[k].Dispose();
                real[k].Dispose();
                complex[k].Dispose();
                complex[k].Dispose();
            }
        }

        [Fact]
        public void Inverse()
        {
            Matrix general = Make(new double[,] { { 4, 7 }, { 2, 6 } });
            // Inv works in place. For determinant 4*6-7*2 = 10, the inverse is {{6,-7},{-2,4}}/10,
            // which is checked to 12 decimal places. Afterwards IsFactorized is false.
            general.Inv();
            Assert.False(general.IsFactorized);
            Assert.Equal(0.6, general[0, 0], 12);
            Assert.Equal(-0.7, general[0, 1], 12);
            Assert.Equal(-0.2, general[1, 0], 12);
            Assert.Equal(0.4, general[1, 1], 12);

            // Only [0,1] is set, yet [1,0] is read back through symmetry. {{2,1},{1,2}} has
            // determinant 3, so its inverse is {{2,-1},{-1,2}}/3.
            Matrix positiveDefinite = new Matrix(2, 2, MatrixType.DoubleSymmetric);
            positiveDefinite[0, 0] = 2;
            positiveDefinite[0, 1] = 1;
            positiveDefinite[1, 1] = 2;
            positiveDefinite.Inv();
            Assert.Equal(2.0 / 3, positiveDefinite[0, 0], 12);
            Assert.Equal(-1.0 / 3, positiveDefinite[1, 0], 12);

            // {{1,2},{2,1}} has determinant -3, giving -1/3 on the diagonal and 2/3 off it. This
            // shows symmetric inversion also succeeds when the matrix is not positive definite.
            Matrix indefinite = new Matrix(2, 2, MatrixType.DoubleSymmetric);
            indefinite[0, 0] = 1;
            indefinite[0, 1] = 2;
            indefinite[1, 1] = 1;
            indefinite.Inv();
            Assert.Equal(-1.0 / 3, indefinite[0, 0], 12);
            Assert.Equal(2.0 / 3, indefinite[0, 1], 12);
            Assert.Equal(-1.0 / 3, indefinite[1, 1], 12);

            Matrix singular = Make(new double[,] { { 1, 2 }, { 2, 4 } });
            // The determinant 1*4-2*2 is zero, so inversion throws.
            Assert.Throws<LatoolException>(() => singular.Inv());
            foreach (Matrix banded in new Matrix[] { new Matrix(3, 3, 3), new Matrix(3, 3, 1, 1), new Matrix(3, 3, MatrixType.DoubleSymmetricTridiagonal), new Matrix(3, 3, MatrixType.DoubleSymmetricBand, 1, 1) })
            {
                for (int i = 0; i < 3; i++)
                {
                    banded[i, i] = 2;
                }
                // With 2 on the diagonal these banded kinds are nonsingular, yet Inv still throws
                // with a message saying it is not supported.
                Assert.Contains("not supported", Assert.Throws<LatoolException>(() => banded.Inv()).Message);
            }
        }
    }
}
