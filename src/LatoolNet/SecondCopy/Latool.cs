/*
 * Holds the storage and bookkeeping part of the matrix classes behind IDoubleMatrix and
 * IComplexMatrix: native buffers from NativeHeap, row and column counts, and a factorized flag.
 * Each class reports a fixed MatrixType, clones itself through its own copy constructor, and frees
 * its buffers when Dispose is called. The tridiagonal and banded classes reject Invert with a
 * LatoolException. Validator supplies the shared index check that Matrix runs before its element
 * reads and writes. The pointers refer to raw native memory, so an instance should not be used
 * after Dispose.
 */
using System;

namespace LatoolNet
{
    /// <summary>
    /// Represents the matrix which class type is DoubleGeneralMatrix.
    /// </summary>
    internal unsafe partial class DoubleGeneralMatrix : IDoubleMatrix, IDisposable
    {
        /// <summary>
        /// Internal rather than private, so other code in the assembly can reach the native buffer
        /// directly.
        /// </summary>
        internal double* dat;
        int* ipiv;
        
        int m_rownum;
        int m_colnum;

        /// <summary>
        /// Matrix.Inv reads this through IsFactorized to decide whether Factorize must run before
        /// Invert.
        /// </summary>
        bool m_isFactorized;

        /// <summary>
        /// Frees both buffers but leaves the fields holding their addresses; Dispose(true) does its
        /// own freeing and clears the fields.
        /// </summary>
        void FreeNativeMemory()
        {
            NativeHeap.Free(dat);
            NativeHeap.Free(ipiv);
        }

        public virtual IDoubleMatrix Clone()
        {
            // Builds a new instance from this one through the copy constructor; Matrix.Clone wraps
            // the returned object in a new Matrix.
            return new DoubleGeneralMatrix(this);
        }

        public virtual int RowNum
        {
            get { return m_rownum; }
        }

        public virtual int ColNum
        {
            get { return m_colnum; }
        }

        public virtual MatrixType Type
        {
            get { return MatrixType.DoubleGeneral; }
        }

        public virtual bool IsFactorized
        {
            get { return m_isFactorized; }
        }
        
        protected virtual void Dispose(bool disposing)
        {
            // Native memory is released only on the explicit Dispose path; with disposing false
            // nothing happens here. Each pointer is nulled after Free so the object no longer
            // refers to released memory.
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
            this.Dispose(true);
            // Tells the GC not to finalize this object, since its native memory has just been
            // released.
            System.GC.SuppressFinalize(this);
        }
    }
}

namespace LatoolNet
{
    /// <summary>
    /// Represents the matrix which class type is DoubleGeneralTridiagonalMatrix.
    /// </summary>
    internal unsafe partial class DoubleGeneralTridiagonalMatrix : IDoubleMatrix, IDisposable
    {
        double* d;
        double* dl;
        double* du;
        double* du2;

        int* ipiv;

        int m_rownum;
        int m_colnum;

        bool m_isFactorized;

        /// <summary>
        /// Frees all five buffers and nulls each field; Dispose(true) reuses this method instead of
        /// repeating the steps.
        /// </summary>
        void FreeNativeMemory()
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
 
        public virtual IDoubleMatrix Clone()
        {
            return new DoubleGeneralTridiagonalMatrix(this);
        }

        public virtual int RowNum
        {
            get { return m_rownum; }
        }

        public virtual int ColNum
        {
            get { return m_colnum; }
        }

        public virtual MatrixType Type
        {
            get { return MatrixType.DoubleGeneralTridiagonal; }
        }

        public virtual bool IsFactorized
        {
            get { return m_isFactorized; }
        }

        public virtual void Invert()
        {
            // Always throws, so Matrix.Inv on this type fails. When the matrix was not yet
            // factorized, Matrix.Inv calls Factorize first, so the factorization has already run
            // before this exception.
            throw new LatoolException("Inversion of tridiagonal matrix is not supported by LAPACK.");
        }
        
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                FreeNativeMemory();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}

namespace LatoolNet
{
    /// <summary>
    /// Represents the matrix which class type is DoubleGeneralBandMatrix.
    /// </summary>
    internal unsafe partial class DoubleGeneralBandMatrix : IDoubleMatrix, IDisposable
    {
        int* ipiv;
        double* ab;

        int m_rownum;
        int m_colnum;

        /// <summary>
        /// Band counts taken from Matrix's constructors. The bandWidth constructor passes
        /// (bandWidth - 1) / 2 as both, so width 5 gives two on each side. Width 3 goes to the
        /// tridiagonal class instead, and even widths are rejected before this class is built.
        /// </summary>
        int m_ku;
        int m_kl;

