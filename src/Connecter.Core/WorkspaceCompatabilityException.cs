/*
 * Derives directly from Exception, not from WorkspaceException, so handlers that catch
 * WorkspaceException miss it; constructors pass straight to the base, and the protected one serves
 * serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Connecter
{
    [Serializable]
    public class WorkspaceCompatabilityException : Exception
    {
        public WorkspaceCompatabilityException() { }
        public WorkspaceCompatabilityException(string message) : base(message) { }
        public WorkspaceCompatabilityException(string message, Exception inner) : base(message, inner) { }
        protected WorkspaceCompatabilityException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }
}
