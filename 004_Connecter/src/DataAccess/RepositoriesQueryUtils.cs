// Written for the build: the repository-attribute query RepositoryCommandUtils calls (no part holds
// it), in the form of ItemsQueryUtils' query for item attributes.
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.DataAccess
{
    public static class RepositoriesQueryUtils
    {
        /// <summary>
        /// The attributes of the repository itself, and with includeSubrepositories those of every
        /// repository whose path starts with its path. Read at once, so the caller may delete them.
        /// </summary>
        public static IEnumerable<RepositoryAttribute> FindAttributesFromRepository(IReadOnlyRepositoryAttributesDataProvider provider, DirectoryPath repositoryPath, bool includeSubrepositories)
        {
            string repositoryFullPathEnc = repositoryPath.FullPathEnc;

            if (!includeSubrepositories)
            {
                return provider.Find(a => a.FullPathEnc == repositoryFullPathEnc).ToArray();
            }

            return provider.Find(a => a.FullPathEnc.StartsWith(repositoryFullPathEnc)).ToArray();
        }
    }
}
