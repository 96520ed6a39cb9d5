/*
 * Represents one folder in the storage provider viewer. Its two commands pass the work to the
 * parent view model, either opening the folder there or uploading into the folder's directory
 * path, while delete and copy-path come from the shared base class.
 */
using Connecter.IO;
using Connecter.Components.StorageProviderViewer;
using Connecter.Services;

namespace Connecter.ViewModels.StorageProviderViewer
{
	internal class FolderViewModel : StorageItemViewModelBase
	{
		// --------------------------------------------------------------------
		#region Properties
		// --------------------------------------------------------------------

		internal StorageFolder StorageFolder {
			get;
			private set;
		}

		#endregion Properties

		// --------------------------------------------------------------------
		#region Constructor
		// --------------------------------------------------------------------

		public FolderViewModel(StorageProviderViewerViewModel parent, StorageFolder storageFolder)
			: base (parent, storageFolder)
		{
			// Typed copy of the base StorageItem, so folder members such as DirectoryPath are
			// reachable without a cast.
			StorageFolder = storageFolder;
			OpenFolderCommand = new sybelio.Presentation.WPF.Commands.DelegateCommand(OpenFolderCommandAction);
			UploadFileCommand = new sybelio.Presentation.WPF.Commands.DelegateCommand(UploadFileCommandAction);
		}

		#endregion Constructor

		// --------------------------------------------------------------------
		#region Public Commands
		// --------------------------------------------------------------------

		//OpenFolder
		public sybelio.Presentation.WPF.Commands.DelegateCommand OpenFolderCommand { get; set; }

		void OpenFolderCommandAction()
		{
			// Navigation is owned by the parent, which receives the folder object itself.
			mParent.OpenFolder(StorageFolder);
		}

		//UploadFile
		public sybelio.Presentation.WPF.Commands.DelegateCommand UploadFileCommand { get; private set; }

		private void UploadFileCommandAction()
		{
			// Only the directory path is passed; choosing the file and uploading it are left to
			// the parent.
			mParent.UploadFile(StorageFolder.DirectoryPath);
		}

		#endregion Public Commands
	}
}
