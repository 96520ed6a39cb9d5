/*
 * Exception for failures while reading data; it derives from DataException and passes its message
 * and inner exception straight to that base.
 */
using System;

namespace Connecter.Model
{
    [Serializable]
    public class DataReadException : DataException
    {
        public DataReadException()
        {
        }

        public DataReadException(string message)
            : base(message)
        {
        }

        public DataReadException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
