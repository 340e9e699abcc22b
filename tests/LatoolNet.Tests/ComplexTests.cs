/*
 * Checks Complex arithmetic with complex and real operands on both sides, Pow, exact equality, and
 * text output. Each expected value is worked by hand, and == must match it exactly.
 */
using Xunit;

namespace LatoolNet.Tests
{
    public class ComplexTests
    {
        [Fact]
        public void ArithmeticPowerEqualityAndText()
        {
            Complex a = new Complex(1, 2);
            Complex b = new Complex(3, -1);

            Assert.True(a + b == new Complex(4, 1));
            Assert.True(a - b == new Complex(-2, 3));
            // (1+2i)(3-i) = 3 - i + 6i + 2 = 5+5i. For the quotient, (1+2i)(3+i)/10 = (1+7i)/10.
            Assert.True(a * b == new Complex(5, 5));
            Assert.True(a / b == new Complex(0.1, 0.7));
            Assert.True(a + 2 == new Complex(3, 2));
            Assert.True(2 + a == new Complex(3, 2));
            Assert.True(a - 2 == new Complex(-1, 2));
            Assert.True(2 - a == new Complex(1, -2));
            Assert.True(a * 2 == new Complex(2, 4));
            Assert.True(2 * a == new Complex(2, 4));
            Assert.True(a / 2 == new Complex(0.5, 1));
            // 2/(3-i) = 2(3+i)/10 = 0.6+0.2i.
            Assert.True(2 / b == new Complex(0.6, 0.2));
            Assert.False(a == b);

            Complex square = Complex.Pow(new Complex(0, 1), 2.0);
            Assert.Equal(-1, square.Real, 12);
            Assert.Equal(0, square.Imag, 12);
            Complex eight = Complex.Pow(2.0, new Complex(3, 0));
            Assert.Equal(8, eight.Real, 12);
            Assert.Equal(0, eight.Imag, 12);

            Assert.Equal("(1.0000,2.0000)", a.ToString());
            Assert.Equal("(3.0,-1.0)", b.ToString(1));
            // The arguments are the opening text, the separator, the closing text and the number
            // of digits.
            Assert.Equal("<1;2>", a.ToString("<", ";", ">", 0));
        }
    }
}
