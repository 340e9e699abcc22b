using System;
using System.Runtime.InteropServices;

namespace LatoolNet
{
    partial class ComplexGeneralTridiagonalMatrix : IComplexMatrix, IDisposable
    {
        unsafe doublecomplex* d;
        unsafe doublecomplex* dl;
        unsafe doublecomplex* du;
        unsafe doublecomplex* du2;
        unsafe int* ipiv;
        int m_rownum;
        int m_colnum;
        bool m_isFactorized;

        public unsafe ComplexGeneralTridiagonalMatrix(int rownum, int colnum)
        {
            m_rownum = rownum;
            m_colnum = colnum;

            int size = (rownum * 16);
            d = (doublecomplex*)(Module1.mb(((uint)size)));
            for (int i = 0; i < rownum; i++)
            {
                *(double*)(d + i) = 0;
                *((double*)(d + i) + 1) = 0;
            }
            // Sub and super diagonals hold one element less than the diagonal.
            du = (doublecomplex*)(Module1.mb((uint)((rownum - 1) * 16)));
            dl = (doublecomplex*)(Module1.mb((uint)((rownum - 1) * 16)));
            for (int i = 0; i < (rownum - 1); i++)
            {
                *(double*)(dl + i) = 0;
                *((double*)(dl + i) + 1) = 0;
                *(double*)(du + i) = 0;
                *((double*)(du + i) + 1) = 0;
            }
            du2 = (doublecomplex*)(Module1.mb((uint)((rownum - 2) * 16)));
            ipiv = (int*)(Module1.mb((((uint)rownum) << 2)));
            m_isFactorized = false;
        }

        unsafe void FreeBuffers()
        {
            Module1.ma((void*)d);
            Module1.ma((void*)du);
            Module1.ma((void*)dl);
            Module1.ma((void*)du2);
            Module1.ma((void*)ipiv);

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

                    m_isFactorized = false;
                }
                else
                {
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
