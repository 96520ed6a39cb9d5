/*
 * Copies a set of external files into one destination directory on a background task, asks before
 * overwriting, and records counts, failures and cancellation in Result. ExecuteAsync drives
 * CopyFilesAsync, which copies files one at a time through CopyFileAsync. After each successful
 * copy, the chosen option is applied to the file's asset path and its found-in directory is moved
 * on the dispatcher. Files whose references must change collect in mFilesToUpdate and go to the
 * updater in one call after all copying ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Model;
using Connecter.Services;
using Connecter.IO;
using sybelio.IO;

namespace Connecter.ViewModels.ExternalFiles
{

	/// <summary>
	/// Pairs a file view model with a target directory and turns the given string into a
	/// DirectoryPath at construction.
	/// </summary>
	internal class ExternalFileNewDirectoryPathPair
	{
		public ExternalFileNewDirectoryPathPair(ExternalFileViewModel file, string newDirectoryPath)
		{
			ExternalFile = file;
			NewDirectoryPath = DirectoryPath.Create(newDirectoryPath);
		}

		public DirectoryPath NewDirectoryPath { get; private set; }
		public ExternalFileViewModel ExternalFile { get; private set; }
	}

	internal sealed class CopyExternalFilesAction : IExternalFilesAction
	{

		#region Constructors

		public CopyExternalFilesAction(IFileSystem fileSystem,
			IDispatcherService dispatcher,
			IMessageDialog messageDialog,
			IExternalFilesUpdater externalFilesUpdater,
			CopyExternalFilesActionParams actionParams,
			CancellationToken cancellation)
		{
			mFileSystem = fileSystem;
			mDispatcher = dispatcher;
			mExternalFilesUpdater = externalFilesUpdater;
			mMessageDialog = messageDialog;
			mParams = actionParams;
			mCancellation = cancellation;

			Result = new CopyExternalFilesResult();
			mFilesToUpdate = new List<ExternalFileViewModel>();
		}

		#endregion

		#region IExternalFilesAction Members

		public Task ExecuteAsync()
		{
			// Run the entire action on a background thread so that
			// no long synchronous work is done on the UI thread.
			return Task.Run(async () =>
			{
				try
				{
					await CopyFilesAsync().ConfigureAwait(false);

					// Update scene files for filenames and saved paths that are also present within the file
					if (mFilesToUpdate.Any())
					{
						await mExternalFilesUpdater.UpdateAssetsInMaxFilesAsync(mFilesToUpdate, true).ConfigureAwait(false);
					}
				}
				catch (Exception ex)
				{
					// Cancellation sets IsCanceled, and any other exception marks the result
					// faulted and keeps the exception. Either way the updater call is skipped, so
					// files already retargeted are not passed to it.
					if (ex.IsOperationCanceledException())
					{
						Result.IsCanceled = true;
					}
					else
					{
						Result.IsFaulted = true;
						Result.Exception = ex;
					}
				}

				return Result;
			}, mCancellation);
		}

		public CopyExternalFilesResult Result { get; private set; }

		public IEnumerable<ExternalFileViewModel> AffectedExternalFiles
		{
			get { return mFilesToUpdate; }
		}

		#endregion

		private async Task CopyFilesAsync()
		{
			// Files with no directory or missing on disk are dropped here without being counted or
			// listed as failed. The destination directory is created only when at least one file
			// remains.
			var copyableFiles = mParams.Files.Where(f => !string.IsNullOrEmpty(f.DirectoryFullPath) && mFileSystem.FileExists(f.FullPath)).ToArray();
			if (copyableFiles.Any())
			{
				mFileSystem.CreateDirectoryIfNotExists(mParams.DestinationDirectoryPath);
				foreach (var file in copyableFiles)
				{
					mCancellation.ThrowIfCancellationRequested();
					await CopyFileAsync(file).ConfigureAwait(false);
				}
			}
		}

		private async Task CopyFileAsync(ExternalFileViewModel file)
		{
			var destinationFilePath = mParams.DestinationDirectoryPath.GetFilePath(file.FileName);
			// Copying a file onto itself is recorded as a failure instead of being attempted.
			if (destinationFilePath.Equals(file.FullPath))
			{
				AddSavePathException(file, destinationFilePath);
				return;
			}

			try
			{
				if (mFileSystem.FileExists(destinationFilePath))
				{
					var copyAndReplace = await AskUserToReplaceFileAsync(file).ConfigureAwait(false);
					if (!copyAndReplace)
					{
						// Skip copying
						return;
					}
				}

				// Overwrite is true because an existing target was either confirmed by the user or
				// absent when checked.
				mFileSystem.CopyFile(file.FullPath, destinationFilePath, true);
				Result.CopiedFilesCount++;

				ProcessCopyFileOptionsFor(file);

				await SwitchFoundInDirectoryIfNecessaryAsync(file).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				// Record a too long path or a missing file as a failed file
				if (exception is PathTooLongException || exception is FileNotFoundException)
				{
					Result.FailedFiles.Add(Tuple.Create(exception, file));
				}
				else
				{
					// Other errors, including the cancellation thrown by the replace dialog, leave
					// the loop and end the whole action in ExecuteAsync's catch.
					throw;
				}
			}
		}

		private async Task<bool> AskUserToReplaceFileAsync(ExternalFileViewModel file)
		{
			var result = await mMessageDialog.ShowQuestionAsync(
				string.Format("There is already a file '{0}' in this location", file.FileName),
				"Copy And Replace", "Don't Copy", true, "Cancel").ConfigureAwait(false);

			// Closing the dialog ends the whole action, while Don't Copy only skips this file.
			if (result == MessageDialogResult.DialogClosed)
			{
				throw new TaskCanceledException();
			}

			return result == MessageDialogResult.YesResult;
		}

		private void ProcessCopyFileOptionsFor(ExternalFileViewModel file)
		{
			// LeaveExternal changes nothing. ReTargetToCopiedLocation points the asset at the
			// destination and ReturnToBitmap clears its directory. Any other option still queues
			// the file for the updater without changing its path.
			if (mParams.Options != CopyExternalFilesOptions.LeaveExternal)
			{
				if (mParams.Options == CopyExternalFilesOptions.ReTargetToCopiedLocation)
				{
					file.SetAssetDirectoryPath(mParams.DestinationDirectoryPath);
				}
				else if (mParams.Options == CopyExternalFilesOptions.ReturnToBitmap)
				{
					file.SetAssetDirectoryPath(DirectoryPath.Empty);
				}

				// Add file to mFilesToUpdate for updating file reference (filename or path) in a Max file
				mFilesToUpdate.Add(file);
			}
		}

		private Task SwitchFoundInDirectoryIfNecessaryAsync(ExternalFileViewModel file)
		{
			return mDispatcher.SendWorkAsync(() =>
			{
				// Runs on the dispatcher at Background priority. If the file was found in
				// directory A and is copied to B, A is kept through AddFoundInDirectory and
				// FoundInDirectoryFullPath becomes B; nothing is added when A is empty or equals
				// B.
				if (!StringUtil.IsNullOrEmpty(file.FoundInDirectoryFullPath) &&
					!mParams.DestinationDirectoryPath.Equals(file.FoundInDirectoryFullPath))
				{
					file.AddFoundInDirectory(file.FoundInDirectoryFullPath);
				}
				file.FoundInDirectoryFullPath = mParams.DestinationDirectoryPath.FullPath;
			}, System.Windows.Threading.DispatcherPriority.Background);
		}

		private void AddSavePathException(ExternalFileViewModel file, FilePath destinationFilePath)
		{
			var exception = new Exception(string.Format("Source and destination file paths are the same {0}", destinationFilePath));
			Result.FailedFiles.Add(Tuple.Create(exception, file));
		}

		#region Fields

		private readonly IFileSystem mFileSystem;
		private readonly IDispatcherService mDispatcher;
		private readonly IMessageDialog mMessageDialog;
		private readonly IExternalFilesUpdater mExternalFilesUpdater;
		private readonly CopyExternalFilesActionParams mParams;
		private readonly CancellationToken mCancellation;

		private readonly List<ExternalFileViewModel> mFilesToUpdate;

		#endregion

	};

}
