/*
 * Defines two serializable authentication exceptions, one for a bad username and one for a bad
 * password. Each passes the standard set of exception constructors through to
 * AuthenticationException, so callers can catch either one as that base type.
 */
using System;
using System.Runtime.Serialization;

namespace Connecter
{
    [Serializable]
    public class InvalidUsernameExeption : AuthenticationException
    {
        public InvalidUsernameExeption()
        {
        }

        public InvalidUsernameExeption(string message)
            : base(message)
        {
        }

        public InvalidUsernameExeption(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Serialization constructor. It lets a [Serializable] exception be rebuilt from
        /// SerializationInfo when it is deserialized.
        /// </summary>
        protected InvalidUsernameExeption(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class InvalidPasswordExeption : AuthenticationException
    {
        public InvalidPasswordExeption()
        {
        }

        public InvalidPasswordExeption(string message)
            : base(message)
        {
        }

        public InvalidPasswordExeption(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected InvalidPasswordExeption(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
