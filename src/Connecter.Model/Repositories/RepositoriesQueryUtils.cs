using System.Collections.Generic;
using System.Linq;
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.DataAccess
{
    /// <summary>
    /// Queries over stored folders and folder attributes, shared by the workspace data providers so
    /// that every store matches paths the same way: a folder by its encoded full path, its
    /// subfolders by that path as a prefix (as the command helpers do).
    /// </summary>
    public static class RepositoriesQueryUtils
    {
        public static RepositoryEntity GetEntityByFullPath(IDataProvider<RepositoryEntity> provider, DirectoryPath path)
        {
            var fullPathEnc = path.FullPathEnc;
            return provider.FirstOrDefault(r => r.FullPathEnc == fullPathEnc);
        }

        /// <summary>
        /// The stored folders below path; path itself is not included.
        /// </summary>
        public static IEnumerable<RepositoryEntity> FindSubrepositoriesOf(IDataProvider<RepositoryEntity> provider, DirectoryPath path)
        {
            var fullPathEnc = path.FullPathEnc;
            return provider.Find(r => r.FullPathEnc.StartsWith(fullPathEnc) && r.FullPathEnc != fullPathEnc);
        }

        public static bool ExistsEntityWithPath(IDataProvider<RepositoryEntity> provider, DirectoryPath path)
        {
            var fullPathEnc = path.FullPathEnc;
            return provider.Exists(r => r.FullPathEnc == fullPathEnc);
        }

        /// <summary>
        /// True when a folder above repositoryPath (not the folder itself) carries the attribute.
        /// </summary>
        public static bool HasParentWithAttribute(IReadOnlyRepositoryAttributesDataProvider provider, DirectoryPath repositoryPath, int attribute)
        {
            var parentPaths = new List<string>();
            for (var parent = repositoryPath.Parent; parent != null; parent = parent.Parent)
            {
                parentPaths.Add(parent.FullPathEnc);
            }

            if (parentPaths.Count == 0)
            {
                return false;
            }

            return provider.Exists(a => a.Attribute == attribute && parentPaths.Contains(a.FullPathEnc));
        }

        /// <summary>
        /// Without subrepositories only the folder's own attributes; with them, those of every
        /// folder below it too.
        /// </summary>
        public static IEnumerable<RepositoryAttribute> FindAttributesFromRepository(IReadOnlyRepositoryAttributesDataProvider provider, DirectoryPath repositoryPath, bool includeSubrepositories)
        {
            var fullPathEnc = repositoryPath.FullPathEnc;
            return includeSubrepositories
                ? provider.Find(a => a.FullPathEnc.StartsWith(fullPathEnc))
                : provider.Find(a => a.FullPathEnc == fullPathEnc);
        }

        public static IEnumerable<RepositoryAttribute> FindAttributesFromRepository(IReadOnlyRepositoryAttributesDataProvider provider, DirectoryPath repositoryPath, int attribute, bool includeSubrepositories)
        {
            var fullPathEnc = repositoryPath.FullPathEnc;
            return includeSubrepositories
                ? provider.Find(a => a.Attribute == attribute && a.FullPathEnc.StartsWith(fullPathEnc))
                : provider.Find(a => a.Attribute == attribute && a.FullPathEnc == fullPathEnc);
        }

        public static IEnumerable<RepositoryAttribute> FindAttributes(IReadOnlyRepositoryAttributesDataProvider provider, IEnumerable<IRepository> repositories)
        {
            return FindAttributes(provider, repositories.Select(r => r.DirectoryPath));
        }

        public static IEnumerable<RepositoryAttribute> FindAttributes(IReadOnlyRepositoryAttributesDataProvider provider, IEnumerable<DirectoryPath> repositoryPaths)
        {
            var paths = repositoryPaths.Select(p => p.FullPathEnc).Distinct().ToArray();
            return provider.Find(a => paths.Contains(a.FullPathEnc));
        }
    }
}
