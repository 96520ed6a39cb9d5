using Connecter.IO;
using System.Threading.Tasks;

namespace Connecter.ViewModels.ManageExternalFiles
{
    /// <summary>
    /// Handles changing the external file name.
    /// </summary>
    internal sealed class RenameExternalFileAction : IExternalFilesAction
    {
        /// <summary>
        /// Set once in the constructor; the action always works on the single file passed in
        /// through its params.
        /// </summary>
        private readonly IExternalFilesUpdater mExternalFilesUpdater;
        private readonly FileName mNewFileName;
        private readonly ExternalFileViewModel mExternalFile;

        ///<see cref="IExternalFilesAction.AffectedExternalFiles"/>
        public System.Collections.Generic.IEnumerable<ExternalFileViewModel> AffectedExternalFiles
        {
            // A new one-element array on every read, so callers cannot change what the action
            // reports as affected.
            get { return new ExternalFileViewModel[]{ mExternalFile }; }
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="RenameExternalFileAction"/> class.
        /// Handles the changing of a <see cref="ExternalFileViewModel"/> file name.
        /// </summary>
        /// <param name="prms">Parameters.</param>
        public RenameExternalFileAction(
            IExternalFilesUpdater externalFilesUpdater, RenameExternalFileActionParams prms
            )
        {
            // Nothing here checks for null; a null updater or params surfaces only later, in the
            // constructor or in ExecuteAsync.
            mExternalFilesUpdater = externalFilesUpdater;
            mExternalFile = prms.ExternalFile;
            mNewFileName = prms.NewFileName;
        }

        ///<see cref="IExternalFilesAction.ExecuteAsync"/>
        public async Task ExecuteAsync()
        {
            // Update external file viewmodel values.
            mExternalFile.SetAssetFileName(mNewFileName);

            // Update external files in max files.
            var affectedExternalFilesList = new[] { mExternalFile };
            // The view model is renamed before this call, so the scene files get the new name even
            // if the update fails; nothing here rolls the view model back.
            var results = await mExternalFilesUpdater.UpdateAssetsInMaxFilesAsync(affectedExternalFilesList, true).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Provides additional data to <see cref="RenameExternalFileAction"/>.
    /// </summary>
    internal class RenameExternalFileActionParams
    {
        /// <summary>
        /// Returns the new file name.
        /// </summary>
        public FileName NewFileName { get; private set; }

        /// <summary>
        /// Returns the edited <see cref="ExternalFileViewModel"/> instance.
        /// </summary>
        public ExternalFileViewModel ExternalFile { get; private set; }

        /// <summary>
        /// Initialises a new instance of the <see cref="RenameExternalFileActionParams"/> instance.
        /// </summary>
        /// <param name="externalFile">Edited external file instance.</param>
        /// <param name="newFileName">New file name.</param>
        public RenameExternalFileActionParams(ExternalFileViewModel externalFile, FileName newFileName)
        {
            // Stores the values as given, with no checks; a null file or name fails only when the
            // action runs.
            NewFileName = newFileName;
            ExternalFile = externalFile;
        }
    }
}
