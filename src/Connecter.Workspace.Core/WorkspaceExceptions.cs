// Written for the build: the base workspace exceptions and the two that 038 throws and no part
// holds, in the form of the exceptions beside them (FolderContainsWorkspaceException ...).
using System;

namespace Connecter.Workspace.Core
{
    /// <summary>
    /// A workspace operation failed in a way that is reported to the user.
    /// </summary>
    [Serializable]
    public class WorkspaceManagementException : Exception
    {
        public WorkspaceManagementException() { }
        public WorkspaceManagementException(string message) : base(message) { }
        public WorkspaceManagementException(string message, Exception inner) : base(message, inner) { }
        protected WorkspaceManagementException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }

    /// <summary>
    /// A workspace management error that names which workspace it is about.
    /// </summary>
    [Serializable]
    public class WorkspaceExceptionBase : WorkspaceManagementException
    {
        public WorkspaceType WorkspaceType { get; private set; }

        public WorkspaceExceptionBase(WorkspaceType workspaceType) { WorkspaceType = workspaceType; }
        public WorkspaceExceptionBase(WorkspaceType workspaceType, string message) : base(message) { WorkspaceType = workspaceType; }
        public WorkspaceExceptionBase(WorkspaceType workspaceType, string message, Exception inner) : base(message, inner) { WorkspaceType = workspaceType; }
        protected WorkspaceExceptionBase(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            WorkspaceType = (WorkspaceType)info.GetInt32("WorkspaceType");
        }

        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("WorkspaceType", (int)WorkspaceType);
        }
    }

    /// <summary>
    /// Thrown when a workspace path is empty or holds a character Connecter cannot use.
    /// </summary>
    [Serializable]
    public class InvalidWorkspacePathException : WorkspaceManagementException
    {
        public InvalidWorkspacePathException() { }
        public InvalidWorkspacePathException(string message) : base(message) { }
        public InvalidWorkspacePathException(string message, Exception inner) : base(message, inner) { }
        protected InvalidWorkspacePathException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }

    /// <summary>
    /// Thrown when a workspace's main database is missing.
    /// </summary>
    [Serializable]
    public class DatabaseNotFoundException : WorkspaceManagementException
    {
        public DatabaseNotFoundException() { }
        public DatabaseNotFoundException(string message) : base(message) { }
        public DatabaseNotFoundException(string message, Exception inner) : base(message, inner) { }
        protected DatabaseNotFoundException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
