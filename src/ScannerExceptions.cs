/*
 * Defines two exception types, ScannerCommunicationException and ScannerOperationException. Each
 * offers only the three standard Exception constructors, so catch clauses can tell them apart from
 * other exceptions.
 */
using System;

namespace CyreTo.JCamNet
{
    public class ScannerCommunicationException : Exception
    {
        public ScannerCommunicationException()
        {
        }

        public ScannerCommunicationException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// The inner exception keeps the lower-level error when it is wrapped.
        /// </summary>
        public ScannerCommunicationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public class ScannerOperationException : Exception
    {
        public ScannerOperationException()
        {
        }

        public ScannerOperationException(string message)
            : base(message)
        {
        }

        public ScannerOperationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
