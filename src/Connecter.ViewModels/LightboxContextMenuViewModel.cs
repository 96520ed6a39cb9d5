/*
 * Backs the lightbox context menu with six commands that act on the file behind the preview
 * currently shown. Each command's enabled state is recomputed when the menu opens. The open,
 * open-with, explorer and properties commands need a file path that can be resolved, and both
 * remove commands need the current preview to be an ICustomImagePreview. The path is the lightbox
 * item's own file when its type is an image; otherwise it is the current thumbnail's custom
 * preview file.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using sybelio.Diagnostics;
using sybelio.Native;


namespace Connecter.ViewModels
{
	class LightboxContextMenuViewModel : BaseViewModel
	{
		public ImmutableArray<IViewModelCommand> ContextMenuCommands { get; private set; }

		/// <summary>
		/// This starts as true, so only a false-to-true change after a close triggers a refresh.
		/// The constructor does the first refresh itself.
		/// </summary>
		bool mIsContextMenuOpened = true;
		public bool IsContextMenuOpened
		{
			get { return mIsContextMenuOpened; }
			set
			{
				if (mIsContextMenuOpened == value)
					return;

				mIsContextMenuOpened = value;
				OnPropertyChanged(() => IsContextMenuOpened);
				OnIsContextMenuOpenedChanged();
			}
		}

		void OnIsContextMenuOpenedChanged()
		{
			// Commands are refreshed only on opening, so the menu reflects whichever thumbnail is
			// current at that moment; closing does nothing.
			if (mIsContextMenuOpened)
			{
				// The cast holds because every element is created as a ViewModelCommand in the
				// constructor.
				foreach (ViewModelCommand command in ContextMenuCommands)
					command.RefreshProperties();
			}
		}

		readonly LightboxViewModel mLightboxViewModel;


		public LightboxContextMenuViewModel(LightboxViewModel lightboxViewModel)
		{
			mLightboxViewModel = lightboxViewModel;

			var openCommand = new ViewModelCommand(this, "Open", OpenCommandAction, AreCommandsEnabled);
			var openWithCommand = new ViewModelCommand(this, "Open with", OpenWithCommandAction, AreCommandsEnabled);
			var openInExplorerCommand = new ViewModelCommand(this, "Open in Explorer", OpenInExplorerCommandAction, AreCommandsEnabled);
			var propertiesCommand = new ViewModelCommand(this, "Properties", PropertiesCommandAction, AreCommandsEnabled);
			var removePreviewCommand = new ViewModelCommand(this, "Remove Preview", RemovePreviewCommandAction, CanRemovePreview);
			var removeAndDeletePreviewCommand = new ViewModelCommand(this, "Remove and Delete Preview", RemoveAndDeletePreviewCommandAction, CanRemovePreview);
			ContextMenuCommands = ImmutableArray.Create<IViewModelCommand>(openCommand, openWithCommand,
				openInExplorerCommand,
				propertiesCommand, removePreviewCommand, removeAndDeletePreviewCommand);

			foreach (ViewModelCommand command in ContextMenuCommands)
				command.RefreshProperties();
		}

		bool AreCommandsEnabled()
		{
			// A null or empty path disables the commands. For example, a non-image item whose
			// current preview is not custom yields null.
			return !GetPreviewFullPath().IsNullOrEmpty();
		}

		bool CanRemovePreview()
		{
			return GetCurrentImagePreview() is ICustomImagePreview;
		}

		LightboxThumbnailBaseViewModel GetCurrentThumbnailViewModel()
		{
			return mLightboxViewModel.Items.CurrentItem as LightboxThumbnailBaseViewModel;
		}

		IImagePreview GetCurrentImagePreview()
		{
			var vm = GetCurrentThumbnailViewModel();
			// Returns null when the collection's current item is not a
			// LightboxThumbnailBaseViewModel.
			return vm == null ? null : vm.MainImagePreview;
		}

		string GetPreviewFullPath()
		{
			// An image item opens its own file; any other item falls back to the custom preview's
			// file.
			if (mLightboxViewModel.TypeSystem.IsImage(mLightboxViewModel.Item))
				return mLightboxViewModel.Item.FilePath.FullPath;

			var customPreview = GetCurrentImagePreview() as ICustomImagePreview;
			return customPreview == null ? null : customPreview.FilePath.FullPath;
		}

		void OpenCommandAction()
		{
			WindowsUtils.TryOpenFile(GetPreviewFullPath());
		}

		void OpenWithCommandAction()
		{
			WindowsUtils.TryRunOpenWith(GetPreviewFullPath());
		}

		void OpenInExplorerCommandAction()
		{
			WindowsUtils.OpenFileInExplorer(GetPreviewFullPath());
		}

		void PropertiesCommandAction()
		{
			var fullFilePath = GetPreviewFullPath();
			try
			{
				NativeMethods.ShowFileProperties(fullFilePath);
			}
			catch (Exception ex)
			{
				// The failure is logged together with the path, so a shell error does not
				// propagate out of the command.
				Log.Error(ex, "exception while trying to open windows properties for: {0}", fullFilePath);
			}
		}

		void RemovePreviewCommandAction()
		{
			// Thumbnails that are not item-based are ignored. Removal is handed to the lightbox
			// with the None option here, and with DeletePreview in the variant below.
			var thumb = GetCurrentThumbnailViewModel() as LightboxThumbnailForItemViewModelBase;

			if (thumb != null)
			{
				mLightboxViewModel.RemovePreview(thumb, RemovePreviewsFromItemOptions.None);
			}
		}

		void RemoveAndDeletePreviewCommandAction()
		{
			var thumb = GetCurrentThumbnailViewModel() as LightboxThumbnailForItemViewModelBase;

			if (thumb != null)
			{
				mLightboxViewModel.RemovePreview(thumb, RemovePreviewsFromItemOptions.DeletePreview);
			}
		}
	}
}
