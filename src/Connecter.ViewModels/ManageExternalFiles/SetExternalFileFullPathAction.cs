using System.Threading.Tasks;
using Connecter.IO;

namespace Connecter.ViewModels.ManageExternalFiles
{
    /// <summary>
    /// Handles altering the full path of an external file viewmodels.
    /// </summary>
    internal class SetExternalFileFullPathAction : IExternalFilesAction
    {
        /// <summary>
        /// Set once in the constructor; the action always targets one file with one new path.
        /// </summary>
        private readonly IExternalFilesUpdater mExternalFilesUpdater;
        private readonly FilePath mNewFilePath;
        private readonly ExternalFileViewModel mExternalFile;

        ///<see cref="IExternalFilesAction.AffectedExternalFiles"/>
        public System.Collections.Generic.IEnumerable<ExternalFileViewModel> AffectedExternalFiles
        {
            // A fresh single-element array per read, so callers only ever see the one file and
            // cannot change the action's state.
            get { return new ExternalFileViewModel[] { mExternalFile }; }
        }

        /// <summary>
        /// Initialises a new instance of the SetExternalFileFullPathAction class.
        /// </summary>
        /// <param name="externalFilesUpdater">External files updater instance.</param>
        /// <param name="prms">Parameters.</param>
        public SetExternalFileFullPathAction(IExternalFilesUpdater externalFilesUpdater, SetExternalFileFullPathActionParams prms)
        {
            // No null checks; missing params throw here, and a missing updater throws only in
            // ExecuteAsync.
            mExternalFilesUpdater = externalFilesUpdater;
            mExternalFile = prms.ExternalFile;
            mNewFilePath = prms.NewFilePath;
        }

        ///<see cref="IExternalFilesAction.ExecuteAsync"/>
        public async Task ExecuteAsync()
        {
            // Update external file viewmodel values.
            mExternalFile.SetAssetFilePath(mNewFilePath);

            // Update external files in max files.
            var affectedExternalFilesList = new[] { mExternalFile };
            // The path is already set on the view model, so a failed or cancelled update leaves it
            // holding the new path; results are not inspected.
            var results = await mExternalFilesUpdater.UpdateAssetsInMaxFilesAsync(affectedExternalFilesList, true).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Provides additional data to <see cref="SetExternalFileFullPathAction"/>.
    /// </summary>
    internal class SetExternalFileFullPathActionParams
    {
        /// <summary>
        /// Returns the new file path.
        /// </summary>
        public FilePath NewFilePath { get; private set; }

        /// <summary>
        /// Returns the edited <see cref="ExternalFileViewModel"/> instance.
        /// </summary>
        public ExternalFileViewModel ExternalFile { get; private set; }

        /// <summary>
        /// Initialises a new instance of the <see cref="SetExternalFileFullPathActionParams"/> class.
        /// </summary>
        /// <param name="externalFile">Edited external file instance.</param>
        /// <param name="newFilePath">New file full path.</param>
        public SetExternalFileFullPathActionParams(ExternalFileViewModel externalFile, string newFilePath)
            : this(externalFile, FilePath.Create(newFilePath))
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="SetExternalFileFullPathActionParams"/> class.
        /// </summary>
        /// <param name="externalFile">Edited external file instance.</param>
        /// <param name="newFilePath">New file full path.</param>
        public SetExternalFileFullPathActionParams(ExternalFileViewModel externalFile, FilePath newFilePath)
        {
            // The string overload reaches here through FilePath.Create, so any parsing rule of
            // that method applies before the path is stored.
            NewFilePath = newFilePath;
            ExternalFile = externalFile;
        }
    }
}
