using Connecter.IO;
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Model
{
  /// <summary>
  /// Lookup helpers over a catalogue container. Each one walks EnumerateItems in full, so every
  /// call costs one pass over all items and there is no index.
  /// </summary>
  public static class ICataloguedItemsContainerExtensions
  {
    /// <summary>
    /// Despite the plural name, this returns the first item with the ID, or null when none matches.
    /// </summary>
    public static IBaseItem GetItemsByID(this ICataloguedItemsContainer container, long itemID)
    {
      return container.EnumerateItems().FirstOrDefault(i => i.ID == itemID);
    }

    /// <summary>
    /// Returns the first item whose Guid matches, or null when none matches.
    /// </summary>
    public static IBaseItem GetItemByGuid(this ICataloguedItemsContainer container, Guid itemGuid)
    {
      return container.EnumerateItems().FirstOrDefault(i => i.Guid == itemGuid);
    }

    /// <summary>
    /// An item found under more than one requested folder, or under overlapping folders with
    /// subfolders included, is added once per hit. Duplicates are not removed.
    /// </summary>
    public static IEnumerable<IBaseItem> GetItemsFromFolders(this ICataloguedItemsContainer container,
      IEnumerable<DirectoryPath> folderPaths, bool includeSubfolders)
    {
      var items = new List<IBaseItem>();
      foreach (var folderPath in folderPaths)
      {
        var folderItems = container.GetItemsFromFolder(folderPath, includeSubfolders);
        items.AddRange(folderItems);
      }
      return items;
    }

    /// <summary>
    /// Matches an item when any of its versions has the guid, not only the last version.
    /// </summary>
    public static IBaseItem GetItemByVersionGuid(this ICataloguedItemsContainer container, Guid versionGuid)
    {
      return container.EnumerateItems().FirstOrDefault(i => i.Versions.Any(v => v.Guid == versionGuid));
    }

    /// <summary>
    /// Searches the property instances of every item and returns the first match, or null.
    /// </summary>
    public static ICustomPropertyInstance GetItemPropertyInstanceByGuid(this ICataloguedItemsContainer container,
      Guid propertyInstanceGuid)
    {
      return container.EnumerateItems().SelectMany(i => i.CustomProperties)
        .FirstOrDefault(p => p.Guid == propertyInstanceGuid);
    }

    public static IBaseItem GetItemByPropertyInstanceGuid(this ICataloguedItemsContainer container,
      Guid propertyInstanceGuid)
    {
      return container.EnumerateItems().FirstOrDefault(i => i.CustomProperties.Any(p => p.Guid == propertyInstanceGuid));
    }

    /// <summary>
    /// Returns items with the given file paths.
    /// </summary>
    /// <param name="container">The container to read the items from..</param>
    /// <param name="filePaths">The file paths of the items that should be read.</param>
    public static IEnumerable<IBaseItem> GetItemsByFilePaths(this ICataloguedItemsContainer container, IEnumerable<FilePath> filePaths)
    {
      // filePaths is searched once for each item, so a lazy sequence is enumerated many times. The
      // result is materialised so callers get a fixed snapshot.
      return container.EnumerateItems().Where(i => filePaths.Contains(i.FilePath)).ToArray();
    }

    /// <summary>
    /// Returns items with the given item IDs.
    /// 
    /// </summary>
    /// <param name="container">The container to read the items from..</param>
    /// <param name="itemIDs">The IDs of the items.</param>
    public static IEnumerable<IBaseItem> GetItemsByIDs(this ICataloguedItemsContainer container, IEnumerable<long> itemIDs)
    {
      // itemIDs is searched once per item, and the result is in container order, not request
      // order. An unknown ID is skipped silently.
      return container.EnumerateItems().Where(i => itemIDs.Contains(i.ID)).ToArray();
    }

    /// <summary>
    /// Returns items with the given item Guids.
    /// 
    /// </summary>
    /// <param name="container">The container to read the items from..</param>
    /// <param name="itemGuids">The Guids of the items.</param>
    public static IEnumerable<IBaseItem> GetItemsByGuids(this ICataloguedItemsContainer container, IEnumerable<Guid> itemGuids)
    {
      return container.EnumerateItems().Where(i => itemGuids.Contains(i.Guid)).ToArray();
    }

    /// <summary>
    /// Gets all items with the given status.
    /// </summary>
    /// <param name="container">The container to returns the items from.</param>
    /// <param name="status">The status of the items.</param>
    public static IEnumerable<IBaseItem> GetItemsWithLastVersionStatus(this ICataloguedItemsContainer container,
      Status status)
    {
      // Materialised so the status filter runs once here rather than on each enumeration by the
      // caller.
      return container.EnumerateItemsWithLastVersionStatus(status).ToArray();
    }

    /// <summary>
    /// Gets all items which have a property with a certain definition guid.
    /// </summary>
    /// <param name="container">The container to returns the items from.</param>
    /// <param name="definitionGuid">The guid of the the property instance's definition.</param>
    public static IEnumerable<IBaseItem> GetItemsByPropertyDefinition(this ICataloguedItemsContainer container, Guid definitionGuid)
    {
      // An item carrying two instances of the same definition still appears once, because Any
      // stops at the first match.
      return container.EnumerateItems().Where(i => i.CustomProperties.Any(p => p.Definition.Guid == definitionGuid)).ToArray();
    }

    /// <summary>
    /// Gets all items with the given status.
    /// </summary>
    /// <param name="container">The container to returns the items from.</param>
    /// <param name="status">The status of the items.</param>
    public static async Task<IEnumerable<IBaseItem>> GetItemsWithLastVersionStatusAsync(this ICataloguedItemsContainer container,
      Status status)
    {
      // Runs the synchronous scan on a thread pool thread, so container enumeration must tolerate
      // being called off the calling thread.
      return await Task.Run(() => container.GetItemsWithLastVersionStatus(status));
    }

    /// <summary>
    /// Gets all items whose version's status is included in a given set of statuses.
    /// </summary>
    /// <param name="container">The container to returns the items from.</param>
    /// <param name="statuses">The statuses of the items.</param>
    public static IEnumerable<IBaseItem> GetItemsWithLastVersionStatuses(this ICataloguedItemsContainer container,
      IEnumerable<Status> statuses)
    {
      return container.EnumerateItemsWithLastVersionStatuses(statuses).ToArray();
    }

    /// <summary>
    /// Gets all items whose version's status is included in a given set of statuses.
    /// </summary>
    /// <param name="container">The container to returns the items from.</param>
    /// <param name="statuses">The statuses of the items.</param>
    public static async Task<IEnumerable<IBaseItem>> GetItemsWithLastVersionStatusesAsync(this ICataloguedItemsContainer container,
      IEnumerable<Status> statuses)
    {
      return await Task.Run(() => container.GetItemsWithLastVersionStatuses(statuses));
    }

    /// <summary>
    /// Gets the file paths of all items whose version's status is included in a given set of statuses.
    /// </summary>
    /// <param name="container">The container to returns the items from.</param>
    /// <param name="statuses">The statuses of the items.</param>
    public static async Task<IEnumerable<FilePath>> GetItemFilePathsWithLastVersionStatusesAsync(this ICataloguedItemsContainer container,
      IEnumerable<Status> statuses)
    {
      // ToArray runs inside the task, so the whole scan happens off the calling thread rather than
      // later in the caller.
      return await Task.Run(() =>
        container.EnumerateItemsWithLastVersionStatuses(statuses).Select(e => e.FilePath).ToArray());
    }

    /// <summary>
    /// Gets the items that have the given IDs.
    /// </summary>
    /// <param name="container">The container to returns the items from.</param>
    /// <param name="itemIDs">The IDs of the items.</param>
    public static async Task<IEnumerable<IBaseItem>> GetItemsByIDsAsync(this ICataloguedItemsContainer container, IEnumerable<long> itemIDs)
    {
      return await Task.Run(() =>
      {
        return container.EnumerateItems().Where(i => itemIDs.Contains(i.ID)).ToArray();
      });
    }

    /// <summary>
    /// Enumerates the items that have a last version with the given status.
    /// </summary>
    public static IEnumerable<IBaseItem> EnumerateItemsWithLastVersionStatus(this ICataloguedItemsContainer container,
      Status status)
    {
      // The HasVersions filter comes first because GetLastVersion is only called on items that
      // have versions. Items with none are never returned.
      return container.EnumerateItems().Where(i => i.HasVersions())
        .Where(i => i.GetLastVersion().HasStatus(status));
    }

    /// <summary>
    /// Enumerates the items whose last version's status is included in a given set of statuses.
    /// </summary>
    public static IEnumerable<IBaseItem> EnumerateItemsWithLastVersionStatuses(this ICataloguedItemsContainer container,
      IEnumerable<Status> statuses)
    {
      // Same guard as above, and an empty statuses set yields no items.
      return container.EnumerateItems().Where(i => i.HasVersions()).Where(i => i.GetLastVersion().HasAnyStatusOf(statuses));
    }

    /// <summary>
    /// Enumerates the items that have any version details.
    /// </summary>
    public static IEnumerable<IBaseItem> EnumerableVersionedItems(this ICataloguedItemsContainer container)
    {
      return container.EnumerateItems().Where(i => i.HasVersions());
    }

    /// <summary>
    /// Enumerates the last versions of all items in that container.
    /// </summary>
    public static IEnumerable<IVersionDetails> EnumerableLastVersions(this ICataloguedItemsContainer container)
    {
      // The versioned filter guarantees that every item here has a last version to select.
      return container.EnumerableVersionedItems().Select(i => i.GetLastVersion());
    }
  }
}
