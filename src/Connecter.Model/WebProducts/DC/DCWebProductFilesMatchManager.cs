/*
 * Owns the automatic product-file matcher and starts manual matching runs on request. Initialize
 * builds the automatic matcher for the workspace active at that moment, initializes it and then
 * registers it with the background process manager. MatchFilesFromFileSystem creates a fresh
 * ManualProductFilesMatcher for each request. Both kinds of matcher receive the same
 * mMatchSyncLock, so they share one lock object.
 */
using Connecter.DataAccess;
using Connecter.Extensibility;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects.WebProducts;
using Connecter.Model.Web;
using Connecter.Services;
using sybelio.IO;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace Connecter.Model.WebProducts.DC
{
	using BusinessObjects;

	/// <summary>
	/// Exported as a shared MEF part under both contracts, so one instance serves every importer in
	/// the same container, together with its lock and its automatic matcher.
	/// </summary>
	[Export(typeof(IDCWebProductFilesMatchManager))]
	[Export(typeof(IApplicationComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class DCWebProductFilesMatchManager : ApplicationComponentBase, IDCWebProductFilesMatchManager
	{
		private readonly IBackgroundProcessesManager mProcessManager;
		private readonly IFileSystem mFileSystem;
		private readonly ISettingsManager mSettingsManager;
		private readonly IDispatcherService mDispatcher;
		private readonly IDCWebAccountManager mDcWebAccountManager;
		private readonly IDCWebProductsUpdatesManager mUpdatesManager;
		private readonly IRootRepositoriesContainer mRepositoriesContainer;
		private readonly IDCWebProductsServiceProvider mDCWebProductsServiceProvider;
		private readonly IWebProductsWorkspaceServiceProvider mWebProductsWorkspaceServiceProvider;

		/// <summary>
		/// One lock object is handed to every matcher this component creates. The manual matcher
		/// enters it on its worker thread before it scans.
		/// </summary>
		private readonly object mMatchSyncLock = new object();
		private AutomaticProductFilesMatcher mAutomaticProductFilesMatcher;

		[ImportingConstructor]
		public DCWebProductFilesMatchManager(IBackgroundProcessesManager processManager, IFileSystem fileSystem, IDispatcherService dispatcher, IRootRepositoriesContainer repositoriesContainer, IDCWebProductsUpdatesManager updatesManager, IDCWebAccountManager dcWebAccountManager, ISettingsManager settingsManager, IDCWebProductsServiceProvider dCWebProductsServiceProvider, IWebProductsWorkspaceServiceProvider webProductsWorkspaceServiceProvider)
		{
			mFileSystem = fileSystem;
			mDispatcher = dispatcher;
			mProcessManager = processManager;
			mUpdatesManager = updatesManager;
			mSettingsManager = settingsManager;
			mDcWebAccountManager = dcWebAccountManager;
			mRepositoriesContainer = repositoriesContainer;
			mDCWebProductsServiceProvider = dCWebProductsServiceProvider;
			mWebProductsWorkspaceServiceProvider = webProductsWorkspaceServiceProvider;
		}
	
		public override AppComponentInitResult Initialize()
		{
			var activeWorkspace = mSettingsManager.ActiveWorkspace;
			// The matcher is built with the workspace read from settings at this moment.
			mAutomaticProductFilesMatcher = new AutomaticProductFilesMatcher(mMatchSyncLock, activeWorkspace, mFileSystem, mDcWebAccountManager, mRepositoriesContainer, mUpdatesManager, mWebProductsWorkspaceServiceProvider, mDCWebProductsServiceProvider);
			mAutomaticProductFilesMatcher.Initialize();
			mProcessManager.RegisterProcess(mAutomaticProductFilesMatcher);

			return AppComponentInitResult.Keep;
		}

		/// <summary>
		/// Each call builds a new matcher, and with it a new SingleThreadTaskScheduler. Results,
		/// the end of the run and errors all reach the caller through the subscription, not through
		/// a return value.
		/// </summary>
		public void MatchFilesFromFileSystem(SupplySubscription<ProductFilesMatchResult> subscription, IEnumerable<IWebProduct> products, DirectoryPath directoryPath)
		{
			var manualProductFilesMatcher = new ManualProductFilesMatcher(mMatchSyncLock, mFileSystem, mDispatcher, mWebProductsWorkspaceServiceProvider);
			manualProductFilesMatcher.Start(directoryPath, products, subscription);
		}
	}
}
