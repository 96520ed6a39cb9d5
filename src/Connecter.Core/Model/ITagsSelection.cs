/*
 * Declares a tag selection shaped much like ISelection, with queries and add, remove, set, change
 * and clear operations. It also offers an add-remove helper and changing and changed events with
 * their own handler types.
 */
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;

namespace Connecter.Model
{
    public interface ITagsSelection
    {
        bool HasSelectedTags { get; }

        int SelectedTagsCount { get; }

        IEnumerable<ITag> SelectedTags { get; }

        event SelectedTagsChangingEventHandler SelectedTagsChanging;

        event SelectedTagsChangedEventHandler SelectedTagsChanged;

        bool IsTagSelected(ITag tag);

        void AddTagToSelection(ITag tag);

        void RemoveTagFromSelection(ITag tag);

        void SetSelectedTag(ITag tag);

        void SetSelectedTags(IEnumerable<ITag> tags);

        void ChangeSelectedTag(ITag tag);

        void ClearSelectedTags();

        IAtomicAddRemoveHelper<ITag> BeginAddRemoveTags();
    }
}
