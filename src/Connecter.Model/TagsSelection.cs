using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    /// <summary>
    /// The selected tags, kept as an immutable array so they can be enumerated while the selection
    /// changes. Each change that does something raises SelectedTagsChanging before it and
    /// SelectedTagsChanged, then AfterSelectedTagsChangedRaised, after it.
    /// </summary>
    internal class TagsSelection : ITagsSelection
    {
        private ImmutableArray<ITag> mSelectedTags = ImmutableArray<ITag>.Empty;

        public event SelectedTagsChangingEventHandler SelectedTagsChanging;
        public event SelectedTagsChangedEventHandler SelectedTagsChanged;
        public event SelectedTagsChangedEventHandler AfterSelectedTagsChangedRaised;

        public bool HasSelectedTags { get { return mSelectedTags.Length > 0; } }

        public int SelectedTagsCount { get { return mSelectedTags.Length; } }

        public IEnumerable<ITag> SelectedTags { get { return mSelectedTags; } }

        public bool IsTagSelected(ITag tag)
        {
            return mSelectedTags.Contains(tag);
        }

        public void AddTagToSelection(ITag tag)
        {
            if (mSelectedTags.Contains(tag))
                return;

            SetSelectedTagsCore(mSelectedTags.Add(tag));
        }

        public void RemoveTagFromSelection(ITag tag)
        {
            if (!mSelectedTags.Contains(tag))
                return;

            SetSelectedTagsCore(mSelectedTags.Remove(tag));
        }

        public void SetSelectedTag(ITag tag)
        {
            SetSelectedTags(new[] { tag });
        }

        /// <summary>
        /// The same tags in the same order change nothing.
        /// </summary>
        public void SetSelectedTags(IEnumerable<ITag> tags)
        {
            var newTags = tags.Distinct().ToImmutableArray();
            if (mSelectedTags.SequenceEqual(newTags))
                return;

            SetSelectedTagsCore(newTags);
        }

        /// <summary>
        /// Makes the tag the only selected one; nothing happens when it is already the first
        /// selected tag.
        /// </summary>
        public void ChangeSelectedTag(ITag tag)
        {
            var previous = mSelectedTags.FirstOrDefault();
            if (previous != null && previous.Equals(tag))
                return;

            SetSelectedTagsCore(ImmutableArray.Create(tag));
        }

        public void ClearSelectedTags()
        {
            if (mSelectedTags.Length == 0)
                return;

            SetSelectedTagsCore(ImmutableArray<ITag>.Empty);
        }

        /// <summary>
        /// SelectedTagsChanging is raised when the batch starts; the changed events follow when the
        /// helper is disposed with at least one add or remove.
        /// </summary>
        public IAtomicAddRemoveHelper<ITag> BeginAddRemoveTags()
        {
            OnSelectedTagsChanging();
            return new AtomicAddRemoveHelper<ITag>(new HashSet<ITag>(mSelectedTags), OnAtomicAddRemoveFinished);
        }

        private void OnAtomicAddRemoveFinished(ICollection<ITag> oldValue, ICollection<ITag> newValue)
        {
            mSelectedTags = newValue.ToImmutableArray();
            OnSelectedTagsChanged(oldValue, newValue);
        }

        private void SetSelectedTagsCore(ImmutableArray<ITag> newTags)
        {
            OnSelectedTagsChanging();

            var oldTags = mSelectedTags;
            mSelectedTags = newTags;

            OnSelectedTagsChanged(oldTags, newTags);
        }

        private void OnSelectedTagsChanging()
        {
            SelectedTagsChanging?.Invoke(this, EventArgs.Empty);
        }

        private void OnSelectedTagsChanged(IEnumerable<ITag> oldValue, IEnumerable<ITag> newValue)
        {
            var args = new SelectedTagsChangedEventArgs(oldValue, newValue);

            SelectedTagsChanged?.Invoke(this, args);
            AfterSelectedTagsChangedRaised?.Invoke(this, args);
        }
    }
}
