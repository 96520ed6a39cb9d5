/*
 * Declares a serializable exception type with the four standard constructors, each passing its
 * arguments to Exception. The protected constructor rebuilds the exception from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace Connecter
{
    [Serializable]
    public class ParameterNotFoundException : Exception
    {
        public ParameterNotFoundException()
        {}

        public ParameterNotFoundException(string message)
            : base(message)
        {}

        public ParameterNotFoundException(string message, Exception inner)
            : base(message, inner)
        {}

        protected ParameterNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {}
    }
}
