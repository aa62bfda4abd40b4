using System.Collections.Generic;

namespace EType.ErrorTrace
{
    /// <summary>
    /// A exception traceback class
    /// </summary>
    public class ExceptionTrace
    {
        /// <summary>
        /// Store error message
        /// </summary>
        private readonly List<ETypeException> _traceback = new List<ETypeException>();

        /// <summary>
        /// Class instance
        /// </summary>
        private static ExceptionTrace _instance;

        /// <summary>
        /// Is a singleton class
        /// </summary>
        private ExceptionTrace()
        {
        }

        /// <summary>
        /// Add exception message
        /// </summary>
        public void Push(ETypeException exception)
        {
            // limit 20 items
            if (_traceback.Count >= 20) _traceback.RemoveAt(0);
            // The check above runs before adding, so the list never exceeds 20 entries; index 0
            // holds the oldest push.
            _traceback.Add(exception);
        }

        /// <summary>
        /// Retrieve and remove last exception message
        /// </summary>
        public ETypeException Pop()
        {
            if (_traceback.Count > 0)
            {
                // Take the most recently pushed entry, so Pop is last-in, first-out.
                var exception = _traceback[_traceback.Count - 1];
                _traceback.RemoveAt(_traceback.Count - 1);
                return exception;
            }
            // An empty history yields null instead of throwing; Push also accepts null, so null
            // does not always mean empty.
            return null;
        }

        /// <summary>
        /// Clear all exception messages
        /// </summary>
        public void Reset()
        {
            // clear the messages
            _traceback.Clear();
        }

        /// <summary>
        /// Return buffer size
        /// </summary>
        public int Count => _traceback.Count;

        /// <summary>
        /// Get the only class instance
        /// </summary>
        public static ExceptionTrace Instance => _instance ?? (_instance = new ExceptionTrace());
    }
}
