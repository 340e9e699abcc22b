/*
 * Holds a complex Hermitian band matrix as its upper band only, in unmanaged memory with LAPACK
 * column-major band layout of ku+1 rows per column. The indexer folds lower-triangle accesses onto
 * the stored upper entries by swapping the indices and conjugating, so each off-diagonal pair
 * shares one slot. Factorize runs the banded Cholesky routine zpbtrf in place, Solve applies
 * zpbtrs to those factors, and SolveWithSimpleDriver does both through zpbsv; these routines work
 * on positive definite matrices. A write to an in-band element clears the factorized flag.
 */
using System;
using System.Runtime.InteropServices;

namespace LatoolNet
{
	/// <remarks>
	/// ComplexHermitianBandMatrix クラスは、複素エルミート型バンド行列を表します。
	/// </remarks>
    internal partial class ComplexHermitianBandMatrix : IComplexMatrix, IDisposable
    {
        int m_ku; // m_ku>=0 m_accessor[i,j]!=0 if i<=j+m_ku
        int m_kl; // m_kl>=0 m_accessor[i,j]!=0 if j<=i+m_kl

        // When the Factorization is used
        // on entry,
        // ap is (ku+1) * rownum size of hermitian band matrix complex
        // on return
        // ap is (kl+ku+1) * rownum size of hermitian band matrix complex
        unsafe doublecomplex* ap;
        int[] ipiv = null;


        int m_rownum; // the number of rows(not required for tridiagonal)
        int m_colnum;

        bool m_isFactorized  = false;

        /// \if ja_JP
        /// <summary>
        /// ComplexHermitianBandMatrix クラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="rownum">行数</param>
        /// <param name="colnum">列数</param>
        /// <param name="subnum">劣対角(subdiagonal)の本数</param>
        /// <param name="supernum">優対角(superdiagonal)の本数</param>
        /// \endif
        public unsafe ComplexHermitianBandMatrix(int rownum, int colnum, int subnum, int supernum)
        {
            // Only square matrices with equal sub- and super-diagonal counts are accepted; after
            // this check the band width comes entirely from supernum.
            if (rownum != colnum || subnum != supernum)
            {
                throw new LatoolException("Number of rows and columns must be equal for symmetric matrix.");
            }

            m_rownum = rownum;
            m_colnum = colnum;
            m_ku = supernum;
            m_kl = subnum;

            // Upper band storage of ku+1 rows per column; e.g. rownum=4, ku=1 gives 8 slots, and
            // the slot above the top of column 0 is never addressed.
            int sizeOfAP =  (supernum + 1) * rownum;
            long apSize = (long)sizeOfAP * sizeof(doublecomplex);

            if (apSize > uint.MaxValue)
                ap = (doublecomplex*)Marshal.AllocHGlobal(-1);
            else
            {
                uint intApSize = (uint)apSize;
                ap = (doublecomplex*)Marshal.AllocHGlobal((int)intApSize);
            }


            // AllocHGlobal leaves memory uncleared, so every slot is zeroed and unset band
            // entries, as well as the unreachable corner slots, read as zero.
            for (uint i = 0; i < sizeOfAP; ++i)
            {
                ap[i] = new doublecomplex(0.0);
            }

            //Banking for the solver
            ipiv = new int[rownum];

            m_isFactorized = false;
        }

        /// <summary>
        /// Deep copy: a new native block of (ku+1)*rownum slots, plus the pivots and the factorized
        /// flag.
        /// </summary>
        unsafe ComplexHermitianBandMatrix(ComplexHermitianBandMatrix orig)
        {
            m_rownum = orig.m_rownum;
            m_colnum = orig.m_colnum;
            m_ku = orig.m_ku;
            m_kl = orig.m_kl;
            int sizeOfAP = (m_ku + 1) * m_rownum;
            ap = (doublecomplex*)Marshal.AllocHGlobal(sizeOfAP * sizeof(doublecomplex));
            for (int i = 0; i < sizeOfAP; ++i)
            {
                ap[i] = orig.ap[i];
            }
            ipiv = (int[])orig.ipiv.Clone();
            m_isFactorized = orig.m_isFactorized;
        }



        #region IMatrix インターフェースの実装
        public IComplexMatrix Clone()
        {
            return new ComplexHermitianBandMatrix(this);
        }


