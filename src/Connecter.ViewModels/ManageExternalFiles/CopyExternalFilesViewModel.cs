/*
 * Runs a copy of the parent's selected external files into a chosen destination directory and
 * reports its progress and outcome through bindable status properties. One command toggles the
 * copy: if a copy is running, the press cancels it; otherwise it snapshots the selection, checks
 * or creates the destination, and hands a CopyExternalFilesAction to the parent to run
 * asynchronously. A CancellationTokenSource field links the start of a copy to a later cancel.
 * When the action finishes, the result sets the status text, the errors are logged, and
 * IsCopyingFiles is cleared.
 */
using System;
using System.Linq;
using System.Threading;
using sybelio.IO;
using sybelio.Presentation.WPF.Commands;
using Connecter.IO;
using Connecter.Services;

namespace Connecter.ViewModels.ManageExternalFiles
{
    internal class CopyExternalFilesViewModel : ExternalFilesViewModelBase
    {
        private string mCopyFilesDestinationDirectory = string.Empty;
        private readonly IFileSystem mFileSystem;
        private readonly IMessageDialog mMessageDialog;
        private readonly ExternalFilesUpdater mExternalFilesUpdater;
        private CancellationTokenSource mTokenSource;
        private string mSelectedFilesToCopyStatus;
        private string mCopiedFilesStatus;
        private bool mIsCopyingFiles;

        public override ExternalFilesMenu Menu
        {
            get { return ExternalFilesMenu.Copy; }
        }

        /// <summary>
        /// Reads and writes straight through the parent's settings provider, so no copy of the
        /// options is kept here.
        /// </summary>
        public CopyExternalFilesOptions CopyFilesOptions
        {
            get { return mParent.SettingsProvider.CopyExternalFilesOptions; }
            set
            {
                mParent.SettingsProvider.CopyExternalFilesOptions = value;
                OnPropertyChanged("CopyFilesOptions");
            }
        }

        public string CopyFilesDestinationDirectory
        {
            get { return mCopyFilesDestinationDirectory; }
            set
            {
                if (Equals(mCopyFilesDestinationDirectory, value))
                    return;

                mCopyFilesDestinationDirectory = value;
                OnPropertyChanged("CopyFilesDestinationDirectory");
            }
        }

        public string SelectedFilesToCopyStatus
        {
            get { return mSelectedFilesToCopyStatus; }
            set
            {
                if (string.Equals(mSelectedFilesToCopyStatus, value))
                    return;

                mSelectedFilesToCopyStatus = value;
                OnPropertyChanged("SelectedFilesToCopyStatus");
            }
        }

        public string CopiedFilesStatus
        {
            get { return mCopiedFilesStatus; }
            set
            {
                if (Equals(mCopiedFilesStatus, value))
                    return;

                mCopiedFilesStatus = value;
                OnPropertyChanged("CopiedFilesStatus");
            }
        }

        public bool IsCopyingFiles
        {
            get { return mIsCopyingFiles; }
            set
            {
                if (mIsCopyingFiles == value)
                    return;

                mIsCopyingFiles = value;
                OnPropertyChanged("IsCopyingFiles");
            }
        }

        #region BrowseForDirectoryCommand

        private readonly DelegateCommand mBrowseForDirectoryCommand;

        public System.Windows.Input.ICommand BrowseForDirectoryCommand
        {
            get { return mBrowseForDirectoryCommand; }
        }

        /// <summary>
        /// A cancelled or empty browse leaves the current destination unchanged.
        /// </summary>
        private void BrowseForDirectoryAction()
        {
            var directoryPath = mParent.FolderBrowserDialog.BrowseForFolder("Select folder");

            if (!directoryPath.IsNullOrEmpty())
                CopyFilesDestinationDirectory = directoryPath.FullPath;
        }

        private bool CanBrowseForDirectory()
        {
            return true;
        }

        #endregion

        #region StartStopCopyFilesCommand

        private readonly DelegateCommand mStartStopCopyFilesCommand;

        public System.Windows.Input.ICommand StartStopCopyFilesCommand
        {
            get { return mStartStopCopyFilesCommand; }
        }

