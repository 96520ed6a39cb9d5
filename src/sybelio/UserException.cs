using System;
using System.Runtime.Serialization;

namespace Connecter
{
    /// <summary>
    /// An error whose message is written for the user and may be shown as it is.
    /// </summary>
    [Serializable]
    public class UserException : Exception
    {
        public UserException()
        {
        }

        public UserException(string message) : base(message) { }

        public UserException(string message, Exception inner) : base(message, inner) { }

        protected UserException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
