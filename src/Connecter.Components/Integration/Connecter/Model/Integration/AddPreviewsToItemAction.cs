/*
 * Attaches custom image previews to an item. ExecuteAsync passes the requested paths through
 * ProcessPreviews, which splits them into files sitting directly in the integration buffer
 * directory and all other files. Each buffer file is copied to a fresh name, and the originals are
 * deleted. After optional removal of the existing previews, buffer previews are added as stored
 * full-size previews and then deleted, while the others are added as links only. An empty path
 * list only clears previews, and only when that is requested.
 */
using sybelio.Diagnostics;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using sybelio.IO;

namespace Connecter.Model.Integration
{
	internal class AddPreviewsToItemAction
	{
		private readonly IFileSystem mFileSystem;
		private readonly ISettingsManager mSettingsManager;
		private readonly IItemPreviewsManager mItemPreviewsManager;
		private readonly IMessageDialog mMessageDialog;
		private readonly AddPreviewsToItemActionParams mParams;

		public AddPreviewsToItemAction(
			IFileSystem fileSystem,
			IMessageDialog messageDialog,
			ISettingsManager settingsManager,
			IItemPreviewsManager itemPreviewsManager,
			AddPreviewsToItemActionParams prms)
		{
			this.mFileSystem = fileSystem;
			this.mMessageDialog = messageDialog;
			this.mSettingsManager = settingsManager;
			this.mItemPreviewsManager = itemPreviewsManager;
			this.mParams = prms;
		}

		public async Task ExecuteAsync()
		{
			// With no paths, the action only clears existing previews when RemoveOldPreviews is
			// set; nothing is added.
			if (this.mParams.PreviewPaths.Length == 0)
			{
				if (this.mParams.RemoveOldPreviews)
				{
					//
					// Delete all previews.
					//
					await this.mItemPreviewsManager.DeleteAllCustomImagePreviewsAsync(this.mParams.Item)
										           .ConfigureAwait(false);
				}

				return;
			}

			//
			// We differentiate between previews that were already in 
			// the integration buffer and new previews. 
			//

			var result = this.ProcessPreviews();

			// Database storage is refused only when buffer files are present. The buffer copies
			// are then deleted and the method returns before old previews are removed or any
			// linked previews are added.
			if (this.mSettingsManager.ImageStorageMode == ImageStorageMode.Database &&
				result.PreviewsInIntegrationBuffer.Count > 0)
			{
				await this.mMessageDialog.ShowErrorAsync("Storing previews in Connecter's database is not supported")
										 .ConfigureAwait(false);

				this.mFileSystem.DeleteFilesAsync(result.PreviewsInIntegrationBuffer.Select(p => p.FullPath).ToArray(), false);

				return;
			}

			//
			// Both cases need the old previews to be removed, so we start there.
			//
			if (this.mParams.RemoveOldPreviews)
			{
				await this.mItemPreviewsManager.DeleteAllCustomImagePreviewsAsync(this.mParams.Item)
									           .ConfigureAwait(false);
			}

			if (result.PreviewsInIntegrationBuffer.Count > 0)
			{
				await this.ProcessPreviewsInIntegrationBuffer(result.PreviewsInIntegrationBuffer)
					      .ConfigureAwait(false);
			}

			if (result.OtherPreviews.Count > 0)
			{
				await this.ProcessPreviewsNotInIntegrationBuffer(result.OtherPreviews)
						  .ConfigureAwait(false);
			}
		}

