/*
 * Raised when the target folder already holds a file belonging to a workspace;
 * ValidateWorkspacesAction throws it for the new workspace.
 */
using System;

namespace Connecter.Workspace.Core
{
    [Serializable]
    public class FolderContainsWorkspaceException : WorkspaceManagementException
    {
        public FolderContainsWorkspaceException() { }
        public FolderContainsWorkspaceException(string message) : base(message) { }
        public FolderContainsWorkspaceException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Restores an instance from serialized data, matching the Serializable attribute.
        /// </summary>
        protected FolderContainsWorkspaceException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
