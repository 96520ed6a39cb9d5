namespace Connecter
{
    using System;
    using System.ComponentModel.Composition;
    using System.Collections.Immutable;
    using System.Runtime.Serialization;



    /// <summary>
    /// Handlers catching WorkspaceAccessException also catch this; catch it first where missing
    /// permissions need their own handling.
    /// </summary>
    [Serializable]
    public class InsufficientPermissionsWorkspaceAccessException : WorkspaceAccessException
    {
        public InsufficientPermissionsWorkspaceAccessException()
        {
        }
        public InsufficientPermissionsWorkspaceAccessException(string message) : base(message) { }
        public InsufficientPermissionsWorkspaceAccessException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Deserialization calls this to rebuild the instance through the base type.
        /// </summary>
        protected InsufficientPermissionsWorkspaceAccessException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
