/*
 * Fixes the personal-session policy so that a folder's full path changing in the file system does
 * not sync the repository path to it.
 */
using System.ComponentModel.Composition;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.Items;
using Connecter.Model.Repositories;

namespace Connecter.Personal.Repositories
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IRepositoriesPolicies))]
    class RepositoriesPolicies : IRepositoriesPolicies
    {
        public FolderFullPathChangedInFSPolicy FolderFullPathChangedInFSPolicy
        {
            get { return FolderFullPathChangedInFSPolicy.DoNotSyncRepositoryPathWithFolder; }
        }
    }
}
