using System;
using System.Runtime.Serialization;


namespace Connecter
{
    /// <summary>
    /// Used to signal an error with any part of the application's
    /// initialization.
    /// </summary>
    [Serializable]
    public class ApplicationInitializationException : Exception
    {
        /// <summary>
        /// Initiates a new instance of 'ApplicationInitializationException'.
        /// </summary>
        public ApplicationInitializationException()
            : base()
        {
        }

        /// <summary>
        /// Initiates a new instance of 'ApplicationInitializationException'.
        /// </summary>
        /// <param name="message">Message for the error associated with the ApplicationInitializationException.</param>
        public ApplicationInitializationException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initiates a new instance of 'ApplicationInitializationException'.
        /// </summary>
        /// <param name="message">Message for the error associated with the ApplicationInitializationException.</param>
        /// <param name="inner">Error that occurred prior to this exception.</param>
        public ApplicationInitializationException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initiates a new instance of 'ApplicationInitializationException'.
        /// </summary>
        /// <param name="info">Details about the serialization process.</param>
        /// <param name="context">Information about the source or destination of the serialization process.</param>
        protected ApplicationInitializationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
