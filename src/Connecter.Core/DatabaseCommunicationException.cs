/*
 * Gives DatabaseException a distinct subtype that callers can catch on its own; each constructor
 * passes straight to the base, and the protected one rebuilds the exception during serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Connecter
{
    [Serializable]
    public class DatabaseCommunicationException : DatabaseException
    {
        public DatabaseCommunicationException() { }
        public DatabaseCommunicationException(string message) : base(message) { }
        public DatabaseCommunicationException(string message, Exception inner) : base(message, inner) { }
        protected DatabaseCommunicationException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }
}
