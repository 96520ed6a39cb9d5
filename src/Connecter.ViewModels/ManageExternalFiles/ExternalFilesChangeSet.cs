/*
 * Holds file changes in registration order and applies or reverts them as one batch, forward for
 * apply and backward for revert.
 */
using System.Collections.Generic;

namespace Connecter.ViewModels.ManageExternalFiles
{
    internal class ExternalFilesChangeSet
    {
        private readonly List<ExternalFileChange> mChanges = new List<ExternalFileChange>();

        public bool IsEmpty { get { return mChanges.IsEmpty(); } }
        public bool IsNotEmpty { get { return mChanges.IsNotEmpty(); } }

        public IReadOnlyList<ExternalFileChange> Changes { get { return mChanges; } }

        public void RegisterChanges(IReadOnlyList<ExternalFileChange> changes)
        {
            // Appends without checking for duplicates, so a change registered twice is applied and
            // reverted twice.
            mChanges.AddRange(changes);
        }

        public void ApplyChangesOnAssets()
        {
            foreach (ExternalFileChange change in mChanges)
                change.Apply();
        }

        /// <summary>
        /// Reverts in reverse registration order, so each change restores exactly the
        /// values it captured.
        /// </summary>
        public void RevertChangesOnAssets()
        {
            for (int i = mChanges.Count - 1; i >= 0; i--)
                mChanges[i].Revert();
        }
    }
}
