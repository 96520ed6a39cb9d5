/*
 * View model for one custom preview of a version. It holds the preview's file path and either a
 * bitmap image or, when no image is given, an icon id that the item type system finds from the
 * file's extension. Services are read through the parent previews view model. The remove command
 * clears the path and asks the parent to remove this preview, so the parent owns the preview
 * collection.
 */
using System;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.Items;
using System.Windows.Media.Imaging;

namespace Connecter.ViewModels.VersionControl
{
	internal class VersionPreviewViewModel : BaseViewModel
	{
		// --------------------------------------------------------------------
		#region Constant & Read-only Variables
		// --------------------------------------------------------------------

		private readonly VersionPreviewsViewModel mParent;

		#endregion Constant & Read-only Variables


		// --------------------------------------------------------------------
		#region Properties
		// --------------------------------------------------------------------

		internal IItemTypeSystem ItemTypeSystem {
			get { return mParent.ItemTypeSystem; }
		}

		internal IVersionControlSystem VersionControlSystem {
			get { return mParent.VersionControlSystem; }
		}

		/// <summary>
		/// Set by the constructor and cleared to null by the remove command.
		/// </summary>
		internal FilePath CustomPreviewFilePath {
			get;
			private set;
		}

		#endregion Properties


		// --------------------------------------------------------------------
		#region Binding Properties
		// --------------------------------------------------------------------

		public BitmapSource Image
		{
			get { return mImage; }
			set
			{
				// Unlike IconID, this setter raises PropertyChanged on every assignment, even when
				// the value is the same.
				mImage = value;
				OnPropertyChanged("Image");
			}
		}
		private BitmapSource mImage;

		public string IconID
		{
			get { return mIconID; }
			set
			{
				if (String.Equals(mIconID, value)) return;
				mIconID = value;
				OnPropertyChanged("IconID");
			}
		}
		string mIconID;

		public string Name
		{
			// Derived from CustomPreviewFilePath, so no change notification is raised for it on
			// its own.
			get { return CustomPreviewFilePath.FileName.ToString(); }
		}

		#endregion Binding Properties


		// --------------------------------------------------------------------
		#region Commands
		// --------------------------------------------------------------------

		//RemovePreview
		public sybelio.Presentation.WPF.Commands.DelegateCommand RemovePreviewCommand { get; private set; }

		void RemovePreviewCommandAction()
		{
			// The path is cleared before the parent is called, so the parent already sees this
			// preview without a path.
			CustomPreviewFilePath = null;
			mParent.RemoveCustomPreview(this);
		}

		#endregion Commands


		// --------------------------------------------------------------------
		#region Constructor
		// --------------------------------------------------------------------

		public VersionPreviewViewModel(VersionPreviewsViewModel parent, FilePath filePath, BitmapSource image)
		{
			mParent = parent;
			CustomPreviewFilePath = filePath;
			// Backing fields are assigned directly, so construction raises no change
			// notifications. A null image triggers the icon lookup below, e.g. a .png path with no
			// bitmap gets the icon id of the .png item type.
			mImage = image;

			//IconID is only used if no custom preview image exists
			if (mImage == null)
				mIconID = ItemTypeSystem.GetItemType(filePath.FileExtension).IconID;
			
			//Commands
			RemovePreviewCommand = new sybelio.Presentation.WPF.Commands.DelegateCommand(RemovePreviewCommandAction);
		}

		#endregion Constructor
	}
}
