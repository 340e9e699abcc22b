/*
 * Declares the native routines of LAPACK's C interface that the matrix types call, together with
 * the constants they pass and one helper for their results. Every routine returns an int status,
 * and Check turns that status into a LatoolException: a negative value names the illegal argument,
 * and a positive one raises the caller's failure text, such as Singular or NotPositiveDefinite.
 * The pointer parameters take raw addresses, so the arrays behind them must stay in place for the
 * whole call. Complex data travels as doublecomplex, two doubles per element.
 */
using System.Runtime.InteropServices;

namespace LatoolNet
{
    /// <summary>
    /// The LAPACK routines that the matrices call, through LAPACK's C interface
    /// (liblapacke), on column-major storage.
    /// </summary>
    static unsafe class Lapack
    {
        /// <summary>
        /// DllImport resolves this name through the runtime's native library loader when a routine
        /// is first called. If no library with this Unix shared-object name can be found, that
        /// first call throws DllNotFoundException.
        /// </summary>
        const string Library = "liblapacke.so.3";

        /// <summary>
        /// LAPACKE's layout code for column-major order, passed as the first argument wherever a
        /// routine takes a layout. In this order, element (i, j) of an array with leading dimension
        /// lda sits at offset i + j*lda. For example, with lda 3, element (1, 2) is at 1 + 6 = 7.
        /// </summary>
        public const int ColMajor = 102;
        /// <summary>
        /// The C interface takes char arguments, so these are passed as single bytes. 'N' asks for
        /// the matrix itself rather than its transpose.
        /// </summary>
        public const byte NoTrans = (byte)'N';
        /// <summary>
        /// Upper and Lower choose which triangle of a symmetric or Hermitian matrix the packed or
        /// band storage holds.
        /// </summary>
        public const byte Upper = (byte)'U';
        public const byte Lower = (byte)'L';

        /// <summary>
        /// Failure texts that callers hand to Check; each is thrown only when a routine reports a
        /// positive status.
        /// </summary>
        public const string Singular = "The matrix is singular.";
        public const string NotPositiveDefinite = "The matrix is not positive definite.";

        /// <summary>
        /// Turns the info that a routine returns into a LatoolException.
        /// </summary>
        public static void Check(int info, string failure)
        {
            // A status of -k means argument k had an illegal value. For example, -4 becomes
            // "Argument 4 given to LAPACK is illegal."
            if (info < 0)
            {
                throw new LatoolException("Argument " + (-info) + " given to LAPACK is illegal.");
            }
            // A positive status is a numerical failure: an exactly zero pivot in the LU routines,
            // or a leading minor that is not positive definite in the Cholesky routines. Zero
            // falls through with no exception.
            if (info > 0)
            {
                throw new LatoolException(failure);
            }
        }

        // General
        [DllImport(Library)] public static extern int LAPACKE_dgetrf(int layout, int m, int n, double* a, int lda, int* ipiv);
        /// <summary>
        /// dgetrs reuses the LU factors and pivots that dgetrf left in a and ipiv, so factorizing
        /// once serves many right-hand sides. dgesv on the next line does both steps in one call
        /// and overwrites a.
        /// </summary>
        [DllImport(Library)] public static extern int LAPACKE_dgetrs(int layout, byte trans, int n, int nrhs, double* a, int lda, int* ipiv, double* b, int ldb);
        [DllImport(Library)] public static extern int LAPACKE_dgesv(int layout, int n, int nrhs, double* a, int lda, int* ipiv, double* b, int ldb);
        /// <summary>
        /// dgetri needs a and ipiv exactly as dgetrf left them, and it replaces a with the inverse.
        /// </summary>
        [DllImport(Library)] public static extern int LAPACKE_dgetri(int layout, int n, double* a, int lda, int* ipiv);
        /// <summary>
        /// dgels solves least squares for an m by n matrix through QR or LQ. The first n rows of b
        /// receive the solution, so b must have max(m, n) rows.
        /// </summary>
        [DllImport(Library)] public static extern int LAPACKE_dgels(int layout, byte trans, int m, int n, int nrhs, double* a, int lda, double* b, int ldb);
        [DllImport(Library)] public static extern int LAPACKE_zgetrf(int layout, int m, int n, doublecomplex* a, int lda, int* ipiv);
        [DllImport(Library)] public static extern int LAPACKE_zgetrs(int layout, byte trans, int n, int nrhs, doublecomplex* a, int lda, int* ipiv, doublecomplex* b, int ldb);
        [DllImport(Library)] public static extern int LAPACKE_zgesv(int layout, int n, int nrhs, doublecomplex* a, int lda, int* ipiv, doublecomplex* b, int ldb);
        [DllImport(Library)] public static extern int LAPACKE_zgetri(int layout, int n, doublecomplex* a, int lda, int* ipiv);

