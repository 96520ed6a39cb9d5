/*
 * Declares a tag tree looked up by numeric ID or by Guid, with single and batch lookups. Its
 * commands take an ITransaction, and AddChildTag and MoveTag return a TagsHierarchyChange.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;

namespace Connecter.Model
{
    public interface ITagsTree
    {
        #region Queries

        IEnumerable<ITag> GetRootTags();

        bool ContainsWithID(long tagID);

        bool ContainsWithGuid(Guid guid);

        ITag TryGetTagByID(long tagID);

        ITag TryGetTagByGuid(Guid tagGuid);

        /// <summary>
        /// The batch lookups take a sequence of IDs or Guids and return a sequence of tags.
        /// </summary>
        IEnumerable<ITag> TryGetTagsByIDs(IEnumerable<long> tagIDs);

        IEnumerable<ITag> TryGetTagsByGuids(IEnumerable<Guid> tagGuids);

        /// <returns>Next priority for adding new tag to the root list or <see cref="TagBase.MinOrderingPriority"/> if root list is empty.</returns>
        double GetNextRootOrderingPriority();

        #endregion Queries

        #region Commands

        void LoadRootTags(ITransaction transaction, IEnumerable<ITag> roots);

        void AddNewTag(ITransaction transaction, ITag tag, ITag parent);

        void RemoveTag(ITransaction transaction, ITag tag);

        void MoveTagToRoots(ITransaction transaction, ITag tag);

        TagsHierarchyChange AddChildTag(ITransaction transaction, ITag child, ITag parent);

        /// <summary>
        /// Places tag relative to referenceTag according to moveBefore; ITagsManager.MoveTagAsync
        /// takes the same pair.
        /// </summary>
        TagsHierarchyChange MoveTag(ITransaction transaction, ITag tag, ITag referenceTag, bool moveBefore);

        #endregion Commands
    }
}
