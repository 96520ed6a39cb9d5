using System;
using System.Runtime.Serialization;

namespace Connecter
{
    /// <summary>
    /// Authentication against an account or a service failed.
    /// </summary>
    [Serializable]
    public class AuthenticationException : Exception
    {
        public AuthenticationException() { }
        public AuthenticationException(string message) : base(message) { }
        public AuthenticationException(string message, Exception inner) : base(message, inner) { }
        protected AuthenticationException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }
}
