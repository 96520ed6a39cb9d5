/*
 * Gives WorkspaceException a separate subtype for its own catch blocks; each constructor passes
 * straight to the base, and the protected one restores the exception when it is deserialized.
 */
using System;
using System.Runtime.Serialization;

namespace Connecter
{
    [Serializable]
    public class WorkspaceNotAccessibleException : WorkspaceException
    {
        public WorkspaceNotAccessibleException() { }
        public WorkspaceNotAccessibleException(string message) : base(message) { }
        public WorkspaceNotAccessibleException(string message, Exception inner) : base(message, inner) { }
        protected WorkspaceNotAccessibleException(
          SerializationInfo info,
          StreamingContext context) : base(info, context) { }
    }
}
