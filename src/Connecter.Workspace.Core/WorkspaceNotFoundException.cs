/*
 * Unlike the other workspace exceptions, this one takes a WorkspaceType in each public
 * constructor, so a catcher can tell which workspace was missing; ValidateWorkspacesAction throws
 * it tagged CurrentWorkspace.
 */
using System;

namespace Connecter.Workspace.Core
{
    /// <summary>
    /// Workspace not found exception.
    /// </summary>
    [Serializable]
    public class WorkspaceNotFoundException : WorkspaceExceptionBase
    {
        public WorkspaceNotFoundException(WorkspaceType workspaceType) : base(workspaceType) { }
        public WorkspaceNotFoundException(WorkspaceType workspaceType, string message) : base(workspaceType, message) { }
        public WorkspaceNotFoundException(WorkspaceType workspaceType, string message, Exception inner) : base(workspaceType, message, inner) { }
        /// <summary>
        /// Restores an instance from serialized data, matching the Serializable attribute.
        /// </summary>
        protected WorkspaceNotFoundException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
