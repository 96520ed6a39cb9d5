/*
 * Exception carrying only a message and optional inner exception; it adds no fields of its own,
 * and the protected constructor lets the [Serializable] type be rebuilt from SerializationInfo
 * during deserialization.
 */
using System;

namespace sybelio.api.Rest.Exceptions {
    [Serializable]
    public class RestAPISessionException : Exception {
        public RestAPISessionException()
            : base() {
        }

        public RestAPISessionException( string message )
            : base( message ) {
        }

        public RestAPISessionException( string message, Exception inner )
            : base( message, inner ) {
        }

        protected RestAPISessionException( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
            : base( info, context ) {
        }
    }
}
