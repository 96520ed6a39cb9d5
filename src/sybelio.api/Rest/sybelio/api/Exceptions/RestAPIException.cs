/*
 * Plain exception type carrying a message and optional inner exception, with the protected
 * constructor used to rebuild it from SerializationInfo on deserialization.
 */
using System;

namespace sybelio.api.Exceptions {
    [Serializable]
    public class RestAPIException : Exception {
        public RestAPIException() {
        }

        public RestAPIException( string message )
            : base( message ) {
        }

        public RestAPIException( string message, Exception inner )
            : base( message, inner ) {
        }

        protected RestAPIException( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
            : base( info, context ) {
        }
    }
}
