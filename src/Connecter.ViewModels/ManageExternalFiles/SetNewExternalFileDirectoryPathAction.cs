using System.Threading.Tasks;

namespace Connecter.ViewModels.ManageExternalFiles
{
    /// <summary>
    /// Handles the setting of a new directory path to <see cref="ExternalFileViewModel"/> instances.
    /// </summary>
    internal class SetNewExternalFileDirectoryPathAction : IExternalFilesAction
    {
        /// <summary>
        /// Updater shared by all actions; this action hands it every moved file in one batch.
        /// </summary>
        private readonly IExternalFilesUpdater mExternalFilesUpdater;
        /// <summary>
        /// Filled only while ExecuteAsync runs, so AffectedExternalFiles is empty before execution.
        /// </summary>
        private readonly System.Collections.Generic.List<ExternalFileViewModel> mAffectedExternalFiles;
        /// <summary>
        /// Kept as the given sequence, not copied; it is enumerated lazily, so a changed source
        /// changes what ExecuteAsync moves.
        /// </summary>
        private readonly System.Collections.Generic.IEnumerable<ExternalFileNewDirectoryPathPair> mExternalFiles;

        ///<see cref="IExternalFilesAction.AffectedExternalFiles"/>
        public System.Collections.Generic.IEnumerable<ExternalFileViewModel> AffectedExternalFiles
        {
            // The live list is returned, so callers see items as they are added during execution.
            get { return mAffectedExternalFiles; }
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="SetNewExternalFileDirectoryPathAction"/> class.
        /// This action is used for setting a new directory path to <see cref="ExternalFileViewModel"/> instances.
        /// </summary>
        /// <param name="externalFilesUpdater">External files updater instance.</param>
        /// <param name="prms">Parameters.</param>
        public SetNewExternalFileDirectoryPathAction(
            IExternalFilesUpdater externalFilesUpdater,
            SetNewExternalFileDirectoryPathActionParams prms
            )
        {
            mExternalFilesUpdater = externalFilesUpdater;
            mExternalFiles = prms.ExternalFileDirectoryPathPairs;
            // Starts empty; a second ExecuteAsync adds every file again, producing duplicates.
            mAffectedExternalFiles = new System.Collections.Generic.List<ExternalFileViewModel>();
        }

        ///<see cref="IExternalFilesAction.ExecuteAsync"/>
        public async Task ExecuteAsync()
        {
            // Each pair is applied in order; a file listed twice ends with the last directory
            // given.
            foreach (var pair in mExternalFiles)
            {
                // Added before the path is set, so a file whose update throws is still listed as
                // affected.
                mAffectedExternalFiles.Add(pair.ExternalFile);
                pair.ExternalFile.SetAssetDirectoryPath(pair.NewDirectoryPath);
            }

            // One batched update after all view models change, so the scene files are written once
            // rather than per file; an empty pair list still calls the updater with an empty list.
            var results = await mExternalFilesUpdater.UpdateAssetsInMaxFilesAsync(mAffectedExternalFiles, true).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// This class contains additional parameters for <see cref="SetNewExternalFileDirectoryPathAction"/>.
    /// </summary>
    internal class SetNewExternalFileDirectoryPathActionParams
    {
        /// <summary>
        /// Returns the <see cref="ExternalFileViewModel"/> instances for item changes.
        /// </summary>
        public System.Collections.Generic.IEnumerable<ExternalFileNewDirectoryPathPair> ExternalFileDirectoryPathPairs { get; private set; }

        /// <summary>
        /// Initialises a new instance of the <see cref="SetNewExternalFileDirectoryPathActionParams"/> instance.
        /// </summary>
        /// <param name="externalFileDirectoryPathPairs">External files paired with their new directory paths.</param>
        public SetNewExternalFileDirectoryPathActionParams(System.Collections.Generic.IEnumerable<ExternalFileNewDirectoryPathPair> externalFileDirectoryPathPairs)
        {
            // Stores the sequence as given; it is not enumerated until the action executes.
            ExternalFileDirectoryPathPairs = externalFileDirectoryPathPairs;
        }
    }
}
