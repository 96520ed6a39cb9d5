/*
 * Exception that carries a WorkspaceOperationError category along with the message. The
 * parameterless constructor sets the category to Other, and the others take it from the caller.
 * Error stays settable after construction.
 */
using System;

namespace Connecter.Model
{
    [Serializable]
    public class WorkspaceOperationException : Exception
    {
        public WorkspaceOperationError Error { get; set; }

        public WorkspaceOperationException()
        {
            Error = WorkspaceOperationError.Other;
        }

        public WorkspaceOperationException(string message, WorkspaceOperationError error) : base(message)
        {
            Error = error;
        }

        public WorkspaceOperationException(string message, Exception inner, WorkspaceOperationError error) : base(message, inner)
        {
            Error = error;
        }

        /// <summary>
        /// Serialization constructor used by the [Serializable] exception pattern; the base
        /// constructor restores the message and inner exception.
        /// </summary>
        protected WorkspaceOperationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
            if (info != null)
            {
                info.AddValue("Error", Error);
            }
        }
    }    
}