		private ProcessPreviewsResult ProcessPreviews()
		{
			var result = new ProcessPreviewsResult();

			DirectoryPath integrationBufferDirectory = this.mSettingsManager.IntegrationBufferDirectory;
			foreach (FilePath previewPath in this.mParams.PreviewPaths)
			{
				// Only a file directly in the buffer directory matches; a file in a subfolder of
				// it counts as another preview.
				bool isInIntegrationBuffer = previewPath.DirectoryPath == integrationBufferDirectory;
				if (isInIntegrationBuffer)
				{
					result.PreviewsInIntegrationBuffer.Add(previewPath);
				}
				else
				{
					result.OtherPreviews.Add(previewPath);
				}
			}

			//
			// To prevent file locking, we copy preview files to new
			// unique file names before using them.
			//

			string newPreviewPath;
			List<string> originalFileFullPaths = new List<string>();

			// Iterates a snapshot because the loop removes and adds entries in the same list. If a
			// copy fails, the original path stays in the list and is used as is.
			foreach (FilePath originalPath in result.PreviewsInIntegrationBuffer.ToArray())
			{
				string extension = originalPath.FileExtension.Value;

				// For example, "a.png" in the buffer becomes "MaxGenerated_" plus a new GUID plus
				// ".png" in the same directory.
				var newFileName = $"MaxGenerated_{GuidGenerator.NewStringGuid(true)}{extension}";
				newPreviewPath = Path.Combine(originalPath.DirectoryPath.FullPath, newFileName);
				if (this.TryCopyPreview(originalPath.FullPath, newPreviewPath))
				{
					originalFileFullPaths.Add(originalPath.FullPath);

					// The new path is appended at the end, so buffer previews may end up in a
					// different order from the input.
					result.PreviewsInIntegrationBuffer.Remove(originalPath);
					result.PreviewsInIntegrationBuffer.Add(newPreviewPath.ToFilePath());
				}
			}

			// Only originals whose copy succeeded are queued here for deletion.
			this.mFileSystem.DeleteFilesAsync(originalFileFullPaths, false);

			return result;
		}

		private async Task ProcessPreviewsNotInIntegrationBuffer(IReadOnlyList<FilePath> previews)
		{
			await this.AddPreviews(previews, ImageStorageMode.LinkOnly)
				      .ConfigureAwait(false);
		}

		private async Task ProcessPreviewsInIntegrationBuffer(IReadOnlyList<FilePath> previewsInIntegrationBuffer)
		{
			// The files are deleted only after AddCustomImagePreviewsAsync has completed, whatever
			// its per-file result.
			await this.AddPreviews(previewsInIntegrationBuffer, ImageStorageMode.StoreFullSizePreview)
				      .ConfigureAwait(false);

			//
			// Delete old previews.
			//
			this.mFileSystem.DeleteFilesAsync(previewsInIntegrationBuffer.Select(p => p.FullPath).ToArray(), false);
		}

		private async Task AddPreviews(
			IReadOnlyList<FilePath> previewPaths,
			ImageStorageMode storageMode)
		{
			AddImagePreviewsResult result = await this.mItemPreviewsManager.AddCustomImagePreviewsAsync(
				this.mParams.Item, previewPaths, storageMode, this.mParams.AutohidePreviews).ConfigureAwait(false);

			// If every preview failed, only the detailed message is logged; a partial failure logs
			// a summary line first.
			var errorOccurCount = result.FailedPreviews.Count();
			if (errorOccurCount == 0)
			{
				Log.Debug("image previews were added to asset");
			}
			else
			{
				if (errorOccurCount != previewPaths.Count)
				{
					Log.Error("image previews were added to asset, but with errors");
				}

				Log.Error(result.FailedPreviews.BuildErrorMessage(previewPaths));
			}
		}

		private bool TryCopyPreview(
			string fileFullPath,
			string newFileFullPath)
		{
			try
			{
				// A false return and an exception both count as failure, are logged, and yield
				// false, so one failed copy does not stop the loop in ProcessPreviews.
				bool result = this.mFileSystem.CopyFile(fileFullPath, newFileFullPath);
				if (result == false)
				{
					Log.Error("Copying preview {0} failed.",
						fileFullPath);
				}
				return result;
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error while trying to copy preview {0}", fileFullPath);
				return false;
			}
		}

		/// <summary>
		/// Filled by ProcessPreviews; each input path, or its copy, ends up in exactly one of the
		/// two lists.
		/// </summary>
		private class ProcessPreviewsResult
		{
			public readonly List<FilePath> OtherPreviews;
			public readonly List<FilePath> PreviewsInIntegrationBuffer;

			public ProcessPreviewsResult()
			{
				this.PreviewsInIntegrationBuffer = new List<FilePath>();
				this.OtherPreviews = new List<FilePath>();
			}
		}
	}
}
