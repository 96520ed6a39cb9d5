using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model;
using sybelio.IO;

namespace Connecter.Components.DuplicateAssetsFinder
{
    /// <summary>
    /// One search for duplicates (written from DuplicateAssetsFinder, its only caller): walks the
    /// root repositories' folders (the selected folder in selected-folder mode), keeps the files
    /// the settings' filters accept, and groups files
    /// that agree on every matching option chosen (and on content when content is compared).
    /// The first file of a group is the original, the rest are its duplicates.
    /// </summary>
    internal class DuplicateAssetsMatchAction
    {
        readonly IFileSystem mFileSystem;
        readonly IItemTypeSystem mAssetTypeSystem;
        readonly DuplicateAssetsFinderSettings mSettings;
        readonly IItemsManager mAssetsManager;
        readonly IRootRepositoriesContainer mRootRepositoriesContainer;
        readonly IDuplicateAssetsFinderProgress mProgress;

        public DuplicateAssetsMatchAction(
            IFileSystem fileSystem,
            IItemTypeSystem assetTypeSystem,
            DuplicateAssetsFinderSettings settings,
            IItemsManager assetsManager,
            IRootRepositoriesContainer rootRepositoriesContainer,
            IDuplicateAssetsFinderProgress progress)
        {
            mFileSystem = fileSystem;
            mAssetTypeSystem = assetTypeSystem;
            mSettings = settings;
            mAssetsManager = assetsManager;
            mRootRepositoriesContainer = rootRepositoriesContainer;
            mProgress = progress;
        }

        /// <summary>
        /// selectedFolder is the folder a selected-folder search starts at, null for all folders.
        /// </summary>
        public Task<List<DuplicateAssetsFinderResultsGroup>> ExecuteAsync(DirectoryPath selectedFolder)
        {
            var token = mProgress.CancellationToken;
            return Task.Run(() => Execute(selectedFolder, token), token);
        }

        List<DuplicateAssetsFinderResultsGroup> Execute(DirectoryPath selectedFolder, CancellationToken token)
        {
            var startFolders = selectedFolder != null
                ? new[] { selectedFolder }
                : mRootRepositoriesContainer.Select(r => r.DirectoryPath).ToArray();
            var files = new List<IFileInfo>();
            foreach (var folder in startFolders)
            {
                var enumerator = new FindDuplicateAssetsDirectoryEnumerator(mFileSystem, mAssetsManager, mSettings, folder);
                CollectFiles(enumerator, files, token);
            }

            var filterManager = new DuplicateAssetsFilterManager(mSettings);
            var candidates = filterManager.FilterAssets(files)
                .GroupBy(f => f.FullName, StringComparer.OrdinalIgnoreCase)
                .Select(g => g.First())
                .ToList();

            var resolver = mAssetTypeSystem.CreateTypeResolver();
            var groups = new List<DuplicateAssetsFinderResultsGroup>();
            var assigned = new bool[candidates.Count];

            for (int i = 0; i < candidates.Count; i++)
            {
                token.ThrowIfCancellationRequested();
                if (assigned[i])
                {
                    continue;
                }

                var original = candidates[i];
                var group = new DuplicateAssetsFinderResultsGroup();
                for (int j = i + 1; j < candidates.Count; j++)
                {
                    if (assigned[j] || !IsMatched(original, candidates[j]))
                    {
                        continue;
                    }

                    if (group.Results.Count == 0)
                    {
                        group.Results.Add(CreateResult(resolver, original, ComparisonResultAssetContentType.Original));
                    }
                    group.Results.Add(CreateResult(resolver, candidates[j], ComparisonResultAssetContentType.Duplicate));
                    assigned[j] = true;
                }

                if (group.HasMatches)
                {
                    assigned[i] = true;
                    groups.Add(group);
                }
            }

            return groups;
        }

        void CollectFiles(FindDuplicateAssetsDirectoryEnumerator enumerator, List<IFileInfo> files, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            files.AddRange(enumerator.EnumerateFiles());
            // "All folders" is every folder under the roots; the sub-folders option narrows a
            // search in the selected folder only.
            if (mSettings.RepositoryMode == DuplicateAssetsFinderRepositoryMode.SelectedFolder && !mSettings.IncludeSubrepositories)
            {
                return;
            }

            foreach (var subEnumerator in enumerator.SubDirectoriesEnumerators)
            {
                CollectFiles(subEnumerator, files, token);
            }
        }

        bool IsMatched(IFileInfo original, IFileInfo other)
        {
            var criterias = new List<MatchCriteria>();

            if (mSettings.ContentMode == DuplicateAssetsFinderContentMode.CompareContent)
            {
                if (original.Length != other.Length || !IsSameContent(original, other))
                {
                    return false;
                }
                criterias.Add(MatchCriteria.SameContent);
            }

            if (mSettings.SameFileName)
            {
                if (!string.Equals(Path.GetFileNameWithoutExtension(original.Name), Path.GetFileNameWithoutExtension(other.Name), StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
                criterias.Add(MatchCriteria.SameFileName);
            }

            if (mSettings.SameFileExtension)
            {
                if (!string.Equals(original.Extension, other.Extension, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
                criterias.Add(MatchCriteria.SameFileExtension);
            }

            if (mSettings.SameFileSize && original.Length != other.Length)
            {
                return false;
            }

            if (mSettings.SameCreatedDateTime)
            {
                if (original.CreationTime != other.CreationTime)
                {
                    return false;
                }
                criterias.Add(MatchCriteria.SameDateCreation);
            }

            if (mSettings.SameModifiedDateTime)
            {
                if (original.LastWriteTime != other.LastWriteTime)
                {
                    return false;
                }
                criterias.Add(MatchCriteria.SameDateModified);
            }

            // Same size alone is a valid choice in the settings, so it counts as a match too.
            return criterias.Count > 0 || mSettings.SameFileSize;
        }

        bool IsSameContent(IFileInfo original, IFileInfo other)
        {
            using (var first = mFileSystem.OpenFileStream(original.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var second = mFileSystem.OpenFileStream(other.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var firstBuffer = new byte[81920];
                var secondBuffer = new byte[81920];
                while (true)
                {
                    var read = first.Read(firstBuffer, 0, firstBuffer.Length);
                    var otherRead = ReadFully(second, secondBuffer, read);
                    if (read != otherRead)
                    {
                        return false;
                    }
                    if (read == 0)
                    {
                        return true;
                    }
                    for (int i = 0; i < read; i++)
                    {
                        if (firstBuffer[i] != secondBuffer[i])
                        {
                            return false;
                        }
                    }
                }
            }
        }

        static int ReadFully(Stream stream, byte[] buffer, int count)
        {
            var total = 0;
            while (total < count)
            {
                var read = stream.Read(buffer, total, count - total);
                if (read == 0)
                {
                    break;
                }
                total += read;
            }
            return total;
        }

        static DuplicateAssetsFinderResult CreateResult(IItemTypeResolver resolver, IFileInfo fileInfo, ComparisonResultAssetContentType contentType)
        {
            var assetType = resolver.ResolveType(FileExtension.FromPath(fileInfo.FullName));
            return DuplicateAssetsFinderResult.CreateNonImageDuplicateAssetsFinderResult(
                fileInfo.FullName.ToFilePath(), assetType, fileInfo.Length, fileInfo.CreationTime, fileInfo.LastWriteTime, contentType);
        }
    }
}
