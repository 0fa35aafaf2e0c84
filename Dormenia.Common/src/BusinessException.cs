/*
 * Serializable exception that carries an application error ID, a message, an inner exception and
 * an error index in its own settable properties.
 */
using System;

namespace Dormenia.Common
{
    [Serializable]
    public class BusinessException : Exception
    {
        private int _id;
        private String _exceptionmessage;
        private Exception _innerException;
        private int _errorIndex;

        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public String ExceptionMessage
        {
            get { return _exceptionmessage; }
            set { _exceptionmessage = value; }
        }

        public Exception InnerExcept
        {
            get { return _innerException; }
            set { _innerException = value; }
        }

        /// <summary>
        /// ErrorIndex stays 0 unless the four-argument constructor or the setter assigns it.
        /// </summary>
        public int ErrorIndex
        {
            get { return _errorIndex; }
            set { _errorIndex = value; }
        }

        public BusinessException()
            : base() { }

        /// <summary>
        /// These constructors store the message and inner exception only in the private fields and
        /// not in the base Exception, so the base Message and InnerException keep their defaults;
        /// read ExceptionMessage and InnerExcept instead.
        /// </summary>
        public BusinessException(int id, String message)
        {
            _id = id;
            _exceptionmessage = message;
        }

        public BusinessException(int id, String message, Exception innerException)
        {
            _id = id;
            _exceptionmessage = message;
            _innerException = innerException;
        }

        public BusinessException(int id, String message, Exception innerException, int errorIndex)
        {
            _id = id;
            _exceptionmessage = message;
            _innerException = innerException;
            _errorIndex = errorIndex;
        }
    }
}
