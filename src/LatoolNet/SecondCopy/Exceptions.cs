/*
 * Defines the exception thrown by the library's range checks and unsupported operations.
 */
using System;

namespace LatoolNet
{
    /// <summary>
    /// Exception class
    /// </summary>
    public class LatoolException : ApplicationException
    {
        public LatoolException(string message)
            : base(message)
        { }
    }

}
