/*
 * Implements every ITagsManager member without any behavior: each property and method ignores its
 * arguments and returns the default value of its return type, so reference results and every Task
 * come back null.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace Connecter.Model {
  /// <summary>
  /// Being abstract, the class is never created directly; only a derived class can be instantiated,
  /// and it inherits these default results.
  /// </summary>
  abstract class ITagsManagerContract : ITagsManager {
    public Color DefaultTagColor {
      get {
        // The default Color struct has all four channels, alpha included, at zero, so it is fully
        // transparent.
        return default(Color);
      }
    }
    public string DefaultIconID {
      get {
        return default(string);
      }
    }
    public Model.BusinessObjects.ITag CreateDummyTag(string name, double orderingPriority) {
      return default(Model.BusinessObjects.ITag);
    }
    public Task LoadRootTagsAsync() {
      // Returns null rather than a Task object, so awaiting this result directly throws a
      // NullReferenceException; the other asynchronous members behave the same way.
      return default(Task);
    }
    public Task<Model.BusinessObjects.ITag> GetTagByGuidAsync(Guid guid) {
      return default(Task<Model.BusinessObjects.ITag>);
    }
    public Task<IEnumerable<Model.BusinessObjects.ITag>> GetTagsByGuidsAsync(IEnumerable<Guid> tagGuids) {
      return default(Task<IEnumerable<Model.BusinessObjects.ITag>>);
    }
    public Task<Model.BusinessObjects.ITag> AddTagAsync(Guid guid, string name, Model.BusinessObjects.ITag parent) {
      return default(Task<Model.BusinessObjects.ITag>);
    }
    public Task DeleteTagAsync(Model.BusinessObjects.ITag tag) {
      return default(Task);
    }
    public Task AddChildTagAsync(Model.BusinessObjects.ITag parent, Model.BusinessObjects.ITag child) {
      return default(Task);
    }
    public Task MoveTagAsync(Model.BusinessObjects.ITag tagToMove, Model.BusinessObjects.ITag targetTag, bool moveBefore) {
      return default(Task);
    }
    public Task RenameTagAsync(Model.BusinessObjects.ITag tag, string newName) {
      return default(Task);
    }
    /// <summary>
    /// Neither flag is read, and no children are changed.
    /// </summary>
    public Task UpdateTagColorAsync(Model.BusinessObjects.ITag tag, Model.BusinessObjects.TagColor tagColor, bool removeColorsFromChildren) {
      return default(Task);
    }
    public Task UpdateTagIconAsync(Model.BusinessObjects.ITag tag, Model.BusinessObjects.TagIcon tagIcon, bool removeIconsFromChildren) {
      return default(Task);
    }
    public Task UpdateShowFilesInSubtagsAsync(Model.BusinessObjects.ITag tag, Model.BusinessObjects.ShowFilesInSubtagsData value) {
      return default(Task);
    }
  }
}
