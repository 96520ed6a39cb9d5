/*
 * Defines a serializable exception type that derives straight from Exception. It offers
 * constructors for no arguments, for a message, and for a message with an inner exception, plus a
 * protected constructor used during deserialization.
 */
namespace Connecter
{
    using System;
    using System.ComponentModel.Composition;
    using System.Collections.Immutable;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;



    /// <summary>
    /// It derives directly from Exception, so handlers that catch UserException or
    /// AuthenticationException do not catch it.
    /// </summary>
    [Serializable]
    public class ActionStoppedException : Exception
    {
        /// <summary>
        /// With no message given, Message falls back to the default text of the base Exception.
        /// </summary>
        public ActionStoppedException()
        { }
        public ActionStoppedException(string message) : base(message) { }

        /// <summary>
        /// The inner exception is kept as InnerException, so the underlying cause stays visible to
        /// handlers.
        /// </summary>
        public ActionStoppedException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Deserialization calls this constructor; without it, deserializing the exception fails.
        /// </summary>
        protected ActionStoppedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
