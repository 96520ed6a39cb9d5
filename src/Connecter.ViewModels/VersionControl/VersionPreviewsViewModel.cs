/*
 * Runs the preview panel of the add-new-version dialog: it shows a default thumbnail when one item
 * is involved and lets the user attach custom preview images through a file dialog or drag and
 * drop. Services come from the parent view model. One async lock serializes default-thumbnail
 * loads and custom-preview additions, so Image and IsLoadingPreview are not driven by two loads at
 * once. A cancellation token source lets any new load or addition abandon a pending default load.
 * During a drag, counts of total and valid files feed the friendly-state message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using Connecter.Threading;
using Connecter.UI.Items;
using sybelio;
using sybelio.Collections;
using sybelio.Diagnostics;
using sybelio.IO;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels.VersionControl
{
	internal class VersionPreviewsViewModel : DropHandlingViewModelBase
	{
		private readonly VersionControlAddNewVersionViewModel mParent;
		/// <summary>
		/// Shared by LoadDefaultThumbnail and TryAddPreviewsWithPaths; whichever holds it owns the
		/// Image and IsLoadingPreview updates until it releases.
		/// </summary>
		private readonly AsyncLock mAsyncLock = new AsyncLock();
		/// <summary>
		/// Counts accumulate while a drag is over the panel and are cleared in LeaveDropMode.
		/// </summary>
		private readonly DropVerserionPreviewState mPreviewState = new DropVerserionPreviewState();

		/// <summary>
		/// Only default-thumbnail loads use this token; custom-preview thumbnails load with
		/// CancellationToken.None.
		/// </summary>
		private CancellationTokenSource? mCancellationTokenSource;
		private bool mIsVisible;
		private BitmapSource? mImage;
		private bool mIsLoadingPreview;
		private bool mCanRemoveCustomPreview;

		internal IFileSystem FileSystem => mParent.FileSystem;
		internal IItemTypeSystem ItemTypeSystem => mParent.ItemTypeSystem;
		internal IVersionControlSystem VersionControlSystem => mParent.VersionControlSystem;
		internal IPopupNotificationsQueue PopupNotificationsQueue => mParent.PopupNotificationsQueue;

		public bool IsVisible
		{
			get => mIsVisible;
			set
			{
				if (mIsVisible == value) return;
				mIsVisible = value;
				OnPropertyChanged(nameof(IsVisible));
			}
		}

		public BitmapSource? Image
		{
			get => mImage;
			// Unlike the other setters, this one raises the change notification even when the
			// value is the same.
			set { mImage = value; OnPropertyChanged(nameof(Image)); }
		}

		public ObservableCollectionEx<VersionPreviewViewModel> CustomPreviews { get; private set; }
		public FriendlyStateViewModel FriendlyStateViewModel { get; private set; }

		public bool IsLoadingPreview
		{
			get => mIsLoadingPreview;
			set
			{
				if (mIsLoadingPreview == value) return;
				mIsLoadingPreview = value;
				OnPropertyChanged(nameof(IsLoadingPreview));
			}
		}

		public bool CanRemoveCustomPreview
		{
			get => mCanRemoveCustomPreview;
			set
			{
				if (mCanRemoveCustomPreview == value) return;
				mCanRemoveCustomPreview = value;
				OnPropertyChanged(nameof(CanRemoveCustomPreview));
			}
		}

		public DelegateCommand AddPreviewCommand { get; private set; }

		/// <summary>
		/// The count check comes before the dialog, so a full list never opens the file browser.
		/// </summary>
		private async void AddPreviewCommandAction()
		{
			var canAddMorePreviews = CheckIfMorePreviewsCanBeAddedAndNotifyUser();
			if (!canAddMorePreviews) return;

			try
			{
				var filter = new DialogFilesFilter("Supported extensions", mParent.VersionControlSystem.SupportedPreviewExtensions);
				var filePaths = await mParent.FileBrowserDialog.BrowseForMultipleFilesAsync(filter);
				if (filePaths.Any())
				{
					TryAddPreviewsWithPaths(filePaths);
				}
			}
			catch (Exception e)
			{
				// Logging is pushed to the thread pool and not awaited.
				Task.Run(() =>
				{
					Log.Error(e, "Error while completing drop");
				});
			}
		}

		/// <summary>
		/// Nothing is loaded here; Initialize does the first visibility refresh and default load.
		/// </summary>
		public VersionPreviewsViewModel(VersionControlAddNewVersionViewModel parent)
		{
			mParent = parent;
			FriendlyStateViewModel = new FriendlyStateViewModel();

			CustomPreviews = new ObservableCollectionEx<VersionPreviewViewModel>();
			AddPreviewCommand = new DelegateCommand(AddPreviewCommandAction);
		}

		internal void Initialize()
		{
			Refresh();
			LoadDefaultThumbnail();
		}

		/// <summary>
		/// Removing the last custom preview brings the default thumbnail back.
		/// </summary>
		internal void RemoveCustomPreview(VersionPreviewViewModel versionPreviewViewModel)
		{
			CustomPreviews.Remove(versionPreviewViewModel);
			if (CustomPreviews.Count == 0)
			{
				LoadDefaultThumbnail();
			}
		}

		private async void LoadDefaultThumbnail()
		{
			// The earlier token is cancelled before a new one is made. A superseded load stops in
			// the outer catch if it is still waiting for the lock, or in the inner catch if it is
			// already loading.
			CancelLoadPreview();
			mCancellationTokenSource = new CancellationTokenSource();
			var cancellation = mCancellationTokenSource.Token;

			try
			{
			using (await mAsyncLock.AcquireLockAsync(cancellation))
			{
				// The old image is cleared so nothing stale shows while loading.
				Image = null;
				IsLoadingPreview = true;
				try
				{
					// Default item thumbnail
					if (mParent.Options.HasSingleItemOnly)
					{
						// With several items, nothing is loaded and Image stays null. The content
						// source type picks the thumbnail's origin: the item's default preview,
						// the source file itself, or the variant's first preview.
						var newVersionOrVariantContentSourcePair = mParent.Options.NewVersionOrVariantContentSourcePairs.First();
						switch (newVersionOrVariantContentSourcePair.ContentSource.Type)
						{
							case AddNewVersionContentSourceType.Item:
								Image = await VersionControlSystem.LoadDefaultVersionPreviewThumbnailAsync(newVersionOrVariantContentSourcePair.Item, cancellation);
								break;
							case AddNewVersionContentSourceType.File:
								Image = await LoadThumbnailAsync(newVersionOrVariantContentSourcePair.ContentSource.FilePath!, cancellation);
								break;
							case AddNewVersionContentSourceType.Variant:
								var content = await VersionControlSystem.GetPreviewThumbnailContentAsync(
									newVersionOrVariantContentSourcePair.Item,
									newVersionOrVariantContentSourcePair.ContentSource.Variant!.Previews.First(),
									cancellation);
								// If fetching the variant preview content fails, Image stays null.
								if (content.IsSuccessful)
								{
									Image = await LoadThumbnailAsync(content.FilePath!, cancellation);
								}
								break;
						}
					}
				}
				catch (OperationCanceledException)
				{
					// This happens when the user cancels loading the preview image or when the owner of the lock gets disposed.
				}
				catch (Exception e)
				{
					Task.Run(() =>
					{
						Log.Error(e, "Error while generating thumbnail");
					});
				}
				finally
				{
					// This runs for success, cancellation and errors alike, so the loading
					// indicator always clears before the lock is released.
					IsLoadingPreview = false;
				}
			}
			}
			catch (OperationCanceledException)
			{
				// A superseded load gives up while it is still waiting for the lock.
			}
		}

		private async void TryAddPreviewsWithPaths(IEnumerable<FilePath> filePaths)
		{
			// A pending default load is abandoned. The lock is taken without a token, so this
			// addition waits for any earlier addition to finish.
			CancelLoadPreview();
			using (await mAsyncLock.AcquireLockAsync())
			{
				IsLoadingPreview = true;
				try
				{
					var addPreviewResults = new List<AddVersionPreviewResult>();
					foreach (var previewFilePath in filePaths)
					{
						// Checks run in order: the count limit, then support, then duplicates,
						// then size. The limit stops the loop. Example: with a limit of 3 and two
						// previews present, dropping a.png, b.png and c.png adds a.png. b.png is
						// reported as over the limit, and c.png is never examined.
						if (CustomPreviews.Count == VersionControlSystem.MaxPreviewsCount)
						{
							addPreviewResults.Add(new AddVersionPreviewResult(previewFilePath, AddVersionPreviewStatus.MaxPreviewsCountReached));
							break;
						}

						var isSupportedPreview = VersionControlSystem.SupportForPreview(previewFilePath);
						if (!isSupportedPreview)
						{
							addPreviewResults.Add(new AddVersionPreviewResult(previewFilePath, AddVersionPreviewStatus.NotSupported));
							continue;	//	try with subsequent files
						}

						// Duplicates are found by comparing the new path with each existing
						// preview's path.
						var isPreviewAlreadyAdded = CustomPreviews.Any(p => p.CustomPreviewFilePath == previewFilePath);
						if (isPreviewAlreadyAdded)
						{
							addPreviewResults.Add(new AddVersionPreviewResult(previewFilePath, AddVersionPreviewStatus.AlreadyContained));
							continue;	//	still try with subsequent files
						}

						var isPreviewTooLarge = await IsFileTooLargeForPreviewAsync(previewFilePath);
						if (isPreviewTooLarge)
						{
							addPreviewResults.Add(new AddVersionPreviewResult(previewFilePath, AddVersionPreviewStatus.FileTooLarge));
							continue;	//	still try with subsequent files
						}

						try
						{
							var thumbnail = await LoadThumbnailCustomPreviewThumbnail(previewFilePath);
							// LoadThumbnailCustomPreviewThumbnail returns null instead of
							// throwing, so the preview can be added and marked Valid with a null
							// thumbnail.
							CustomPreviews.Add(new VersionPreviewViewModel(this, previewFilePath, thumbnail));
							addPreviewResults.Add(new AddVersionPreviewResult(previewFilePath, AddVersionPreviewStatus.Valid));
							if (CustomPreviews.Count > 0)
							{
								// Once a custom preview exists, the default thumbnail is cleared.
								Image = null;
							}
						}
						catch (Exception e)
						{
							Task.Run(() =>
							{
								Log.Error(e, "Error while generating thumbnail");
							});
						}
					}

					// One warning covers every skipped file, with at most one line per kind of
					// failure.
					if (addPreviewResults.Any(r => r.Status != AddVersionPreviewStatus.Valid))
					{
						PopupNotificationsQueue.PushWarnNotification(BuildAddPreviewsErrorMessage(addPreviewResults), "Some previews have been skipped.");
					}
				}
				finally
				{
					IsLoadingPreview = false;
				}
			}
		}

		private async Task<bool> IsFileTooLargeForPreviewAsync(FilePath previewFilePath)
		{
			// A limit of zero or less means no size check is done.
			var maxFileSizeInBytes = VersionControlSystem.GetMaxPreviewFileSize(previewFilePath);
			if (maxFileSizeInBytes > 0)
			{
				try
				{
					var fileSize = await FileSystem.GetFileSizeAsync(previewFilePath.FullPath).ConfigureAwait(false);
					return fileSize > maxFileSizeInBytes;
				}
				catch (Exception e)
				{
					Task.Run(() =>
					{
						Log.Error(e, "Error while checking file size");
					});
					// If the size cannot be read, the file is treated as too large and is skipped.
					return true;
				}
			}
			return false;
		}

		private bool IsValidPreviewPath(FilePath filePath)
		{
			// Used only for the drop-mode counts; the real addition checks support again in
			// TryAddPreviewsWithPaths.
			return filePath.IsNotNullOrEmpty() && VersionControlSystem.SupportForPreview(filePath);
		}

		private bool CheckIfMorePreviewsCanBeAddedAndNotifyUser()
		{
			// The limit is met only on exact equality with MaxPreviewsCount.
			if (CustomPreviews.Count == VersionControlSystem.MaxPreviewsCount)
			{
				PopupNotificationsQueue.PushWarnNotification(ErrorMessages.MaxNumberOfPreviewsReached(VersionControlSystem.MaxPreviewsCount));
				return false;
			}
			return true;
		}

		private string BuildAddPreviewsErrorMessage(IEnumerable<AddVersionPreviewResult> addPreviewResults)
		{
			var stringBuilder = new StringBuilder();

			if (addPreviewResults.Any(r => r.Status == AddVersionPreviewStatus.MaxPreviewsCountReached))
			{
				stringBuilder.AppendLine(ErrorMessages.MaxNumberOfPreviewsReached(VersionControlSystem.MaxPreviewsCount));
			}

			if (addPreviewResults.Any(r => r.Status == AddVersionPreviewStatus.FileTooLarge))
			{
				// Limits can differ per path, so the message uses the limit of the first too-large
				// file.
				var result = addPreviewResults.First(r => r.Status == AddVersionPreviewStatus.FileTooLarge);

				var maxSize = VersionControlSystem.GetMaxPreviewFileSize(result.FilePath);

				stringBuilder.AppendLine(ErrorMessages.FileTooLargeForVersionPreview(maxSize));
			}

			if (addPreviewResults.Any(r => r.Status == AddVersionPreviewStatus.NotSupported))
			{
				stringBuilder.AppendLine(ErrorMessages.UnsupportedPreviewType(VersionControlSystem.SupportedPreviewExtensions));
			}

			if (addPreviewResults.Any(r => r.Status == AddVersionPreviewStatus.AlreadyContained))
			{
				// This line of text is built here, not taken from ErrorMessages.
				stringBuilder.AppendLine("The image is already added as a preview");
			}

			return stringBuilder.ToString();
		}

		private async Task<BitmapSource?> LoadThumbnailCustomPreviewThumbnail(FilePath customPreviewFilePath)
		{
			BitmapSource? thumbnail = null;
			// This flag is also set by the caller, so it turns false after each file while the
			// loop keeps going.
			IsLoadingPreview = true;
			try
			{
				// CancellationToken.None means CancelLoadPreview cannot interrupt a custom-preview
				// load.
				thumbnail = await LoadThumbnailAsync(customPreviewFilePath, CancellationToken.None);
			}
			catch (OperationCanceledException)
			{
				// This happens when the user cancels loading the preview image or when the owner of the lock gets disposed.
			}
			catch (Exception e)
			{
				Task.Run(() =>
				{
					Log.Error(e, "Error while generating thumbnail");
				});
			}
			finally
			{
				IsLoadingPreview = false;
			}

			return thumbnail;
		}

		private async Task<BitmapSource?> LoadThumbnailAsync(FilePath filePath, CancellationToken cancellation)
		{
			// Only the bitmap from the generator's result is returned, and it may be null.
			var thumbnail = await mParent.PreviewsGenerator.GenerateThumbnailPreviewForAsync(filePath, cancellation, null);
			return thumbnail.Bitmap;
		}

		private void Refresh()
		{
			RefreshVisibility();
			RefreshFriendlyState();
		}

		private void RefreshVisibility()
		{
			// In AddNewVersion mode the panel shows only for a single item. AddNewVariant always
			// hides it. Any other mode leaves IsVisible as it was.
			switch (mParent.Options.Mode)
			{
				case AddNewVersionDialogMode.AddNewVersion:
					IsVisible = mParent.Options.HasSingleItemOnly;
					break;

				case AddNewVersionDialogMode.AddNewVariant:
					IsVisible = false;
					break;
			}
		}

		private void RefreshFriendlyState()
		{
			// There are three messages: all valid, all invalid, and mixed. Example: dropping three
			// files of which one is valid gives "Some files are not supported for previews".
			if (IsInDropMode)
			{
				if (mPreviewState.AreAllPreviewFilesValid)
				{
					FriendlyStateViewModel.Show("PlusIconGeometry", "Drop the files to add custom previews");
				}
				else if (mPreviewState.AreAllpreviewFilesInvalid)
				{
					// This only chooses singular or plural wording.
					if (mPreviewState.IsDroppingSingleFile)
					{
						FriendlyStateViewModel.Show("MessageDialogWarningIconGeometry", "This file is not supported for preview");
					}
					else
					{
						FriendlyStateViewModel.Show("MessageDialogWarningIconGeometry", "These files are not supported for previews");
					}
				}
				else
				{
					FriendlyStateViewModel.Show("MessageDialogWarningIconGeometry", "Some files are not supported for previews");
				}
			}
			else
			{
				FriendlyStateViewModel.Hide();
			}
		}

		private void CancelLoadPreview()
		{
			if (mCancellationTokenSource != null)
			{
				// The source is nulled after disposal so a repeat call does nothing and the next
				// load makes a fresh one.
				mCancellationTokenSource.Cancel();
				mCancellationTokenSource.Dispose();
				mCancellationTokenSource = null;
			}
		}

		protected override void OnDispose()
		{
			base.OnDispose();
			// This stops any pending default-thumbnail load when the view model is disposed.
			CancelLoadPreview();
		}

		protected override bool CanEnterDropMode(DataObject data)
		{
			return true;
		}

		protected override bool CanCompleteDrop(DataObject data)
		{
			return true;
		}

		protected override void EnterDropMode(DataObject data)
		{
			// Each dropped path increments the total, and each path that passes IsValidPreviewPath
			// also increments the valid count.
			if (mParent.DragDropDataObjectManager.TryGetDropList(data, out var dropList))
			{
				foreach (var filePath in dropList.FilePaths)
				{
					mPreviewState.TotalPreviewsCount++;
					if (IsValidPreviewPath(filePath))
					{
						mPreviewState.ValidPreviewsCount++;
					}
				}
			}

			Refresh();
		}

		protected override void LeaveDropMode()
		{
			mPreviewState.Reset();

			Refresh();
		}

		protected override void CompleteDrop(DataObject data)
		{
			// TryAddPreviewsWithPaths is async void, so this flag covers only the part that runs
			// before its first await.
			IsProcessingDrop = true;
			try
			{
				if (mParent.DragDropDataObjectManager.TryGetDropList(data, out var dropList))
				{
					// Like the command path, a full list triggers a warning and the drop adds
					// nothing.
					var canAddMorePreviews = CheckIfMorePreviewsCanBeAddedAndNotifyUser();
					if (canAddMorePreviews)
					{
						TryAddPreviewsWithPaths(dropList.FilePaths);
					}
				}
			}
			catch (Exception e)
			{
				Task.Run(() =>
				{
					Log.Error(e, "Error while completing drop");
				});
			}
			finally
			{
				IsProcessingDrop = false;
			}
		}
	}
}
