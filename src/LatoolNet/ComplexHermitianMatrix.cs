/*
 * Stores a square complex Hermitian matrix as its upper triangle in LAPACK packed form in
 * unmanaged memory, and factors, solves and inverts it through either the positive definite zpp*
 * routines or the indefinite zhp* routines. Each new matrix is first assumed positive definite;
 * the private Factorize helper snapshots the elements, tries the positive definite routine and, if
 * LAPACK reports the matrix is not positive definite, restores the snapshot and runs the pivoted
 * indefinite routine. The m_isPositiveDefinite flag then tells Solve and Invert which routine
 * family produced the factors in ap, and ipiv holds the pivots of the indefinite one.
 */
using System;
using System.Runtime.InteropServices;

namespace LatoolNet
{
    internal partial class ComplexHermitianMatrix : IComplexMatrix, IDisposable
    {
        /// <summary>
        /// Packed upper triangle in column-major order, n(n+1)/2 entries; being internal, it is
        /// reachable from other types in the assembly.
        /// </summary>
        internal unsafe doublecomplex* ap;
        /// <summary>
        /// Pivots written by zhptrf or zhpsv and read by zhptrs and zhptri; the positive definite
        /// calls do not take it.
        /// </summary>
        int[] ipiv = null;

        int m_rownum;
        int m_colnum;

        bool m_isFactorized  = false;
        /// <summary>
        /// Chooses between the zpp* and zhp* routines; it starts true and, once a positive definite
        /// attempt fails, stays false for this instance.
        /// </summary>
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


            // Triangular count; e.g. rownum=3 gives 6 slots.
            int sizeOfAP = (rownum + 1) * rownum / 2;
            long apSize = (long)sizeOfAP * sizeof(doublecomplex);

            if (apSize > uint.MaxValue)
                ap = (doublecomplex*)Marshal.AllocHGlobal((int)(-1));
            else
            {
                uint intApSize = (uint)apSize;
                ap = (doublecomplex*)Marshal.AllocHGlobal((int)intApSize);
            }
            // AllocHGlobal does not clear memory, so every packed slot is zeroed before use.
            for (uint i = 0; i < (sizeOfAP); ++i)
            {
                ap[i] = new doublecomplex(0.0);
            }
            ipiv = new int[rownum];
            m_isFactorized = false;
            // The positive definite path is tried first; Factorize falls back to the indefinite
            // routine if it fails.
            m_isPositiveDefinite = true;
        }

