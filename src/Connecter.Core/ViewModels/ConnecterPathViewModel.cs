/*
 * Backs one connecter path entry of a feedback item, exposing a name, a thumbnail state, a loading
 * flag and three commands to the view. LoadPreviewAsync checks the path's message for item
 * references first and a repository folder second, then sets Name, ThumbnailStatus and either
 * Thumbnail or DefaultIconID. The lightbox command turns the same references into catalogued items
 * or outside file paths and hands them to the lightbox service. Every service is reached through
 * ContainingItem, so the constructor must set it before anything else runs. A cancellation source
 * made in the constructor is cancelled on dispose, and its token goes to thumbnail generation.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Components.Feedback;
using Connecter.Components.InterUserMessaging;
using Connecter.Components.Lightbox;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels
{
	public class ConnecterPathViewModel : BaseViewModel
	{
		private CancellationTokenSource mCancellationTokenSource;
		/// <summary>
		/// The token is copied once in the constructor, so thumbnail calls read this field rather
		/// than the source, which OnDispose sets to null.
		/// </summary>
		private readonly CancellationToken mCancellation;
		/// <summary>
		/// Set while an open is in progress, so a second click during the awaits returns at once;
		/// the finally block clears it again.
		/// </summary>
		private bool mIsOpeningLightbox;
		private string mName;
		private bool mIsLoading;
		private string mDefaultIconID;
		private System.Windows.Media.Imaging.BitmapSource mThumbnail;
		private ConnecterPathThumbnailStatus mThumbnailStatus;
		private bool mIsInSnippetMode;

		/// <summary>
		/// Each of these service properties reads ContainingItem on every access, so nothing is
		/// cached here.
		/// </summary>
		private IItemsManager ItemsManager
		{
			get { return this.ContainingItem.ItemsManager; }
		}

		private IItemTypeSystem ItemTypeSystem
		{
			get { return this.ContainingItem.ItemTypeSystem; }
		}

		private IPreviewsGenerator PreviewsGenerator
		{
			get { return this.ContainingItem.PreviewsGenerator; }
		}

		private ICataloguedItemsContainer CataloguedItemsContainer
		{
			get { return this.ContainingItem.CataloguedItemsContainer; }
		}

		private ILightboxPresenterService LightboxPresenterService
		{
			get { return this.ContainingItem.LightboxPresenterService; }
		}

		internal FeedbackConnecterPath ConnecterPath { get; private set; }

		public string Name
		{
			get { return this.mName; }
			set
			{
				if (string.Equals(this.mName, value))
					return;
				this.mName = value;
				this.OnPropertyChanged("Name");
			}
		}

		public FeedbackEditableItemViewModelBase ContainingItem { get; private set; }

		public bool IsLoading
		{
			get { return this.mIsLoading; }
			set
			{
				if (this.mIsLoading == value)
					return;
				this.mIsLoading = value;
				this.OnPropertyChanged("IsLoading");
			}
		}

		public string DefaultIconID
		{
			get { return this.mDefaultIconID; }
			set
			{
				if (string.Equals(this.mDefaultIconID, value))
					return;
				this.mDefaultIconID = value;
				this.OnPropertyChanged("DefaultIconID");
			}
		}

		public System.Windows.Media.Imaging.BitmapSource Thumbnail
		{
			get { return this.mThumbnail; }
			// Unlike the other setters, this one raises the change notice even when the same
			// bitmap is set again.
			set
			{
				this.mThumbnail = value;
				this.OnPropertyChanged("Thumbnail");
			}
		}

		public ConnecterPathThumbnailStatus ThumbnailStatus
		{
			get { return this.mThumbnailStatus; }
			set
			{
				if (this.mThumbnailStatus == value)
					return;
				this.mThumbnailStatus = value;
				this.OnPropertyChanged("ThumbnailStatus");
			}
		}

		public bool IsInSnippetMode
		{
			get { return this.mIsInSnippetMode; }
			set
			{
				if (this.mIsInSnippetMode == value)
					return;
				this.mIsInSnippetMode = value;
				this.OnPropertyChanged("IsInSnippetMode");
			}
		}

		public string OpenInLightboxTooltip
		{
			// Returns text only for isolate-view messages: "Preview Asset" for exactly one
			// reference and "Preview Assets" for any other count. It returns null for other
			// message types and after an exception, which is logged on a thread-pool task.
			get
			{
				try
				{
					if (this.ConnecterPath.ConnecterPathMessage.Type == ConnecterPathMessageType.IsolateViewMessage)
					{
						var itemReferences = this.ConnecterPath.ConnecterPathMessage.GetItemReferences();
						if (itemReferences.Count() == 1)
							return "Preview Asset";
						return "Preview Assets";
					}
				}
				catch (Exception ex)
				{
					Task.Run(() => Log.Error(ex, "Error while getting tooltip"));
				}
				return null;
			}
		}

		public DelegateCommand NavigateToConnecterPathCommand { get; private set; }

		private void NavigateToConnecterPathCommandAction()
		{
			InterUserMessageService.ProcessMessage(this.ConnecterPath.ConnecterPathMessage);
		}

		public DelegateCommand RemoveConnecterPathCommand { get; private set; }

		private void RemoveConnecterPathCommandAction()
		{
			this.ContainingItem.RemoveConnecterPath(this);
		}

		public DelegateCommand OpenLightboxCommand { get; private set; }

		/// <summary>
		/// An async void method returns no task for a caller to observe, so every exception is
		/// caught and logged here.
		/// </summary>
		private async void OpenLightboxCommandAction()
		{
			if (this.mIsOpeningLightbox)
				return;
			this.mIsOpeningLightbox = true;
			try
			{
				var connecterPathMessage = this.ConnecterPath.ConnecterPathMessage;
				if (connecterPathMessage.Type == ConnecterPathMessageType.IsolateViewMessage)
				{
					var itemReferences = connecterPathMessage.GetItemReferences();
					if (itemReferences.Any())
					{
						var items = new List<IBaseItem>();
						var filePathsNotContainedInConnecter = new List<FilePath>();

						await this.GetItemsAndExternalFilePathsAsync(itemReferences, items, filePathsNotContainedInConnecter);

						// Catalogued items win: with one ID reference and one outside path, only
						// the single item is shown and the outside path is dropped. Outside paths
						// are shown only when no items resolved. ShowAsync is not awaited.
						if (items.Any())
							this.LightboxPresenterService.ShowAsync(new ItemsLightboxSequence(items.ToImmutableArray(), this.ItemTypeSystem));
						else if (filePathsNotContainedInConnecter.Any())
							this.LightboxPresenterService.ShowAsync(new LightboxFilesSequence(filePathsNotContainedInConnecter.ToImmutableArray(), false));
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error while opening lightbox");
			}
			finally
			{
				this.mIsOpeningLightbox = false;
			}
		}

		/// <summary>
		/// Fills the two caller-owned lists, resolving references one at a time in order. ID
		/// references read ID.Value, path references are checked for containment first, and other
		/// reference types are skipped.
		/// </summary>
		private async Task GetItemsAndExternalFilePathsAsync(IEnumerable<IsolateViewItemReference> itemReferences, List<IBaseItem> items, List<FilePath> filePathsNotContainedInConnecter)
		{
			foreach (var itemReference in itemReferences)
			{
				switch (itemReference.Type)
				{
					case IsolateViewItemReferenceType.ByID:
						var item = await this.ItemsManager.GetItemByIDAsync(itemReference.ID.Value);
						items.Add(item);
						break;
					case IsolateViewItemReferenceType.ByPath:
						var itemPathInfo = await this.ItemsManager.GetItemPathInfoAsync(itemReference.Path);
						// A path inside the repository is loaded as an item; any other path is
						// kept as a plain file path for the file lightbox.
						if (itemPathInfo.IsContained)
						{
							var itemByPath = await this.ItemsManager.GetItemForAsync(itemReference.Path);
							items.Add(itemByPath);
						}
						else
							filePathsNotContainedInConnecter.Add(itemReference.Path);
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// The parameter named connecterPathMessage is the whole path object; its message is read
		/// later through ConnecterPath.ConnecterPathMessage.
		/// </summary>
		public ConnecterPathViewModel(FeedbackEditableItemViewModelBase item, FeedbackConnecterPath connecterPathMessage)
		{
			this.ContainingItem = item;
			this.ConnecterPath = connecterPathMessage;

			this.mCancellationTokenSource = new CancellationTokenSource();
			this.mCancellation = this.mCancellationTokenSource.Token;

			this.NavigateToConnecterPathCommand = new DelegateCommand(this.NavigateToConnecterPathCommandAction);
			this.RemoveConnecterPathCommand = new DelegateCommand(this.RemoveConnecterPathCommandAction);
			this.OpenLightboxCommand = new DelegateCommand(this.OpenLightboxCommandAction);
		}

		/// <summary>
		/// Item references are checked before a repository path. A cancelled thumbnail sets the
		/// status to None, and any other error sets it to Failed. IsLoading is cleared in every
		/// case.
		/// </summary>
		public async Task LoadPreviewAsync()
		{
			this.IsLoading = true;
			this.ThumbnailStatus = ConnecterPathThumbnailStatus.Loading;
			try
			{
				if (this.ConnecterPath.ConnecterPathMessage.HasItemReferences())
				{
					await this.ShowPreviewForItemsAsync(this.ConnecterPath.ConnecterPathMessage.GetItemReferences());
				}
				else if (this.ConnecterPath.ConnecterPathMessage.HasRepositoryPath())
				{
					this.ShowPreviewForFolder(this.ConnecterPath.ConnecterPathMessage.GetRepositoryPath());
				}
			}
			catch (OperationCanceledException)
			{
				this.ThumbnailStatus = ConnecterPathThumbnailStatus.None;
			}
			catch (Exception ex)
			{
				Task.Run(() => Log.Error(ex, "Error while loading preview"));
				this.ThumbnailStatus = ConnecterPathThumbnailStatus.Failed;
			}
			finally
			{
				this.IsLoading = false;
			}
		}

		private void ShowPreviewForFolder(DirectoryPath directoryPath)
		{
			this.ThumbnailStatus = ConnecterPathThumbnailStatus.Folder;
			this.Name = directoryPath.Name.Value;
		}

		private async Task ShowPreviewForItemsAsync(IEnumerable<IsolateViewItemReference> itemReferences)
		{
			// Exactly one reference gets a real preview; for example, three references give the
			// name "3 assets" and the MultipleItems status with no thumbnail.
			var itemsCount = itemReferences.Count();
			if (itemsCount == 1)
			{
				FilePath itemPath = this.TryGetItemPath(itemReferences.First());
				await this.ShowPreviewForSingleItemAsync(itemPath);
			}
			else
			{
				this.Name = $"{itemsCount} assets";
				this.ThumbnailStatus = ConnecterPathThumbnailStatus.MultipleItems;
			}
		}

		/// <summary>
		/// A generated image sets the Image status. If no image comes back, the item type's icon
		/// resource name is shown instead. Both branches name the entry after the file name, while
		/// an empty path yields "N / A" and the Failed status.
		/// </summary>
		private async Task ShowPreviewForSingleItemAsync(FilePath itemPath)
		{
			if (itemPath.IsNotNullOrEmpty())
			{
				var thumbnailData = await this.PreviewsGenerator.GenerateThumbnailPreviewForAsync(itemPath, this.mCancellation);
				if (thumbnailData != null && thumbnailData.HasImage)
				{
					this.Thumbnail = thumbnailData.Bitmap;
					this.ThumbnailStatus = ConnecterPathThumbnailStatus.Image;
				}
				else
				{
					var itemType = this.ItemTypeSystem.GetItemType(itemPath);
					this.DefaultIconID = itemType.IconConfiguration.IconResourceName;
					this.ThumbnailStatus = ConnecterPathThumbnailStatus.DefaultIcon;
				}
				this.Name = itemPath.FileName.Value;
			}
			else
			{
				this.Name = "N / A";
				this.ThumbnailStatus = ConnecterPathThumbnailStatus.Failed;
			}
		}

		/// <summary>
		/// ID references are looked up synchronously in the catalogued container, path references
		/// return their path, and any other type returns null.
		/// </summary>
		private FilePath TryGetItemPath(IsolateViewItemReference itemReference)
		{
			switch (itemReference.Type)
			{
				case IsolateViewItemReferenceType.ByID:
					var itemByID = this.CataloguedItemsContainer.GetItemsByID(itemReference.ID.Value);
					return itemByID.FilePath;
				case IsolateViewItemReferenceType.ByPath:
					return itemReference.Path;
				default:
					return null;
			}
		}

		/// <summary>
		/// Cancels before disposing, so a thumbnail request still running sees the cancellation.
		/// Setting the field to null makes a second dispose skip this block.
		/// </summary>
		protected override void OnDispose()
		{
			base.OnDispose();

			if (this.mCancellationTokenSource != null)
			{
				this.mCancellationTokenSource.Cancel();
				this.mCancellationTokenSource.Dispose();
				this.mCancellationTokenSource = null;
			}
		}
	}
}
