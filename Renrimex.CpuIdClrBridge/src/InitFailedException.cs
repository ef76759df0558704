/*
 * Raised when the native CPUID library can't start. Either it can't be loaded, and the load error
 * becomes the inner exception, or it returns an error code pair, which is formatted into the
 * message.
 */
using System;

namespace Renrimex.CpuIdClrBridge
{
    /// <summary>
    /// The CPUID library could not be initialized.
    /// </summary>
    [Serializable]
    public class InitFailedException : Exception
    {
        public InitFailedException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }

        internal InitFailedException(CpuIdErrorCode errorCode, CpuIdExtendedErrorCode extendedErrorCode)
            : this(string.Format("CPUID library initialization failed: {0} ({1})", errorCode, extendedErrorCode))
        {
        }
    }
}
