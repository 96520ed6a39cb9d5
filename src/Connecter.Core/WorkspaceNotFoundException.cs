using System;
using System.Runtime.Serialization;


namespace Connecter
{
    /// <summary>
    /// Carries no extra state, so the base class restores everything on deserialization. Any field
    /// added here must also be written in a GetObjectData override and read back, as DataException
    /// does with ReasonCode.
    /// </summary>
    [Serializable]
    public class WorkspaceNotFoundException : Exception
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public WorkspaceNotFoundException()
            : base()
        {
        }

        /// <summary>
        /// Custom constructor.
        /// </summary>
        /// <param name="message">Message for the error associated with the WorkspaceNotFoundException.</param>
        public WorkspaceNotFoundException(string message) 
            : base(message)
        {
        }

        /// <summary>
        /// Custom constructor.
        /// </summary>
        /// <param name="message">Message for the error associated with the WorkspaceNotFoundException.</param>
        /// <param name="inner">Error that occurred prior to this exception.</param>
        public WorkspaceNotFoundException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Constructor to Serialize the Exception.
        /// </summary>
        /// <param name="info">Details about the serialization process.</param>
        /// <param name="context">Information about the source or destination of the serialization process.</param>
        protected WorkspaceNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
