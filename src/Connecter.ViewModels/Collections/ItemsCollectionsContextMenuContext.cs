/*
 * Bundles what a context menu was opened on: the clicked target plus the selected groups,
 * collections and all elements. It derives flags from their counts so menu items can decide what
 * applies. The flags are computed on every read, so they follow the current counts of the lists
 * passed in.
 */
using System.Collections.Generic;
using Connecter.Model;

namespace Connecter.ViewModels.Collections
{
    internal class ItemsCollectionsContextMenuContext
    {
        public bool HasOnlySingleGroup
        {
            // True for exactly one group and no collections; 1 group and 0 collections gives true,
            // while 1 group plus 1 collection gives false.
            get { return Groups.Count == 1 && Collections.Count == 0; }
        }

        public bool HasOnlyGroups
        {
            get { return Groups.Count > 0 && Collections.Count == 0; }
        }

        public bool HasOnlyCollections
        {
            get { return Groups.Count == 0 && Collections.Count > 0; }
        }
        
        /// <summary>
        /// Reads only AllElements, so it is independent of the Groups and Collections counts.
        /// </summary>
        public bool HasSingleElementOnly
        {
            get { return AllElements.Count == 1; }
        }

        public ItemCollectionsItemViewModelBase Target { get; private set; }

        public IReadOnlyList<ItemCollectionsGroupViewModel> Groups { get; private set; }

        public IReadOnlyList<ItemCollectionViewModel> Collections { get; private set; }
        
        public IReadOnlyList<ItemCollectionsItemViewModelBase> AllElements { get; private set; }

        public ItemsCollectionsContextMenuContext(ItemCollectionsItemViewModelBase target, IReadOnlyList<ItemCollectionsGroupViewModel> groups, IReadOnlyList<ItemCollectionViewModel> collections, IReadOnlyList<ItemCollectionsItemViewModelBase> allElements)
        {
            Target = target;
            Groups = groups;
            Collections = collections;
            AllElements = allElements;
        }
    }
}
