using System;
using System.Runtime.Serialization;


namespace Connecter
{
    /// <summary>
    /// Used in SDB repository when a workspace is corrupted.
    /// </summary>
    [Serializable]
    public class WorkspaceCorruptedException : Exception
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public WorkspaceCorruptedException()
            : base()
        {
        }

        /// <summary>
        /// Custom constructor.
        /// </summary>
        /// <param name="message">Message for the error associated with the WorkspaceCorruptedException.</param>
        public WorkspaceCorruptedException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Custom constructor.
        /// </summary>
        /// <param name="message">Message for the error associated with the WorkspaceCorruptedException.</param>
        /// <param name="inner">Error that occurred prior to this exception.</param>
        public WorkspaceCorruptedException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Constructor to Serialize the Exception.
        /// </summary>
        /// <param name="info">Details about the serialization process.</param>
        /// <param name="context">Information about the source or destination of the serialization process.</param>
        protected WorkspaceCorruptedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
