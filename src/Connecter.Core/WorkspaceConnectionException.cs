/*
 * Gives WorkspaceException a subtype that callers can catch on its own; each constructor passes
 * straight to the base, and the protected one rebuilds it during serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Connecter
{
    [Serializable]
    public class WorkspaceConnectionException : WorkspaceException
    {
        public WorkspaceConnectionException() { }
        public WorkspaceConnectionException(string message) : base(message) { }
        public WorkspaceConnectionException(string message, Exception inner) : base(message, inner) { }
        protected WorkspaceConnectionException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }
}
