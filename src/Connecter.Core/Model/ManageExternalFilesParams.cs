/*
 * Parameters for managing external files, built through one of two factory methods: one sets
 * repository paths, the other sets items. The property a factory does not set stays null.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;

namespace Connecter.Model
{
    public sealed class ManageExternalFilesParams
    {
        public static ManageExternalFilesParams ForRepositories(
            IEnumerable<DirectoryPath> repositoryPaths)
        {
            return new ManageExternalFilesParams() { RepositoryPaths = repositoryPaths };
        }

        public static ManageExternalFilesParams ForItems(
            IEnumerable<IBaseItem> items)
        {
            return new ManageExternalFilesParams() { Items = items };
        }

        public IEnumerable<DirectoryPath> RepositoryPaths { get; private set; }
        public IEnumerable<IBaseItem> Items { get; private set; }

        /// <summary>
        /// Private so that objects can only be made through the factories, each setting exactly one
        /// property.
        /// </summary>
        private ManageExternalFilesParams() { }
    }
}