        public int RowNum
        {
            get { return m_rownum; }
        }

        public int ColNum
        {
            get { return m_colnum; }
        }

        public unsafe Complex this[int i, int j]
        {
            get
            {
                bool isConjugated = false;
                // Lower-triangle requests are mirrored to the stored upper entry (j,i) and
                // conjugated, since A[i,j] = conj(A[j,i]) for a Hermitian matrix.
                if (i > j)
                {
                    int tmp = i;
                    i = j;
                    j = tmp;
                    isConjugated = true;
                }

                if (j - i <= m_ku)
                {
                    // Element (i,j) with i<=j sits at row ku+i-j of column j: (ku+1)*j + ku+i-j =
                    // ku*(j+1)+i; e.g. ku=2, (1,2) maps to 2*3+1 = 7.
                    doublecomplex tmpAp = ap[m_ku * (j + 1) + i];
                    Complex retValue = new Complex(tmpAp.dr, tmpAp.di);
                    return isConjugated ? Complex.Conj(retValue) : retValue;
                }
                else
                {
                    // Beyond ku diagonals the element is zero by definition, so no slot is read.
                    Complex retValue = new Complex(0.0, 0.0);
                    return retValue;
                }
            }

            set
            {
                if (i > j)
                {
                    int tmp = i;
                    i = j;
                    j = tmp;
                    // The value is conjugated before storing, so reading (i,j) back conjugates it
                    // again and returns exactly what was written.
                    value = Complex.Conj(value);
                }

                // Writes beyond ku diagonals are dropped without error and leave the factorized
                // flag as it was.
                if (j - i <= m_ku)
                {
                    ap[m_ku * (j + 1) + i].dr = value.Real;
                    ap[m_ku * (j + 1) + i].di = value.Imag;
                    m_isFactorized = false;
                }
            }
        }

        public MatrixType Type
        {
            get { return MatrixType.ComplexHermitianBand; }
        }

        public bool IsFactorized
        {
            get { return m_isFactorized; }
        }
        #endregion

        public void Invert()
        {
            throw new LatoolException("Inversion of banded matrix is not supported by LAPACK.");
        }

        public unsafe void Factorize()
        {
            // zpbtrf replaces the upper band in ap with its Cholesky factor; the leading dimension
            // ku+1 matches the storage layout, and the status is checked with the
            // NotPositiveDefinite kind.
            Lapack.Check(Lapack.LAPACKE_zpbtrf(Lapack.ColMajor, Lapack.Upper, m_rownum, m_ku, ap, m_ku + 1), Lapack.NotPositiveDefinite);
            m_isFactorized = true;
        }

        public unsafe void Solve(IMatrix b)
        {
            // b must be a ComplexGeneralMatrix; its data is replaced by the solution.
            ComplexGeneralMatrix x = (ComplexGeneralMatrix)b;
            // Applies the factor left in ap by Factorize or SolveWithSimpleDriver; m_isFactorized
            // is not checked here.
            Lapack.Check(Lapack.LAPACKE_zpbtrs(Lapack.ColMajor, Lapack.Upper, m_rownum, m_ku, x.ColNum, ap, m_ku + 1, x.dat, x.RowNum), Lapack.NotPositiveDefinite);
        }

        public unsafe void SolveWithSimpleDriver(IMatrix b)
        {
            ComplexGeneralMatrix x = (ComplexGeneralMatrix)b;
            // zpbsv factors ap and solves in one call, so the flag is set and later Solve calls
            // reuse the factor.
            Lapack.Check(Lapack.LAPACKE_zpbsv(Lapack.ColMajor, Lapack.Upper, m_rownum, m_ku, x.ColNum, ap, m_ku + 1, x.dat, x.RowNum), Lapack.NotPositiveDefinite);
            m_isFactorized = true;
        }

        #region IDisosable の実装

        /// <summary>
        /// Frees the native band storage on the disposing path and nulls the pointer so it is not
        /// freed twice.
        /// </summary>
        protected virtual unsafe void Dispose(bool disposing)
        {
            if (disposing)
            {
                Marshal.FreeHGlobal((IntPtr)ap);
                ap = null;
                ipiv = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        #endregion
    } //End of ComplexHermitianBandMatrix Class
}//End of LatoolNet
