using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Connecter.Model {
  /// <summary>
  /// TagsHierarchyChange is a class used to return various notifications about changes made to a tags tree.
  /// TagsWithModifiedOrderingPriority contains all tags whose OrderingPriority value has changed.
  /// TagsWithRemovedItems contains all tags that lose some of their items, and also the items that were affected.
  /// </summary>
  public class TagsHierarchyChange {

    /// <summary>
    /// Shared instance whose two sequences are empty. Private setters keep them that way for every
    /// caller.
    /// </summary>
    public static TagsHierarchyChange Empty { get { return mEmpty; } }

    public IEnumerable<BusinessObjects.ITag> TagsWithModifiedOrderingPriority { get; private set; }

    public IEnumerable<TagItemsChange> TagsWithRemovedItems { get; private set; }

    private static readonly TagsHierarchyChange mEmpty = new TagsHierarchyChange();

    /// <summary>
    /// Private, so the only argument-free instance is Empty. Both sequences start empty rather than
    /// null.
    /// </summary>
    private TagsHierarchyChange() : this(Enumerable.Empty<BusinessObjects.ITag>(), Enumerable.Empty<TagItemsChange>()) { }

    /// <summary>
    /// TagsWithRemovedItems defaults to an empty sequence, so consumers can enumerate it without a
    /// null check.
    /// </summary>
    public TagsHierarchyChange(IEnumerable<BusinessObjects.ITag> tagsWithModifiedOrderingPriority) : this(tagsWithModifiedOrderingPriority, Enumerable.Empty<TagItemsChange>()) { }

    public TagsHierarchyChange(IEnumerable<BusinessObjects.ITag> tagsWithModifiedOrderingPriority,
                               IEnumerable<TagItemsChange> tagsWithRemovedItems) {
      // Sequences are stored as given, not copied. A null argument stays null, and a deferred LINQ
      // query runs again on each enumeration.
      TagsWithModifiedOrderingPriority = tagsWithModifiedOrderingPriority;
      TagsWithRemovedItems = tagsWithRemovedItems;
    }

  }

  /// <summary>
  /// TagItemsChange is a class to specify the data of something that has been removed for a certain tag.
  /// Inside its Items is all the items that are no longer contained in that tag.
  /// </summary>
  public class TagItemsChange {

    public BusinessObjects.ITag Tag { get; private set; }

    public IEnumerable<BusinessObjects.IBaseItem> Items { get; private set; }

    /// <summary>
    /// TagItemsChange constructor for a tag and its items.
    /// </summary>
    public TagItemsChange(BusinessObjects.ITag tag, IEnumerable<BusinessObjects.IBaseItem> items) {
      // Neither tag nor items is checked for null.
      Tag = tag;
      Items = items;
    }

  }

  /// <summary>
  /// Non-void members return null, 0.0 or false, and void members do nothing. Like the manager
  /// counterpart, this class is abstract and internal.
  /// </summary>
  abstract class ITagsTreeContract : ITagsTree {
    public IEnumerable<BusinessObjects.ITag> GetRootTags() {
      return default(IEnumerable<BusinessObjects.ITag>);
    }
    public BusinessObjects.ITag TryGetTagByID(long tagID) {
      return default(BusinessObjects.ITag);
    }
    public BusinessObjects.ITag TryGetTagByGuid(Guid guid) {
      return default(BusinessObjects.ITag);
    }
    public IEnumerable<BusinessObjects.ITag> TryGetTagsByIDs(IEnumerable<long> tagIDs) {
      return default(IEnumerable<BusinessObjects.ITag>);
    }
    public IEnumerable<BusinessObjects.ITag> TryGetTagsByGuids(IEnumerable<Guid> tagGuids) {
      return default(IEnumerable<BusinessObjects.ITag>);
    }
    public double GetNextRootOrderingPriority() {
      return default(double);
    }
    public void LoadRootTags(ITransaction transaction, IEnumerable<BusinessObjects.ITag> roots) {}
    public void AddNewTag(ITransaction transaction, BusinessObjects.ITag tag, BusinessObjects.ITag parent) {}
    public void RemoveTag(ITransaction transaction, BusinessObjects.ITag tag) {}
    public bool ContainsWithID(long tagID) {
      return default(bool);
    }
    public void MoveTagToRoots(ITransaction transaction, BusinessObjects.ITag tag) {}
    /// <summary>
    /// MoveTag and AddChildTag return null here, not TagsHierarchyChange.Empty.
    /// </summary>
    public TagsHierarchyChange MoveTag(ITransaction transaction, BusinessObjects.ITag targetTag, BusinessObjects.ITag referenceTag, bool moveBefore) {
      return default(TagsHierarchyChange);
    }
    public TagsHierarchyChange AddChildTag(ITransaction transaction, BusinessObjects.ITag child, BusinessObjects.ITag parent) {
      return default(TagsHierarchyChange);
    }
    public bool ContainsWithGuid(Guid guid) {
      return default(bool);
    }
  }
}
