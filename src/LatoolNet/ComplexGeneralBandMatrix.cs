/*
 * Stores a complex general band matrix in unmanaged memory, in LAPACK column-major band layout,
 * and solves linear systems with it through zgbtrf, zgbtrs and zgbsv. The buffer is sized for the
 * factorized form from the start, so Factorize and SolveWithSimpleDriver can overwrite it in place
 * with the LU factors while ipiv receives the row pivots. Solve reads ab and ipiv as those
 * factors, so it relies on one of the two having run first. Any write through the indexer clears
 * the factorized flag.
 */
using System;
using System.Runtime.InteropServices;

namespace LatoolNet
{
    internal partial class ComplexGeneralBandMatrix : IComplexMatrix, IDisposable
    {
        // Create matrix without values
        // Member Variables
        unsafe doublecomplex* ab;
        /// <summary>
        /// Pivot indices written by zgbtrf or zgbsv and read back by zgbtrs; they only mean
        /// something after a factorization.
        /// </summary>
        int[] ipiv = null;

        int m_rownum;
        /// <summary>
        /// Leading dimension of ab: 2*kl+ku+1 rows per column, where the top kl rows receive
        /// fill-in from the LU factorization.
        /// </summary>
        int m_ldab;
        int m_colnum;
        int m_ku; // m_ku>=0 m_accessor[i,j]!=0 if i<=j+m_ku
        int m_kl; // m_kl>=0 m_accessor[i,j]!=0 if j<=i+m_kl

        // if m_factorized is false
        // ab is (kl+ku+1) * colnum size of general band matrix doublecomplex
        // if m_factorized is true
        // ab is (2*kl+ku+1) * colnum size of general band matrix doublecomplex

        bool m_isFactorized  = false;


        /// Represent general band matrix class.
        /// @param[in] rownum the number of rows
        /// @param[in] colnum the number of columns
        /// @param[in] subnum the number of sub-diagonals(kl)
        /// @param[in] supernum the number of super-diagonals(ku)
        ///

        public unsafe ComplexGeneralBandMatrix(int rownum, int colnum, int subnum, int supernum)
        {
            m_rownum = rownum;
            m_colnum = colnum;
            m_ku = supernum;
            m_kl = subnum;

            // Example: kl=1, ku=2 gives 5 rows per column, with row 0 reserved for fill-in and
            // rows 1..4 holding the band.
            m_ldab = subnum * 2 + supernum+1; // This code is for banded matrix for factorized results
            ulong abSize = (ulong)(uint)(m_ldab * colnum) * (ulong)sizeof(doublecomplex);
            if (abSize > uint.MaxValue)
            {
                ab = (doublecomplex*)Marshal.AllocHGlobal(-1);
            }
            else
            {
                // AllocHGlobal does not clear the block, so the loop below writes zero into every
                // slot, fill-in rows included, and unset band entries read back as zero.
                ab = (doublecomplex*)Marshal.AllocHGlobal((int)abSize);
            }

            // Zero clear
            for (uint i = 0; i < m_ldab * m_colnum; ++i)
            {
                *(ab + i) = new doublecomplex(0.0);
            }

            // Instantiate the bank for Lapack routines
            ipiv = new int[m_rownum];
            m_isFactorized = false;
        }

        /// <summary>
        /// Deep copy into a fresh native block of every slot, every pivot and the factorized flag,
        /// so a clone of a factorized matrix can go straight to Solve and disposing one object
        /// leaves the other intact.
        /// </summary>
        unsafe ComplexGeneralBandMatrix(ComplexGeneralBandMatrix orig)
        {
            m_rownum = orig.m_rownum;
            m_colnum = orig.m_colnum;
            m_ku = orig.m_ku;
            m_kl = orig.m_kl;
            m_ldab = orig.m_ldab;
            ab = (doublecomplex*)Marshal.AllocHGlobal(m_ldab * m_colnum * sizeof(doublecomplex));
            for (int i = 0; i < m_ldab * m_colnum; ++i)
            {
                ab[i] = orig.ab[i];
            }
            ipiv = (int[])orig.ipiv.Clone();
            m_isFactorized = orig.m_isFactorized;
        }






