/*
 * Copies a set of external files into one destination directory on a background task and records
 * the outcome in a shared result object. ExecuteAsync drives CopyFilesAsync, which passes each
 * file through TryCopyFileAsync: a conflict check that may ask the user, the copy itself, the path
 * option, and a dispatcher update of the file's found-in directory. The answers from the dialog
 * are kept in mReplaceAllFiles and mIsCancelledByUser, and both carry over to later files. Files
 * whose paths were rewritten collect in mFilesToUpdate, which is handed to the updater once every
 * copy has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model;
using Connecter.Services;
using sybelio.IO;
using System.Windows.Threading;

namespace Connecter.ViewModels.ManageExternalFiles
{
	internal sealed class CopyExternalFilesAction : IExternalFilesAction
	{
		#region Construction
		public CopyExternalFilesAction (IFileSystem fileSystem, IDispatcherService dispatcher, IMessageDialog messageDialog, IExternalFilesUpdater externalFilesUpdater, CopyExternalFilesActionParams actionParams, CancellationToken cancellation)
		{
			mFileSystem = fileSystem;
			mDispatcher = dispatcher;
			mExternalFilesUpdater = externalFilesUpdater;
			mMessageDialog = messageDialog;
			mParams = actionParams;
			mCancellation = cancellation;

			Result = new CopyExternalFilesResult ();
			mFilesToUpdate = new List<ExternalFileViewModel> ();
		}
		#endregion

		#region IExternalFilesAction
		/// <summary>
		/// Errors come back through Result rather than as exceptions: a cancellation sets
		/// IsCanceled, and any other exception sets HasFailed and Exception. A token that is
		/// already cancelled when Task.Run starts cancels the task before the body runs.
		/// </summary>
		public Task ExecuteAsync ()
		{
			return Task.Run (async () => {
				try {
					await CopyFilesAsync ().ConfigureAwait (false);

					// This runs even after the user cancels part way, so files copied before the
					// Cancel still get their assets updated.
					if (mFilesToUpdate.Any ()) {
						await mExternalFilesUpdater.UpdateAssetsInMaxFilesAsync (mFilesToUpdate, true).ConfigureAwait (false);
					}

					if (mIsCancelledByUser) {
						Result.IsCanceled = true;
					}
				}
				catch (OperationCanceledException) {
					Result.IsCanceled = true;
				}
				catch (Exception exception) {
					Result.HasFailed = true;
					Result.Exception = exception;
				}

				return Result;
			}, mCancellation);
		}

		public CopyExternalFilesResult Result { get; private set; }

		/// <summary>
		/// This is the live list, not a copy. It holds only files that were copied while Options
		/// was not None.
		/// </summary>
		public IEnumerable<ExternalFileViewModel> AffectedExternalFiles
		{
			get {
				return mFilesToUpdate;
			}
		}
		#endregion

		#region Methods
		private async Task CopyFilesAsync ()
		{
			// A file with no directory, or whose source is missing, is skipped without a
			// FailedFiles entry. The destination directory is created only if at least one file
			// remains.
			var files = mParams.Files.Where (f => f.DirectoryFullPath.IsNotNullOrEmpty () && mFileSystem.FileExists (f.Path)).ToArray ();
			if (files.Any ()) { // Otherwise we would create a directory for nothing
				mFileSystem.CreateDirectoryIfNotExists (mParams.DestinationDirectoryPath);
			}

			foreach (var file in files) {
				// The OperationCanceledException thrown here is caught in ExecuteAsync.
				mCancellation.ThrowIfCancellationRequested ();

				await TryCopyFileAsync (file).ConfigureAwait (false);
				if (mIsCancelledByUser) {
					break;
				}
			}
		}

		private async Task TryCopyFileAsync (ExternalFileViewModel file)
		{
			var destFilePath = mParams.DestinationDirectoryPath.GetFilePath (file.FileName);
			// A file already in the destination would be copied onto itself, so it is recorded as
			// a failure instead.
			if (destFilePath.Equals (file.Path)) {
				AddSavePathException (file, destFilePath);
				return;
			}

			try {
				var shouldCopyFile = await ShouldCopyFileAsync (file, destFilePath).ConfigureAwait (false);
				if (!shouldCopyFile) {
					return;
				}

				// Overwrite is allowed because an existing destination file was already approved
				// by ShouldCopyFileAsync.
				mFileSystem.CopyFile (file.Path, destFilePath, true);
				Result.CopiedFilesCount++;

				ProcessCopyFileOptionsFor (file);
				await SwitchFoundInDirectoryIfNecessaryAsync (file).ConfigureAwait (false);
			}
			catch (Exception exception) {
				if (exception is System.IO.PathTooLongException || exception is System.IO.FileNotFoundException) {
					// For these two types of errors I can continue copying the other files
					Result.FailedFiles.Add (Tuple.Create (exception, file));
				}
				else {
					// In all other cases the process has to be interrupted
					throw;
				}
			}
		}

		private async Task<bool> ShouldCopyFileAsync (ExternalFileViewModel file, FilePath destFilePath)
		{
			bool shouldCopyFile = true;
			// Example: if the first conflict is answered Yes with the flag ticked,
			// mReplaceAllFiles becomes true. Every later conflict then skips the dialog and is
			// overwritten.
			if (mFileSystem.FileExists (destFilePath) && !mReplaceAllFiles) {
				var messageDialogResult = await AskUserToReplaceFileAsync (file).ConfigureAwait (false);

				if (messageDialogResult == MessageDialogResult.Yes) {
					shouldCopyFile = true;
					mReplaceAllFiles = messageDialogResult.Flag;
				}
				else if (messageDialogResult == MessageDialogResult.No) {
					// No without the flag skips only this file, and the loop goes on.
					shouldCopyFile = false;
					if (messageDialogResult.Flag) {
						// Instead of go on processing files, the operation should be stopped
						// In this way the window providing the input for this operation 
						// can be closed as well
						mIsCancelledByUser = true;
					}
				}
				else {
					// Any other answer, such as Cancel, skips this file and stops the rest. Copies
					// already made are kept.
					shouldCopyFile = false;

					mIsCancelledByUser = true;
				}
			}

			return shouldCopyFile;
		}

		private async Task<MessageDialogResult> AskUserToReplaceFileAsync (ExternalFileViewModel file)
		{
			// The result's Flag reports the "Apply to all files" checkbox, which
			// ShouldCopyFileAsync reads.
			var messageDialogOptions = MessageDialogOptions.Question (ErrorMessages.FileAlreadyExistsInLocation (file.FileName), MessageDialogButtonOption.YesNoCancel);
			messageDialogOptions.NoButtonCaption = "Don't Copy";
			messageDialogOptions.YesButtonCaption = "Copy And Replace";
			messageDialogOptions.FlagOptions = new MessageDialogFlagOptions ("Apply to all files", UIControlHorizontalAlignment.Left);

			return await mMessageDialog.ShowAsync (messageDialogOptions).ConfigureAwait (false);
		}

		private void ProcessCopyFileOptionsFor (ExternalFileViewModel file)
		{
			// With None the file is not added to mFilesToUpdate, so the scenes are not
			// rewritten for it.
			if (mParams.Options == CopyExternalFilesOptions.None) {
				return;
			}

			// UpdatePaths points the asset at the destination directory, while StripPaths clears
			// its directory.
			if (mParams.Options == CopyExternalFilesOptions.UpdatePaths) {
				// File not found: I have to update asset directory
				file.SetAssetDirectoryPath (mParams.DestinationDirectoryPath);
			}
			else if (mParams.Options == CopyExternalFilesOptions.StripPaths) {
				file.SetAssetDirectoryPath (DirectoryPath.Empty);
			}

			// Any option value other than None lands here, including values not tested above,
			// which leave the file's path as it was.
			mFilesToUpdate.Add (file);
		}

		private Task SwitchFoundInDirectoryIfNecessaryAsync (ExternalFileViewModel file)
		{
			// This runs through the dispatcher at Background priority. The previous found-in
			// directory is kept in the file's list unless it is empty or already equals the
			// destination.
			return mDispatcher.SendWorkAsync (() => {
				if (file.FoundInDirectoryFullPath.IsNotNullOrEmpty () && !mParams.DestinationDirectoryPath.Equals (file.FoundInDirectoryFullPath)) {
					file.AddFoundInDirectory (file.FoundInDirectoryFullPath);
				}
				file.FoundInDirectoryFullPath = mParams.DestinationDirectoryPath;
			},DispatcherPriority.Background);
		}

		private void AddSavePathException (ExternalFileViewModel file, FilePath destinationFilePath)
		{
			// The message is wrapped in a plain Exception so that it fits the same FailedFiles
			// list as copy errors.
			var exception = new Exception (ErrorMessages.SourceAndDestinationFilePathsAreTheSame (destinationFilePath));
			Result.FailedFiles.Add (Tuple.Create (exception, file));
		}
		#endregion

		#region Fields
		readonly IFileSystem mFileSystem;
		readonly IDispatcherService mDispatcher;
		readonly IMessageDialog mMessageDialog;
		readonly IExternalFilesUpdater mExternalFilesUpdater;

		readonly CopyExternalFilesActionParams mParams;
		readonly CancellationToken mCancellation;

		readonly List<ExternalFileViewModel> mFilesToUpdate;

		/// <summary>
		/// Set only by a Yes answer with the flag ticked, and kept for the rest of the run.
		/// </summary>
		bool mReplaceAllFiles;
		/// <summary>
		/// Set by No with the flag or by Cancel. It is checked after each file and again in
		/// ExecuteAsync.
		/// </summary>
		bool mIsCancelledByUser;
		#endregion
	}
}
