/*
 * Bundles the repositories to remove with the progress sink that RemoveRepositoriesAction reports
 * to. Both are set once in the constructor and can't be reassigned from outside.
 */
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;

namespace Connecter.Model.Repositories.ApplicationServices
{

    internal class RemoveRepositoriesActionParams
    {
        public IEnumerable<IRepository> Repositories { get; private set; }

        public IActionProgress<IRepository> Progress { get; private set; }

        public RemoveRepositoriesActionParams(IEnumerable<IRepository> repositories, IActionProgress<IRepository> progress)
        {
            this.Repositories = repositories;
            Progress = progress;
        }
    }

}
