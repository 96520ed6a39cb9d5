using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.Specialized;
using System.Linq;
using Connecter.Model.Items;
using Connecter.Model.Tags;
using sybelio.ComponentModel;

namespace Connecter.Model.BusinessObjects
{
    /// <summary>
    /// Domain object for one tag of the tags tree: its place in the hierarchy, its display data
    /// and the items tagged with it. An item is kept in only one tag of a line of descent: tagging
    /// it with a tag takes it out of that tag's ancestors and descendants. Changes made with a
    /// transaction add their domain events and register undo data for RevertChanges; a null
    /// transaction (loading, rollback) records nothing.
    /// </summary>
    public sealed class Tag : NotifyingPropertyChangeObject, ITag, ITransactionalObject, IEquatable<Tag>
    {
        private readonly object mLock = new object();
        private ImmutableList<BaseItem> mItems = ImmutableList<BaseItem>.Empty;
        private ImmutableList<Tag> mChildren = ImmutableList<Tag>.Empty;

        private string mName;
        private double mOrderingPriority;
        private Tag mParent;
        private TagIcon mIcon;
        private TagColor mColor;
        private ShowFilesInSubtagsData mShowFilesInSubtags = ShowFilesInSubtagsData.Default;

        public long ID { get; private set; }
        public Guid Guid { get; private set; }

        public string Name
        {
            get { return mName; }
            private set { SetValue(ref mName, value, TagProperties.Name); }
        }

        public double OrderingPriority
        {
            get { return mOrderingPriority; }
            private set { SetValue(ref mOrderingPriority, value, TagProperties.OrderingPriority); }
        }

        public ITag Parent { get { return mParent; } }
        public bool IsRoot { get { return mParent == null; } }

        public ITag TreeRoot
        {
            get
            {
                var root = this;
                while (root.mParent != null)
                    root = root.mParent;
                return root;
            }
        }

        public TagPath Path
        {
            get
            {
                var names = new List<string>();
                for (var t = this; t != null; t = t.mParent)
                    names.Insert(0, t.Name);
                return new TagPath(names);
            }
        }

        public IEnumerable<ITag> Children { get { return mChildren; } }
        public int ChildrenCount { get { return mChildren.Count; } }

        public IEnumerable<IBaseItem> TaggedItems { get { return mItems; } }
        public int ItemsCount { get { return mItems.Count; } }

        public int ItemsCountInHierarchy
        {
            get { return DescendantTagsAndSelf().SelectMany(t => t.mItems).Distinct().Count(); }
        }

        public TagIcon Icon
        {
            get { return mIcon; }
            private set { SetValue(ref mIcon, value, TagProperties.Icon); OnPropertyChanged(nameof(DisplayData)); }
        }

        public TagColor Color
        {
            get { return mColor; }
            private set { SetValue(ref mColor, value, TagProperties.Color); OnPropertyChanged(nameof(DisplayData)); }
        }

        public TagDisplayData DisplayData { get { return new TagDisplayData(Color, Icon); } }

        public ShowFilesInSubtagsData ShowFilesInSubtags
        {
            get { return mShowFilesInSubtags; }
            private set { SetValue(ref mShowFilesInSubtags, value, TagProperties.ShowFilesInSubtags); }
        }

        public event NotifyCollectionChangedEventHandler ItemsChanged;
        public event NotifyCollectionChangedEventHandler ChildrenChanged;

        public Tag(long id, Guid guid, string name, double orderingPriority)
            : this(id, guid, name, orderingPriority, Enumerable.Empty<BaseItem>(), Enumerable.Empty<Tag>())
        {
        }

        /// <summary>
        /// Loading form: the items are linked both ways and the children are placed under this tag.
        /// </summary>
        public Tag(long id, Guid guid, string name, double orderingPriority, IEnumerable<BaseItem> items, IEnumerable<Tag> children)
        {
            ID = id;
            Guid = guid;
            mName = name;
            mOrderingPriority = orderingPriority;

            foreach (var child in children)
            {
                child.mParent = this;
                mChildren = mChildren.Add(child);
            }
            SortChildren();

            LoadItems(items);
        }

