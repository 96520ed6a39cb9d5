/*
 * Workspace management exception with the standard message, inner-exception and serialization
 * constructors.
 */
using System;

namespace Connecter.Workspace.Core
{
    [Serializable]
    public class SyncFileLockedException: WorkspaceManagementException
    {
        public SyncFileLockedException() { }
        public SyncFileLockedException(string message) : base(message) { }
        public SyncFileLockedException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Restores an instance from serialized data, matching the Serializable attribute.
        /// </summary>
        protected SyncFileLockedException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
