/*
 * Exception raised when preview pixels can't be copied from native memory, with the standard
 * constructors, including the one used for serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Sybelio.FileFormats.C4D.Exceptions
{
    [Serializable]
    public class C4DException : Exception
    {
        public C4DException() { }
        public C4DException(string message) : base(message) { }
        public C4DException(string message, Exception inner) : base(message, inner) { }
        protected C4DException(
          SerializationInfo info,
          StreamingContext context)
            : base(info, context) { }
    }

}
