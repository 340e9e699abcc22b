/*
 * Holds a complex tridiagonal matrix as one native array per diagonal and solves linear systems
 * with LAPACK's tridiagonal LU routines. The indexer maps (i, j) onto d, du or dl and treats every
 * entry farther than one step from the diagonal as zero. Factorize overwrites the three diagonals
 * with factors and fills du2 and ipiv. Solve then reads all five buffers and writes its answer
 * into a ComplexGeneralMatrix right-hand side. Element writes clear the factorized flag, and
 * inversion is refused with an exception.
 */
using System;
using System.Runtime.InteropServices;

namespace LatoolNet
{
    partial class ComplexGeneralTridiagonalMatrix : IComplexMatrix, IDisposable
    {
        /// <summary>
        /// Main diagonal: d[i] is element (i, i).
        /// </summary>
        unsafe doublecomplex* d;
        /// <summary>
        /// Sub diagonal, indexed by column: dl[j] is element (j + 1, j).
        /// </summary>
        unsafe doublecomplex* dl;
        /// <summary>
        /// Super diagonal, indexed by row: du[i] is element (i, i + 1).
        /// </summary>
        unsafe doublecomplex* du;
        /// <summary>
        /// Second super diagonal of U that zgttrf produces; its contents matter only after
        /// Factorize.
        /// </summary>
        unsafe doublecomplex* du2;
        unsafe int* ipiv;
        int m_rownum;
        int m_colnum;
        bool m_isFactorized;

        public unsafe ComplexGeneralTridiagonalMatrix(int rownum, int colnum)
        {
            m_rownum = rownum;
            m_colnum = colnum;

            d = (doublecomplex*)NativeHeap.Allocate((uint)(rownum * sizeof(doublecomplex)));
            for (int i = 0; i < rownum; i++)
            {
                d[i] = new doublecomplex(0.0);
            }
            // The sub diagonal holds one element less than the diagonal. The super diagonal holds
            // as many as the diagonal: a matrix with more columns than rows has one more there.
            du = (doublecomplex*)NativeHeap.Allocate((uint)(rownum * sizeof(doublecomplex)));
            dl = (doublecomplex*)NativeHeap.Allocate((uint)((rownum - 1) * sizeof(doublecomplex)));
            for (int i = 0; i < (rownum - 1); i++)
            {
                dl[i] = new doublecomplex(0.0);
                du[i] = new doublecomplex(0.0);
            }
            // The last super-diagonal slot is zeroed separately because the loop above stops at
            // index rownum - 2.
            du[rownum - 1] = new doublecomplex(0.0);
            // du2 gets no initial values here; Factorize fills it before Solve reads it.
            du2 = (doublecomplex*)NativeHeap.Allocate((uint)((rownum - 2) * sizeof(doublecomplex)));
            ipiv = (int*)NativeHeap.Allocate((uint)rownum << 2);
            m_isFactorized = false;
        }

        /// <summary>
        /// Deep copy used by Clone: all five buffers and the factorized flag are duplicated, so a
        /// factored clone can solve directly.
        /// </summary>
        unsafe ComplexGeneralTridiagonalMatrix(ComplexGeneralTridiagonalMatrix orig)
        {
            m_rownum = orig.m_rownum;
            m_colnum = orig.m_colnum;
            d = (doublecomplex*)NativeHeap.Allocate((uint)(m_rownum * sizeof(doublecomplex)));
            du = (doublecomplex*)NativeHeap.Allocate((uint)(m_rownum * sizeof(doublecomplex)));
            dl = (doublecomplex*)NativeHeap.Allocate((uint)((m_rownum - 1) * sizeof(doublecomplex)));
            du2 = (doublecomplex*)NativeHeap.Allocate((uint)((m_rownum - 2) * sizeof(doublecomplex)));
            ipiv = (int*)NativeHeap.Allocate((uint)m_rownum << 2);
            for (int i = 0; i < m_rownum; i++)
            {
                d[i] = orig.d[i];
                ipiv[i] = orig.ipiv[i];
            }
            for (int i = 0; i < (m_rownum - 1); i++)
            {
                du[i] = orig.du[i];
                dl[i] = orig.dl[i];
            }
            du[m_rownum - 1] = orig.du[m_rownum - 1];
            for (int i = 0; i < (m_rownum - 2); i++)
            {
                du2[i] = orig.du2[i];
            }
            m_isFactorized = orig.m_isFactorized;
        }

