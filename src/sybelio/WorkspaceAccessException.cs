using System;
using System.Runtime.Serialization;

namespace Connecter
{
    /// <summary>
    /// The current user may not reach or use a workspace; the message says why.
    /// </summary>
    [Serializable]
    public class WorkspaceAccessException : Exception
    {
        public WorkspaceAccessException()
        {
        }

        public WorkspaceAccessException(string message) : base(message) { }

        public WorkspaceAccessException(string message, Exception inner) : base(message, inner) { }

        protected WorkspaceAccessException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