        /// <summary>
        /// IsCopyingFiles stays true until the completion callback clears it. A press during a copy
        /// therefore cancels the running token and returns at the check below. After a finished
        /// copy the old source is still held, so it is cancelled and disposed here before a new one
        /// is made.
        /// </summary>
        private void StartStopCopyFilesAction()
        {
            Analytics.TrackFeature(Analytics.Features.ExternalFiles_StartCopyAction);

            CancelCurrentCopy();

            if (IsCopyingFiles)
                return;

            // It's important that here we convert to an array because when we execute the action,
            // it won't actually be executed right now, but at a later time, in case the collection
            // was modified (new files added/selected) it will use the new collection instead.
            var filesToCopy = mParent.SelectedExternalFilesInternal.ToArray();

            if (!filesToCopy.Any())
            {
                mMessageDialog.ShowInfo("No files are selected for copying");
                return;
            }

            var destination = CopyFilesDestinationDirectory;
            // Prompt to the user for confirmation needs to be before calling CaptureContext,
            // i.e. before the viewmodel has access to mDispatcher.Invoke and operates in 
            // another thread. Even when the dispatcher is in context, prompts don't work
            // and simply don't return.
            if (destination.IsNullOrEmpty())
            {
                mMessageDialog.ShowInfo("Select directory first");
                return;
            }

            if (!mFileSystem.DirectoryExists(destination))
            {
                if (mMessageDialog.ShowQuestion("The directory doesn't exit, do you want to create it?",
                                                "Yes", "No", false, "Cancel") != MessageDialogResult.Yes)
                    return;

                // Starts as true, so a thrown exception leaves it true and the copy goes ahead.
                var succeeded = true;

                try
                {
                    succeeded = mFileSystem.CreateDirectory(destination);
                }
                catch (Exception ex)
                {
                    sybelio.Diagnostics.Log.Error(ex, "Creating directory failed");
                }

                if (!succeeded)
                {
                    mMessageDialog.ShowError("Creating directory failed", "OK");
                    return;
                }
            }

            // The length plus 5 is compared against the limit, so a path whose length is exactly
            // the limit minus 5 is already rejected.
            if (destination.Length + 5 >= PathUtil.MaxDirectoryFullPathLength)
            {
                mMessageDialog.ShowError("Folder path is too long", "OK");
                return;
            }

            // Stored in the field so that the next press of the command, or an outside call to
            // CancelCurrentCopy, can cancel this copy.
            mTokenSource = new CancellationTokenSource();
            IsCopyingFiles = true;

            // Takes the snapshot array rather than the live selection, and takes the destination
            // string that was checked above rather than the property, which could change in the
            // meantime.
            var args = new CopyExternalFilesActionParams(filesToCopy, DirectoryPath.Create(destination), CopyFilesOptions);

            var action = 
                new CopyExternalFilesAction(mParent.FileSystem, mParent.Dispatcher, mParent.MessageDialog, mExternalFilesUpdater, args, mTokenSource.Token);

            // The finally clause resets IsCopyingFiles even if building the status throws, so the
            // command never stays stuck in its stop state.
            mParent.ExecuteActionAsync(action)
                   .CaptureContext()
                   .WhenDone(a =>
                                 {
                                     try
                                     {
                                         ProcessResult(a.Result);
                                     }
                                     finally
                                     {
                                         IsCopyingFiles = false;
                                     }
                                 });
        }

        /// <summary>
        /// Both command predicates return true. Whether a press starts or stops a copy is decided
        /// inside the action, not by disabling the command.
        /// </summary>
        private bool CanStartStopCopyFiles()
        {
            return true;
        }

        #endregion

        /// <summary>
        /// The base constructor runs first and sets mParent, so the file system and message dialog
        /// can be taken from it here.
        /// </summary>
        public CopyExternalFilesViewModel(ManageExternalFilesMainViewModel parent, ExternalFilesUpdater externalFilesUpdater)
            : base(parent)
        {
            mExternalFilesUpdater = externalFilesUpdater;
            mFileSystem = mParent.FileSystem;
            mMessageDialog = mParent.MessageDialog;
            mStartStopCopyFilesCommand = new DelegateCommand(StartStopCopyFilesAction, CanStartStopCopyFiles);
            mBrowseForDirectoryCommand = new DelegateCommand(BrowseForDirectoryAction, CanBrowseForDirectory);
        }

        /// <summary>
        /// Pluralises on the live selection count: 1 gives "1 file selected to copy", while 0 or 3
        /// give "0 files selected to copy" and "3 files selected to copy".
        /// </summary>
        protected override void OnActivated()
        {
            var count = mParent.SelectedExternalFilesInternal.Count;
            SelectedFilesToCopyStatus = count == 1
                ? "1 file selected to copy"
                : string.Format("{0} files selected to copy", count);
        }

        /// <summary>
        /// Clears the last copy result and sets a fixed zero count instead of recounting;
        /// OnActivated recounts the next time.
        /// </summary>
        protected override void OnDeactivated()
        {
            CopiedFilesStatus = string.Empty;
            SelectedFilesToCopyStatus = "0 files selected to copy";
        }

        /// <summary>
        /// Cancel signals the token given to the running action, then the source is disposed and
        /// dropped. If Cancel or Dispose throws, the exception is only logged and the field keeps
        /// the old source.
        /// </summary>
        public void CancelCurrentCopy()
        {
            if (mTokenSource != null)
            {
                try
                {
                    mTokenSource.Cancel();
                    mTokenSource.Dispose();
                    mTokenSource = null;
                }
                catch (Exception ex)
                {
                    sybelio.Diagnostics.Log.Error(ex, "Error while cancelling copy for external files");
                }
            }
        }

        /// <summary>
        /// Logging is started before the status text is built. The text comes from the whole
        /// result, including failed files.
        /// </summary>
        private void ProcessResult(CopyExternalFilesResult result)
        {
            LogErrorsIfAny(result);
            CopiedFilesStatus = CopyExternalFilesStatusBuilder.Build(result);
        }

        /// <summary>
        /// The two checks are independent, so a result with an overall exception and failed files
        /// logs both. Each log is written on a thread-pool task, so the completion callback does
        /// not wait for it.
        /// </summary>
        private void LogErrorsIfAny(CopyExternalFilesResult result)
        {
            if (result.HasFailed)
            {
                System.Threading.Tasks.Task.Run(() => {
                    sybelio.Diagnostics.Log.Error(result.Exception, "Error while copying external files");
                });
            }

            if (result.FailedFiles.Count > 0)
            {
                System.Threading.Tasks.Task.Run(() => {
                    foreach (var failedFile in result.FailedFiles)
                    {
                        // Item1 holds the exception and Item2 the file, whose path goes into the
                        // message.
                        sybelio.Diagnostics.Log.Error(failedFile.Item1, "Copying file {0} failed", failedFile.Item2.Path);
                    }
                    });
            }
        }
    }
}
