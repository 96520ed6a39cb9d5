namespace Connecter
{
    using System;
    using System.ComponentModel.Composition;
    using System.Collections.Immutable;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;



    /// <summary>
    /// Derives from Exception, not AuthenticationException, so handlers for rejected logins do not
    /// catch a failed token renewal.
    /// </summary>
    [Serializable]
    public class RefreshTokenFailedException : Exception
    {
        public RefreshTokenFailedException()
        { }
        public RefreshTokenFailedException(string message) : base(message) { }

        public RefreshTokenFailedException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Required for deserialization.
        /// </summary>
        protected RefreshTokenFailedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
