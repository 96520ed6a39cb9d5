/*
 * Collects external-file changes so they can be reapplied or undone as one batch; registered
 * changes keep their order, and ApplyChangesOnAssets follows that order forward.
 */
namespace Connecter.ViewModels.ExternalFiles
{
    using System.Collections.Generic;

    using static Connecter.CollectionsExtensions;

    internal class ExternalFilesChangeSet
    {
        private readonly List<ExternalFileChange> mChanges = new List<ExternalFileChange>();

        public bool IsEmpty
        {
            get { return mChanges.IsEmpty(); }
        }

        public bool IsNotEmpty
        {
            get { return mChanges.IsNotEmpty(); }
        }

        public IReadOnlyList<ExternalFileChange> Changes
        {
            // Returns the live list behind a read-only view, so later registrations show up in it.
            get { return mChanges; }
        }

        /// <summary>
        /// Appends without checking for duplicates, so a change registered twice is applied and
        /// reverted twice.
        /// </summary>
        public void RegisterChanges(IReadOnlyList<ExternalFileChange> changes)
        {
            mChanges.AddRange(changes);
        }

        public void ApplyChangesOnAssets()
        {
            foreach (var change in mChanges)
                change.Apply();
        }

        /// <summary>
        /// Reverts in reverse registration order, so each revert restores the values captured
        /// when that change was created.
        /// </summary>
        public void RevertChangesOnAssets()
        {
            for (int i = mChanges.Count - 1; i >= 0; i--)
                mChanges[i].Revert();
        }
    }
}
