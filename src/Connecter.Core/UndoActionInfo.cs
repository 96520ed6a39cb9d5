using System;

namespace Connecter
{
    /// <summary>
    /// Used to register Undo actions.
    /// </summary>
    public sealed class UndoActionInfo
    {
        /// <summary>
        /// The id of this state.
        /// </summary>
        public System.Guid Guid { get; private set; }

        /// <summary>
        /// The display name of this state.
        /// </summary>
        public string DisplayName { get; private set; }

        /// <summary>
        /// Makes a fresh id for each undo entry; use the other constructor to reuse a known id.
        /// </summary>
        public UndoActionInfo(string displayName) : this(displayName, GuidGenerator.NewGuid())
        {
        }

        public UndoActionInfo(string displayName, Guid guid)
        {
            DisplayName = displayName;
            Guid = guid;
        }
    }
}
