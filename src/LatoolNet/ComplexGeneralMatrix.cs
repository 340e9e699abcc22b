/*
 * Stores a dense complex matrix column-major in native memory and solves linear systems with it
 * through LAPACK's LU routines. Factorize overwrites dat with the L and U factors and fills ipiv
 * with row pivots. Solve and Invert then read both buffers, so they rely on that call having run
 * first. SolveWithSimpleDriver reaches the same factored state in one step, and any element write
 * or inversion clears m_isFactorized.
 */
using System;

namespace LatoolNet
{
    partial class ComplexGeneralMatrix : IComplexMatrix, IDisposable
    {
        /// <summary>
        /// Column-major buffer of m_rownum × m_colnum values; after factoring it holds the L and U
        /// factors, and after Invert it holds the inverse, not the entered values.
        /// </summary>
        internal unsafe doublecomplex* dat;
        unsafe int* ipiv;
        int m_rownum;
        int m_colnum;
        bool m_isFactorized;

        public unsafe ComplexGeneralMatrix(int rownum, int colnum)
        {
            m_rownum = rownum;
            m_colnum = colnum;

            int num = rownum * colnum;
            // Sixteen bytes per element (the << 4), one real and one imaginary double, so a 3 × 2
            // matrix takes 96 bytes; every entry is then set to zero.
            dat = (doublecomplex*)NativeHeap.Allocate((uint)num << 4);
            for (int i = 0; i < num; i++)
            {
                dat[i] = new doublecomplex(0.0);
            }
            ipiv = (int*)NativeHeap.Allocate((uint)rownum << 2);
            m_isFactorized = false;
        }

        /// <summary>
        /// Deep copy used by Clone: values, pivots and the flag are duplicated, so a clone of a
        /// factored matrix can call Solve directly.
        /// </summary>
        unsafe ComplexGeneralMatrix(ComplexGeneralMatrix orig)
        {
            m_rownum = orig.m_rownum;
            m_colnum = orig.m_colnum;
            int num = m_rownum * m_colnum;
            dat = (doublecomplex*)NativeHeap.Allocate((uint)num << 4);
            for (int i = 0; i < num; i++)
            {
                dat[i] = orig.dat[i];
            }
            ipiv = (int*)NativeHeap.Allocate((uint)m_rownum << 2);
            for (int i = 0; i < m_rownum; i++)
            {
                ipiv[i] = orig.ipiv[i];
            }
            m_isFactorized = orig.m_isFactorized;
        }

        unsafe void FreeBuffers()
        {
            NativeHeap.Free(dat);
            NativeHeap.Free(ipiv);
        }

        public virtual IComplexMatrix Clone()
        {
            return new ComplexGeneralMatrix(this);
        }

        public virtual int RowNum
        {
            get
            {
                return m_rownum;
            }
        }

        public virtual int ColNum
        {
            get
            {
                return m_colnum;
            }
        }

        public virtual unsafe Complex this[int i, int j]
        {
            get
            {
                // Element (i, j) sits at m_rownum * j + i, so in a 3 × 2 matrix (1, 1) is at
                // offset 4; no bounds check happens here.
                doublecomplex* dc = dat + (m_rownum * j + i);
                return new Complex(dc->dr, dc->di);
            }
            set
            {
                doublecomplex* dc = dat + (m_rownum * j + i);
                dc->dr = value.Real;
                dc->di = value.Imag;
                m_isFactorized = false;
            }
        }

        public virtual MatrixType Type
        {
            get
            {
                return MatrixType.ComplexGeneral;
            }
        }

        public virtual bool IsFactorized
        {
            get
            {
                return m_isFactorized;
            }
        }

        public virtual unsafe void Factorize()
        {
            Lapack.Check(Lapack.LAPACKE_zgetrf(Lapack.ColMajor, m_rownum, m_colnum, dat, m_rownum, ipiv), Lapack.Singular);
            m_isFactorized = true;
        }

        public virtual unsafe void Solve(IMatrix b)
        {
            ComplexGeneralMatrix x = (ComplexGeneralMatrix)b;
            // b must be a ComplexGeneralMatrix, or the cast throws; each of its columns is
            // overwritten with the solution for that right-hand side.
            Lapack.Check(Lapack.LAPACKE_zgetrs(Lapack.ColMajor, Lapack.NoTrans, m_rownum, x.m_colnum, dat, m_rownum, ipiv, x.dat, x.m_rownum), Lapack.Singular);
        }

        public virtual unsafe void SolveWithSimpleDriver(IMatrix b)
        {
            ComplexGeneralMatrix x = (ComplexGeneralMatrix)b;
            // zgesv factors dat in place while solving, leaving the state Factorize would, hence
            // the flag is set.
            Lapack.Check(Lapack.LAPACKE_zgesv(Lapack.ColMajor, m_rownum, x.m_colnum, dat, m_rownum, ipiv, x.dat, x.m_rownum), Lapack.Singular);
            m_isFactorized = true;
        }

        public virtual unsafe void Invert()
        {
            Lapack.Check(Lapack.LAPACKE_zgetri(Lapack.ColMajor, m_rownum, dat, m_rownum, ipiv), Lapack.Singular);
            m_isFactorized = false;
        }

        protected virtual unsafe void Dispose(bool disposing)
        {
            if (disposing)
            {
                NativeHeap.Free(dat);
                dat = null;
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
