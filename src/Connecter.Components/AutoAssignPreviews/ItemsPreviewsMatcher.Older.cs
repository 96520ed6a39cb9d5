namespace Connecter.Components.AutoAssignPreviews
{
    #region -   Using   -

    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Threading.Tasks;
    using Connecter.IO;
    using Connecter.Model;
    using Connecter.Model.BusinessObjects;
    using sybelio.IO;

    #endregion

    /// <summary>
    /// A service class for matching items in a directory to preview images
    /// found in the same directory.
    /// </summary>
    /// <remarks>
    /// This is one of the most complex components of the app code wise, and also 
    /// probably the most complex in terms of function and feature implementation. So if you need to bug test 
    /// it or refactor it, its probably a good idea to try and get a few more pairs of fresh eyes to check it.
    /// 
    /// The component looks at a directory and tries to match previews inside that directory with the files it
    /// finds in that directory, to ensure that previews look like previews and do not contain (for example)
    /// normal files that are not previews. The configuration of usage matching is specified by the
    /// <see cref="IItemPreviewsMatchSettings"/> passed into the component
    /// when using it. The inputs to the matching are these directory paths enumerated, and the outputs are item paths
    /// enuerated into the <see cref="IItemPreviewsMatchSettings.Handler"/>, along with enumnareted
    /// preview file paths contained in <see cref="IItemPreviewsMatch.MatchedImagesFullPaths"/>.
    /// </remarks>
    [Export(typeof(IItemPreviewsMatcher))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ItemsPreviewsMatcher : IItemPreviewsMatcher
    {
        #region -   Constants, Fields, Properties   -

        // The file IO system
        private readonly IFileSystem mFileSystem;

        // The catalogued items manager for this application
        private readonly IItemsManager mItemsManager;

        // The item previews manager for this application
        private readonly IItemPreviewsManager mItemPreviewsManager;

        #endregion

        #region -   Constructor   -

        /// <summary>
        /// Initializes an instance of the <see cref="ItemsPreviewsMatcher"/> class.
        /// </summary>
        /// <param name="fileSystem">An instance of <see cref="IFileSystem"/> that provides the current file system to be used by the app.</param>
        /// <param name="itemsManager">An instance of <see cref="IItemsManager"/> the app's current items manager.</param>
        /// <param name="previewsManager">An instance of <see cref="IItemPreviewsManager"/> the app's item previews manager.</param>
        [ImportingConstructor]
        public ItemsPreviewsMatcher(IFileSystem fileSystem, IItemsManager itemsManager, IItemPreviewsManager previewsManager)
        {
            this.mFileSystem = fileSystem;
            this.mItemsManager = itemsManager;
            this.mItemPreviewsManager = previewsManager;
        }

        #endregion

        #region -   Instance Methods   -

        /// <summary>
        /// Asynchronously matches preview items in directories with the items
        /// in those directories (or other directories as configured in the
        /// passed in <see cref="IItemPreviewsMatchSettings"/> instance.
        /// </summary>
        /// <param name="directories">An enumerable collection of <see cref="DirectoryPath"/> instances representing directories to enumerate items in for matching preview images to.</param>
        /// <param name="settings">An instance of <see cref="IItemPreviewsMatchSettings"/> containing the configuration for matching preview images to items found in the directories.</param>
        /// <param name="progress">An instance of <see cref="IPreviewsMatchProgress"/> which will be updated with progress as enumeration is performed. </param>
        /// <returns>
        /// A running task.
        /// </returns>
        /// <remarks>
        /// In general all this method does is firstly track some analytics as an app feature is being used, then it passes the 
        /// request off to an instance of <see cref="ItemPreviewsMatchAction"/> to actually execute the previews matching and 
        /// instantiate that instance for the running task that gets returned.
        /// </remarks>
        public Task MatchPreviewsAsync(IEnumerable<DirectoryPath> directories, IItemPreviewsMatchSettings settings, IPreviewsMatchProgress progress)
        {
            // The feature is recorded when a run starts, before the action exists, so runs that
            // later fail or are cancelled are counted too.
            Analytics.TrackFeature(Analytics.Features.Files_AutoAssignPreviews);

            // A new action is built for each call, so the matcher can be shared as a single
            // instance while each run keeps its own state.
            var action = new ItemPreviewsMatchAction(this.mFileSystem, settings, this.mItemPreviewsManager, this.mItemsManager, directories, progress);

            // The returned task is not awaited here, so exceptions from the run surface when the
            // caller awaits the task.
            return action.ExecuteAsync();
        }

        #endregion
    }
}
