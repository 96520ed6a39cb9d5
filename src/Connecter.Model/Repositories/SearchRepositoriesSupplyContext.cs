namespace Connecter.Model.Repositories
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading;

  using Connecter.IO;
  using Connecter.Model.BusinessObjects;
  using Connecter.Model.Search;

  using sybelio.IO;

  /// <summary>
  /// Stores information during the search and supply action in class <see cref="SearchRepositoriesSupplyAction"/>
  /// and its helper classes.
  /// </summary>
  internal sealed class SearchRepositoriesSupplyContext : IDisposable
  {
    #region Fields
    private LuceneSearchService mSearchService;
    private IEnumerable<RepositoryAttribute> mAttributes;
    private Dictionary<DirectoryPath, List<RepositoryAttribute>> mAttributesDictionary;
    #endregion

    #region Properties

    /// <summary>
    /// Gets the cancellation token.
    /// </summary>
    public CancellationToken Cancellation
    {
      get
      {
        return this.Subscription.CancellationToken;
      }
    }

    /// <summary>
    /// Gets the subscription to supply results to.
    /// </summary>
    public Subscription<SupplyResults<IRepository>> Subscription { get; private set; }

    /// <summary>
    /// Gets or sets the directories that should be skipped during sub directory search.
    /// </summary>
    public FilesFilter DirectoriesExcludeFilter { get; set; }

    /// <summary>
    /// Gets the search service to use.
    /// </summary>
    public LuceneSearchService SearchService
    {
      get
      {
        if (this.mSearchService == null)
        {
          // Created on first use, so a search that ends early never creates one.
          this.mSearchService = new LuceneSearchService(DirectoryPath.Empty);
        }

        return this.mSearchService;
      }
    }

    /// <summary>
    /// Gets a dictionary of attributes of a repository from database by directory path.
    /// </summary>
    public Dictionary<DirectoryPath, List<RepositoryAttribute>> AttributesDictionary
    {
      get
      {
        if (this.mAttributesDictionary == null)
        {
          if (this.mAttributes != null)
          {
            // Attributes are grouped by directory path, so one path may hold several attributes.
            this.mAttributesDictionary = this.mAttributes.ToDictionaryOfList(a => a.GetDirectoryPath());
          }
          else
          {
            // With no attributes set, an empty dictionary keeps lookups and the added key range
            // harmless.
            this.mAttributesDictionary = new Dictionary<DirectoryPath, List<RepositoryAttribute>>();
          }
        }

        return this.mAttributesDictionary;
      }
    }

    #endregion
    #region Constructors and destructors

    /// <summary>
    /// Initializes a new instance of the <see cref="SearchRepositoriesSupplyContext"/> class.
    /// </summary>
    /// <param name="subscription">
    /// The subscription.
    /// </param>
    public SearchRepositoriesSupplyContext(Subscription<SupplyResults<IRepository>> subscription)
    {
      this.Subscription = subscription;
    }

    #endregion
    #region Methods
    /// <summary>
    /// Sets attributes to use for constructing the dictionary of 
    /// attributes. The attributes are usually from persisted in
    /// the workspace database.
    /// </summary>
    /// <param name="attributes">
    /// The attributes.
    /// </param>
    public void SetAttributes(IEnumerable<RepositoryAttribute> attributes)
    {
      // If someone sets attributes, we want to reset the dictionary. 
      this.mAttributesDictionary = null;
      // Kept as given; the dictionary is built from it only when first requested.
      this.mAttributes = attributes;
    }

    /// <inheritdoc />
    public void Dispose()
    {
      // Disposal is skipped when no search ever created the service.
      if (this.mSearchService != null)
      {
        this.mSearchService.Dispose();
        this.mSearchService = null;
      }

      // This runs last so the search service is released even when the operation was cancelled; a
      // cancelled request then surfaces as an exception from disposal, also when the using block
      // is being left by another exception.
      this.Cancellation.ThrowIfCancellationRequested();
    }
    #endregion
  }
}
