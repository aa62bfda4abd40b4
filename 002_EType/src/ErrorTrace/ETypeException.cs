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
    }
}
