using System;

namespace Connecter.Model
{
    /// <summary>
    /// Raised when data cannot be written as asked; the write counterpart of DataReadException.
    /// </summary>
    [Serializable]
    public class DataWriteException : DataException
    {
        public DataWriteException()
        {
        }

        public DataWriteException(string message)
            : base(message)
        {
        }

        public DataWriteException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