        unsafe void FreeBuffers()
        {
            NativeHeap.Free(d);
            d = null;
            NativeHeap.Free(du);
            du = null;
            NativeHeap.Free(dl);
            dl = null;
            NativeHeap.Free(du2);
            du2 = null;
            NativeHeap.Free(ipiv);
            ipiv = null;

        }

        public virtual IComplexMatrix Clone()
        {
            return new ComplexGeneralTridiagonalMatrix(this);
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
                // index is i - j and norm its absolute value; norm above 1 means the entry lies
                // off the three stored diagonals.
                int index = i - j;
                int norm = (index >= 0) ? index : (j - i);
                if (norm > 1)
                {
                    Complex zero = new Complex(0, 0);
                    return zero;
                }

                if (i == j)
                {
                    doublecomplex* dc = d + i;
                    // Reads the two doubles of the slot directly, real part first, imaginary part
                    // next.
                    Complex val = new Complex(*(double*)dc, *((double*)dc + 1));
                    return val;
                }
                else if (j - i == 1)
                {
                    doublecomplex* dc = du + i;
                    Complex val = new Complex(*(double*)dc, *((double*)dc + 1));
                    return val;
                }
                else if (index == 1)
                {
                    // (2, 1) reads dl[1], while the branch above maps (1, 2) to du[1].
                    doublecomplex* dc = dl + j;
                    Complex val = new Complex(*(double*)dc, *((double*)dc + 1));
                    return val;
                }

                Complex zero2 = new Complex(0, 0);
                return zero2;
            }
            set
            {
                int index = i - j;
                int norm = (index >= 0) ? index : (j - i);
                if (norm <= 1)
                {
                    // In the range
                    if (i == j)
                    {
                        // Diagonal element
                        int index2 = i;
                        *(double*)(d + index2) = value.Real;
                        *((double*)(d + index2) + 1) = value.Imag;
                    }
                    else if (j - i == 1)
                    {
                        // Super diagonal element
                        int index2 = i;
                        *(double*)(du + index2) = value.Real;
                        *((double*)(du + index2) + 1) = value.Imag;
                    }
                    else if (index == 1)
                    {
                        // Sub diagonal element
                        int index2 = j;
                        *(double*)(dl + index2) = value.Real;
                        *((double*)(dl + index2) + 1) = value.Imag;
                    }

                    // Any write to a stored diagonal invalidates the factors that Factorize left
                    // in d, dl and du.
                    m_isFactorized = false;
                }
                else
                {
                    // Writing zero off the band has no effect, so filling every (i, j) with zeros
                    // off the band does not throw; any other value raises LatoolException.
                    if (value.Real == 0 && value.Imag == 0)
                    {
                        // Ignore if the value is 0.
                        ; // do nothing
                    }
                    else
                    {
                        throw new LatoolException("The specified element doesn't fit to tridiagonal matrix.");
                    }
                }
            }
        }

        public virtual MatrixType Type
        {
            get
            {
                return MatrixType.ComplexGeneralTridiagonal;
            }
        }

        public virtual bool IsFactorized
        {
            get
            {
                return m_isFactorized;
            }
        }

        public virtual void Invert()
        {
            throw new LatoolException("Inversion for gengeral tridiagonal matrix is not supported by lapack.");
        }

        public virtual unsafe void Factorize()
        {
            // zgttrf replaces dl, d and du with the LU factors and writes du2 and ipiv; it takes
            // no layout argument because the diagonals are plain vectors.
            Lapack.Check(Lapack.LAPACKE_zgttrf(m_rownum, dl, d, du, du2, ipiv), Lapack.Singular);
            m_isFactorized = true;
        }

        public virtual unsafe void Solve(IMatrix b)
        {
            ComplexGeneralMatrix x = (ComplexGeneralMatrix)b;
            // Reads the five buffers as factors, so Factorize must have run; b must be a
            // ComplexGeneralMatrix whose columns are overwritten by the solutions.
            Lapack.Check(Lapack.LAPACKE_zgttrs(Lapack.ColMajor, Lapack.NoTrans, m_rownum, x.ColNum, dl, d, du, du2, ipiv, x.dat, x.RowNum), Lapack.Singular);
        }

        public virtual void SolveWithSimpleDriver(IMatrix b)
        {
            // Leaves the matrix factored, so later Solve calls can reuse the factors without
            // refactoring.
            Factorize();
            Solve(b);
        }

        /// <summary>
        /// Dispose()
        /// </summary>
        /// <param name="disposing">
        /// May be <paramref name="true"/> to indicate that the method
        /// is called by user.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // FreeBuffers also sets each pointer to null once freed.
                FreeBuffers();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
