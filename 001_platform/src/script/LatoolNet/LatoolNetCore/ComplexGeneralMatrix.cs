using System;

namespace LatoolNet
{
    partial class ComplexGeneralMatrix : IComplexMatrix, IDisposable
    {
        internal unsafe doublecomplex* dat;
        unsafe int* ipiv;
        int m_rownum;
        int m_colnum;
        bool m_isFactorized;

        public unsafe ComplexGeneralMatrix(int rownum, int colnum)
        {
            m_rownum = rownum;
            m_colnum = colnum;

            ulong num = (ulong) (rownum * colnum);
            ulong num2 = (ulong) (((uint) num) << 4);
            dat = (doublecomplex*) Module1.mb(((uint) num2));
            int num3 = (int) num;
            for (int i = 0; i < num3; i++)
            {
                *(double*)(dat + i) = 0;
                *((double*)(dat + i) + 1) = 0;
            }
            ipiv = (int*) (Module1.mb((((uint) rownum) << 2)));
            m_isFactorized = false;
        }

        unsafe void FreeBuffers()
        {
            Module1.ma((void*) dat);
            Module1.ma((void*)ipiv);
        }

        public virtual IComplexMatrix Clone()
        {
            return 
                new ComplexGeneralMatrix(this);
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
                int index = m_rownum * j + i;
                doublecomplex* dc = dat + index;
                Complex val = new Complex(*(double*)dc, *((double*)dc + 1));

                return val;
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

        protected virtual unsafe void Dispose(bool disposing)
        {
            if (disposing)
            {
                Module1.ma((void*)dat);
                Module1.ma((void*)ipiv);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
