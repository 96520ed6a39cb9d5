/*
 * Domain events about tags: loading of root tags or its failure, adding, removing, renaming,
 * recoloring, icon changes, parent changes, moves into and out of the roots, child position
 * changes, and subtag display settings. Each event takes its data in the constructor and exposes
 * it through private setters. Change events keep the old value where one is given, and handlers
 * read the new value from the tag. RootTagsLoaded stores the sequence it is given without copying,
 * so a lazy sequence runs again each time it is read.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Tags
{
    /// <summary>
    /// Names the parent tag and the child whose position among its children changed.
    /// </summary>
    public class ChildTagPositionChanged : IDomainEvent
    {
        public ChildTagPositionChanged(ITag tag, ITag child)
        {
            this.Tag = tag;
            this.Child = child;
        }

        public ITag Tag { get; private set; }

        public ITag Child { get; private set; }
    }

    public sealed class RootTagsLoaded : IDomainEvent
    {
        public RootTagsLoaded(IEnumerable<ITag> rootTags)
        {
            this.RootTags = rootTags;
        }

        public IEnumerable<ITag> RootTags { get; private set; }
    }

    public class RootTagsLoadingFailed : IDomainEvent
    {
        /// <summary>
        /// Keeps the exception that stopped loading root tags.
        /// </summary>
        public RootTagsLoadingFailed(Exception ex)
        {
            this.Exception = ex;
        }

        public Exception Exception { get; private set; }
    }

    public sealed class ShowFilesInSubtagsChanged : IDomainEvent
    {
        /// <summary>
        /// Keeps the previous subtag display setting so handlers can compare it with the tag's
        /// current one.
        /// </summary>
        public ShowFilesInSubtagsChanged(ITag tag, ShowFilesInSubtagsData oldValue)
        {
            this.Tag = tag;
            this.OldValue = oldValue;
        }

        public ITag Tag { get; private set; }

        public ShowFilesInSubtagsData OldValue { get; private set; }
    }

    public sealed class TagAdded : IDomainEvent
    {
        public TagAdded(ITag tag)
        {
            this.Tag = tag;
        }

        public ITag Tag { get; private set; }
    }

    public sealed class TagColorChanged : IDomainEvent   
    {
        /// <summary>
        /// Keeps the previous color; the new one is read from the tag.
        /// </summary>
        public TagColorChanged(ITag tag, TagColor oldValue)
        {
            this.Tag = tag;
            this.OldValue = oldValue;
        }

        public ITag Tag { get; private set; }

        public TagColor OldValue { get; private set; }
    }

    public sealed class TagIconChanged : IDomainEvent
    {
        /// <summary>
        /// Keeps the previous icon; the new one is read from the tag.
        /// </summary>
        public TagIconChanged(ITag tag, TagIcon oldValue)
        {
            this.Tag = tag;
            this.OldValue = oldValue;
        }

        public ITag Tag { get; private set; }

        public TagIcon OldValue { get; private set; }
    }

    public sealed class TagMovedFromRoots : IDomainEvent
    {
        /// <summary>
        /// Carries only the tag that left the roots; its new parent is read from the tag.
        /// </summary>
        public TagMovedFromRoots(ITag tag)
        {
            this.Tag = tag;
        }

        public ITag Tag { get; private set; }
    }

    public sealed class TagMovedToRoots : IDomainEvent
    {
        /// <summary>
        /// Keeps the parent the tag had before it became a root.
        /// </summary>
        public TagMovedToRoots(ITag tag, ITag oldParent)
        {
            this.Tag = tag;
            this.OldParent = oldParent;
        }

        public ITag Tag { get; private set; }

        public ITag OldParent { get; private set; }
    }

    public sealed class TagNameChanged : IDomainEvent
    {
        /// <summary>
        /// Keeps the name before the rename; the new name is on the tag.
        /// </summary>
        public TagNameChanged(ITag tag, string oldName)
        {
            this.Tag = tag;
            this.OldName = oldName;
        }

        public ITag Tag { get; private set; }

        public string OldName { get; private set; }
    }

    public sealed class TagParentChanged : IDomainEvent
    {
        /// <summary>
        /// Besides the old parent, carries the tag and item pairs given as untagged by the move,
        /// stored as passed without copying.
        /// </summary>
        public TagParentChanged(ITag tag, ITag oldParent, IEnumerable<TagItemsPair> untaggedItemsData)
        {
            this.Tag = tag;
            this.OldParent = oldParent;
            this.UntaggedItemsData = untaggedItemsData;
        }

        public ITag Tag { get; private set; }

        public ITag OldParent { get; private set; }

        public IEnumerable<TagItemsPair> UntaggedItemsData { get; private set; }
    }

    public sealed class TagRemoved : IDomainEvent
    {
        /// <summary>
        /// Keeps the parent the removed tag had.
        /// </summary>
        public TagRemoved(ITag tag, ITag parentTag)
        {
            this.Tag = tag;
            this.ParentTag = parentTag;
        }

        public ITag Tag { get; private set; }

        public ITag ParentTag { get; private set; }
    }
}