        // General tridiagonal
        [DllImport(Library)] public static extern int LAPACKE_dgttrf(int n, double* dl, double* d, double* du, double* du2, int* ipiv);
        /// <summary>
        /// The tridiagonal factorization works on separate vectors rather than a 2-D array, so
        /// dgttrf takes no layout. dl and du hold n-1 elements each, and du2 receives the n-2
        /// fill-in elements that dgttrs needs later.
        /// </summary>
        [DllImport(Library)] public static extern int LAPACKE_dgttrs(int layout, byte trans, int n, int nrhs, double* dl, double* d, double* du, double* du2, int* ipiv, double* b, int ldb);
        [DllImport(Library)] public static extern int LAPACKE_zgttrf(int n, doublecomplex* dl, doublecomplex* d, doublecomplex* du, doublecomplex* du2, int* ipiv);
        [DllImport(Library)] public static extern int LAPACKE_zgttrs(int layout, byte trans, int n, int nrhs, doublecomplex* dl, doublecomplex* d, doublecomplex* du, doublecomplex* du2, int* ipiv, doublecomplex* b, int ldb);

        // General band
        [DllImport(Library)] public static extern int LAPACKE_dgbtrf(int layout, int m, int n, int kl, int ku, double* ab, int ldab, int* ipiv);
        /// <summary>
        /// For band storage that will be factorized, ldab must be at least 2*kl + ku + 1. The extra
        /// kl rows hold the fill-in created by pivoting.
        /// </summary>
        [DllImport(Library)] public static extern int LAPACKE_dgbtrs(int layout, byte trans, int n, int kl, int ku, int nrhs, double* ab, int ldab, int* ipiv, double* b, int ldb);
        [DllImport(Library)] public static extern int LAPACKE_dgbsv(int layout, int n, int kl, int ku, int nrhs, double* ab, int ldab, int* ipiv, double* b, int ldb);
        /// <summary>
        /// These complex band routines declare ipiv as int[] rather than int*, so callers pass a
        /// managed array here instead of a pointer.
        /// </summary>
        [DllImport(Library)] public static extern int LAPACKE_zgbtrf(int layout, int m, int n, int kl, int ku, doublecomplex* ab, int ldab, int[] ipiv);
        [DllImport(Library)] public static extern int LAPACKE_zgbtrs(int layout, byte trans, int n, int kl, int ku, int nrhs, doublecomplex* ab, int ldab, int[] ipiv, doublecomplex* b, int ldb);
        [DllImport(Library)] public static extern int LAPACKE_zgbsv(int layout, int n, int kl, int ku, int nrhs, doublecomplex* ab, int ldab, int[] ipiv, doublecomplex* b, int ldb);

        // Symmetric and Hermitian packed, positive definite
        [DllImport(Library)] public static extern int LAPACKE_dpptrf(int layout, byte uplo, int n, double* ap);
        /// <summary>
        /// Packed storage keeps one triangle in n(n+1)/2 elements; for n = 3, that is 6 elements.
        /// </summary>
        [DllImport(Library)] public static extern int LAPACKE_dpptrs(int layout, byte uplo, int n, int nrhs, double* ap, double* b, int ldb);
        [DllImport(Library)] public static extern int LAPACKE_dppsv(int layout, byte uplo, int n, int nrhs, double* ap, double* b, int ldb);
        [DllImport(Library)] public static extern int LAPACKE_dpptri(int layout, byte uplo, int n, double* ap);
        [DllImport(Library)] public static extern int LAPACKE_zpptrf(int layout, byte uplo, int n, doublecomplex* ap);
        [DllImport(Library)] public static extern int LAPACKE_zpptrs(int layout, byte uplo, int n, int nrhs, doublecomplex* ap, doublecomplex* b, int ldb);
        [DllImport(Library)] public static extern int LAPACKE_zppsv(int layout, byte uplo, int n, int nrhs, doublecomplex* ap, doublecomplex* b, int ldb);
        [DllImport(Library)] public static extern int LAPACKE_zpptri(int layout, byte uplo, int n, doublecomplex* ap);

