/*
 * Pairs a display name with a Guid that identifies an undo action. The one-argument constructor
 * takes the Guid from GuidGenerator.NewGuid.
 */
using System;
using Connecter.IO;

namespace Connecter
{
    public sealed class UndoActionInfo
    {
        public Guid Guid { get; private set; }
        public string DisplayName { get; private set; }

        public UndoActionInfo(string displayName, Guid guid)
        {
            DisplayName = displayName;
            Guid = guid;
        }

        public UndoActionInfo(string displayName)
            :this(displayName, GuidGenerator.NewGuid())
        {
            
        }
    }
}
