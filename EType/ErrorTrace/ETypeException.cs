using System;

namespace EType.ErrorTrace
{
    /// <summary>
    /// The exception EType throws; each one is pushed into ExceptionTrace as it is thrown
    /// </summary>
    public class ETypeException : Exception
    {
        public ETypeException(string message) : base(message)
        {
        }

        public ETypeException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Make an exception and push it into ExceptionTrace, ready to be thrown
        /// </summary>
        internal static ETypeException Trace(string message, Exception innerException = null)
        {
            ETypeException exception = new ETypeException(message, innerException);
            ExceptionTrace.Instance.Push(exception);
            return exception;
        }
    }
}