        #region Items

        public IReadOnlyList<IBaseItem> GetTaggedItems()
        {
            return mItems;
        }

        public ITag GetChild(int index)
        {
            return mChildren[index];
        }

        public bool ContainsItem(IBaseItem item)
        {
            return mItems.Contains(item as BaseItem);
        }

        /// <summary>
        /// Links the item both ways without an event or undo data.
        /// </summary>
        public void LoadItem(BaseItem item)
        {
            LoadItems(new[] { item });
        }

        public void LoadItems(IEnumerable<BaseItem> items)
        {
            var added = AddItemsCore(items);

            foreach (var item in added)
            {
                if (!item.ContainsTag(this))
                    item.AddTag(this);
            }
        }

        /// <summary>
        /// Unlinks the item both ways without an event or undo data.
        /// </summary>
        public void RemoveItem(BaseItem item)
        {
            if (RemoveItemsCore(new[] { item }).Any() && item.ContainsTag(this))
                item.RemoveTag(this);
        }

        public TagItemsResult TagItem(ITransaction transaction, BaseItem item)
        {
            var result = TagItems(transaction, new[] { item });
            return new TagItemsResult(this, result.TaggedItems, result.TagsWithRemovedItems);
        }

        /// <summary>
        /// Items already tagged here are skipped. Each tagged item leaves the tags of this tag's
        /// ancestors and descendants that held it; those are reported with the items they lost.
        /// </summary>
        public TagItemsInMemoryResult TagItems(ITransaction transaction, IEnumerable<BaseItem> items)
        {
            var toTag = items.Where(i => !mItems.Contains(i)).Distinct().ToArray();
            if (toTag.Length == 0)
                return new TagItemsInMemoryResult(Enumerable.Empty<BaseItem>(), Enumerable.Empty<TagItemsChange>());

            var removed = new List<TagItemsChange>();
            foreach (var related in AncestorTags().Concat(DescendantTags()))
            {
                var lost = toTag.Where(i => related.mItems.Contains(i)).ToArray();
                if (lost.Length == 0)
                    continue;

                related.UntagItemsCore(transaction, lost, raiseEvent: false);
                removed.Add(new TagItemsChange(related, lost));
            }

            if (transaction != null)
                transaction.RegisterChange(this, new CollectionPropertyChange<BaseItem>(this, toTag, i => UnlinkItems(i.ToArray())));

            LinkItems(toTag);

            if (transaction != null)
                transaction.AddDomainEvent(new ItemsTagged(toTag, this, removed.Select(c => new TagItemsPair(c.Tag, c.Items)).ToArray()));

            return new TagItemsInMemoryResult(toTag, removed);
        }

        public void UntagItem(ITransaction transaction, BaseItem item)
        {
            UntagItems(transaction, new[] { item });
        }

        public void UntagItems(ITransaction transaction, IEnumerable<BaseItem> items)
        {
            UntagItemsCore(transaction, items.ToArray(), raiseEvent: true);
        }

        /// <summary>
        /// Empties this tag and all tags below it.
        /// </summary>
        public void UntagAllItemsInHierarchy(ITransaction transaction)
        {
            foreach (var tag in DescendantTagsAndSelf().ToArray())
                tag.UntagItemsCore(transaction, tag.mItems.ToArray(), raiseEvent: true);
        }

        #endregion

        #region Display data and name

        public void ChangeName(ITransaction transaction, string newName)
        {
            var oldName = Name;
            if (string.Equals(oldName, newName))
                return;

            if (transaction != null)
                transaction.RegisterChange(this, PropertyChange.Create(this, nameof(Name), oldName));

            Name = newName;

            if (transaction != null)
                transaction.AddDomainEvent(new TagNameChanged(this, oldName));
        }

