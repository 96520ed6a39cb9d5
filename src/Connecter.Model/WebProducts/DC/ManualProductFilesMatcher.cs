/*
 * Runs user-requested scans of one directory tree, reports each file's matches through a
 * SupplySubscription and holds the shared match lock while the scan runs.
 */
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects.WebProducts;
using Connecter.Services;
using sybelio.IO;
using System.Collections.Generic;
using System.Threading;

namespace Connecter.Model.WebProducts.DC
{
	internal class ManualProductFilesMatcher : ProductFilesMatcherBase
	{
		private readonly IDispatcherService mDispatcher;

		public ManualProductFilesMatcher(object syncLock, IFileSystem fileSystem, IDispatcherService dispatcher, IWebProductsWorkspaceServiceProvider webProductsServiceProvider)
			: base("ManualMatcher", syncLock, fileSystem, webProductsServiceProvider)
		{
			mDispatcher = dispatcher;
		}

		/// <summary>
		/// Signals the start, then scans on the matcher's worker thread. Each file that produced
		/// matches yields one ProductFilesMatchResult carrying the matched and user-added counts,
		/// posted through the dispatcher so that OnSupplied runs there.
		/// </summary>
		public void Start(DirectoryPath directoryFullPath, IEnumerable<IWebProduct> products, SupplySubscription<ProductFilesMatchResult> subscription)
		{
			subscription.OnStartSupply();

			var task = StartMatchAsync(new[] { directoryFullPath }, products, (matchedFiles, userAddedFiles) =>
			{
				var res = new ProductFilesMatchResult(matchedFiles, userAddedFiles);
				mDispatcher.BeginInvoke(() => subscription.OnSupplied(res));
			}, subscription.CancellationToken);

			// The subscription's end and error callbacks are attached to the task after the
			// current context is captured.
			task.CaptureContext().WhenDone(() =>
			{
				subscription.OnEndSupply();
			}).OnError(ex =>
			{
				subscription.OnErrorWhileSupplying(ex);
			});
		}

		/// <summary>
		/// Runs on the worker thread. The base class releases this lock in its finally block once
		/// matching ends.
		/// </summary>
		protected override void OnBeforeMatchFiles()
		{
			Monitor.Enter(mMatchSyncLock);
		}
	}
}
