/*
 * Manages named item collections and the groups that hold them: it creates, renames and deletes
 * both, moves collections into and out of groups, and adds items to collections or removes them.
 */
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Connecter.Model.Items
{
  public interface IItemCollectionsManager
  {
    bool SupportsCollections { get; }
    
    Task LoadCollectionsAsync();

    Task<IItemsCollectionGroup> AddGroupAsync( string name );

    /// <summary>
    /// The group parameter is optional and defaults to null when omitted.
    /// </summary>
    Task<IItemsCollection> AddCollectionAsync( string name, IItemsCollectionGroup group = null );

    Task DeleteGroupAsync( IItemsCollectionGroup group );

    Task DeleteCollectionAsync( IItemsCollection collection );

    Task RenameGroupAsync( IItemsCollectionGroup group, string name );

    Task RenameCollectionAsync( IItemsCollection collection, string name );

    Task AddCollectionsToGroupAsync( IItemsCollectionGroup group, IEnumerable<IItemsCollection> collections );

    /// <summary>
    /// Three removal forms differ by input: this one takes only a group,
    /// RemoveCollectionsFromGroupsAsync takes only collections, and RemoveCollectionsFromGroupAsync
    /// takes a group and collections.
    /// </summary>
    Task RemoveAllCollectionsFromGroupAsync( IItemsCollectionGroup group );

    Task RemoveCollectionsFromGroupsAsync( IEnumerable<IItemsCollection> collections );

    Task RemoveCollectionsFromGroupAsync( IItemsCollectionGroup group, IEnumerable<IItemsCollection> collections );

    Task AddItemsToCollectionAsync( IEnumerable<IBaseItem> items, IItemsCollection collection );

    /// <summary>
    /// Takes sequences of both items and collections, whereas AddItemsToCollectionAsync targets a
    /// single collection.
    /// </summary>
    Task RemoveItemsFromCollectionsAsync( IEnumerable<IBaseItem> items, IEnumerable<IItemsCollection> collections );
  }
}
