/*
 * Reports a fixed policy to the repository layer: when a folder's full path changes in the file
 * system, the repository path is not kept in step with it.
 */
namespace Connecter.Teamwork.Repositories
{
  using Connecter.Model.Repositories;

  using System.ComponentModel.Composition;

  [Export(typeof(IRepositoriesPolicies))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  class RepositoriesPolicies : IRepositoriesPolicies
  {
    public FolderFullPathChangedInFSPolicy FolderFullPathChangedInFSPolicy
    {
      get 
      {
        return FolderFullPathChangedInFSPolicy.DoNotSyncRepositoryPathWithFolder;
      }
    }
  }
}
