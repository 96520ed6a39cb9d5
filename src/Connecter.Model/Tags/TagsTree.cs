/*
 * Keeps one shared index of every loaded Tag by ID and wraps hierarchy edits in a recursive
 * reader/writer lock. Reads take the read lock and return arrays or single tags, not live views of
 * the dictionary. Mutations take the write lock, pass the structural work to Tag methods, keep the
 * index in step through the NonLocking helpers, and record a domain event on the given
 * transaction. Lookups find nothing until LoadRootTags or AddNewTag has filled the index.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.ComponentModel.Composition;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Tags
{
    /// <summary>
    /// The Shared creation policy gives one instance per MEF container, so every importer sees the
    /// same index.
    /// </summary>
    [Export(typeof(ITagsTree)), PartCreationPolicy(CreationPolicy.Shared)]
    internal class TagsTree : ITagsTree
    {
        /// <summary>
        /// SupportsRecursion lets write-locked methods such as AddNewTag and MoveTagToRoots call
        /// GetRootTags, which takes the read lock again on the same thread.
        /// </summary>
        private readonly ReaderWriterLockSlim mLock;
        /// <summary>
        /// Holds every tag of every loaded hierarchy, not just the roots, keyed by ID.
        /// </summary>
        private readonly Dictionary<long, Tag> mTags;

        public TagsTree()
        {
            mLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
            mTags = new Dictionary<long, Tag>();
        }

        #region ITagsTree Members

        /// <summary>
        /// Indicates whether a tag hierarchy tree contains a tag witn the specified ID
        /// </summary>
        /// <param name="tagID">Id of the tag to check</param>
        public bool ContainsWithID(long tagID)
        {
            return mLock.DoRead(() => mTags.ContainsKey(tagID));
        }

        /// <summary>
        /// Indicates whether a tag hierarchy tree contains a tag witn the specified GUID
        /// </summary>
        /// <param name="guid">Id of the tag to check</param>
        public bool ContainsWithGuid(Guid guid)
        {
            // This needs a linear scan over all tags because the index is keyed only by ID.
            return mLock.DoRead(() => mTags.Values.Any(t => t.Guid == guid));
        }

        /// <summary>
        /// Get the root nodes of the whole tags' hierarchy.
        /// </summary>
        public IEnumerable<ITag> GetRootTags()
        {
            // ToArray copies the roots inside the lock, so callers enumerate the copy after the
            // lock is released.
            return mLock.DoRead(() => mTags.Values.Where(c => c.IsRoot).ToArray());
        }

        public ITag TryGetTagByID(long tagID)
        {
            return mLock.DoRead(() =>
            {
                Tag foundTag = null;
                // An unknown ID leaves foundTag null, and null is returned.
                mTags.TryGetValue(tagID, out foundTag);

                return foundTag;
            });
        }

        public ITag TryGetTagByGuid(Guid tagGuid)
        {
            // Returns null when no indexed tag has this GUID.
            return TryGetTagsByGuids(new Guid[] { tagGuid }).FirstOrDefault();
        }

        public IEnumerable<ITag> TryGetTagsByIDs(IEnumerable<long> tagIDs)
        {
            return mLock.DoRead(() =>
            {
                var res = new List<Tag>();
                // IDs missing from the index are skipped, so the result can be shorter than
                // tagIDs; it keeps the input order.
                foreach (var id in tagIDs) {
                    Tag foundTag = null;
                    if (mTags.TryGetValue(id, out foundTag)) {
                        res.Add(foundTag);
                    }
                }
                return res;
            });
        }

        public IEnumerable<ITag> TryGetTagsByGuids(IEnumerable<Guid> tagGuids)
        {
            // The result follows the dictionary's order, not the order of tagGuids.
            return mLock.DoRead(() => mTags.Values.Where(t => tagGuids.Contains(t.Guid)).ToArray());
        }

        public void LoadRootTags(ITransaction transaction, IEnumerable<ITag> roots)
        {
            mLock.DoWrite(() =>
            {
                foreach (var tagRoot in roots) {
                    AddHierarchyNonLocking(tagRoot);
                }
                // The event is added only after every given hierarchy has been indexed, still
                // under the write lock.
                transaction.AddDomainEvent(new RootTagsLoaded(roots));
            });
        }

        public double GetNextRootOrderingPriority()
        {
            var roots = GetRootTags();
            // Example: roots with priorities 1 and 3.5 give 4.5; with no roots the value is 1.
            return roots.Any() ? roots.Max(r => r.OrderingPriority) + 1d : 1d;
        }

        public void AddNewTag(ITransaction transaction, ITag iTag, ITag iParent)
        {
            mLock.DoWrite(() =>
            {
                var tag = (Tag)iTag;
                // A tag whose ID is already indexed makes the call do nothing, and no event is
                // raised.
                if (mTags.ContainsKey(tag.ID)) return;

                if (iParent != null) {
                    ((Tag)iParent).AddTagToHierarchy(transaction, tag);
                } else {
                    // A new root is placed after all existing roots; a child gets its place from
                    // AddTagToHierarchy.
                    tag.ChangeOrderingPriority(transaction, GetNextRootOrderingPriority());
                }

                // Indexes the tag together with its whole subtree.
                AddHierarchyNonLocking(tag);
                transaction.AddDomainEvent(new TagAdded(tag));
            });
        }

        public void RemoveTag(ITransaction transaction, ITag iTag)
        {
            mLock.DoWrite(() =>
            {
                var tag = (Tag)iTag;
                // The parent is read before detaching, because the removed event reports the
                // former parent.
                var previousParent = tag.Parent;
                tag.RemoveFromParentHierarchy(transaction);
                tag.UntagAllItemsInHierarchy(transaction);
                // The subtree leaves the index only after its items have been untagged.
                RemoveHierarchyNonLocking(tag);

                transaction.AddDomainEvent(new TagRemoved(tag, previousParent));
            });
        }

        public void MoveTagToRoots(ITransaction transaction, ITag iTag)
        {
            mLock.DoWrite(() =>
            {
                var tag = (Tag)iTag;
                if (tag.IsRoot) return;
                var previousParent = tag.Parent;

                tag.RemoveFromParentHierarchy(transaction);
                // The priority comes from the roots in the index; GetRootTags re-enters the read
                // lock while the write lock is held.
                var orderingPriority = GetNextRootOrderingPriority();
                tag.ChangeOrderingPriority(transaction, orderingPriority);

                // The tag stays in mTags; only its place in the hierarchy changes.
                transaction.AddDomainEvent(new TagMovedToRoots(tag, previousParent));
            });
        }

        public TagsHierarchyChange AddChildTag(ITransaction transaction, ITag iChild, ITag iParent)
        {
            return mLock.DoWrite(() =>
            {
                var child = (Tag)iChild;
                var parent = (Tag)iParent;

                // These checks run while holding the write lock.
                if (parent.Equals(child)) {
                    throw new ArgumentException(string.Format("Parent {0} and child {1} are the same object", parent, child));
                }
                if (parent.Children.Contains(child)) {
                    throw new ArgumentException(string.Format("Tag {0} already contains tag {1} as child", parent, child));
                }
                return parent.AddTagToHierarchy(transaction, child);
            });
        }

        public TagsHierarchyChange MoveTag(ITransaction transaction, ITag iTag, ITag iReferenceTag, 
            bool moveBefore)
        {
            return mLock.DoWrite(() =>
            {
                var tag = (Tag)iTag;
                var referenceTag = (Tag)iReferenceTag;
                var previousParent = tag.Parent;

                // With a non-root reference, a sibling of the reference is reordered within their
                // parent; any other tag is inserted under the reference tag's parent, next to it.
                if (!referenceTag.IsRoot) {
                    return tag.IsFromSameLevelAs(referenceTag)
                        ? ((Tag)tag.Parent).ChangeChildPosition(transaction, tag, referenceTag, moveBefore)
                        : ((Tag)referenceTag.Parent).InsertTagIntoHierarchy(transaction, tag, referenceTag, moveBefore);
                }

                // With a root reference, a tag that has a parent is detached before it is placed
                // among the roots.
                if (!tag.IsRoot) {
                    tag.RemoveFromParentHierarchy(transaction);
                }

                // Roots are read directly from mTags because the lock is already held.
                var rootTags = mTags.Values.Where(t => t.IsRoot).ToArray();
                // The moved-to-roots event is raised only for a tag that had a parent.
                if (previousParent != null) {
                    transaction.AddDomainEvent(new TagMovedToRoots(tag, previousParent));
                }
                return TagsOrderingHelper.ChangeTagPositionInCollection(transaction, rootTags, tag, referenceTag,
                    moveBefore);
            });
        }

        #endregion

        #region Private methods

        private void RemoveHierarchyNonLocking(ITag root)
        {
            foreach (var thisTag in root.DescendantsAndSelf()) {
                // Tags with positive IDs are removed by key; any other tag is looked up by
                // reference among the stored entries.
                if (thisTag.ID > 0) {
                    mTags.Remove(thisTag.ID);
                } else {
                    var item = mTags.FirstOrDefault(e => e.Value == thisTag);
                    mTags.Remove(item.Key);
                }                    
            }
        }

        private void AddHierarchyNonLocking(ITag root)
        {
            foreach (Tag thisTag in root.DescendantsAndSelf()) {
                // IDs already present are kept, so loading a hierarchy again does not replace
                // indexed instances and does not throw on duplicates.
                if (!mTags.ContainsKey(thisTag.ID)) {
                    mTags.Add(thisTag.ID, thisTag);
                }
            }
        }

        #endregion
    }
}
