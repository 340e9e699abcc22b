/*
 * Holds a square complex Hermitian tridiagonal matrix as a real diagonal d and a complex
 * subdiagonal e in unmanaged memory; the indexer derives each superdiagonal element as the
 * conjugate of the subdiagonal element below it. Factorize runs zpttrf, which overwrites d and e
 * in place with an L*D*L^H factorization, and Solve then applies zpttrs with those factors.
 * SolveWithSimpleDriver always throws, so this matrix must be factorized before
 * LinearEquation.Solve is used on it. Writes on the three diagonals clear the factorized flag.
 */
using System;
using System.Runtime.InteropServices;

namespace LatoolNet
{
    internal partial class ComplexHermitianTridiagonalMatrix : IComplexMatrix, IDisposable
    {
        /// <summary>
        /// Real-valued because a Hermitian diagonal is real; after Factorize it holds the diagonal
        /// of D.
        /// </summary>
        unsafe double* d; // This holds the diagonal elements of the matrix
        /// <summary>
        /// Only the subdiagonal is stored; the superdiagonal is produced by conjugating these
        /// entries in the indexer.
        /// </summary>
        unsafe doublecomplex* e;
        // On entry,
        // -----------
        // (1) when n=1,No memory is required for ecomplex.
        // (2) The (n-1) element of ecomplex contains the subdiagonal elements of the tridiagonal matrix A
        //
        // On return
        // ------------
        // (1) if info = 0, ecomplex is overwritten by the (n-1) subdiagonal elements of the unit bidiagonal factor L
        // from the L*D*L**T factorization of A. Here L has 1's on the diagonal.
        // (2) ecomplex can also used as workspace.

        int[] ipiv = null;


        int m_rownum;
        int m_colnum;

        bool m_isFactorized  = false;
        bool m_isPositiveDefinite  = false;

        public unsafe ComplexHermitianTridiagonalMatrix(int rownum, int colnum)
        {
            if (rownum != colnum)
            {
                throw new LatoolException("Number of rows and columns must be equal for symmetric matrix.");
            }

            m_rownum = rownum;
            m_colnum = colnum;


            // Example: rownum=5 gives 5 diagonal slots and, below, 4 subdiagonal slots.
            ulong dSize = (ulong)(uint)rownum * sizeof(double);
            if (dSize > uint.MaxValue)
            {
                d = (double*)Marshal.AllocHGlobal(-1);
            }
            else
            {
                d = (double*)Marshal.AllocHGlobal((int)dSize);
            }

            // With rownum=1 there is no subdiagonal and this requests zero bytes.
            ulong eSize = (ulong)(uint)(rownum - 1) * (ulong)sizeof(doublecomplex);
            if (eSize > uint.MaxValue)
            {
                e = (doublecomplex*)Marshal.AllocHGlobal(-1);
            }
            else
            {
                e = (doublecomplex*)Marshal.AllocHGlobal((int)eSize);
            }

            // Zeroing things out
            for (uint i = 0; i < (rownum); ++i)
            {
                d[i] = 0.0;
            }

            // Runs rownum-1 times, so for a 1x1 matrix e is never touched; both arrays are zeroed
            // because AllocHGlobal does not clear memory.
            for (uint i = 0; i < (rownum - 1); ++i)
            {
                e[i] = new doublecomplex(0.0);

            }




            // Banking for the solver(for the factorized form)
            ipiv = new int[rownum];
            m_isFactorized = false;

        }

        /// <summary>
        /// Deep copy of both native arrays, the pivots and both flags.
        /// </summary>
        unsafe ComplexHermitianTridiagonalMatrix(ComplexHermitianTridiagonalMatrix orig)
        {
            m_rownum = orig.m_rownum;
            m_colnum = orig.m_colnum;
            d = (double*)Marshal.AllocHGlobal(m_rownum * sizeof(double));
            e = (doublecomplex*)Marshal.AllocHGlobal((m_rownum - 1) * sizeof(doublecomplex));
            for (int i = 0; i < m_rownum; ++i)
            {
                d[i] = orig.d[i];
            }
            for (int i = 0; i < m_rownum - 1; ++i)
            {
                e[i] = orig.e[i];
            }
            ipiv = (int[])orig.ipiv.Clone();
            m_isFactorized = orig.m_isFactorized;
            m_isPositiveDefinite = orig.m_isPositiveDefinite;
        }

