namespace Connecter
{
    using System;
    using System.Runtime.Serialization;


    /// <summary>
    /// Exception for when an applicaton experiences a fatal execution error.
    /// </summary>
    [Serializable]
    public class UnrecoverableException : Exception
	{
        /// <summary>
        /// Initiates a new instance of 'UnrecoverableException'.
        /// </summary>
        public UnrecoverableException()
			: base()
		{
		}

        /// <summary>
        /// Initiates a new instance of 'UnrecoverableException'.
        /// </summary>
        /// <param name="message">Message for the error associated with the exception.</param>
        public UnrecoverableException(string message)
			: base(message)
		{
		}

        /// <summary>
        /// Initiates a new instance of 'UnrecoverableException'.
        /// </summary>
        /// <param name="message">Message for the error associated with the exception.</param>
        /// <param name="inner">Error that occurred prior to this exception.</param>
        public UnrecoverableException(string message, Exception inner)
            : base(message, inner)
		{
		}

        /// <summary>
        /// Initiates a new instance of 'UnrecoverableException'.
        /// </summary>
        /// <param name="info">Details about the serialization process.</param>
        /// <param name="context">Information about the source or destination of the serialization process.</param>
        protected UnrecoverableException(SerializationInfo info, StreamingContext context)
            : base(info, context)
		{
        }
    }
}
