/*
 * Workspace management exception carrying a message and an optional inner exception, so callers
 * can also catch it as a WorkspaceManagementException.
 */
using System;

namespace Connecter.Workspace.Core
{
    [Serializable]
    public class RequiredWorkspaceItemNotFoundException : WorkspaceManagementException
    {
        public RequiredWorkspaceItemNotFoundException() { }
        public RequiredWorkspaceItemNotFoundException(string message) : base(message) { }
        public RequiredWorkspaceItemNotFoundException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Restores an instance from serialized data, matching the Serializable attribute.
        /// </summary>
        protected RequiredWorkspaceItemNotFoundException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
