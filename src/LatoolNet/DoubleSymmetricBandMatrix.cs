using System;

namespace LatoolNet
{
    /// <summary>
    /// Symmetric banded matrix storage, column-major order.
    /// This object represents symmetric banded matrix.
    /// </summary>
    class DoubleSymmetricBandMatrix : IDoubleMatrix, IDisposable
    {
        /// <summary>
        /// ap holds the upper band in LAPACK column-major band layout with leading dimension m_ku +
        /// 1. After Factorize it holds the Cholesky factor instead. Both buffers live on
        /// NativeHeap.
        /// </summary>
        unsafe double* ap;
        unsafe int* ipiv;
        int m_ku;
        int m_kl;
        int m_rownum;
        int m_colnum;
        bool m_isFactorized;


        public unsafe DoubleSymmetricBandMatrix(int rownum, int colnum, int subnum, int supernum)
        {
            // Only square matrices with equal sub and super counts are accepted; anything else
            // throws. Symmetry means only the upper band is stored, so m_ku alone sizes the
            // storage.
            if (rownum == colnum && subnum == supernum)
            {
                m_rownum = rownum;
                m_colnum = colnum;
                m_ku = supernum;
                m_kl = subnum;
                // That is m_ku + 1 band rows by n columns, e.g. n = 4 and ku = 1 give 8 doubles.
                // Shifting left by 3 multiplies by 8 bytes per double, giving 64 bytes.
                int count = (supernum + 1) * rownum;
                ap = (double*)NativeHeap.Allocate((uint)count << 3);
                // Zero-filled so entries inside the band read as 0 until set.
                for (int i = 0; i < count; i++)
                {
                    ap[i] = 0;
                }
                // Shifting left by 2 multiplies by 4 bytes, one int per row.
                ipiv = (int*)NativeHeap.Allocate((uint)rownum << 2);
                m_isFactorized = false;
            }
            else
            {
                throw new LatoolException("Number of rows and columns must be equal for symmetric matrix.");
            }
        }

        /// <summary>
        /// Deep copy: both native buffers are duplicated, so the clone and the original can be
        /// disposed independently. The factorized flag is copied because ap then holds the factor.
        /// </summary>
        unsafe DoubleSymmetricBandMatrix(DoubleSymmetricBandMatrix orig)
        {
            m_rownum = orig.m_rownum;
            m_colnum = orig.m_colnum;
            m_ku = orig.m_ku;
            m_kl = orig.m_kl;
            int count = (m_ku + 1) * m_rownum;
            ap = (double*)NativeHeap.Allocate((uint)count << 3);
            for (int i = 0; i < count; ++i)
            {
                ap[i] = orig.ap[i];
            }
            ipiv = (int*)NativeHeap.Allocate((uint)m_rownum << 2);
            for (int i = 0; i < m_rownum; ++i)
            {
                ipiv[i] = orig.ipiv[i];
            }
            m_isFactorized = orig.m_isFactorized;
        }

        unsafe void FreeBuffers()
        {
            NativeHeap.Free(ap);
        }

        /// <summary>
        /// Copy itself, create new instance.
        /// </summary>
        /// <returns>New instance.</returns>
        public virtual IDoubleMatrix Clone()
        {
            return new DoubleSymmetricBandMatrix(this);
        }

        /// <summary>
        /// returns the number of row.
        /// </summary>
        /// <value>Number of matrix row.</value>
        public virtual int RowNum
        {
            get
            {
                return m_rownum;
            }
        }

        /// <summary>
        /// returns the number of column.
        /// </summary>
        /// <value>Number of matrix column.</value>
        public virtual int ColNum
        {
            get
            {
                return m_colnum;
            }
        }

