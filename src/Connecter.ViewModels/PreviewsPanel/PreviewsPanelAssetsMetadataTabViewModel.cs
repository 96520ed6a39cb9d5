/*
 * Shows the metadata of a single selected asset in a previews-panel tab. When a session starts
 * with one selected item whose extension the provider supports, that item becomes the current
 * asset and loads asynchronously. Any earlier load is cancelled, and a lock makes loads run one at
 * a time. The result fills a list grouped by metadata type, or a friendly message is shown for a
 * missing file, missing content, no metadata or an error. While enabled, create and write events
 * for the current asset's path reload it after two seconds; disabling or ending the session
 * cancels and clears everything.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using Connecter.Threading;
using sybelio.Collections;
using sybelio.Diagnostics;

namespace Connecter.ViewModels.PreviewsPanel
{
	internal class PreviewsPanelAssetsMetadataTabViewModel : PreviewsPanelTabViewModel, IPreviewsPanelAssetsMetadataViewModel
	{
		/// <summary>
		/// Passed to DelayedLoadingIndicatorHelper, which sets IsLoading through the callback given
		/// in the constructor.
		/// </summary>
		private const double LoadingDelayInSeconds = 0.5;
		private const int IntervalToDelayRefreshInSeconds = 2;

		public FriendlyStateViewModel FriendlyStateViewModel { get; private set; }

		private readonly IDispatcherService mDispatcherService;
		private readonly IFileMetadataProvider mFileMetadataProvider;

		private readonly DelayedLoadingIndicatorHelper mLoadingHelper;

		/// <summary>
		/// Non-null only while a load may be running; GetOrCreateCancellation creates it and
		/// CancelCurrentOperation cancels, disposes and nulls it.
		/// </summary>
		private CancellationTokenSource mTokenSource;
		/// <summary>
		/// Asset whose metadata is shown; refresh events compare its file path, and it is set to
		/// null whenever the current operation is cancelled.
		/// </summary>
		private IBaseItem mCurrentAsset;

		private readonly ObservableCollectionEx<MetadataAttributeViewModel> mAttributes;
		private readonly ListCollectionView mAttributesCollectionView;

		protected override string IconID => "FileIconGeometry";
		public override string ToolTip => "Asset Metadata";

		public ICollectionView Attributes { get { return mAttributesCollectionView; } }

		/// <summary>
		/// Makes a new load wait for the previous one to release the lock; it waits with the new
		/// load's token, so a superseded waiter stops too.
		/// </summary>
		private readonly AsyncLock mOperationsLock = new AsyncLock();

		public PreviewsPanelAssetsMetadataTabViewModel(IDispatcherService dispatcherService, ICurrentStateService currentStateService, IFileMetadataProvider fileMetadataProvider)
			: base(currentStateService)
		{
			mDispatcherService = dispatcherService;
			mFileMetadataProvider = fileMetadataProvider;

			mAttributes = new ObservableCollectionEx<MetadataAttributeViewModel>();
			mAttributesCollectionView = new ListCollectionView(mAttributes);
			mAttributesCollectionView.GroupDescriptions.Add(new PropertyGroupDescription(nameof(MetadataAttributeViewModel.GroupName)));

			FriendlyStateViewModel = new FriendlyStateViewModel();

			mLoadingHelper = new DelayedLoadingIndicatorHelper(LoadingDelayInSeconds, isLoading => IsLoading = isLoading);
		}

		protected override TabViewModelStatus GetStatusForSelection(ItemsSelectionSnapshot selectionSnapshot)
		{
			// Relevance 60 is reported only for a single selected item with a supported extension.
			if (IsAvailableFor(selectionSnapshot))
				return TabViewModelStatus.WithRelevance(60);

			return TabViewModelStatus.NotAvailabe;
		}

		protected override void OnEnabled()
		{
			base.OnEnabled();

			MessageBus.RegisterEventHandler<FileCreatedInFS>(OnItemCreatedInFSDomainEventHandler);
			MessageBus.RegisterEventHandler<FileLastWriteTimeChangedInFS>(OnItemLastWriteTimeChangedDomainEventHandler);
		}

		protected override void OnDisabled()
		{
			base.OnDisabled();

			// Unregistering here stops file-system events from starting reloads while the tab is
			// disabled.
			MessageBus.UnregisterEventHandler<FileCreatedInFS>(OnItemCreatedInFSDomainEventHandler);
			MessageBus.UnregisterEventHandler<FileLastWriteTimeChangedInFS>(OnItemLastWriteTimeChangedDomainEventHandler);

			CancelCurrentOperation();
		}

		protected override void OnStartSession(ItemsSelectionSnapshot selectionSnapshot)
		{
			if (IsAvailableFor(selectionSnapshot) == false)
				return;
			// With no selected items, FirstOrDefault yields null and nothing is loaded.
			var firstSelectedItem = selectionSnapshot.SelectedItems.FirstOrDefault();
			if (firstSelectedItem != null)
			{
				var selectedItem = firstSelectedItem.Result;
				if (CanShowMetadata(selectedItem))
				{
					mCurrentAsset = selectedItem;
					LoadMetadataForAsset();
				}
			}
		}

		protected override void OnEndSession()
		{
			base.OnEndSession();

			CancelCurrentOperation();
		}

		/// <summary>
		/// Resets the loading state, hides any message, disposes the rows and forgets the current
		/// asset, so callers that keep the asset must restore it afterwards.
		/// </summary>
		private void CancelCurrentOperation()
		{
			mCurrentAsset = null;

			if (mTokenSource != null)
			{
				// IsLoading is only reset when a load was in progress.
				IsLoading = false;
				mTokenSource.Cancel();
				mTokenSource.Dispose();
				mTokenSource = null;
			}

			mLoadingHelper.Stop();

			FriendlyStateViewModel.Hide();
			ClearAttributes();
		}

		private CancellationToken GetOrCreateCancellation()
		{
			if (mTokenSource == null)
				mTokenSource = new CancellationTokenSource();
			return mTokenSource.Token;
		}

		private void ClearAttributes()
		{
			// Each row view model is disposed before the list is emptied.
			foreach (var attribute in mAttributes)
				attribute.Dispose();
			mAttributes.Clear();
		}

		private bool CanShowMetadata(IBaseItem item)
		{
			return mFileMetadataProvider.CanGetMetadata(item.Extension);
		}

		private async void LoadMetadataForAsset()
		{
			try
			{
				// Saved first because CancelCurrentOperation sets mCurrentAsset to null; it is
				// restored right after.
				var asset = mCurrentAsset;

				CancelCurrentOperation();
				mCurrentAsset = asset;

				// Always yields a fresh token, because the cancel step above nulled the previous
				// source.
				var operationCancellation = GetOrCreateCancellation();

				using (await mOperationsLock.AcquireLockAsync(operationCancellation))
				{
					if (asset.IsFileMissingInFS)
					{
						FriendlyStateViewModel.Show("FileIconGeometry", "Nothing to see here");
						return;
					}

					FriendlyStateViewModel.Hide();
					mLoadingHelper.Start();

					try
					{
						var fileMetadataResult = await mFileMetadataProvider.GetMetadataAsync(asset.FilePath, operationCancellation);
						// A newer load or the end of the session may cancel this token during the
						// await; the result is then dropped so it cannot overwrite newer state.
						if (operationCancellation.IsCancellationRequested == false)
						{
							if (fileMetadataResult.Status == ReadFileContentStatus.ContentNotAvailableOnDisk)
								HandleContentNotAvailableOnDisk();
							else
								ProcessResult(fileMetadataResult.FileMetadataList);
						}
					}
					catch (OperationCanceledException)
					{
					}
					catch (Exception ex)
					{
#pragma warning disable CS4014
						// Logging runs on a thread-pool task that is not awaited; cancellation
						// exceptions are swallowed above without any message.
						Task.Run(() => Log.Error(ex, "Error while loading metadata"));
#pragma warning restore CS4014

						if (operationCancellation.IsCancellationRequested == false)
							FriendlyStateViewModel.Show("MessageDialogErrorIconGeometry", "Reading metadata failed");
					}
					finally
					{
						// On cancellation, CancelCurrentOperation has already stopped the
						// indicator, so it is stopped here only for a load that finished.
						if (operationCancellation.IsCancellationRequested == false)
						{
							mLoadingHelper.Stop();
						}
					}
				}
			}
			catch (Exception ex)
			{
#pragma warning disable CS4014
				// Catches failures outside the inner try, such as while acquiring the lock; in an
				// async void method they would otherwise escape to the synchronization context.
				Task.Run(() => Log.Error(ex, "Error while loading metadata"));
#pragma warning restore CS4014
			}
		}

		private void HandleContentNotAvailableOnDisk()
		{
			mAttributes.Clear();
			// Existing rows are removed, and the message takes their place.
			FriendlyStateViewModel.Show("FileIconGeometry", "The content of the asset is not available on disk");
		}

		private void ProcessResult(IEnumerable<FileMetadata> fileMetadatas)
		{
			mAttributes.Clear();
			// Every attribute of each metadata entry becomes one row; two metadata types with 3
			// and 2 attributes give 5 rows in two groups, and the tab is shown if it was not
			// already available.
			if (fileMetadatas.Any())
			{
				if (IsAvailable == false)
					ShowMe();
				foreach (var fileMetadata in fileMetadatas)
				{
					foreach (var attribute in fileMetadata.Attributes)
					{
						mAttributes.Add(new MetadataAttributeViewModel(fileMetadata.Type, attribute));
					}
				}
			}
			else
			{
				FriendlyStateViewModel.Show("FileIconGeometry", "This asset doesn't have metadata");
			}
		}

		private bool IsAvailableFor(ItemsSelectionSnapshot selectionSnapshot)
		{
			// Both conditions must hold: exactly one selected item, and an extension the provider
			// can read.
			return selectionSnapshot.HasSignleSelectedItemOnly
				&& CanShowMetadata(selectionSnapshot.FirstSelectedItem);
		}

		private async void RefreshIfAssetHasFilePath(FilePath filePath)
		{
			// Captured before the delay; the path is checked again once the delay ends.
			var item = mCurrentAsset;

			if (item != null &&
			    item.FilePath == filePath)
			{
				// With ConfigureAwait(false) the code after the delay may run off the UI thread,
				// which is why the reload is routed through the dispatcher.
				await Task.Delay(TimeSpan.FromSeconds(IntervalToDelayRefreshInSeconds))
				          .ConfigureAwait(continueOnCapturedContext: false);

				mDispatcherService.OnApplicationIdle(() =>
				                                     {
					                                     // The selection may have changed during the two
					                                     // seconds, so the current asset is checked again
					                                     // before reloading.
					                                     if (mCurrentAsset != null && mCurrentAsset.FilePath == filePath)
						                                     LoadMetadataForAsset();
				                                     });
			}
		}

		private void OnItemCreatedInFSDomainEventHandler(FileCreatedInFS evnt)
		{
			RefreshIfAssetHasFilePath(evnt.FilePath);
		}

		private void OnItemLastWriteTimeChangedDomainEventHandler(FileLastWriteTimeChangedInFS evnt)
		{
			RefreshIfAssetHasFilePath(evnt.FilePath);
		}
	}
}