        public void ChangeOrderingPriority(ITransaction transaction, double orderingPriority)
        {
            if (OrderingPriority == orderingPriority)
                return;

            if (transaction != null)
                transaction.RegisterChange(this, PropertyChange.Create(this, nameof(OrderingPriority), OrderingPriority));

            OrderingPriority = orderingPriority;

            if (mParent != null)
                mParent.SortChildren();
        }

        /// <summary>
        /// With removeIconsFromChildren the tags below lose their own icons.
        /// </summary>
        public void ChangeIcon(ITransaction transaction, TagIcon icon, bool removeIconsFromChildren)
        {
            SetIcon(transaction, icon);

            if (removeIconsFromChildren)
            {
                foreach (var tag in DescendantTags())
                    tag.SetIcon(transaction, null);
            }
        }

        /// <summary>
        /// With removeColorsFromChildren the tags below lose their own colors.
        /// </summary>
        public void ChangeColor(ITransaction transaction, TagColor color, bool removeColorsFromChildren)
        {
            SetColor(transaction, color);

            if (removeColorsFromChildren)
            {
                foreach (var tag in DescendantTags())
                    tag.SetColor(transaction, null);
            }
        }

        public void SetShowFilesInSubtags(ITransaction transaction, ShowFilesInSubtagsData value)
        {
            var oldValue = ShowFilesInSubtags;
            if (Equals(oldValue, value))
                return;

            if (transaction != null)
                transaction.RegisterChange(this, PropertyChange.Create(this, nameof(ShowFilesInSubtags), oldValue));

            ShowFilesInSubtags = value;

            if (transaction != null)
                transaction.AddDomainEvent(new ShowFilesInSubtagsChanged(this, oldValue));
        }

        #endregion

        #region Hierarchy

        public bool IsFromSameLevelAs(Tag other)
        {
            return ReferenceEquals(mParent, other.mParent);
        }

        /// <summary>
        /// Makes the tag the last child of this one. Items of the moved subtree leave the tags of
        /// this tag's line of ancestors (this one included); those are reported as removals.
        /// </summary>
        public TagsHierarchyChange AddTagToHierarchy(ITransaction transaction, Tag tag)
        {
            var oldParent = tag.mParent;
            var wasRoot = tag.IsRoot;

            if (oldParent != null)
                tag.RemoveFromParentHierarchy(transaction);

            var movedItems = tag.DescendantTagsAndSelf().SelectMany(t => t.mItems).Distinct().ToArray();
            var removed = new List<TagItemsChange>();
            foreach (var ancestor in new[] { this }.Concat(AncestorTags()))
            {
                var lost = movedItems.Where(i => ancestor.mItems.Contains(i)).ToArray();
                if (lost.Length == 0)
                    continue;

                ancestor.UntagItemsCore(transaction, lost, raiseEvent: false);
                removed.Add(new TagItemsChange(ancestor, lost));
            }

            var priority = mChildren.Any() ? mChildren.Max(c => c.OrderingPriority) + 1d : 1d;
            tag.ChangeOrderingPriority(transaction, priority);

            AttachChild(transaction, tag);

            if (transaction != null)
            {
                if (wasRoot)
                    transaction.AddDomainEvent(new TagMovedFromRoots(tag));
                transaction.AddDomainEvent(new TagParentChanged(tag, oldParent, removed.Select(c => new TagItemsPair(c.Tag, c.Items)).ToArray()));
            }

            return new TagsHierarchyChange(new ITag[] { tag }, removed);
        }

        /// <summary>
        /// Makes the tag a child of this one, placed before or after the reference child.
        /// </summary>
        public TagsHierarchyChange InsertTagIntoHierarchy(ITransaction transaction, Tag tag, Tag referenceTag, bool moveBefore)
        {
            var added = AddTagToHierarchy(transaction, tag);
            var moved = ChangeChildPosition(transaction, tag, referenceTag, moveBefore);

            return new TagsHierarchyChange(
                added.TagsWithModifiedOrderingPriority.Concat(moved.TagsWithModifiedOrderingPriority).Distinct().ToArray(),
                added.TagsWithRemovedItems);
        }

