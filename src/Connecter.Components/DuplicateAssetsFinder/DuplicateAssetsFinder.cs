/*
 * Runs a duplicate asset search through MEF-supplied services. Each FindDuplicateAssetsAsync call
 * builds a fresh DuplicateAssetsMatchAction from the injected file system, type system, items
 * manager and repository container, plus the caller's settings and progress sink. It then starts
 * that action, so no search state lives on the finder itself.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model;
using Connecter.Services;
using sybelio.IO;

namespace Connecter.Components.DuplicateAssetsFinder
{
    /// <summary>
    /// Shared creation means the container hands out one finder instance to every importer of
    /// IDuplicateAssetsFinder. This holds up because the class keeps only readonly injected
    /// services.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IDuplicateAssetsFinder))]
    public class DuplicateAssetsFinder : IDuplicateAssetsFinder
    {
        readonly IFileSystem mFileSystem;
        readonly IItemsManager mAssetsManager;
        readonly IItemTypeSystem mAssetTypeSystem;
        readonly IRootRepositoriesContainer mRootRepositoriesContainer;
        readonly ICurrentStateService mCurrentStateService;

        /// <summary>
        /// MEF chooses this constructor and supplies each service from its exports.
        /// </summary>
        [ImportingConstructor]
        public DuplicateAssetsFinder(
            IFileSystem fileSystem,
            IItemsManager assetsManager,
            IItemTypeSystem assetTypeSystem,
            IRootRepositoriesContainer rootRepositoriesContainer,
            ICurrentStateService currentStateService)
        {
            mFileSystem = fileSystem;
            mAssetsManager = assetsManager;
            mAssetTypeSystem = assetTypeSystem;
            mRootRepositoriesContainer = rootRepositoriesContainer;
            mCurrentStateService = currentStateService;
        }

        /// <summary>
        /// Any other repository mode passes a null folder to ExecuteAsync. In that case
        /// SelectedRepository is not touched at all.
        /// </summary>
        public Task<List<DuplicateAssetsFinderResultsGroup>> FindDuplicateAssetsAsync(
            DuplicateAssetsFinderSettings settings,
            IDuplicateAssetsFinderProgress progress)
        {
            var match = 
                new DuplicateAssetsMatchAction(
                    mFileSystem, 
                    mAssetTypeSystem, 
                    settings, 
                    mAssetsManager, 
                    mRootRepositoriesContainer, 
                    progress);
            // The selected folder is read here, on the caller's (UI) thread: the finder's window
            // checks that one is selected before it starts a selected-folder search.
            var selectedFolder = settings.RepositoryMode == DuplicateAssetsFinderRepositoryMode.SelectedFolder
                ? mCurrentStateService.SelectedRepository.DirectoryPath
                : null;
            // The task from ExecuteAsync is returned as-is, without awaiting it here, so its
            // exceptions surface to whoever awaits the result.
            return match.ExecuteAsync(selectedFolder);
        }
    }
}
