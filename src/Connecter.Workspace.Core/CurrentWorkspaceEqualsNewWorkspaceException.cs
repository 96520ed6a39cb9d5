/*
 * Raised when the new workspace's path matches the current workspace's path;
 * ValidateWorkspacesAction throws it with both paths in the message.
 */
using System;

namespace Connecter.Workspace.Core
{
    [Serializable]
    public class CurrentWorkspaceEqualsNewWorkspaceException : WorkspaceManagementException
    {
        public CurrentWorkspaceEqualsNewWorkspaceException() { }
        public CurrentWorkspaceEqualsNewWorkspaceException(string message) : base(message) { }
        public CurrentWorkspaceEqualsNewWorkspaceException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Restores an instance from serialized data, matching the Serializable attribute.
        /// </summary>
        protected CurrentWorkspaceEqualsNewWorkspaceException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
