/*
 * Convenience overloads for expanding a repository in a repositories view. One uses
 * ExpandRepositoryOptions.Default, and the other builds options from the select flag.
 */
using System.Threading.Tasks;

using Connecter.IO;

namespace Connecter.UI
{
    public static class IRepositoriesViewExtensions
    {
        public static Task<ExpandRepositoryResult> ExpandRepositoryAsync(
            this IRepositoriesView view,
            DirectoryPath repositoryPath)
            => view.ExpandRepositoryAsync(repositoryPath, ExpandRepositoryOptions.Default);

        /// <summary>
        /// The service mode is fixed at ServiceMode.Normal. For any other mode, call the view's
        /// overload that takes options directly.
        /// </summary>
        public static Task<ExpandRepositoryResult> ExpandRepositoryAsync(
            this IRepositoriesView view,
            DirectoryPath repositoryPath,
            bool selectWhenExpanded)
            => view.ExpandRepositoryAsync(
                repositoryPath,
                new ExpandRepositoryOptions(selectWhenExpanded, ServiceMode.Normal));
    }
}