        public TagsHierarchyChange ChangeChildPosition(ITransaction transaction, Tag child, Tag referenceTag, bool moveBefore)
        {
            var change = TagsOrderingHelper.ChangeTagPositionInCollection(transaction, mChildren, child, referenceTag, moveBefore);

            if (transaction != null)
                transaction.AddDomainEvent(new ChildTagPositionChanged(this, child));

            return change;
        }

        /// <summary>
        /// Detaches the tag from its parent; a root stays as it is.
        /// </summary>
        public void RemoveFromParentHierarchy(ITransaction transaction)
        {
            var parent = mParent;
            if (parent == null)
                return;

            if (transaction != null)
                transaction.RegisterChange(this, new CollectionPropertyChange<Tag>(parent, new[] { this }, t => parent.AttachChild(null, this)));

            parent.DetachChild(this);
        }

        #endregion

        #region ITransactionalObject

        void ITransactionalObject.RevertChanges(IReadOnlyList<object> changes)
        {
            // Newest first, so each step restores the state the one before it left behind.
            for (int i = changes.Count - 1; i >= 0; i--)
            {
                var change = changes[i] as EntityChange;
                if (change == null)
                    continue;

                var propertyChange = change as PropertyChange;
                if (propertyChange != null && propertyChange.PropertyName == nameof(OrderingPriority))
                {
                    change.Apply();
                    if (mParent != null)
                        mParent.SortChildren();
                }
                else
                {
                    change.Apply();
                }
            }
        }

        #endregion

        #region Equality

        public bool Equals(Tag other)
        {
            return other != null && Guid == other.Guid;
        }

        public bool Equals(ITag other)
        {
            return other != null && Guid == other.Guid;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ITag);
        }

        public override int GetHashCode()
        {
            return Guid.GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }

        #endregion

        #region Private

        private IEnumerable<Tag> AncestorTags()
        {
            for (var t = mParent; t != null; t = t.mParent)
                yield return t;
        }

        private IEnumerable<Tag> DescendantTags()
        {
            foreach (var child in mChildren)
            {
                yield return child;
                foreach (var descendant in child.DescendantTags())
                    yield return descendant;
            }
        }

        private IEnumerable<Tag> DescendantTagsAndSelf()
        {
            yield return this;
            foreach (var descendant in DescendantTags())
                yield return descendant;
        }

        private void UntagItemsCore(ITransaction transaction, BaseItem[] items, bool raiseEvent)
        {
            var toUntag = items.Where(i => mItems.Contains(i)).Distinct().ToArray();
            if (toUntag.Length == 0)
                return;

            if (transaction != null)
                transaction.RegisterChange(this, new CollectionPropertyChange<BaseItem>(this, toUntag, i => LinkItems(i.ToArray())));

            UnlinkItems(toUntag);

            if (transaction != null && raiseEvent)
                transaction.AddDomainEvent(new ItemsUntagged(toUntag, new ITag[] { this }));
        }

        private void LinkItems(BaseItem[] items)
        {
            foreach (var item in AddItemsCore(items))
            {
                if (!item.ContainsTag(this))
                    item.AddTag(this);
            }
        }

        private void UnlinkItems(BaseItem[] items)
        {
            foreach (var item in RemoveItemsCore(items))
            {
                if (item.ContainsTag(this))
                    item.RemoveTag(this);
            }
        }