        /// <summary>
        /// Deep copy that also carries the positive definite flag, so a clone solves with the same
        /// routine family that produced the factors it holds.
        /// </summary>
        unsafe ComplexHermitianMatrix(ComplexHermitianMatrix orig)
        {
            m_rownum = orig.m_rownum;
            m_colnum = orig.m_colnum;
            int sizeOfAP = (m_rownum + 1) * m_rownum / 2;
            ap = (doublecomplex*)Marshal.AllocHGlobal(sizeOfAP * sizeof(doublecomplex));
            for (int i = 0; i < sizeOfAP; ++i)
            {
                ap[i] = orig.ap[i];
            }
            ipiv = (int[])orig.ipiv.Clone();
            m_isFactorized = orig.m_isFactorized;
            m_isPositiveDefinite = orig.m_isPositiveDefinite;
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

                // Lower-triangle requests are mirrored to the stored entry (j,i) and conjugated on
                // the way out.
                if (i > j)
                {
                    int tmp = i;
                    i = j;
                    j = tmp;
                    isConjugated = true;
                }

                // Entry (i,j), i<=j, follows the j(j+1)/2 entries of columns 0..j-1; for n=3,
                // (1,2) maps to 3+1 = 4.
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

            set
            {
                if (i > j)
                {
                    int tmp = i;
                    i = j;
                    j = tmp;
                    // Conjugated before storing so that reading (i,j) back returns the written
                    // value.
                    value = Complex.Conj(value);
                }

                ap[(j + 1) * j / 2 + i].dr = value.Real;
                ap[(j + 1) * j / 2 + i].di = value.Imag;
                // m_isPositiveDefinite is left untouched, so a matrix once found indefinite keeps
                // using the indefinite routines after edits.
                m_isFactorized = false;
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

        /// <summary>
        /// Runs the positive definite routine while the matrix is taken as positive definite;
        /// once LAPACK finds that it is not, restores the elements and runs the indefinite one.
        /// </summary>
        unsafe void Factorize(Func<int> positiveDefinite, Func<int> indefinite)
        {
            // The elements are snapshotted first, because the positive definite routine overwrites
            // ap even when it fails.
            int sizeOfAP = (m_rownum + 1) * m_rownum / 2;
            doublecomplex[] orig = new Span<doublecomplex>(ap, sizeOfAP).ToArray();
            // If the matrix is already known to be indefinite, short-circuiting skips the positive
            // definite routine; otherwise a positive status from it (not positive definite)
            // triggers the fallback.
            if (!m_isPositiveDefinite || positiveDefinite() > 0)
            {
                // The partly overwritten ap is restored so the indefinite routine starts from the
                // original elements.
                orig.CopyTo(new Span<doublecomplex>(ap, sizeOfAP));
                m_isPositiveDefinite = false;
                Lapack.Check(indefinite(), Lapack.Singular);
            }
            // Reached on both paths, so IsFactorized is true whichever routine produced the
            // factors.
            m_isFactorized = true;
        }

        public unsafe void Factorize()
        {
            // Plain factorization: zpptrf first, with pivoted zhptrf as the fallback.
            Factorize(() => Lapack.LAPACKE_zpptrf(Lapack.ColMajor, Lapack.Upper, m_rownum, ap), () => Lapack.LAPACKE_zhptrf(Lapack.ColMajor, Lapack.Upper, m_rownum, ap, ipiv));
        }

        public unsafe void Solve(IMatrix b)
        {
            ComplexGeneralMatrix x = (ComplexGeneralMatrix)b;
            // Must match the routine that made the factors, which m_isPositiveDefinite records;
            // zhptrs additionally needs the pivots in ipiv.
            Lapack.Check(m_isPositiveDefinite ? Lapack.LAPACKE_zpptrs(Lapack.ColMajor, Lapack.Upper, m_rownum, x.ColNum, ap, x.dat, x.RowNum) : Lapack.LAPACKE_zhptrs(Lapack.ColMajor, Lapack.Upper, m_rownum, x.ColNum, ap, ipiv, x.dat, x.RowNum), Lapack.Singular);
        }

        public unsafe void SolveWithSimpleDriver(IMatrix b)
        {
            ComplexGeneralMatrix x = (ComplexGeneralMatrix)b;
            // Same fallback with the solving drivers, so x.dat receives the solution and ap keeps
            // the factors for later Solve calls.
            Factorize(() => Lapack.LAPACKE_zppsv(Lapack.ColMajor, Lapack.Upper, m_rownum, x.ColNum, ap, x.dat, x.RowNum), () => Lapack.LAPACKE_zhpsv(Lapack.ColMajor, Lapack.Upper, m_rownum, x.ColNum, ap, ipiv, x.dat, x.RowNum));
        }

        public unsafe void Invert()
        {
            // Works on factors already in ap (ComplexMatrix.Inv factorizes first) and overwrites
            // them with the inverse, so the factorized flag is cleared afterwards.
            Lapack.Check(m_isPositiveDefinite ? Lapack.LAPACKE_zpptri(Lapack.ColMajor, Lapack.Upper, m_rownum, ap) : Lapack.LAPACKE_zhptri(Lapack.ColMajor, Lapack.Upper, m_rownum, ap, ipiv), Lapack.Singular);
            m_isFactorized = false;
        }
        #endregion

        #region IDisosable の実装

        /// <summary>
        /// Frees the packed storage on the disposing path only.
        /// </summary>
        protected virtual unsafe void Dispose( bool disposing )
        {

            if( disposing )
            {
                Marshal.FreeHGlobal((IntPtr)ap);
                ap = null;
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
