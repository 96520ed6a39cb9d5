using System;
using System.Runtime.Serialization;


namespace Connecter
{
    /// <summary>
    /// Used in SDB repository when a workspace is being used.
    /// </summary>
    [Serializable]
    public class WorkspaceAlreadyInUseException : Exception
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public WorkspaceAlreadyInUseException()
            : base()
        {
        }

        /// <summary>
        /// Custom Constructor
        /// </summary>
        /// <param name="message">Message for the error associated with the WorkspaceAlreadyInUseException.</param>
        public WorkspaceAlreadyInUseException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Custom constructor
        /// </summary>
        /// <param name="message">Message for the error associated with the WorkspaceAlreadyInUseException.</param>
        /// <param name="inner">Error that occurred prior to this exception.</param>
        public WorkspaceAlreadyInUseException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Constructor to Serialize the Exception
        /// </summary>
        /// <param name="info">Details about the serialization process.</param>
        /// <param name="context">Information about the source or destination of the serialization process.</param>
        protected WorkspaceAlreadyInUseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
