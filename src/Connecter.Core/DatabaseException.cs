using System;
using System.Runtime.Serialization;

namespace Connecter
{
    /// <summary>
    /// A workspace database could not be read, written or extracted.
    /// </summary>
    [Serializable]
    public class DatabaseException : Exception
    {
        public DatabaseException() { }
        public DatabaseException(string message) : base(message) { }
        public DatabaseException(string message, Exception inner) : base(message, inner) { }
        protected DatabaseException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }
}
