/*
 * Provides a complex number value type with arithmetic and formatting, an exception type, and five
 * matrix classes that keep their elements in native memory in the layouts LAPACK routines expect:
 * dense column-major, general tridiagonal diagonals, general band, packed upper symmetric and
 * symmetric tridiagonal. Each matrix is filled through its indexer, which clears the factorized
 * flag on each stored write. Factorize then overwrites the storage in place with factors and
 * pivots, and Solve reads them to overwrite a DoubleGeneralMatrix of right-hand sides with the
 * solution. SolveWithSimpleDriver does both steps in one call, and Invert needs prior factors or
 * throws for the tridiagonal and band types. Clone deep-copies the native buffers, and Dispose
 * releases them.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace LatoolNet
{
	public partial struct Complex
	{
		private double m_real;

		private double m_imag;

		public double Real
		{
			get
			{
				return this.m_real;
			}
			set
			{
				this.m_real = value;
			}
		}

		public double Imag
		{
			get
			{
				return this.m_imag;
			}
			set
			{
				this.m_imag = value;
			}
		}

		public Complex(double real, double imag)
		{
			this.m_real = real;
			this.m_imag = imag;
		}

		/// <summary>
		/// Compares both parts with exact IEEE equality, so 0.0 and -0.0 match, while a NaN in
		/// either part makes the result false; the non-short-circuit &amp; evaluates both
		/// comparisons.
		/// </summary>
		[SpecialName]
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool op_Equality(Complex lhs, Complex rhs)
		{
			return lhs.m_real == rhs.m_real & lhs.m_imag == rhs.m_imag;
		}

		public static Complex operator +(Complex lhs, Complex rhs)
		{
			return new Complex(lhs.m_real + rhs.m_real, lhs.m_imag + rhs.m_imag);
		}

		public static Complex operator -(Complex lhs, Complex rhs)
		{
			return new Complex(lhs.m_real - rhs.m_real, lhs.m_imag - rhs.m_imag);
		}

		/// <summary>
		/// Expands (a+bi)(c+di) to (ac−bd) + (ad+bc)i; for example, (1+2i)(3+4i) gives 3−8 = −5 and
		/// 4+6 = 10, so the result is −5+10i.
		/// </summary>
		public static Complex operator *(Complex lhs, Complex rhs)
		{
			return new Complex(lhs.m_real * rhs.m_real - lhs.m_imag * rhs.m_imag, lhs.m_real * rhs.m_imag + lhs.m_imag * rhs.m_real);
		}

		/// <summary>
		/// Multiplies the numerator by the conjugate of rhs and divides by |rhs|², held in norm.
		/// For (1+2i)/(3+4i), norm is 25, the real part is (3+8)/25 = 0.44 and the imaginary part
		/// is (6−4)/25 = 0.08. A zero divisor makes norm 0, so the parts follow IEEE division and
		/// come out infinite or NaN instead of throwing.
		/// </summary>
		public static Complex operator /(Complex lhs, Complex rhs)
		{
			double norm = rhs.m_real * rhs.m_real + rhs.m_imag * rhs.m_imag;
			return new Complex((lhs.m_real * rhs.m_real + lhs.m_imag * rhs.m_imag) / norm, (lhs.m_imag * rhs.m_real - lhs.m_real * rhs.m_imag) / norm);
		}

		/// <summary>
		/// Converts both operands to System.Numerics.Complex, lets that library compute the power,
		/// and copies the real and imaginary parts back.
		/// </summary>
		public static Complex Pow(Complex @base, Complex power)
		{
			System.Numerics.Complex result = System.Numerics.Complex.Pow(new System.Numerics.Complex(@base.m_real, @base.m_imag), new System.Numerics.Complex(power.m_real, power.m_imag));
			return new Complex(result.Real, result.Imaginary);
		}

		public static Complex Conj(Complex c)
		{
			return new Complex(c.m_real, -c.m_imag);
		}

		/// <summary>
		/// The mixed-type operators below promote the double to a Complex with zero imaginary part
		/// and reuse the complex operator, so the same formulas and the same zero-divisor behaviour
		/// apply. Both fields are assigned so that the local struct is definitely assigned before
		/// use.
		/// </summary>
		public static Complex operator *(Complex lhs, double d)
		{
			Complex complex;
			complex.m_real = d;
			complex.m_imag = 0;
			return lhs * complex;
		}

		public static Complex operator *(double d, Complex rhs)
		{
			Complex complex;
			complex.m_real = d;
			complex.m_imag = 0;
			return complex * rhs;
		}

		/// <summary>
		/// Goes through complex division with norm = d²; for (4+2i)/2, norm is 4, giving 8/4 +
		/// (4/4)i = 2+i.
		/// </summary>
		public static Complex operator /(Complex lhs, double d)
		{
			Complex complex;
			complex.m_real = d;
			complex.m_imag = 0;
			return lhs / complex;
		}

		public static Complex operator /(double d, Complex rhs)
		{
			Complex complex;
			complex.m_real = d;
			complex.m_imag = 0;
			return complex / rhs;
		}

		public static Complex operator +(Complex lhs, double d)
		{
			Complex complex;
			complex.m_real = d;
			complex.m_imag = 0;
			return lhs + complex;
		}

		public static Complex operator +(double d, Complex rhs)
		{
			Complex complex;
			complex.m_real = d;
			complex.m_imag = 0;
			return complex + rhs;
		}

		public static Complex operator -(Complex lhs, double d)
		{
			Complex complex;
			complex.m_real = d;
			complex.m_imag = 0;
			return lhs - complex;
		}

		public static Complex operator -(double d, Complex rhs)
		{
			Complex complex;
			complex.m_real = d;
			complex.m_imag = 0;
			return complex - rhs;
		}

		/// <summary>
		/// Both of these Pow overloads wrap the double argument as a Complex with zero imaginary
		/// part and defer to the complex–complex Pow.
		/// </summary>
		public static Complex Pow(double @base, Complex power)
		{
			Complex complex;
			complex.m_real = @base;
			complex.m_imag = 0;
			return Complex.Pow(complex, power);
		}

		public static Complex Pow(Complex @base, double power)
		{
			Complex complex;
			complex.m_real = power;
			complex.m_imag = 0;
			return Complex.Pow(@base, complex);
		}

		public string ToString(string beginStr, string separator, string endStr, int numDigit)
		{
			// Builds a format such as {0:f4} from numDigit, so each part is written in fixed-point
			// with exactly numDigit decimals using the current culture. With real 1.5, imaginary
			// −2 and numDigit 4, the default delimiters give (1.5000,-2.0000) where the culture
			// uses a period as decimal mark.
			string str = string.Format("{0:f" + numDigit + "}", this.m_real);
			return beginStr + str + separator + string.Format("{0:f" + numDigit + "}", this.m_imag) + endStr;
		}

		public string ToString(int numDigit)
		{
			return this.ToString("(", ",", ")", numDigit);
		}

		/// <summary>
		/// Defaults to four decimals inside parentheses, with a comma between the parts.
		/// </summary>
		public override string ToString()
		{
			return this.ToString("(", ",", ")", 4);
		}
	}
}

namespace LatoolNet
{
	/// <summary>
	/// Thrown by the matrix classes below for a non-square symmetric size, a non-zero element
	/// outside the stored pattern, and unsupported inversion; it only forwards the message to
	/// ApplicationException.
	/// </summary>
	public class LatoolException : ApplicationException
	{
		public LatoolException(string message) : base(message)
		{
		}
	}
}

namespace LatoolNet
{
	internal partial class DoubleGeneralMatrix : IDoubleMatrix, IDisposable
	{
		/// <summary>
		/// Dense storage in column-major order, rownum * colnum doubles; it is internal so the
		/// other matrix classes can pass a right-hand-side matrix's buffer straight to LAPACK.
		/// </summary>
		internal unsafe double* dat;

		/// <summary>
		/// Row pivot indices written by dgetrf or dgesv and read by dgetrs and dgetri; they are
		/// meaningful only while the matching factors are in dat.
		/// </summary>
		private unsafe int* ipiv;

		private int m_rownum;

		private int m_colnum;

		private bool m_isFactorized;

		public virtual int ColNum
		{
			get
			{
				return this.m_colnum;
			}
		}

		public virtual bool IsFactorized
		{
			get
			{
				return this.m_isFactorized;
			}
		}

		public virtual MatrixType Type
		{
			get
			{
				return MatrixType.DoubleGeneral;
			}
		}

		/// <summary>
		/// Element (i, j) lives at rownum * j + i, so in a 3×2 matrix (2, 1) is at 3 + 2 = 5. The
		/// caller must keep i below RowNum and j below ColNum. After Factorize the buffer holds the
		/// LU factors, so reads return factor entries rather than the original values.
		/// </summary>
		public virtual unsafe double this[int i, int j]
		{
			get
			{
				return this.dat[this.m_rownum * j + i];
			}
			set
			{
				this.dat[this.m_rownum * j + i] = value;
				// Any write means dat no longer holds a valid factorization.
				this.m_isFactorized = false;
			}
		}

		public virtual int RowNum
		{
			get
			{
				return this.m_rownum;
			}
		}

		public unsafe DoubleGeneralMatrix(int rownum, int colnum)
		{
			this.m_rownum = rownum;
			this.m_colnum = colnum;
			// Each allocation converts the element count to bytes by shifting (×8 for doubles, ×4
			// for ints); counts too large for the shift to fit in 32 bits request uint.MaxValue
			// instead of a wrapped size.
			uint count = (uint)(rownum * colnum);
			this.dat = (double*)NativeHeap.Allocate(count <= 0x1fffffffu ? count << 3 : uint.MaxValue);
			// New storage is zero-filled, so unset elements read as 0.
			for (int k = 0; k < (int)count; k++)
			{
				this.dat[k] = 0;
			}
			this.ipiv = (int*)NativeHeap.Allocate((uint)rownum <= 0x3fffffffu ? (uint)rownum << 2 : uint.MaxValue);
			this.m_isFactorized = false;
		}

		/// <summary>
		/// Copies element values, pivots and the factorized flag, so the clone can Solve
		/// independently of the original.
		/// </summary>
		private unsafe DoubleGeneralMatrix(DoubleGeneralMatrix orig)
		{
			this.m_rownum = orig.m_rownum;
			this.m_colnum = orig.m_colnum;
			uint count = (uint)(this.m_colnum * this.m_rownum);
			this.dat = (double*)NativeHeap.Allocate(count <= 0x1fffffffu ? count << 3 : uint.MaxValue);
			for (int k = 0; k < this.m_colnum * this.m_rownum; k++)
			{
				this.dat[k] = orig.dat[k];
			}
			this.ipiv = (int*)NativeHeap.Allocate((uint)this.m_rownum <= 0x3fffffffu ? (uint)this.m_rownum << 2 : uint.MaxValue);
			for (int k = 0; k < this.m_rownum; k++)
			{
				this.ipiv[k] = orig.ipiv[k];
			}
			this.m_isFactorized = orig.m_isFactorized;
		}

		private unsafe void FreeBuffers()
		{
			NativeHeap.Free(this.dat);
			NativeHeap.Free(this.ipiv);
		}

		/// <summary>
		/// Returns an independent copy with its own native buffers, which the caller must dispose
		/// separately.
		/// </summary>
		public virtual IDoubleMatrix Clone()
		{
			return new DoubleGeneralMatrix(this);
		}

		public virtual unsafe void Factorize()
		{
			// dgetrf overwrites dat in place with L and U (L's unit diagonal is not stored) and
			// fills ipiv; the original element values are lost.
			Lapack.Check(Lapack.LAPACKE_dgetrf(Lapack.ColMajor, this.m_rownum, this.m_colnum, this.dat, this.m_rownum, this.ipiv), Lapack.Singular);
			this.m_isFactorized = true;
		}

		public virtual unsafe void Solve(IMatrix b)
		{
			// Assumes dat and ipiv hold dgetrf factors; IsFactorized is not checked. b must be a
			// DoubleGeneralMatrix whose columns are the right-hand sides, otherwise the cast
			// throws InvalidCastException. The solution overwrites b in place, with b's row count
			// used as its leading dimension.
			DoubleGeneralMatrix x = (DoubleGeneralMatrix)b;
			Lapack.Check(Lapack.LAPACKE_dgetrs(Lapack.ColMajor, Lapack.NoTrans, this.m_rownum, x.m_colnum, this.dat, this.m_rownum, this.ipiv, x.dat, x.m_rownum), Lapack.Singular);
		}

		public virtual unsafe void SolveWithSimpleDriver(IMatrix b)
		{
			DoubleGeneralMatrix x = (DoubleGeneralMatrix)b;
			// dgesv factorizes and solves in one call, leaving the LU factors in dat and the
			// solution in b, so a later Solve can reuse the factors for new right-hand sides.
			Lapack.Check(Lapack.LAPACKE_dgesv(Lapack.ColMajor, this.m_rownum, x.m_colnum, this.dat, this.m_rownum, this.ipiv, x.dat, x.m_rownum), Lapack.Singular);
			this.m_isFactorized = true;
		}

		public virtual unsafe void Invert()
		{
			// dgetri builds the inverse from the LU factors and pivots, so Factorize or
			// SolveWithSimpleDriver must run first; the flag is cleared because dat then holds the
			// inverse rather than factors.
			Lapack.Check(Lapack.LAPACKE_dgetri(Lapack.ColMajor, this.m_rownum, this.dat, this.m_rownum, this.ipiv), Lapack.Singular);
			this.m_isFactorized = false;
		}

		/// <summary>
		/// Least squares solution of op(A) x = b by QR (dgels); b receives x in its first rows.
		/// </summary>
		public virtual unsafe void SolveLeastSquare(byte trans, IDoubleMatrix b)
		{
			DoubleGeneralMatrix x = (DoubleGeneralMatrix)b;
			// dgels overwrites dat with its QR or LQ factors, which the pivot-based routines
			// cannot use, hence the cleared flag. b needs at least max(rownum, colnum) rows, to
			// hold both the input and the solution.
			Lapack.Check(Lapack.LAPACKE_dgels(Lapack.ColMajor, trans, this.m_rownum, this.m_colnum, x.m_colnum, this.dat, this.m_rownum, x.dat, x.m_rownum), "The matrix does not have full rank.");
			this.m_isFactorized = false;
		}

		protected virtual unsafe void Dispose(bool disposing)
		{
			// Only a call through Dispose frees the buffers and nulls the pointers; with disposing
			// false nothing is released.
			if (disposing)
			{
				NativeHeap.Free(this.dat);
				this.dat = null;
				NativeHeap.Free(this.ipiv);
				this.ipiv = null;
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}

namespace LatoolNet
{
	internal partial class DoubleGeneralTridiagonalMatrix : IDoubleMatrix, IDisposable
	{
		/// <summary>
		/// Main diagonal, rownum entries.
		/// </summary>
		private unsafe double* d;

		/// <summary>
		/// Subdiagonal: element (j+1, j) is stored at dl[j], rownum − 1 entries.
		/// </summary>
		private unsafe double* dl;

		/// <summary>
		/// Superdiagonal: element (i, i+1) is stored at du[i]; it is allocated with rownum entries,
		/// and the last one is kept zeroed.
		/// </summary>
		private unsafe double* du;

		/// <summary>
		/// Second superdiagonal, which dgttrf fills when row interchanges occur; it holds
		/// meaningful values only after Factorize.
		/// </summary>
		private unsafe double* du2;

		/// <summary>
		/// Pivot rows from dgttrf, read by dgttrs.
		/// </summary>
		private unsafe int* ipiv;

		private int m_rownum;

		private int m_colnum;

		private bool m_isFactorized;

		public virtual int ColNum
		{
			get
			{
				return this.m_colnum;
			}
		}

		public virtual bool IsFactorized
		{
			get
			{
				return this.m_isFactorized;
			}
		}

		public virtual MatrixType Type
		{
			get
			{
				return MatrixType.DoubleGeneralTridiagonal;
			}
		}

		public virtual unsafe double this[int i, int j]
		{
			get
			{
				// Maps (i, j) onto the three diagonals by the distance |i − j|: distance 0 reads
				// d[i], j = i + 1 reads du[i], i = j + 1 reads dl[j], and anything farther reads
				// 0. In a 4×4 matrix, (2, 1) reads dl[1] and (1, 2) reads du[1].
				int offset = i - j;
				int distance = (offset >= 0 ? offset : j - i);
				double value = 0;
				if (distance <= 1)
				{
					if (i == j)
					{
						value = this.d[i];
					}
					else if (j - i == 1)
					{
						value = this.du[i];
					}
					else if (offset == 1)
					{
						value = this.dl[j];
					}
				}
				return value;
			}
			set
			{
				// Writes outside the band are accepted only as zero, which is already the implied
				// value, so copying a full matrix element by element works as long as its off-band
				// entries are 0.
				int offset = i - j;
				if ((offset >= 0 ? offset : j - i) > 1)
				{
					if (value == 0)
					{
						return;
					}
					throw new LatoolException("The specified element doesn't fit to tridiagonal matrix.");
				}
				else if (i == j)
				{
					this.d[i] = value;
				}
				else if (j - i == 1)
				{
					this.du[i] = value;
				}
				else if (offset == 1)
				{
					this.dl[j] = value;
				}
				this.m_isFactorized = false;
			}
		}

		public virtual int RowNum
		{
			get
			{
				return this.m_rownum;
			}
		}

		public unsafe DoubleGeneralTridiagonalMatrix(int rownum, int colnum)
		{
			this.m_rownum = rownum;
			this.m_colnum = colnum;
			this.d = (double*)NativeHeap.Allocate((uint)rownum <= 0x1fffffffu ? (uint)rownum << 3 : uint.MaxValue);
			for (int k = 0; k < rownum; k++)
			{
				this.d[k] = 0;
			}
			// dl needs one fewer entry than the diagonal and du2 two fewer, matching the sizes
			// dgttrf works with.
			uint offCount = (uint)(rownum - 1);
			this.du = (double*)NativeHeap.Allocate((uint)rownum <= 0x1fffffffu ? (uint)rownum << 3 : uint.MaxValue);
			this.dl = (double*)NativeHeap.Allocate(offCount <= 0x1fffffffu ? offCount << 3 : uint.MaxValue);
			for (int k = 0; k < rownum - 1; k++)
			{
				this.du[k] = 0;
				this.dl[k] = 0;
			}
			// du's extra last entry is zeroed here because the loop stops one short.
			this.du[rownum - 1] = 0;
			uint du2Count = (uint)(rownum - 2);
			this.du2 = (double*)NativeHeap.Allocate(du2Count <= 0x1fffffffu ? du2Count << 3 : uint.MaxValue);
			this.ipiv = (int*)NativeHeap.Allocate((uint)rownum <= 0x3fffffffu ? (uint)rownum << 2 : uint.MaxValue);
			this.m_isFactorized = false;
		}

		/// <summary>
		/// Copies every diagonal, the second superdiagonal and the pivots, so a factorized matrix
		/// stays solvable in the copy.
		/// </summary>
		private unsafe DoubleGeneralTridiagonalMatrix(DoubleGeneralTridiagonalMatrix orig)
		{
			this.m_rownum = orig.m_rownum;
			this.m_colnum = orig.m_colnum;
			uint count = (uint)this.m_rownum;
			this.d = (double*)NativeHeap.Allocate(count <= 0x1fffffffu ? count << 3 : uint.MaxValue);
			for (int k = 0; k < this.m_rownum; k++)
			{
				this.d[k] = orig.d[k];
			}
			uint offCount = (uint)(this.m_rownum - 1);
			this.du = (double*)NativeHeap.Allocate(count <= 0x1fffffffu ? count << 3 : uint.MaxValue);
			this.dl = (double*)NativeHeap.Allocate(offCount <= 0x1fffffffu ? offCount << 3 : uint.MaxValue);
			for (int k = 0; k < this.m_rownum - 1; k++)
			{
				this.du[k] = orig.du[k];
				this.dl[k] = orig.dl[k];
			}
			this.du[this.m_rownum - 1] = orig.du[this.m_rownum - 1];
			uint du2Count = (uint)(this.m_rownum - 2);
			this.du2 = (double*)NativeHeap.Allocate(du2Count <= 0x1fffffffu ? du2Count << 3 : uint.MaxValue);
			for (int k = 0; k < this.m_rownum - 2; k++)
			{
				this.du2[k] = orig.du2[k];
			}
			this.ipiv = (int*)NativeHeap.Allocate(count <= 0x3fffffffu ? count << 2 : uint.MaxValue);
			for (int k = 0; k < this.m_rownum; k++)
			{
				this.ipiv[k] = orig.ipiv[k];
			}
			this.m_isFactorized = orig.m_isFactorized;
		}

		private unsafe void FreeBuffers()
		{
			NativeHeap.Free(this.d);
			this.d = null;
			NativeHeap.Free(this.du);
			this.du = null;
			NativeHeap.Free(this.dl);
			this.dl = null;
			NativeHeap.Free(this.du2);
			this.du2 = null;
			NativeHeap.Free(this.ipiv);
			this.ipiv = null;
		}

		public virtual IDoubleMatrix Clone()
		{
			return new DoubleGeneralTridiagonalMatrix(this);
		}

		public virtual unsafe void Factorize()
		{
			// dgttrf overwrites dl, d and du with the LU factors and fills du2 and ipiv, so the
			// indexer afterwards returns factor values.
			Lapack.Check(Lapack.LAPACKE_dgttrf(this.m_rownum, this.dl, this.d, this.du, this.du2, this.ipiv), Lapack.Singular);
			this.m_isFactorized = true;
		}

		public virtual unsafe void Solve(IMatrix b)
		{
			// Uses the factors and pivots left by Factorize; the right-hand sides must be a
			// DoubleGeneralMatrix, and they are overwritten with the solution.
			DoubleGeneralMatrix x = (DoubleGeneralMatrix)b;
			Lapack.Check(Lapack.LAPACKE_dgttrs(Lapack.ColMajor, Lapack.NoTrans, this.m_rownum, x.ColNum, this.dl, this.d, this.du, this.du2, this.ipiv, x.dat, x.RowNum), Lapack.Singular);
		}

		public virtual void SolveWithSimpleDriver(IMatrix b)
		{
			// Same effect as calling Factorize and then Solve; the order matters because Solve
			// reads the factors.
			this.Factorize();
			this.Solve(b);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.FreeBuffers();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		public virtual void Invert()
		{
			// Always throws and leaves the stored values unchanged.
			throw new LatoolException("Inversion of tridiagonal matrix is not supported by LAPACK.");
		}
	}
}

namespace LatoolNet
{
	internal partial class DoubleGeneralBandMatrix : IDoubleMatrix, IDisposable
	{
		private unsafe int* ipiv;

		/// <summary>
		/// Band storage with ldab rows per column in column-major order; the top kl rows are left
		/// free for the fill-in that dgbtrf's pivoting writes.
		/// </summary>
		private unsafe double* ab;

		private int m_rownum;

		private int m_colnum;

		/// <summary>
		/// Number of superdiagonals; m_kl below counts the subdiagonals.
		/// </summary>
		private int m_ku;

		private int m_kl;

		/// <summary>
		/// Leading dimension 2·kl + ku + 1: kl rows of fill space plus ku + kl + 1 rows for the
		/// band itself.
		/// </summary>
		private int m_ldab;

		private bool m_isFactorized;

		public virtual int ColNum
		{
			get
			{
				return this.m_colnum;
			}
		}

		public virtual bool IsFactorized
		{
			get
			{
				return this.m_isFactorized;
			}
		}

		public virtual MatrixType Type
		{
			get
			{
				return MatrixType.DoubleGeneralBand;
			}
		}

		public virtual unsafe double this[int i, int j]
		{
			get
			{
				// An element is in the band when i = j, 0 < j − i ≤ ku, or 0 < i − j ≤ kl; every
				// other element reads 0. An in-band (i, j) sits in row kl + ku + i − j of column
				// j, which the expression rewrites as (ldab − 1)·j + kl + ku + i. With kl = 1 and
				// ku = 2 (ldab 5), element (1, 2) is row 2 of column 2, at index 12.
				if (i != j && (j <= i || j - i > this.m_ku) && (i <= j || i - j > this.m_kl))
				{
					return 0;
				}
				return this.ab[(this.m_ldab - 1) * j + this.m_kl + this.m_ku + i];
			}
			set
			{
				// Out-of-band writes of zero are ignored; any other value throws, with the value
				// and position in the message.
				if (i != j && (j <= i || j - i > this.m_ku) && (i <= j || i - j > this.m_kl))
				{
					if (value == 0)
					{
						return;
					}
					throw new LatoolException("Value " + value.ToString() + "doesn't fit to (" + i.ToString() + ", " + j.ToString() + ")");
				}
				this.ab[(this.m_ldab - 1) * j + this.m_kl + this.m_ku + i] = value;
				this.m_isFactorized = false;
			}
		}

		public virtual int RowNum
		{
			get
			{
				return this.m_rownum;
			}
		}

		public unsafe DoubleGeneralBandMatrix(int rownum, int colnum, int subnum, int supernum)
		{
			this.m_rownum = rownum;
			this.m_colnum = colnum;
			this.m_ku = supernum;
			this.m_kl = subnum;
			// subnum becomes kl and supernum becomes ku; the whole band array, including the fill
			// rows, starts zeroed.
			this.m_ldab = subnum * 2 + supernum + 1;
			uint count = (uint)(this.m_ldab * colnum);
			this.ab = (double*)NativeHeap.Allocate(count <= 0x1fffffffu ? count << 3 : uint.MaxValue);
			for (int k = 0; k < this.m_ldab * this.m_colnum; k++)
			{
				this.ab[k] = 0;
			}
			this.ipiv = (int*)NativeHeap.Allocate((uint)this.m_rownum <= 0x3fffffffu ? (uint)this.m_rownum << 2 : uint.MaxValue);
			this.m_isFactorized = false;
		}

		/// <summary>
		/// Recomputes ldab from the copied band widths and copies the full array and the pivots, so
		/// factors and fill rows carry over.
		/// </summary>
		private unsafe DoubleGeneralBandMatrix(DoubleGeneralBandMatrix orig)
		{
			this.m_rownum = orig.RowNum;
			this.m_colnum = orig.ColNum;
			this.m_ku = orig.m_ku;
			this.m_kl = orig.m_kl;
			this.m_ldab = this.m_kl * 2 + this.m_ku + 1;
			uint count = (uint)(this.m_colnum * this.m_ldab);
			this.ab = (double*)NativeHeap.Allocate(count <= 0x1fffffffu ? count << 3 : uint.MaxValue);
			for (int k = 0; k < this.m_ldab * this.m_colnum; k++)
			{
				this.ab[k] = orig.ab[k];
			}
			this.ipiv = (int*)NativeHeap.Allocate((uint)this.m_rownum <= 0x3fffffffu ? (uint)this.m_rownum << 2 : uint.MaxValue);
			for (int k = 0; k < this.m_rownum; k++)
			{
				this.ipiv[k] = orig.ipiv[k];
			}
			this.m_isFactorized = orig.IsFactorized;
		}

		private unsafe void FreeBuffers()
		{
			NativeHeap.Free(this.ab);
			NativeHeap.Free(this.ipiv);
		}

		public virtual IDoubleMatrix Clone()
		{
			return new DoubleGeneralBandMatrix(this);
		}

		public virtual unsafe void Factorize()
		{
			// dgbtrf overwrites ab with the LU factors, using the fill rows for U's extra
			// superdiagonals, and sets ipiv.
			Lapack.Check(Lapack.LAPACKE_dgbtrf(Lapack.ColMajor, this.m_rownum, this.m_colnum, this.m_kl, this.m_ku, this.ab, this.m_ldab, this.ipiv), Lapack.Singular);
			this.m_isFactorized = true;
		}

		public virtual unsafe void Solve(IMatrix b)
		{
			// Needs the factors from Factorize; b's columns are the right-hand sides and receive
			// the solutions.
			DoubleGeneralMatrix x = (DoubleGeneralMatrix)b;
			Lapack.Check(Lapack.LAPACKE_dgbtrs(Lapack.ColMajor, Lapack.NoTrans, this.m_rownum, this.m_kl, this.m_ku, x.ColNum, this.ab, this.m_ldab, this.ipiv, x.dat, x.RowNum), Lapack.Singular);
		}

		public virtual unsafe void SolveWithSimpleDriver(IMatrix b)
		{
			DoubleGeneralMatrix x = (DoubleGeneralMatrix)b;
			// dgbsv factorizes and solves together, leaving the factors in ab and ipiv for later
			// Solve calls.
			Lapack.Check(Lapack.LAPACKE_dgbsv(Lapack.ColMajor, this.m_rownum, this.m_kl, this.m_ku, x.ColNum, this.ab, this.m_ldab, this.ipiv, x.dat, x.RowNum), Lapack.Singular);
			this.m_isFactorized = true;
		}

		protected virtual unsafe void Dispose(bool disposing)
		{
			if (disposing)
			{
				NativeHeap.Free(this.ab);
				this.ab = null;
				NativeHeap.Free(this.ipiv);
				this.ipiv = null;
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		public virtual void Invert()
		{
			throw new LatoolException("Inversion of banded matrix is not supported by LAPACK.");
		}
	}
}

namespace LatoolNet
{
	internal partial class DoubleSymmetricMatrix : IDoubleMatrix, IDisposable
	{
		/// <summary>
		/// Upper triangle in packed column-major form: column j contributes its j + 1 entries (0,
		/// j) through (j, j), n(n+1)/2 values in all.
		/// </summary>
		internal unsafe double* a;

		private unsafe int* ipiv;

		private int m_rownum;

		private int m_colnum;

		private bool m_isFactorized;

		/// <summary>
		/// Starts true and, once LAPACK rejects a Cholesky factorization, stays false for the life
		/// of the object; it selects which factorization, solve and inverse routines run.
		/// </summary>
		private bool m_isPositiveDefinite;

		public virtual int ColNum
		{
			get
			{
				return this.m_colnum;
			}
		}

		public virtual bool IsFactorized
		{
			get
			{
				return this.m_isFactorized;
			}
		}

		public virtual MatrixType Type
		{
			get
			{
				return MatrixType.DoubleSymmetric;
			}
		}

		public virtual unsafe double this[int i, int j]
		{
			get
			{
				// Swaps the indices so that i ≤ j, then finds (i, j) at j(j+1)/2 + i; for n = 3,
				// both (2, 1) and (1, 2) map to 3 + 1 = 4. Setting one element therefore also sets
				// its mirror.
				if (i > j)
				{
					int tmp = i;
					i = j;
					j = tmp;
				}
				return this.a[(j + 1) * j / 2 + i];
			}
			set
			{
				if (i > j)
				{
					int tmp = i;
					i = j;
					j = tmp;
				}
				this.a[(j + 1) * j / 2 + i] = value;
				this.m_isFactorized = false;
			}
		}

		public virtual int RowNum
		{
			get
			{
				return this.m_rownum;
			}
		}

		public unsafe DoubleSymmetricMatrix(int rownum, int colnum)
		{
			// Only square sizes are accepted; packed storage needs n(n+1)/2 values, which is 6 for
			// n = 3.
			if (rownum != colnum)
			{
				throw new LatoolException("Number of rows and columns must be equal for symmetric matrix.");
			}
			this.m_rownum = rownum;
			this.m_colnum = colnum;
			int count = (rownum + 1) * rownum / 2;
			this.a = (double*)NativeHeap.Allocate((uint)count <= 0x1fffffffu ? (uint)count << 3 : uint.MaxValue);
			for (int k = 0; k < count; k++)
			{
				this.a[k] = 0;
			}
			this.ipiv = (int*)NativeHeap.Allocate((uint)rownum <= 0x3fffffffu ? (uint)rownum << 2 : uint.MaxValue);
			this.m_isFactorized = false;
			this.m_isPositiveDefinite = true;
		}

		private unsafe DoubleSymmetricMatrix(DoubleSymmetricMatrix orig)
		{
			this.m_rownum = orig.m_rownum;
			this.m_colnum = orig.m_colnum;
			int count = (this.m_rownum + 1) * this.m_rownum / 2;
			this.a = (double*)NativeHeap.Allocate((uint)count <= 0x1fffffffu ? (uint)count << 3 : uint.MaxValue);
			for (int k = 0; k < count; k++)
			{
				this.a[k] = orig.a[k];
			}
			this.ipiv = (int*)NativeHeap.Allocate((uint)this.m_rownum <= 0x3fffffffu ? (uint)this.m_rownum << 2 : uint.MaxValue);
			for (int k = 0; k < this.m_rownum; k++)
			{
				this.ipiv[k] = orig.ipiv[k];
			}
			// Both flags are copied so that Solve and Invert on the clone pick the routine
			// matching the copied factors.
			this.m_isFactorized = orig.m_isFactorized;
			this.m_isPositiveDefinite = orig.m_isPositiveDefinite;
		}

		private unsafe void FreeBuffers()
		{
			NativeHeap.Free(this.a);
			NativeHeap.Free(this.ipiv);
		}

		public virtual IDoubleMatrix Clone()
		{
			return new DoubleSymmetricMatrix(this);
		}

		/// <summary>
		/// Runs the positive definite routine while the matrix is taken as positive definite;
		/// once LAPACK finds that it is not, restores the elements and runs the indefinite one.
		/// </summary>
		private unsafe void Factorize(Func<int> positiveDefinite, Func<int> indefinite)
		{
			int count = (this.m_rownum + 1) * this.m_rownum / 2;
			// The positive definite routine can leave a partly overwritten when it stops, so a
			// managed copy of the packed values is taken first, to restore them before the
			// fallback runs.
			double[] orig = new Span<double>(this.a, count).ToArray();
			// The short-circuit || skips the Cholesky attempt entirely once the flag is false. A
			// positive return from that attempt means a leading minor was not positive definite;
			// that case restores a, clears the flag and runs the indefinite routine, whose result
			// goes to Lapack.Check. A return of zero or below skips the fallback.
			if (!this.m_isPositiveDefinite || positiveDefinite() > 0)
			{
				orig.CopyTo(new Span<double>(this.a, count));
				this.m_isPositiveDefinite = false;
				Lapack.Check(indefinite(), Lapack.Singular);
			}
			this.m_isFactorized = true;
		}

		public virtual unsafe void Factorize()
		{
			// Tries Cholesky via dpptrf first and falls back to the Bunch–Kaufman LDLᵀ
			// factorization via dsptrf, both on the upper packed triangle.
			this.Factorize(() => Lapack.LAPACKE_dpptrf(Lapack.ColMajor, Lapack.Upper, this.m_rownum, this.a), () => Lapack.LAPACKE_dsptrf(Lapack.ColMajor, Lapack.Upper, this.m_rownum, this.a, this.ipiv));
		}

		public virtual unsafe void Solve(IMatrix b)
		{
			DoubleGeneralMatrix x = (DoubleGeneralMatrix)b;
			// Chooses dpptrs or dsptrs by the flag, which must match how a was last factorized;
			// ipiv is used only on the indefinite path.
			Lapack.Check(this.m_isPositiveDefinite ? Lapack.LAPACKE_dpptrs(Lapack.ColMajor, Lapack.Upper, this.m_rownum, x.ColNum, this.a, x.dat, x.RowNum) : Lapack.LAPACKE_dsptrs(Lapack.ColMajor, Lapack.Upper, this.m_rownum, x.ColNum, this.a, this.ipiv, x.dat, x.RowNum), Lapack.Singular);
		}

		public virtual unsafe void SolveWithSimpleDriver(IMatrix b)
		{
			DoubleGeneralMatrix x = (DoubleGeneralMatrix)b;
			// Uses the same fallback as Factorize, but with the combined drivers dppsv and dspsv,
			// so on success a holds the factors and b holds the solution.
			this.Factorize(() => Lapack.LAPACKE_dppsv(Lapack.ColMajor, Lapack.Upper, this.m_rownum, x.ColNum, this.a, x.dat, x.RowNum), () => Lapack.LAPACKE_dspsv(Lapack.ColMajor, Lapack.Upper, this.m_rownum, x.ColNum, this.a, this.ipiv, x.dat, x.RowNum));
		}

		public virtual unsafe void Invert()
		{
			// Inverts from the current factors with the routine matching the flag, leaving the
			// packed inverse in a; the factorized flag is then cleared.
			Lapack.Check(this.m_isPositiveDefinite ? Lapack.LAPACKE_dpptri(Lapack.ColMajor, Lapack.Upper, this.m_rownum, this.a) : Lapack.LAPACKE_dsptri(Lapack.ColMajor, Lapack.Upper, this.m_rownum, this.a, this.ipiv), Lapack.Singular);
			this.m_isFactorized = false;
		}

		protected virtual unsafe void Dispose(bool disposing)
		{
			if (disposing)
			{
				NativeHeap.Free(this.a);
				this.a = null;
				NativeHeap.Free(this.ipiv);
				this.ipiv = null;
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}

namespace LatoolNet
{
	internal partial class DoubleSymmetricTridiagonalMatrix : IDoubleMatrix, IDisposable
	{
		private unsafe double* d;

		/// <summary>
		/// Off-diagonal shared by (k, k+1) and (k+1, k), stored at e[k]; rownum − 1 entries.
		/// </summary>
		private unsafe double* e;

		private unsafe int* ipiv;

		private int m_rownum;

		private int m_colnum;

		private bool m_isFactorized;

		private bool m_isPositiveDefinite;

		public virtual int ColNum
		{
			get
			{
				return this.m_colnum;
			}
		}

		public virtual bool IsFactorized
		{
			get
			{
				return this.m_isFactorized;
			}
		}

		public virtual MatrixType Type
		{
			get
			{
				return MatrixType.DoubleSymmetricTridiagonal;
			}
		}

		public virtual unsafe double this[int i, int j]
		{
			get
			{
				// The diagonal reads d[i], and adjacent positions read e at the smaller index, so
				// (3, 2) and (2, 3) both read e[2]; all other positions read 0.
				if (i == j)
				{
					return this.d[i];
				}
				if (i != j + 1 && j != i + 1)
				{
					return 0;
				}
				return this.e[(i > j ? j : i)];
			}
			set
			{
				// A write to either neighbour changes the shared e entry, so the matrix stays
				// symmetric; writes outside the pattern must be zero.
				if (i != j)
				{
					if (i != j + 1 && j != i + 1)
					{
						if (value == 0)
						{
							return;
						}
						throw new LatoolException("The specified element doesn't fit to tridiagonal matrix.");
					}
					this.e[(i > j ? j : i)] = value;
				}
				else
				{
					this.d[i] = value;
				}
				this.m_isFactorized = false;
			}
		}

		public virtual int RowNum
		{
			get
			{
				return this.m_rownum;
			}
		}

		public unsafe DoubleSymmetricTridiagonalMatrix(int rownum, int colnum)
		{
			if (rownum != colnum)
			{
				throw new LatoolException("Number of rows and columns must be equal for symmetric matrix.");
			}
			this.m_rownum = rownum;
			this.m_colnum = colnum;
			this.d = (double*)NativeHeap.Allocate((uint)rownum <= 0x1fffffffu ? (uint)rownum << 3 : uint.MaxValue);
			uint offCount = (uint)(rownum - 1);
			this.e = (double*)NativeHeap.Allocate(offCount <= 0x1fffffffu ? offCount << 3 : uint.MaxValue);
			for (int k = 0; k < rownum; k++)
			{
				this.d[k] = 0;
			}
			for (int k = 0; k < rownum - 1; k++)
			{
				this.e[k] = 0;
			}
			this.ipiv = (int*)NativeHeap.Allocate((uint)rownum <= 0x3fffffffu ? (uint)rownum << 2 : uint.MaxValue);
			this.m_isFactorized = false;
		}

		/// <summary>
		/// Copies d, e, the pivots and the factorized flag into new buffers, so the copy can be
		/// solved independently.
		/// </summary>
		private unsafe DoubleSymmetricTridiagonalMatrix(DoubleSymmetricTridiagonalMatrix orig)
		{
			this.m_rownum = orig.m_rownum;
			this.m_colnum = orig.m_colnum;
			this.d = (double*)NativeHeap.Allocate((uint)this.m_rownum <= 0x1fffffffu ? (uint)this.m_rownum << 3 : uint.MaxValue);
			uint offCount = (uint)(orig.m_rownum - 1);
			this.e = (double*)NativeHeap.Allocate(offCount <= 0x1fffffffu ? offCount << 3 : uint.MaxValue);
			for (int k = 0; k < orig.m_rownum; k++)
			{
				this.d[k] = orig.d[k];
			}
			for (int k = 0; k < orig.m_rownum - 1; k++)
			{
				this.e[k] = orig.e[k];
			}
			this.ipiv = (int*)NativeHeap.Allocate((uint)this.m_rownum <= 0x3fffffffu ? (uint)this.m_rownum << 2 : uint.MaxValue);
			for (int k = 0; k < this.m_rownum; k++)
			{
				this.ipiv[k] = orig.ipiv[k];
			}
			this.m_isFactorized = orig.m_isFactorized;
		}

		private unsafe void FreeBuffers()
		{
			NativeHeap.Free(this.d);
			NativeHeap.Free(this.e);
			NativeHeap.Free(this.ipiv);
		}

		public virtual IDoubleMatrix Clone()
		{
			return new DoubleSymmetricTridiagonalMatrix(this);
		}

		public virtual unsafe void Factorize()
		{
			// dpttrf computes the L·D·Lᵀ factorization of a positive definite tridiagonal matrix,
			// overwriting d with D and e with L's subdiagonal.
			Lapack.Check(Lapack.LAPACKE_dpttrf(this.m_rownum, this.d, this.e), Lapack.NotPositiveDefinite);
			this.m_isFactorized = true;
		}

		public virtual unsafe void Solve(IMatrix b)
		{
			DoubleGeneralMatrix x = (DoubleGeneralMatrix)b;
			// Needs the factors from Factorize; the right-hand sides in b are replaced by the
			// solutions.
			Lapack.Check(Lapack.LAPACKE_dpttrs(Lapack.ColMajor, this.m_rownum, x.ColNum, this.d, this.e, x.dat, x.RowNum), Lapack.NotPositiveDefinite);
		}

		public virtual unsafe void SolveWithSimpleDriver(IMatrix b)
		{
			DoubleGeneralMatrix x = (DoubleGeneralMatrix)b;
			// dptsv factorizes and solves in one call, leaving the factors in d and e.
			Lapack.Check(Lapack.LAPACKE_dptsv(Lapack.ColMajor, this.m_rownum, x.ColNum, this.d, this.e, x.dat, x.RowNum), Lapack.NotPositiveDefinite);
			this.m_isFactorized = true;
		}

		protected virtual unsafe void Dispose(bool disposing)
		{
			if (disposing)
			{
				NativeHeap.Free(this.d);
				this.d = null;
				NativeHeap.Free(this.e);
				this.e = null;
				NativeHeap.Free(this.ipiv);
				this.ipiv = null;
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		public virtual void Invert()
		{
			throw new LatoolException("Inversion of tridiagonal matrix is not supported by LAPACK.");
		}
	}
}
