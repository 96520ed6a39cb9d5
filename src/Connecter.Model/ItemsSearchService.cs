/*
 * Runs a full-text search over a given list of items and turns the hits into weighted supply
 * results. Each Search call rebuilds the Lucene index from the items through
 * ItemSearchIndexFactory. It then queries that index with the stored search string over the
 * factory's file search fields. Each hit's ItemKey is matched against an item's encoded full file
 * path. This object owns the search service and releases it in Dispose.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Search;
using sybelio.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Connecter.Model
{
    internal class ItemsSearchService : IDisposable
    {
        #region - Settings -

        public string SearchString
        {
            get;
            private set;
        }

        #endregion

        #region - constructor: init object -

        public ItemsSearchService(IImageFilesManager imageFilesManager, string searchString, ItemsSearchOptions searchOptions)
        {
            SearchString = searchString;
            // search service
            mSearchService = new LuceneSearchService(DirectoryPath.Empty);
            // search index factory
            mItemSearchIndexFactory = new ItemSearchIndexFactory(imageFilesManager, searchOptions);
        }

        #endregion

        #region - Search -

        #region - search results to supply results -

        /// <summary>
        /// Returns an empty sequence when nothing matches or when no hit path belongs to an input
        /// item. Otherwise it returns one result per item–hit pair, in input order.
        /// </summary>
        public IEnumerable<ItemSupplyResult> Search(IReadOnlyList<IBaseItem> items, CancellationToken cancellation)
        {
            IEnumerable<ItemSupplyResult> results = Enumerable.Empty<ItemSupplyResult>();
            var itemsDictionary = SearchItems(items, cancellation);
            if (itemsDictionary.IsNotEmpty())
            {
                var itemsFound = new List<IBaseItem>();
                // A set of hit paths makes each per-item check a hash lookup. For items at paths
                // p1 and p2 and a single hit on p2, only the p2 item is kept.
                HashSet<string> itemSearchResultsPaths = new HashSet<string>(itemsDictionary.Select(res => res.ItemKey));
                foreach (IBaseItem item in items)
                {
                    // Cancellation is checked for each item, so a long list stops with
                    // OperationCanceledException soon after the token is set.
                    cancellation.ThrowIfCancellationRequested();
                    if (itemSearchResultsPaths.Contains(item.FilePath.FullPathEnc))
                        itemsFound.Add(item);
                }
                if(itemsFound.IsNotEmpty())
                    results = CreateSupplyResults(itemsFound, itemsDictionary);
            }
            return results;
        }

        #region - Subviews -

        private IEnumerable<SearchResultItem> SearchItems(IEnumerable<IBaseItem> items,
            CancellationToken cancellation)
        {
            cancellation.ThrowIfCancellationRequested();
            // StartIndex, AddToIndex and FinalizeIndex run in this order on every call, so the
            // index holds the items passed in this call.
            mSearchService.StartIndex();
            mSearchService.AddToIndex(mItemSearchIndexFactory.CreateIndex(items, cancellation));
            mSearchService.FinalizeIndex();
            return mSearchService.Search(SearchString,
                ItemSearchIndexFactory.FilesSearchFields, null);
        }

        private IEnumerable<ItemSupplyResult> CreateSupplyResults(IEnumerable<IBaseItem> items, IEnumerable<SearchResultItem> searchResults)
        {
            // Join keeps the item order and pairs each item with every hit that has the same key,
            // taking the hit's Weight. A hit on p2 with weight 0.8 gives (p2 item, 0.8). ToArray
            // runs the join once, so enumerating the result does not repeat it.
            return items.Join(
                searchResults,
                item => item.FilePath.FullPathEnc,
                res => res.ItemKey,
                (item, res) => new ItemSupplyResult(item, res.Weight)).ToArray();
        }

        #endregion

        #endregion

        #endregion

        #region - IDisposable Support -

        public void Dispose()
        {
            mSearchService.Dispose();
            GC.SuppressFinalize(this);
        }

        #endregion

        #region - private -

        private readonly LuceneSearchService mSearchService;
        private readonly ItemSearchIndexFactory mItemSearchIndexFactory;

        #endregion
    }
}
