/*
 * Supplies the items that belong to one web product. A background task builds the list: it takes
 * product files that are matched to a physical file, passes them through the global file-type
 * include filter, removes duplicates by encoded path and turns each into an item. If the supply
 * finishes without cancellation, the results fill the container and the action then listens for
 * changes to the product's files. Later additions and removals are applied to the container as
 * container tasks. OnDispose stops that listening.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;

using Connecter.Model.BusinessObjects;
using Connecter.Model.BusinessObjects.WebProducts;
using sybelio.IO;

namespace Connecter.Model
{
	/// <summary>
	/// An items supply action which obtains items in a web product.
	/// </summary>
	internal class WebProductItemsSupplyAction : ItemsSupplyActionBase
	{
		private readonly IWebProduct mProduct;
		private readonly IItemsManager mItemsManager;

		protected override bool CanSupplyContainerIfCompleted => false;

		public WebProductItemsSupplyAction(IItemTypeSystem typeSystem, IItemsManager itemsManager, ISettingsManager settingsManager, IWebProduct webProduct)
			: base(typeSystem, settingsManager)
		{
			mItemsManager = itemsManager;
			mProduct = webProduct;
		}

		public override bool CanSupplyItems(ICurrentStateService stateService)
		{
			return stateService.ItemsMode == ItemsSupplyMode.Normal
				   && mProduct.Equals(stateService.SelectedWebProduct);
		}

		protected override void OnSupplyItems(SupplySubscription<IItemsContainer> subscription)
		{
			var globalFileTypesIncludeFilter = FilesFilter.FromString(mTypeSystem.GlobalFileTypesList);

			var supplyContext = new ItemsSupplyContext(subscription, globalFileTypesIncludeFilter);

			GetItemsAsync(supplyContext)
				.CaptureContext()
				.OnError(ex => SupplyError(ex, supplyContext.Subscription))
				.OnCanceled(() => CancelSupply(supplyContext.Subscription))
				.WhenDone(results =>
				{
					// The task can finish normally even though cancellation was requested after
					// its last token check. In that case its results are discarded and the supply
					// is reported as cancelled.
					if (supplyContext.CancellationToken.IsCancellationRequested)
					{
						CancelSupply(supplyContext.Subscription);

						return;
					}

					mItemsContainer.AddRange(results);
					EndSupply(supplyContext.Subscription);

					// The handler is attached only after the initial results are added, so no
					// change event reaches the container before them.
					mProduct.ProductFilesChanged += OnWebProductProductFilesChangedEventHandler;
				});
		}

		protected override bool TryCreateResult(IBaseItem item, out ItemSupplyResult result)
		{
			// An item is accepted only when its FilePath equals the FullPath of a product file
			// that is matched to a physical file. Otherwise the result is null and the method
			// returns false.
			var matchedWebProductFile = mProduct.ProductFiles
											.Where(p => p.IsMatchedToPhysicalFile)
											.FirstOrDefault(p => item.FilePath.Equals(p.FullPath));

			if(matchedWebProductFile != null)
			{
				result = new ItemSupplyResult(item, matchedWebProductFile);

				return true;
			}

			result = null;

			return false;
		}

		private Task<IEnumerable<ItemSupplyResult>> GetItemsAsync(ItemsSupplyContext supplyContext)
		{
			// Passing the token means that a cancellation requested before the task starts makes
			// the task itself cancelled, which leads to OnCanceled.
			return Task.Run(() =>
			{
				var matched = GetMatchedProductFiles(supplyContext);

				if(matched.Count == 0)
					return Enumerable.Empty<ItemSupplyResult>();

				var results = new List<ItemSupplyResult>();

				foreach(var matchedProductFile in matched)
				{
					var item = (BaseItem)mItemsManager.GetItemFor(matchedProductFile.FullPath);

					results.Add(new ItemSupplyResult(item, matchedProductFile));
				}

				return results;
			}, supplyContext.CancellationToken);
		}

		private List<WebProductFile> GetMatchedProductFiles(ItemsSupplyContext supplyContext)
		{
			var matchedProductFiles = new List<WebProductFile>();
			// Deduplication uses FullPathEnc. If two product files share an encoded path, only the
			// first one that passes the filter is kept. The filter tests FileName, not the full
			// path.
			var addedFiles = new HashSet<string>();

			var matchedWebProductFiles = mProduct.ProductFiles.Where(p => p.IsMatchedToPhysicalFile);

			foreach(var productFile in matchedWebProductFiles)
			{
				supplyContext.CancellationToken.ThrowIfCancellationRequested();

				if(!addedFiles.Contains(productFile.FullPathEnc) && supplyContext.GlobalFileTypesIncludeFilter.ContainsFile(productFile.FileName))
				{
					matchedProductFiles.Add((WebProductFile)productFile);
					addedFiles.Add(productFile.FullPathEnc);
				}
			}

			return matchedProductFiles;
		}

		private void OnWebProductProductFilesChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e)
		{
			mItemsContainerTasksManager.StartContainerTask((container, ct) =>
			{
				// Only Add and Remove notifications are handled. Replace, Move and Reset change
				// nothing, and files that are not matched to a physical file are skipped.
				if(e.Action == NotifyCollectionChangedAction.Add)
				{
					foreach(WebProductFile productFile in e.NewItems)
					{
						if(productFile.IsMatchedToPhysicalFile)
						{
							var item = mItemsManager.GetItemFor(productFile.FullPath);
							mItemsContainer.Add(new ItemSupplyResult(item, productFile));
						}
					}
				}
				else if(e.Action == NotifyCollectionChangedAction.Remove)
				{
					foreach(WebProductFile productFile in e.OldItems)
					{
						if(productFile.IsMatchedToPhysicalFile)
						{
							// The item is located in the container by converting FullPath with
							// StringUtil.ToFilePath before it is removed.
							var item = container.GetItem(StringUtil.ToFilePath(productFile.FullPath));
							mItemsContainer.Remove(item);
						}
					}
				}
			}, "Error while modifying ItemsContainer!");
		}

		protected override void OnDispose()
		{
			base.OnDispose();

			// Detaching the handler stops product file changes from updating the container after
			// disposal.
			mProduct.ProductFilesChanged -= OnWebProductProductFilesChangedEventHandler;
		}
	}
}