        int m_ldab;
        
        bool m_isFactorized;

        void FreeNativeMemory()
        {
            NativeHeap.Free(ab);
            NativeHeap.Free(ipiv);
        }

        public virtual IDoubleMatrix Clone()
        {
            return new DoubleGeneralBandMatrix(this);
        }

        public virtual int RowNum
        {
            get { return m_rownum; }
        }

        public virtual int ColNum
        {
            get { return m_colnum; }
        }

        public virtual MatrixType Type
        {
            get { return MatrixType.DoubleGeneralBand; }
        }

        public virtual bool IsFactorized
        {
            get { return m_isFactorized; }
        }

        public virtual void Invert()
        {
            // Banded matrices cannot be inverted through Matrix.Inv; factorization may still run
            // first, as in the tridiagonal case.
            throw new LatoolException("Inversion of banded matrix is not supported by LAPACK.");
        }

        /// <summary>
        /// Frees and clears ab and ipiv only when called through Dispose().
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                NativeHeap.Free(ab);
                ab = null;
                NativeHeap.Free(ipiv);
                ipiv = null;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}

namespace LatoolNet
{
    /// <summary>
    /// Represents the matrix which class type is DoubleSymmetricMatrix.
    /// </summary>
    internal unsafe partial class DoubleSymmetricMatrix : IDoubleMatrix, IDisposable
    {
        /// <summary>
        /// Internal like dat in the general class, so the native buffer is reachable within the
        /// assembly.
        /// </summary>
        internal double* a;
        int* ipiv;
        
        int m_rownum;
        int m_colnum;

        bool m_isFactorized;
        bool m_isPositiveDefinite;

        /// <summary>
        /// Releases only a; the Dispose path below frees both a and ipiv and nulls the fields.
        /// </summary>
        void FreeNativeMemory()
        {
            NativeHeap.Free(a);
        }

        /// <summary>
        /// Clone this instance.
        /// </summary>
        public virtual IDoubleMatrix Clone()
        {
            return new DoubleSymmetricMatrix(this);
        }

        public virtual int RowNum
        {
            get { return m_rownum; }
        }

        public virtual int ColNum
        {
            get { return m_colnum; }
        }

        public virtual MatrixType Type
        {
            get { return MatrixType.DoubleSymmetric; }
        }

        public virtual bool IsFactorized
        {
            get { return m_isFactorized; }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                NativeHeap.Free(a);
                a = null;
                NativeHeap.Free(ipiv);
                ipiv = null;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}

namespace LatoolNet
{
    /// <summary>
    /// Represents the matrix which class type is DoubleSymmetricTridiagonalMatrix.
    /// </summary>
    internal unsafe partial class DoubleSymmetricTridiagonalMatrix : IDoubleMatrix, IDisposable
    {
        double* d;
        double* e;

        int* ipiv;

        int m_rownum;
        int m_colnum;

        bool m_isFactorized;
        bool m_isPositiveDefinite;

        /// <summary>
        /// Frees d and e only; Dispose(true) also frees ipiv and nulls all three fields.
        /// </summary>
        void FreeNativeMemory()
        {
            NativeHeap.Free(d);
            NativeHeap.Free(e);
        }
 
        public virtual IDoubleMatrix Clone()
        {
            return new DoubleSymmetricTridiagonalMatrix(this);
        }

        public virtual int RowNum
        {
            get { return m_rownum; }
        }

        public virtual int ColNum
        {
            get { return m_colnum; }
        }

        public virtual MatrixType Type
        {
            get { return MatrixType.DoubleSymmetricTridiagonal; }
        }

        public virtual bool IsFactorized
        {
            get { return m_isFactorized; }
        }

        public virtual void Invert()
        {
            // Rejects inversion the same way the general tridiagonal class does.
            throw new LatoolException("Inversion of tridiagonal matrix is not supported by LAPACK.");
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                NativeHeap.Free(d);
                d = null;
                NativeHeap.Free(e);
                e = null;
                NativeHeap.Free(ipiv);
                ipiv = null;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}

namespace LatoolNet
{
    /// <summary>
    /// Represents the matrix which class type is DoubleSymmetricBandMatrix.
    /// </summary>
    internal unsafe partial class DoubleSymmetricBandMatrix : IDoubleMatrix, IDisposable
    {
        double* ap;
        
        int* ipiv;

