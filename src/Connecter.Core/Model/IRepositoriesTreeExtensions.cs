/*
 * Tests whether a repositories tree holds a repository for a directory by checking
 * TrGetRepository's result against null.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    public static class IRepositoriesTreeExtensions
    {

        public static bool ContainsRepository(this IRepositoriesTree tree, DirectoryPath directoryPath)
        {
            return tree.TrGetRepository(directoryPath) != null;
        }
    }
}
