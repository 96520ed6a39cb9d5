/*
 * Finds the repositories marked with the starred attribute by querying the workspace's repository
 * attributes, then turns each attribute's directory path into a repository through the factory.
 * ExecuteAsync runs the query first and the conversion second, and the token given to the
 * constructor is checked during the query, before each conversion and once more before returning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Repositories
{
  internal sealed class StarredRepositoriesSupplyAction
  {
    private readonly IRepositoryFactory mRepositoryFactory;
    private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
    private readonly CancellationToken mCancellation;

    public StarredRepositoriesSupplyAction(IRepositoryFactory repositoryFactory, IWorkspaceServiceProvider workspaceServiceProvider, CancellationToken cancellation)
    {
      mWorkspaceServiceProvider = workspaceServiceProvider;
      mRepositoryFactory = repositoryFactory;
      mCancellation = cancellation;
    }

    /// <summary>
    /// Yields one repository per starred attribute, in the query's order, and an empty query gives
    /// an empty sequence.
    /// </summary>
    public async Task<IEnumerable<IRepository>> ExecuteAsync()
    {
      var starredAttributes = await GetStarredAttributesAsync().ConfigureAwait(false);
      var starredRepositories = GetStarredRepositoriesFromAttributes(starredAttributes);

      mCancellation.ThrowIfCancellationRequested();

      return starredRepositories;
    }

    private async Task<IEnumerable<RepositoryAttribute>> GetStarredAttributesAsync()
    {
      // The token also goes to the workspace query, so cancellation can end it before any
      // repository is created.
      return await mWorkspaceServiceProvider.StartWorkspaceQueryAsync(queryContext => queryContext.RepositoryAttributesProvider().Find(a => a.Attribute == RepositoryAttributeKeys.Starred), mCancellation).ConfigureAwait(false);
    }

    private List<IRepository> GetStarredRepositoriesFromAttributes(IEnumerable<RepositoryAttribute> starredAttributes)
    {
      var repositories = new List<IRepository>();

      foreach(var directoryPath in starredAttributes.Select(a => a.GetDirectoryPath()))
      {
        // Checked per attribute so a long list stops early; the exception leaves the partly filled
        // list unreturned.
        mCancellation.ThrowIfCancellationRequested();

        repositories.Add(mRepositoryFactory.GetOrCreateRepository(directoryPath, RepositoryLoadOptions.None));
      }

      return repositories;
    }
  }
}
