using System.Linq;
using System.Threading.Tasks;

namespace Connecter.ViewModels.ManageExternalFiles
{
    /// <summary>
    /// Handles the undoing of external file changes.
    /// </summary>
    internal class UndoExternalFileChangesAction : IExternalFilesAction
    {
        private readonly IExternalFilesUpdater mExternalFilesUpdater;
        /// <summary>
        /// A set, so a view model touched by several changes is updated and committed only once.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<ExternalFileViewModel> mAffectedViewModels;
        /// <summary>
        /// Null when the test-only constructor is used, so ExecuteAsync would throw from that
        /// instance.
        /// </summary>
        private readonly UndoExternalFileChangesActionParams mParams;

        ///<see cref="IExternalFilesAction.AffectedExternalFiles"/>
        public System.Collections.Generic.IEnumerable<ExternalFileViewModel> AffectedExternalFiles
        {
            // Empty until ReverChangesAsync has run.
            get { return mAffectedViewModels; }
        }

        /// <summary>
        /// Only for unit testing.
        /// </summary>
        public UndoExternalFileChangesAction()
        {
            // Leaves the updater and params null; only AffectedExternalFiles is usable.
            mAffectedViewModels = new System.Collections.Generic.HashSet<ExternalFileViewModel>();
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="UndoExternalFileChangesAction"/> class.
        /// This action is used for undoing changes done to <see cref="ExternalFileViewModel"/> instances.
        /// </summary>
        /// <param name="externalFilesUpdater">External files updater instance.</param>
        /// <param name="prms">Parameters.</param>
        public UndoExternalFileChangesAction(IExternalFilesUpdater externalFilesUpdater, UndoExternalFileChangesActionParams prms)
        {
            mExternalFilesUpdater = externalFilesUpdater;
            mParams = prms;
            // Starts empty and is filled while changes are reverted.
            mAffectedViewModels = new System.Collections.Generic.HashSet<ExternalFileViewModel>();
        }

        ///<see cref="IExternalFilesAction.ExecuteAsync"/>
        public async Task ExecuteAsync()
        {
            // Reverting must finish before the update, because the set of files to write is
            // collected during the revert.
            await ReverChangesAsync();

            // Without ConfigureAwait(false), this resumes on the captured context, so
            // CommitChanges runs there.
            var updateResults = await mExternalFilesUpdater.UpdateAssetsInMaxFilesAsync(mAffectedViewModels, true);

            // Finally commit all changes.
            this.CommitChanges();
        }

        /// <summary>
        /// This method asynchronously reverses all changes done to the asset metadatas.
        /// </summary>
        private Task ReverChangesAsync()
        {
            // Runs on a thread-pool thread, so Revert and ContainsAssetMetadata must tolerate
            // being called off the UI thread.
            return Task.Run(() =>
            {
                // Changes are reverted in reverse order, so each restores the values it captured.
                foreach (var change in mParams.ChangeSet.Changes.Reverse())
                {
                    // First return the actual asset metadata to it's original state.
                    change.Revert();

                    // Next add the affected view model into the list of changed view models.
                    var affectedViewModle = mParams.AllExternalFiles.FirstOrDefault((f) => { return f.ContainsAssetMetadata(change.AssetMetadata); });
                    // A change whose metadata belongs to no listed file is still reverted but
                    // never written to the scene files or committed.
                    if (affectedViewModle != null)
                    {
                        mAffectedViewModels.Add(affectedViewModle);
                    }
                }
            });
        }

        /// <summary>
        /// Commits changes to all affected <see cref="ExternalFileViewModel"/>
        /// instances.
        /// </summary>
        private void CommitChanges()
        {
            foreach (var vm in mAffectedViewModels)
            {
                vm.CommitChanges();
            }
        }
    }

    /// <summary>
    /// This class contains additional parameters for <see cref="UndoExternalFileChangesAction"/>.
    /// </summary>
    internal class UndoExternalFileChangesActionParams
    {
        /// <summary>
        /// Returns all external file instances.
        /// </summary>
        public System.Collections.Immutable.ImmutableArray<ExternalFileViewModel> AllExternalFiles { get; private set; }

        /// <summary>
        /// Returns the changeset to apply on the instances.
        /// </summary>
        public ExternalFilesChangeSet ChangeSet { get; private set; }

        /// <summary>
        /// Initialises a new instance of the <see cref="UndoExternalFileChangesActionParams"/> instance.
        /// </summary>
        /// <param name="allExternalFiles">All external file instances.</param>
        /// <param name="changeSet">Changeset to revert.</param>
        public UndoExternalFileChangesActionParams(System.Collections.Immutable.ImmutableArray<ExternalFileViewModel> allExternalFiles, ExternalFilesChangeSet changeSet)
        {
            AllExternalFiles = allExternalFiles;
            ChangeSet = changeSet;
        }
    }
}