        /// <summary>
        /// Set and get elements.
        /// </summary>
        /// <param name="i">Row index starts at 0.</param>
        /// <param name="j">Column index starts at 0.</param>
        /// <remarks>
        /// <paramref name="set"/>, If matrix already factorized, matrix will
        /// no longer be factorized. Which means one should call factorization
        /// method again.
        /// </remarks>
        /// <value>Matrix element value at (i, j)</value>
        public virtual unsafe double this[int i, int j]
        {
            get
            {
                int wkval;
                // (i, j) and (j, i) are the same element, so indices are swapped into the upper
                // triangle, i <= j.
                if (i > j)
                {
                    wkval = i;
                    i = j;
                    j = wkval;
                }
                // More than m_ku above the diagonal lies outside the band and reads as 0 without
                // touching storage.
                if (j - i > m_ku)
                {
                    return 0;
                }
                // Element (i, j) sits at band row ku + i - j of column j, i.e. (ku + i - j) + j *
                // (ku + 1), which simplifies to (j + 1) * ku + i. For ku = 2, element (1, 2) maps
                // to 7.
                return ap[((j + 1) * m_ku) + i];
            }
            set
            {
                int wkval;
                if (i > j)
                {
                    wkval = i;
                    i = j;
                    j = wkval;
                }
                // Writes outside the band are dropped silently.
                if (j - i <= m_ku)
                {
                    ap[((j + 1) * m_ku) + i] = value;
                    // Any write clears the flag because Factorize overwrites ap in place, so
                    // Factorize must run again.
                    m_isFactorized = false;
                }
            }
        }

        /// <summary>
        /// Returns the type of matrix.
        /// </summary>
        /// <value>Matrix type.</value>
        public virtual MatrixType Type
        {
            get
            {
                return MatrixType.DoubleSymmetricBand;
            }
        }

        /// <summary>
        /// Returns whether the matrix is in factorization state.
        /// </summary>
        /// <value>If true, matrix is in factorization state.</value>
        public virtual bool IsFactorized
        {
            get
            {
                return m_isFactorized;
            }
        }

        /// <summary>
        /// Inverts the matrix
        /// </summary>
        public virtual void Invert()
        {
            throw new LatoolException("Inversion of banded matrix is not supported by LAPACK.");
        }

        public virtual unsafe void Factorize()
        {
            // dpbtrf Cholesky-factorizes a symmetric positive definite band matrix from its upper
            // band, overwriting ap. The result is checked against Lapack.NotPositiveDefinite
            // before the flag is set. ipiv plays no part in this routine.
            Lapack.Check(Lapack.LAPACKE_dpbtrf(Lapack.ColMajor, Lapack.Upper, m_rownum, m_ku, ap, m_ku + 1), Lapack.NotPositiveDefinite);
            m_isFactorized = true;
        }

        public virtual unsafe void Solve(IMatrix b)
        {
            // b must be a DoubleGeneralMatrix, or the cast throws InvalidCastException. Its
            // columns are the right-hand sides, its leading dimension is RowNum, and they are
            // overwritten with the solution.
            DoubleGeneralMatrix x = (DoubleGeneralMatrix)b;
            // dpbtrs reads ap as the Cholesky factor, so Factorize must have run first; the flag
            // is not checked here.
            Lapack.Check(Lapack.LAPACKE_dpbtrs(Lapack.ColMajor, Lapack.Upper, m_rownum, m_ku, x.ColNum, ap, m_ku + 1, x.dat, x.RowNum), Lapack.NotPositiveDefinite);
        }

        public virtual unsafe void SolveWithSimpleDriver(IMatrix b)
        {
            DoubleGeneralMatrix x = (DoubleGeneralMatrix)b;
            // dpbsv factorizes and solves in one call, leaving the factor in ap, hence the flag.
            Lapack.Check(Lapack.LAPACKE_dpbsv(Lapack.ColMajor, Lapack.Upper, m_rownum, m_ku, x.ColNum, ap, m_ku + 1, x.dat, x.RowNum), Lapack.NotPositiveDefinite);
            m_isFactorized = true;
        }

        /// <summary>
        /// Dispose()
        /// </summary>
        /// <param name="disposing">
        /// May be <paramref name="true"/> to indicate that the method
        /// is called by user.
        /// </param>
        protected virtual unsafe void Dispose(bool disposing)
        {
            if (disposing)
            {
                NativeHeap.Free(ap);
                // Pointers are nulled after freeing so they no longer point at released memory.
                ap = null;
                NativeHeap.Free(ipiv);
                ipiv = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
