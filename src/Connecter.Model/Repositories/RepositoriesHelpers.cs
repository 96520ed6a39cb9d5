/*
 * Static helpers that ask the workspace, through a query context, whether a directory is a stored
 * root repository, lies under one, or has catalogued items; they also hold the default repository
 * colour.
 */
using System.Windows.Media;

using sybelio.IO;

using Connecter.DataAccess;
using Connecter.IO;

namespace Connecter.Model.Repositories
{
    internal static class RepositoriesHelper
    {
        public static bool RootRepositoryExistsinWorkspace(IWorkspaceQueryContext queryContext, 
            DirectoryPath path)
        {
            return queryContext.
                GetDataProvider<IReadOnlyRootRepositoriesDataProvider>().
                ExistsWithPath(path);
        }

        /// <summary>
        /// True when the encoded full path of any stored root is a string prefix of the encoded
        /// path given, so a root matches itself as well.
        /// </summary>
        public static bool ContainsPath(IWorkspaceQueryContext ctx, DirectoryPath path)
        {
            return ctx.
                GetDataProvider<IReadOnlyRootRepositoriesDataProvider>().
                    Exists(r => path.FullPathEnc.StartsWith(r.FullPathEnc));
        }

        public static bool HasCataloguedItemsForRepository(IWorkspaceQueryContext ctx, 
            DirectoryPath path)
        {
            return ctx.GetDataProvider<IReadOnlyItemsDataProvider>().
                HasItemsFromRepository(path, true);
        }

        public static bool HasCataloguedDataForRepository(IWorkspaceQueryContext queryContext,
            DirectoryPath directoryPath)
        {
            // Short-circuits: the path must first fall under some root, and only then is it
            // accepted as a root itself or, failing that, for having catalogued items.
            return ContainsPath(queryContext, directoryPath) &&
                (RootRepositoryExistsinWorkspace(queryContext, directoryPath) ||
                HasCataloguedItemsForRepository(queryContext, directoryPath));
        }
    }

    internal static class RepositoriesSettings
    {
        /// <summary>
        /// Opaque grey: alpha 255 with red 124, green 125 and blue 128.
        /// </summary>
        public static readonly Color DefaultRepositoryColor = Color.FromArgb(255, 124, 125, 128);
    }
}
