using System;
using System.Runtime.InteropServices;

namespace LatoolNet
{
    internal partial class ComplexHermitianMatrix : IComplexMatrix, IDisposable
    {
        internal unsafe doublecomplex* ap;
        int[] ipiv = null;

        int m_rownum;
        int m_colnum;

        bool m_isFactorized  = false;
        bool m_isPositiveDefinite  = false;


        /// <summary>
        /// Defines Matrix of hermitian type
        /// </summary>
        /// <param name="rownum"></param>
        /// <param name="colnum"></param>
        public unsafe ComplexHermitianMatrix(int rownum, int colnum)
        {
            if (rownum != colnum)
            {
                throw new LatoolException("Number of rows and columns must be equal for symmetric matrix.");
            }

            m_rownum = rownum;
            m_colnum = colnum;


            int sizeOfAP = (rownum + 1) * rownum / 2;
            long apSize = (long)sizeOfAP * sizeof(doublecomplex);

            if (apSize > uint.MaxValue)
                ap = (doublecomplex*)Marshal.AllocHGlobal((int)(-1));
            else
            {
                uint intApSize = (uint)apSize;
                ap = (doublecomplex*)Marshal.AllocHGlobal((int)intApSize);
            }
            for (uint i = 0; i < (sizeOfAP); ++i)
            {
                ap[i] = new doublecomplex(0.0);
            }
            ipiv = new int[rownum];
            m_isFactorized = false;
            m_isPositiveDefinite = true;
        }


        #region IMatrix インターフェースの実装
        public IComplexMatrix Clone()
        {
            return new ComplexHermitianMatrix(this);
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

                if (i > j)
                {
                    int tmp = i;
                    i = j;
                    j = tmp;
                    isConjugated = true;
                }

                doublecomplex tmpAp = ap[(j + 1) * j / 2 + i];

                Complex data = new Complex(tmpAp.dr, tmpAp.di);

                if (isConjugated)
                {
                    return Complex.Conj(data);
                }
                else
                {
                    return data;
                }
            }
        }


        public MatrixType Type
        {
            get { return MatrixType.ComplexHermitian; }
        }


        public bool IsFactorized
        {
            get { return m_isFactorized; }
        }
        #endregion

        #region IDisosable の実装

        protected virtual unsafe void Dispose( bool disposing )
        {

            if( disposing )
            {
                Marshal.FreeHGlobal((IntPtr)ap);
                ipiv = null;
            }
        }

        public void Dispose()
        {
        	Dispose(true);
	        GC.SuppressFinalize(this);
        }

        #endregion
    } //End of ComplexHermitianMatrix Class
}//End of LatoolNet