        private BaseItem[] AddItemsCore(IEnumerable<BaseItem> items)
        {
            BaseItem[] added;
            lock (mLock)
            {
                added = items.Where(i => i != null && !mItems.Contains(i)).Distinct().ToArray();
                if (added.Length == 0)
                    return added;

                OnPropertyChanging(TagProperties.TaggedItems);
                mItems = mItems.AddRange(added);
            }

            OnPropertyChanged(TagProperties.TaggedItems);
            OnPropertyChanged(nameof(ItemsCount));
            // The tree's counts cover the descendants, so this tag's ancestors change too.
            for (var tag = this; tag != null; tag = tag.mParent)
                tag.OnPropertyChanged(nameof(ItemsCountInHierarchy));
            ItemsChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, added));

            return added;
        }

        private BaseItem[] RemoveItemsCore(IEnumerable<BaseItem> items)
        {
            BaseItem[] removed;
            lock (mLock)
            {
                removed = items.Where(i => mItems.Contains(i)).Distinct().ToArray();
                if (removed.Length == 0)
                    return removed;

                OnPropertyChanging(TagProperties.TaggedItems);
                mItems = mItems.RemoveRange(removed);
            }

            OnPropertyChanged(TagProperties.TaggedItems);
            OnPropertyChanged(nameof(ItemsCount));
            // The tree's counts cover the descendants, so this tag's ancestors change too.
            for (var tag = this; tag != null; tag = tag.mParent)
                tag.OnPropertyChanged(nameof(ItemsCountInHierarchy));
            ItemsChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removed));

            return removed;
        }

        private void AttachChild(ITransaction transaction, Tag child)
        {
            if (transaction != null)
                transaction.RegisterChange(child, new CollectionPropertyChange<Tag>(this, new[] { child }, t => DetachChild(child)));

            child.OnPropertyChanging(TagProperties.Parent);
            child.OnPropertyChanging(TagProperties.Path);
            child.mParent = this;
            child.OnPropertyChanged(TagProperties.Parent);
            child.OnPropertyChanged(TagProperties.Path);

            mChildren = mChildren.Add(child);
            SortChildren();
            OnPropertyChanged(nameof(ChildrenCount));
            ChildrenChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, child));
        }

        private void DetachChild(Tag child)
        {
            if (!mChildren.Contains(child))
                return;

            mChildren = mChildren.Remove(child);

            child.OnPropertyChanging(TagProperties.Parent);
            child.OnPropertyChanging(TagProperties.Path);
            child.mParent = null;
            child.OnPropertyChanged(TagProperties.Parent);
            child.OnPropertyChanged(TagProperties.Path);

            OnPropertyChanged(nameof(ChildrenCount));
            ChildrenChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, child));
        }

        private void SortChildren()
        {
            mChildren = mChildren.Sort((a, b) => a.OrderingPriority.CompareTo(b.OrderingPriority));
        }

        private void SetIcon(ITransaction transaction, TagIcon icon)
        {
            var oldValue = Icon;
            if (Equals(oldValue, icon))
                return;

            if (transaction != null)
                transaction.RegisterChange(this, PropertyChange.Create(this, nameof(Icon), oldValue));

            Icon = icon;

            if (transaction != null)
                transaction.AddDomainEvent(new TagIconChanged(this, oldValue));
        }

        private void SetColor(ITransaction transaction, TagColor color)
        {
            var oldValue = Color;
            if (Equals(oldValue, color))
                return;

            if (transaction != null)
                transaction.RegisterChange(this, PropertyChange.Create(this, nameof(Color), oldValue));

            Color = color;

            if (transaction != null)
                transaction.AddDomainEvent(new TagColorChanged(this, oldValue));
        }

        private void SetValue<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;

            OnPropertyChanging(propertyName);
            field = value;
            OnPropertyChanged(propertyName);
        }

        #endregion
    }

    /// <summary>
    /// What tagging did in memory: the items newly tagged and the tags of the same line of
    /// descent that lost some of them.
    /// </summary>
    public sealed class TagItemsInMemoryResult
    {
        public IEnumerable<BaseItem> TaggedItems { get; private set; }
        public IEnumerable<TagItemsChange> TagsWithRemovedItems { get; private set; }

        public TagItemsInMemoryResult(IEnumerable<BaseItem> taggedItems, IEnumerable<TagItemsChange> tagsWithRemovedItems)
        {
            TaggedItems = taggedItems;
            TagsWithRemovedItems = tagsWithRemovedItems;
        }
    }
}
