/*
 * Wraps one RevitFamilyData for display in the families tab, with its name, loading flag, preview
 * thumbnail and selection state. Each real change of IsSelected is reported to the parent tab,
 * which keeps the ordered selection list and sends the bus messages. Setting IsSelected to its
 * current value does nothing. The context menu view model is created on first access and disposed
 * together with this object.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Media.Imaging;
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels.PreviewsPanel
{
	internal class RevitFamilyViewModel : BaseViewModel, IContextMenuSupportingViewModel
	{
		public static RevitFamilyViewModel FromFamilyData( RevitFamiliesTabViewModel parent, IBaseItem asset, RevitFamilyData familyData )
		{
			return new RevitFamilyViewModel( parent, asset, familyData );
		}

		internal IBaseItem Asset { get; private set; }
		internal RevitFamilyData FamilyData { get; private set; }
		/// <summary>
		/// The owning tab, which is notified of every real IsSelected change.
		/// </summary>
		internal RevitFamiliesTabViewModel Parent { get; private set; }

		#region View Model Public Properties 

		private string mName;
		public string Name
		{
			get { return mName; }
			set
			{
				mName = value;
				OnPropertyChanged( "Name" );
			}
		}

		private bool mIsLoading;
		public bool IsLoading
		{
			get { return mIsLoading; }
			set
			{
				if( mIsLoading == value )
					return;

				mIsLoading = value;
				OnPropertyChanged( "IsLoading" );
			}
		}

		/// <summary>
		/// Setting the same value returns early, so the parent sees no duplicate notification and
		/// its selection list gains no duplicate entry.
		/// </summary>
		private bool mIsSelected;
		public bool IsSelected
		{
			get { return mIsSelected; }
			set
			{
				if( mIsSelected == value )
					return;

				mIsSelected = value;
				OnPropertyChanged( "IsSelected" );

				// The parent is notified after the value and the PropertyChanged event are
				// updated, because IsSelectedChanged reads the new IsSelected.
				Parent.IsSelectedChanged( this );
			}
		}

		private BitmapSource mPreviewThumbnail;
		public BitmapSource PreviewThumbnail
		{
			get { return mPreviewThumbnail; }
			set
			{
				// No equality check here, so every assignment raises PropertyChanged.
				mPreviewThumbnail = value;
				OnPropertyChanged( "PreviewThumbnail" );
			}
		}

		ICommonContextMenuViewModel IContextMenuSupportingViewModel.ContextMenuViewModel => ContextMenuViewModel;

		public RevitFamilyContextMenuViewModel ContextMenuViewModel
		{
			get { if( mContextMenuViewModel == null ) mContextMenuViewModel = new RevitFamilyContextMenuViewModel( this ); return mContextMenuViewModel; }
		}
		private RevitFamilyContextMenuViewModel mContextMenuViewModel;

		#endregion

		#region Public API

		public RevitFamilyViewModel( RevitFamiliesTabViewModel parent, IBaseItem asset, RevitFamilyData familyData )
		{
			Parent = parent;
			Asset = asset;
			FamilyData = familyData;
			// The name is copied once from the family data and does not follow later changes to
			// that data.
			Name = familyData.Name;
		}

		#endregion

		#region Implementation

		protected override void OnDispose()
		{
			base.OnDispose();

			// Disposes the menu only if it was ever created.
			if( mContextMenuViewModel != null )
				mContextMenuViewModel.Dispose();
		}

		#endregion
	}
}