        #region IMatrix インターフェースの実装
        public IComplexMatrix Clone()
        {
            return new ComplexGeneralBandMatrix(this);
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
                // Elements more than ku above or kl below the diagonal lie outside the band and
                // read as zero without touching ab.
                if (j - i > m_ku || i - j > m_kl)
                {
                    return new Complex(0.0, 0.0);
                }
                // Element (i,j) sits at row kl+ku+i-j of column j, i.e. m_ldab*j + kl+ku+i-j,
                // which simplifies to this index; e.g. kl=ku=1, m_ldab=4: (0,1) maps to 3+2+0 = 5
                // = 4*1 + 1.
                doublecomplex tmpAb = ab[(m_ldab - 1) * j + m_kl + m_ku + i];
                return new Complex(tmpAb.dr, tmpAb.di);
            }

            set
            {
                if (j - i > m_ku || i - j > m_kl)
                {
                    // Zero may be written outside the band because it matches the implied value;
                    // any other value has no slot and raises LatoolException.
                    if (value.Real == 0.0 && value.Imag == 0.0)
                    {
                        return;
                    }
                    throw new LatoolException("Value " + value.ToString() + " doesn't fit to (" + i + ", " + j + ")");
                }
                ab[(m_ldab - 1) * j + m_kl + m_ku + i].dr = value.Real;
                ab[(m_ldab - 1) * j + m_kl + m_ku + i].di = value.Imag;
                // A write makes the factors held in ab stale, so the flag is reset and
                // LinearEquation.Solve will take the simple driver again.
                m_isFactorized = false;
            }
        }

        public MatrixType Type
        {
            get { return MatrixType.ComplexGeneralBand; }
        }

        public bool IsFactorized
        {
            get { return m_isFactorized; }
        }


        public void Invert()
        {
            throw new LatoolException("Inversion for gengeral band matrix is not supported by lapack.");
        }

        public unsafe void Factorize()
        {
            // zgbtrf replaces the band in ab with its LU factors and fills ipiv; the status code
            // goes to Lapack.Check with the Lapack.Singular kind.
            Lapack.Check(Lapack.LAPACKE_zgbtrf(Lapack.ColMajor, m_rownum, m_colnum, m_kl, m_ku, ab, m_ldab, ipiv), Lapack.Singular);
            m_isFactorized = true;
        }

        public unsafe void Solve(IMatrix b)
        {
            // b must be a ComplexGeneralMatrix, or the cast throws InvalidCastException; its data
            // is overwritten with the solution, and its RowNum serves as the leading dimension.
            ComplexGeneralMatrix x = (ComplexGeneralMatrix)b;
            // Uses the factors and pivots left by Factorize without looking at m_isFactorized; all
            // x.ColNum right-hand sides are solved in one call.
            Lapack.Check(Lapack.LAPACKE_zgbtrs(Lapack.ColMajor, Lapack.NoTrans, m_rownum, m_kl, m_ku, x.ColNum, ab, m_ldab, ipiv, x.dat, x.RowNum), Lapack.Singular);
        }

        public unsafe void SolveWithSimpleDriver(IMatrix b)
        {
            ComplexGeneralMatrix x = (ComplexGeneralMatrix)b;
            // zgbsv factors ab and solves in a single call, leaving factors and pivots in ab and
            // ipiv, so later Solve calls can reuse them.
            Lapack.Check(Lapack.LAPACKE_zgbsv(Lapack.ColMajor, m_rownum, m_kl, m_ku, x.ColNum, ab, m_ldab, ipiv, x.dat, x.RowNum), Lapack.Singular);
            m_isFactorized = true;
        }
        #endregion



        #region IDisosable の実装

        /// <summary>
        /// The native buffer is freed only on the disposing path; this class has no finalizer, and
        /// ComplexMatrix calls the public Dispose from both of its own paths.
        /// </summary>
        protected virtual unsafe void Dispose(bool disposing)
        {
            if (disposing)
            {
                // ab is set to null right after freeing, so a second Dispose passes a zero pointer
                // instead of the freed block.
                Marshal.FreeHGlobal((IntPtr)ab);
                ab = null;
                ipiv = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        #endregion

    } // End of ComplexGeneralBandMatrix Class
}//End of LatoolNet
