using System.Runtime.InteropServices;

namespace LatoolNet
{
    /// <summary>
    /// Unmanaged memory for the arrays handed to LAPACK.
    /// </summary>
    static class NativeHeap
    {
        /// <summary>
        /// Uninitialized; throws OutOfMemoryException rather than returning null.
        /// </summary>
        public static unsafe void* Allocate(uint bytes)
        {
            return NativeMemory.Alloc(bytes);
        }

        /// <summary>
        /// Null is ignored, so nulled pointers may be freed again.
        /// </summary>
        public static unsafe void Free(void* p)
        {
            NativeMemory.Free(p);
        }
    }

    /// <summary>
    /// Complex element as LAPACK stores it (double complex): real part, then imaginary part.
    /// </summary>
    struct doublecomplex
    {
        /// <summary>
        /// Field order must stay real then imaginary to match LAPACK.
        /// </summary>
        public double dr;
        public double di;

        public doublecomplex(double d)
        {
            dr = d;
            di = 0.0;
        }
    }
}