        #region IMatrix インターフェースの実装
        public IComplexMatrix Clone()
        {
            return new ComplexHermitianTridiagonalMatrix(this);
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
                // Only the real part is stored, so the diagonal is returned with zero imaginary
                // part.
                if (i == j)
                {
                    Complex retValue = new Complex(d[i], 0.0);

                    return retValue;
                }
                else if (i == j + 1)
                {
                    // Below the diagonal, element (j+1, j) is e[j].
                    doublecomplex tmpEcomplex = e[j];
                    Complex retValue = new Complex(tmpEcomplex.dr, tmpEcomplex.di);

                    return retValue;
                }
                else if (j == i + 1)
                {
                    // Above the diagonal, (i, i+1) is the conjugate of e[i]; e.g. e[0]=2+3i reads
                    // as 2-3i at (0,1).
                    doublecomplex tmpEcomplex = e[i];
                    Complex retValue = new Complex(tmpEcomplex.dr, -tmpEcomplex.di);

                    return retValue;
                }
                else
                {
                    // Everything farther than one diagonal away is structurally zero.
                    Complex retValue = new Complex(0.0, 0.0);
                    return retValue;
                }
            }

            set
            {
                if( i == j )
                {
                    // A diagonal value with nonzero imaginary part cannot be held in d and raises
                    // LatoolException.
                    if( value.Imag != 0.0)
                    {
                        throw new LatoolException("Hermitian tridiagonal indefinite matrix is not supported by LAPACK. Please use Matrix::ComplexHermitian.");
                    }
                    d[i] = value.Real;
                }
                else if( i == j + 1 )
                {
                    e[j].dr = value.Real;
                    e[j].di = value.Imag;
                }
                else if( j == i + 1 )
                {
                    e[i].dr = value.Real;
                    // Stored conjugated, so reading (i, i+1) back returns the value and reading
                    // (i+1, i) returns its conjugate.
                    e[i].di = -value.Imag;
                }
                else
                {
                    // Positions off the three diagonals are dropped without error and without
                    // clearing the factorized flag.
                    return;
                }
                m_isFactorized = false;

                return;
            }
        }
        #endregion



        public MatrixType Type
        {
            get { return MatrixType.ComplexHermitianTridiagonal; }
        }


        public bool IsFactorized
        {
            get { return m_isFactorized; }
        }

        public void Invert()
        {
            throw new LatoolException("Inversion of tridiagonal matrix is not supported by LAPACK.");
        }

        public unsafe void Factorize()
        {
            // zpttrf overwrites d and e with the factors; the status is checked with the
            // NotPositiveDefinite kind.
            Lapack.Check(Lapack.LAPACKE_zpttrf(m_rownum, d, e), Lapack.NotPositiveDefinite);
            m_isFactorized = true;
        }

        public unsafe void Solve(IMatrix b)
        {
            ComplexGeneralMatrix x = (ComplexGeneralMatrix)b;
            // Lapack.Lower tells zpttrs that e holds the subdiagonal, matching the indexer's
            // storage; d and e must already hold factors.
            Lapack.Check(Lapack.LAPACKE_zpttrs(Lapack.ColMajor, Lapack.Lower, m_rownum, x.ColNum, d, e, x.dat, x.RowNum), Lapack.NotPositiveDefinite);
        }

        public void SolveWithSimpleDriver( IMatrix b )
        {
            // Always throws, so an unfactorized matrix of this type fails in LinearEquation.Solve;
            // calling Factorize first makes Solve take the factored path instead.
            throw new LatoolException("The routine for solving linear equation (zptsv) may not work. Please factorize first then solve.");
        }
        #region IDisosable の実装

        /// <summary>
        /// Frees both native arrays and nulls the pointers.
        /// </summary>
        protected virtual unsafe void Dispose(bool disposing)
        {
            if (disposing)
            {
                Marshal.FreeHGlobal((IntPtr)d);
                d = null;
                Marshal.FreeHGlobal((IntPtr)e);
                e = null;
                ipiv = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        #endregion
    } //End of ComplexHermitianTridiagonalMatrix Class
}//End of LatoolNet