        /// <summary>
        /// Set from Matrix's subnum and supernum arguments when the matrix is built with
        /// MatrixType.DoubleSymmetricBand.
        /// </summary>
        int m_ku;
        int m_kl;

        int m_rownum;
        int m_colnum;

        bool m_isFactorized;

        /// <summary>
        /// Releases only ap; Dispose(true) frees ap and ipiv and nulls both.
        /// </summary>
        void FreeNativeMemory()
        {
            NativeHeap.Free(ap);
        }

        public virtual IDoubleMatrix Clone()
        {
            return new DoubleSymmetricBandMatrix(this);
        }

        public virtual int RowNum
        {
            get { return m_rownum; }
        }

        public virtual int ColNum
        {
            get { return m_colnum; }
        }

        public virtual MatrixType Type
        {
            get { return MatrixType.DoubleSymmetricBand; }
        }

        public virtual bool IsFactorized
        {
            get { return m_isFactorized; }
        }

        public virtual void Invert()
        {
            // Like the general band class, this type cannot be inverted through Matrix.Inv.
            throw new LatoolException("Inversion of banded matrix is not supported by LAPACK.");
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                NativeHeap.Free(ap);
                ap = null;
                NativeHeap.Free(ipiv);
                ipiv = null;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}

namespace LatoolNet
{
    /// <summary>
    /// A shared bounds check that reads only RowNum and ColNum from the matrix it is given.
    /// </summary>
    internal class Validator
    {
        public static void CheckMatrixRange(IMatrix mat, int row, int col)
        {
            // row > RowNum - 1 is the same test as row >= RowNum, so valid indices run from 0 to
            // RowNum - 1. For a 3 x 3 matrix, (3, 0) throws with the message "(3, 0) is out of
            // range." A matrix with zero rows or columns rejects every index.
            if (row < 0 || col < 0 || row > mat.RowNum - 1 || col > mat.ColNum - 1)
                throw new LatoolException("(" + row.ToString() + ", " + col.ToString() + ") is out of range.");
        }
    }
}

namespace LatoolNet
{
    /// <summary>
    /// Represents the matrix which class type is ComplexGeneralMatrix.
    /// </summary>
    internal unsafe partial class ComplexGeneralMatrix : IComplexMatrix, IDisposable
    {
        /// <summary>
        /// Stores doublecomplex elements rather than the public Complex struct. The field is
        /// internal so the buffer is reachable within the assembly.
        /// </summary>
        internal doublecomplex* dat;
        int* ipiv;
        
        int m_rownum;
        int m_colnum;

        bool m_isFactorized;

        /// <summary>
        /// Frees both buffers but leaves the fields set; Dispose(true) frees them again on its own
        /// path and nulls them.
        /// </summary>
        void FreeNativeMemory()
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
            get { return m_rownum; }
        }

        public virtual int ColNum
        {
            get { return m_colnum; }
        }

        public virtual MatrixType Type
        {
            get { return MatrixType.ComplexGeneral; }
        }

        public virtual bool IsFactorized
        {
            get { return m_isFactorized; }
        }
        
        /// <summary>
        /// Only the explicit Dispose path releases memory, and each pointer is cleared right after
        /// it is freed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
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
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}

namespace LatoolNet
{
    /// <summary>
    /// Represents the matrix which class type is ComplexGeneralTridiagonalMatrix.
    /// </summary>
    internal unsafe partial class ComplexGeneralTridiagonalMatrix : IComplexMatrix, IDisposable
    {
        doublecomplex* d;
        doublecomplex* dl;
        doublecomplex* du;
        doublecomplex* du2;

        int* ipiv;

        int m_rownum;
        int m_colnum;

        bool m_isFactorized;

        /// <summary>
        /// Mirrors the double tridiagonal class: all five buffers are freed and each field is
        /// nulled.
        /// </summary>
        void FreeNativeMemory()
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
            get { return m_rownum; }
        }

        public virtual int ColNum
        {
            get { return m_colnum; }
        }

        public virtual MatrixType Type
        {
            get { return MatrixType.ComplexGeneralTridiagonal; }
        }

        public virtual bool IsFactorized
        {
            get { return m_isFactorized; }
        }

        public virtual void Invert()
        {
            // Always throws, so Matrix.Inv on this type fails after any pending Factorize call has
            // run.
            throw new LatoolException("Inversion for gengeral tridiagonal matrix is not supported by lapack.");
        }
        
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Reuses FreeNativeMemory, so the explicit Dispose path also leaves every pointer
                // null.
                FreeNativeMemory();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
