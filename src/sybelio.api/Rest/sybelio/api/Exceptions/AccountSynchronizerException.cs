/*
 * Exception type with no fields beyond a message and optional inner exception; the protected
 * constructor restores a [Serializable] instance from SerializationInfo when deserializing.
 */
using System;

namespace sybelio.api.Exceptions {
    [Serializable]
    public class AccountSynchronizerException : Exception {
        public AccountSynchronizerException() {
        }

        public AccountSynchronizerException( string message )
            : base( message ) {
        }

        public AccountSynchronizerException( string message, Exception inner )
            : base( message, inner ) {
        }

        protected AccountSynchronizerException( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
            : base( info, context ) {
        }
    }
}