        // Symmetric and Hermitian packed, indefinite
        [DllImport(Library)] public static extern int LAPACKE_dsptrf(int layout, byte uplo, int n, double* ap, int* ipiv);
        [DllImport(Library)] public static extern int LAPACKE_dsptrs(int layout, byte uplo, int n, int nrhs, double* ap, int* ipiv, double* b, int ldb);
        [DllImport(Library)] public static extern int LAPACKE_dspsv(int layout, byte uplo, int n, int nrhs, double* ap, int* ipiv, double* b, int ldb);
        [DllImport(Library)] public static extern int LAPACKE_dsptri(int layout, byte uplo, int n, double* ap, int* ipiv);
        /// <summary>
        /// The complex counterparts are Hermitian (zh) routines, not complex symmetric ones.
        /// </summary>
        [DllImport(Library)] public static extern int LAPACKE_zhptrf(int layout, byte uplo, int n, doublecomplex* ap, int[] ipiv);
        [DllImport(Library)] public static extern int LAPACKE_zhptrs(int layout, byte uplo, int n, int nrhs, doublecomplex* ap, int[] ipiv, doublecomplex* b, int ldb);
        [DllImport(Library)] public static extern int LAPACKE_zhpsv(int layout, byte uplo, int n, int nrhs, doublecomplex* ap, int[] ipiv, doublecomplex* b, int ldb);
        [DllImport(Library)] public static extern int LAPACKE_zhptri(int layout, byte uplo, int n, doublecomplex* ap, int[] ipiv);

        // Symmetric and Hermitian tridiagonal, positive definite
        [DllImport(Library)] public static extern int LAPACKE_dpttrf(int n, double* d, double* e);
        [DllImport(Library)] public static extern int LAPACKE_dpttrs(int layout, int n, int nrhs, double* d, double* e, double* b, int ldb);
        [DllImport(Library)] public static extern int LAPACKE_dptsv(int layout, int n, int nrhs, double* d, double* e, double* b, int ldb);
        /// <summary>
        /// A Hermitian diagonal is real, so d is double* while e holds the complex off-diagonal
        /// elements.
        /// </summary>
        [DllImport(Library)] public static extern int LAPACKE_zpttrf(int n, double* d, doublecomplex* e);
        /// <summary>
        /// Unlike dpttrs, zpttrs takes uplo, which says whether e holds the superdiagonal or the
        /// subdiagonal of A.
        /// </summary>
        [DllImport(Library)] public static extern int LAPACKE_zpttrs(int layout, byte uplo, int n, int nrhs, double* d, doublecomplex* e, doublecomplex* b, int ldb);

        // Symmetric and Hermitian band, positive definite
        [DllImport(Library)] public static extern int LAPACKE_dpbtrf(int layout, byte uplo, int n, int kd, double* ab, int ldab);
        [DllImport(Library)] public static extern int LAPACKE_dpbtrs(int layout, byte uplo, int n, int kd, int nrhs, double* ab, int ldab, double* b, int ldb);
        [DllImport(Library)] public static extern int LAPACKE_dpbsv(int layout, byte uplo, int n, int kd, int nrhs, double* ab, int ldab, double* b, int ldb);
        [DllImport(Library)] public static extern int LAPACKE_zpbtrf(int layout, byte uplo, int n, int kd, doublecomplex* ab, int ldab);
        [DllImport(Library)] public static extern int LAPACKE_zpbtrs(int layout, byte uplo, int n, int kd, int nrhs, doublecomplex* ab, int ldab, doublecomplex* b, int ldb);
        [DllImport(Library)] public static extern int LAPACKE_zpbsv(int layout, byte uplo, int n, int kd, int nrhs, doublecomplex* ab, int ldab, doublecomplex* b, int ldb);
    }
}
