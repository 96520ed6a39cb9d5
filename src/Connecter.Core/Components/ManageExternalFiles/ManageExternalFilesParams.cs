/*
 * Carries the input for managing external files: either a set of repository directories or a set
 * of items. The private constructor makes the two factory methods the only way to create it. Each
 * factory fills one property and leaves the other null.
 */
using System.Collections.Generic;
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Components.ManageExternalFiles
{
    public sealed class ManageExternalFilesParams
    {
        public static ManageExternalFilesParams ForRepositories(IEnumerable<DirectoryPath> repositoryPaths)
        {
            return new ManageExternalFilesParams
                   {
                       RepositoryPaths = repositoryPaths
                   };
        }

        public static ManageExternalFilesParams ForItems(IEnumerable<IBaseItem> items)
        {
            return new ManageExternalFilesParams
                   {
                       Items = items
                   };
        }

        public IEnumerable<DirectoryPath> RepositoryPaths { get; private set; }

        public IEnumerable<IBaseItem> Items { get; private set; }

        /// <summary>
        /// Private so that no instance can exist with both inputs or neither.
        /// </summary>
        private ManageExternalFilesParams()
        {
        }
    }
}
