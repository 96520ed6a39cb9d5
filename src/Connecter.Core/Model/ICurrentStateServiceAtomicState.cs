/*
 * Declares a snapshot of the current state service. It holds the selected repository, web product,
 * tags, statuses and collections, the current items and item paths, and each area's supply mode
 * with its search string. Through IEquatable, two snapshots can be compared directly.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Model.BusinessObjects.WebProducts;
using System;
using System.Collections.Generic;

namespace Connecter.Model
{
    public interface ICurrentStateServiceAtomicState: IEquatable<ICurrentStateServiceAtomicState>
    {
        IRepository SelectedRepository { get; }
        IWebProduct SelectedWebProduct { get; }
        IEnumerable<ITag> SelectedTags { get; }
        IEnumerable<Status> SelectedStatuses { get; }
        IEnumerable<IItemsCollection> SelectedCollections { get; }

        IEnumerable<FilePath> CurrentItemPaths { get; }
        IEnumerable<IBaseItem> CurrentItems { get; }

        SupplyMode RepositoriesMode { get; }
        string RepositoriesSearchString { get; }

        /// <summary>
        /// Items use ItemsSupplyMode, while repositories, web products and tags use SupplyMode.
        /// </summary>
        ItemsSupplyMode ItemsMode { get; }
        string ItemsSearchString { get; }

        SupplyMode WebProductsMode { get; }
        string WebProductsSearchString { get; }

        SupplyMode TagsMode { get; }
        string TagsSearchString { get; }

        /// <summary>
        /// Additional state information other components may add to this state.
        /// </summary>
        Dictionary<string, object> Resources { get; }
    }
}
