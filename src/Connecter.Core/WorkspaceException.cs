using System;
using System.Runtime.Serialization;

namespace Connecter
{
    /// <summary>
    /// A workspace could not be opened, initialized or used.
    /// </summary>
    [Serializable]
    public class WorkspaceException : Exception
    {
        public WorkspaceException() { }
        public WorkspaceException(string message) : base(message) { }
        public WorkspaceException(string message, Exception inner) : base(message, inner) { }
        protected WorkspaceException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }
}
