namespace Connecter.Model.Repositories
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading;
  using System.Threading.Tasks;

  using Connecter.DataAccess;
  using Connecter.IO;
  using Connecter.Model.BusinessObjects;
  using Connecter.Model.Search;

  using sybelio.IO;

  /// <summary>
  /// Action for supplying search results to the UI.
  /// </summary>
  internal sealed class SearchRepositoriesSupplyAction : IDisposable
  {
    #region Fields

    private bool mIsDisposed;

    // Dependencies.
    private readonly IFileSystem mFileSystem;
    private readonly IRepositoriesTree mRepositoriesTree;
    private readonly IRepositoryFactory mRepositoryFactory;
    private readonly ICurrentStateService mCurrentStateService;
    private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
    private readonly FilesFilter mRepositoriesExcludeFilter;

    // State.
    private readonly List<SupplyResults<IRepository>> mSupplyResultsCache;
    private bool mCanResupplyRepositories;

    // Constants.
    private const int BatchSize = 20;

    #endregion
    #region Properties

    /// <summary>
    /// Gets the search string.
    /// </summary>
    public string SearchString { get; private set; }

    #endregion
    #region Constructors and destructor

    /// <summary>
    /// Initializes a new instance of the <see cref="SearchRepositoriesSupplyAction"/> class.
    /// </summary>
    /// <param name="filesystem">
    /// A file system.
    /// </param>
    /// <param name="repositoriesExcludeFilter">
    /// A filter to apply when crawling the available repositories. 
    /// </param>
    /// <param name="currentStateService">
    /// The current state service.
    /// </param>
    /// <param name="workspaceServiceProvider">
    /// The workspace service provider.
    /// </param>
    /// <param name="repositoriesTree">
    /// The repositories tree.
    /// </param>
    /// <param name="repositoryFactory">
    /// The repository Factory.
    /// </param>
    /// <param name="searchString">
    /// A search string to use when filtering results.
    /// </param>
    public SearchRepositoriesSupplyAction(
      IFileSystem filesystem,
      FilesFilter repositoriesExcludeFilter,
      ICurrentStateService currentStateService,
      IWorkspaceServiceProvider workspaceServiceProvider,
      IRepositoriesTree repositoriesTree,
      IRepositoryFactory repositoryFactory,
      string searchString)
    {
      this.SearchString = searchString;
      this.mFileSystem = filesystem;
      this.mRepositoriesExcludeFilter = repositoriesExcludeFilter;
      this.mCurrentStateService = currentStateService;
      this.mWorkspaceServiceProvider = workspaceServiceProvider;
      this.mRepositoriesTree = repositoriesTree;
      this.mRepositoryFactory = repositoryFactory;

      this.mSupplyResultsCache = new List<SupplyResults<IRepository>>();

      this.mCurrentStateService.CurrentAtomicStateChangeStarted += this.OnCurrentAtomicStateChangeStartedEventHandler;
      this.mCurrentStateService.CurrentAtomicStateChanged += this.OnCurrentAtomicStateChangedEventHandler;
    }

    #endregion
    #region Methods

    #region Async


    /// <summary>
    /// Supplies results for a search based on a search term. 
    /// If this instance of SearchRepositoriesSupplyAction already has cached results, then the cached 
    /// results are returned.
    /// If this instance does not have any cached results, the search over all available repositories
    /// is executed, contacting all attached workspaces when necessary.
    /// </summary>
    /// <param name="subscription">
    /// The subscription for supplying results.
    /// </param>
    /// <returns>
    /// A task that represents the supply operation.
    /// </returns>
    public async Task<SupplyResults<IRepository>> ExecuteAsync(Subscription<SupplyResults<IRepository>> subscription)
    {
      // Cached results are reused only when the last state change that started was a revert and a
      // previous search left results behind; any other case runs a fresh search.
      if (this.mCanResupplyRepositories && this.mSupplyResultsCache.Any())
      {
        // Supplying cached values.
        return await this.SupplyFromCacheAsync(subscription).ConfigureAwait(false);
      }

      // A fresh search appends each reported batch to the cache, so stale batches from an earlier
      // run must be dropped first or they would be returned with the new ones.
      this.mSupplyResultsCache.Clear();

      return await this.SearchAndSupplyAsync(subscription).ConfigureAwait(false);
    }

    #endregion

    #region Cache

    /// <summary>
    /// Supplies results from an internal cache. Check the CancellationToken of the 
    /// subscription for cancellation requests.
    /// </summary>
    /// <param name="subscription">
    /// The subscription for supplying results.
    /// </param>
    /// <returns>
    /// A task that represents the supply operation.
    /// </returns>
    private Task<SupplyResults<IRepository>> SupplyFromCacheAsync(Subscription<SupplyResults<IRepository>> subscription)
    {
      return Task.Run(
        () =>
          {
            var results = new List<SupplyResult<IRepository>>();

            foreach (var result in this.mSupplyResultsCache.SelectMany(r => r.Results))
            {
              subscription.CancellationToken.ThrowIfCancellationRequested();

              // Cached results always come from Search, which only produces Repository instances,
              // so this cast holds.
              var repository = (Repository)result.Result;

              // The disk may have changed since the cached search ran, so the missing flag is
              // recomputed rather than reused.
              repository.IsMissingInFS = !this.mFileSystem.DirectoryExists(repository.DirectoryPath);

              results.Add(result);
            }

            // Unlike a fresh search, the cache is reported as a single batch holding every result.
            var supplyResults = SupplyResults.Create<IRepository>(results);
            subscription.Report(supplyResults);

            // A cancellation requested during reporting still faults the task instead of returning
            // results.
            subscription.CancellationToken.ThrowIfCancellationRequested();

            return supplyResults;
          }, subscription.CancellationToken);
    }

    #endregion
    #region Search and supply (async)

    /// <summary>
    /// Searches for repositories matching the current search string and supplies the results via the subscription.
    /// Check the CancellationToken of the 
    /// subscription for cancellation requests.
    /// </summary>
    /// <param name="subscription">
    /// The subscription for supplying results.
    /// </param>
    /// <returns>
    /// A task that represents the supply operation.
    /// </returns>
    private async Task<SupplyResults<IRepository>> SearchAndSupplyAsync(Subscription<SupplyResults<IRepository>> subscription)
    {
      using (var ctx = new SearchRepositoriesSupplyContext(subscription))
      {
        ctx.DirectoriesExcludeFilter = this.mRepositoriesExcludeFilter;

        // With no root repositories the context is disposed without any search service created, so
        // nothing is indexed.
        var repositories = this.mRepositoriesTree.GetRootRepositories();

        if (!repositories.Any())
        {
          // If nothing to search, we finish early and return an empty collection.
          return SupplyResults.Create(Enumerable.Empty<SupplyResult<IRepository>>());
        }

        // Checked before the workspace query so a cancelled request does not contact the
        // workspaces.
        ctx.Cancellation.ThrowIfCancellationRequested();

        // ... grab attributes from database.
        IEnumerable<RepositoryAttribute> attributes = await this.mWorkspaceServiceProvider.StartWorkspaceQueryAsync(
          queryContext => queryContext.RepositoryAttributesProvider().GetAll(), ctx.Cancellation).ConfigureAwait(false);

        // Setting attributes clears the context's lazily built dictionary, so it is rebuilt from
        // these values on first use.
        ctx.SetAttributes(attributes);

        // Batches are reported and cached synchronously inside this call, so the cache is complete
        // when the next line reads it.
        this.SearchAndSupplyFromRepositories(ctx, repositories);

        // The return value is built from the whole cache, which was cleared before this search
        // began.
        return SupplyResults.Create(this.mSupplyResultsCache.SelectMany(r => r.Results));
      }
    }

    private void SearchAndSupplyFromRepositories(SearchRepositoriesSupplyContext ctx, IEnumerable<IRepository> repositories)
    {
      bool storedPathsAdded = false;
      // ReSharper disable once AccessToModifiedClosure
      foreach (Repository repository in repositories)
      {
        ctx.Cancellation.ThrowIfCancellationRequested();

        // A root missing on disk is flagged and skipped entirely, including the paths already
        // stored in the database.
        if (!this.mFileSystem.DirectoryExists(repository.DirectoryPath))
        {
          // The repo was in the settings, but as this point, we noticed that it is missing. 
          repository.IsMissingInFS = true;
          // Missing roots are never reported through the subscription; only the flag on the
          // repository changes.
          continue;
        }

        // BatchProcess for fewer service calls.
        using (var batchProcessor = BatchProcessor.Create<DirectoryPath>(BatchSize, batch => this.SearchAndSupply(ctx, batch)))
        {
          // Show all directories that match the search string
          this.mFileSystem.SafelyEnumerateDirectories(
            repository.DirectoryPath.FullPath, 
            ctx.DirectoriesExcludeFilter, 
            System.IO.SearchOption.AllDirectories,
            directoryPath =>
              {
                // Throwing here aborts the enumeration from inside the callback; disposing the
                // batch processor may still run a pending batch.
                ctx.Cancellation.ThrowIfCancellationRequested();

                // Every twenty paths trigger one call to SearchAndSupply, which rebuilds the index
                // for that batch alone.
                batchProcessor.Add(DirectoryPath.Create(directoryPath));
              });

          // Also search for paths that already were in the database, once across all roots.
          if (!storedPathsAdded)
          {
            batchProcessor.AddRange(ctx.AttributesDictionary.Keys);
            storedPathsAdded = true;
          }
        }
      }
    }

    /// <summary>
    /// Runs once per batch, so a match is only ranked against the other paths of the same batch.
    /// </summary>
    private void SearchAndSupply(SearchRepositoriesSupplyContext ctx, IReadOnlyList<DirectoryPath> repositoryPaths)
    {
      IEnumerable<SupplyResult<IRepository>> results = this.Search(ctx, repositoryPaths);

      // An empty batch is neither cached nor reported, so the subscriber only sees non-empty
      // batches.
      if (!results.Any())
      {
        return;
      }

      // Search already materialised its results as a list, so the flags set here stay on the
      // objects that get cached and reported.
      foreach (Repository repository in results.Select(r => r.Result).Cast<Repository>())
      {
        // Lets see if file or directory is still there.
        repository.IsMissingInFS = !this.mFileSystem.DirectoryExists(repository.DirectoryPath);
      }

      var supplyResults = new SupplyResults<IRepository>(results);

      // Cache it.
      this.mSupplyResultsCache.Add(supplyResults);

      // Reporting comes after caching so a later resupply holds every batch the subscriber has
      // already seen.
      ctx.Subscription.Report(supplyResults);
    }

    private IEnumerable<SupplyResult<IRepository>> Search(
      SearchRepositoriesSupplyContext ctx, IEnumerable<DirectoryPath> repositoryPaths)
    {
      // The same search service is reused across batches; StartIndex below begins a new index for
      // each batch.
      LuceneSearchService luceneSearchService = ctx.SearchService;

      // Start new index.
      luceneSearchService.StartIndex();

      // ... add the given repositories.
      foreach (DirectoryPath directoryPath in repositoryPaths)
      {
        // The full path is indexed so the result key can be turned back into a DirectoryPath
        // below.
        var dirInfo = new System.IO.DirectoryInfo(directoryPath.FullPath);
        IndexedItem item = IndexFactory.CreateIndex(dirInfo);
        luceneSearchService.AddToIndex(item);
      }

      // The index must be finalised before searching or the items just added are not searchable.
      luceneSearchService.FinalizeIndex();

      List<SearchResultItem> searchResults = luceneSearchService.Search(
        this.SearchString, IndexFactory.PhysicalDirectoriesFields, null).ToList();

      if (searchResults.Any())
      {
        return searchResults.Select(
          result =>
            {
              // The item key is the full path indexed above.
              var directoryPath = DirectoryPath.Create(result.ItemKey);

              // ... this will also check if the file exists, and return an empty object if not.
              var repository = this.mRepositoryFactory.GetOrCreateRepository(
                directoryPath, RepositoryLoadOptions.SkipAttributes);

              // ... add DB attributes.
              ctx.AttributesDictionary.SetValues(repository);

              // The search weight is carried over so batches can be ranked by the subscriber.
              return new SupplyResult<IRepository>(repository, result.Weight);
            }).ToList();
      }

      // Returned when the batch has no match, which makes SearchAndSupply skip it.
      return Enumerable.Empty<SupplyResult<IRepository>>();
    }
    #endregion
    #region Event handlers

    /// <summary>
    /// Handles the <see cref="ICurrentStateService.CurrentAtomicStateChangeStarted"/> event.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The event args.
    /// </param>
    private void OnCurrentAtomicStateChangeStartedEventHandler(
      object sender, AtomicStateChangeStartedEventArgs e)
    {
      // Allow auto resupply after reverting states.
      this.mCanResupplyRepositories = e.IsReveringState;
    }

    /// <summary>
    /// Handles the <see cref="ICurrentStateService.CurrentAtomicStateChanged"/> event. 
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The event args.
    /// </param>
    private void OnCurrentAtomicStateChangedEventHandler(
      object sender, AtomicStateChangedEventArgs e)
    {
      // Next search should re-perform the original search,
      // if supply is discarded. Not if supply is pushed.
      this.mCanResupplyRepositories = false;
    }

    #endregion
    #region Dispose

    /// <inheritdoc />
    public void Dispose()
    {
      if (this.mIsDisposed)
      {
        return;
      }

      this.mIsDisposed = true;
      GC.SuppressFinalize(this);

      this.mCurrentStateService.CurrentAtomicStateChangeStarted -= this.OnCurrentAtomicStateChangeStartedEventHandler;
      this.mCurrentStateService.CurrentAtomicStateChanged -= this.OnCurrentAtomicStateChangedEventHandler;
    }

    #endregion
    #endregion
  }
}
