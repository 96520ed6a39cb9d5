/*
 * Fills the "TAGS" section of item details with one view model per tag of the current item. It
 * also offers a command that opens tag management for that item. ShowItemProperties rebuilds the
 * list from the item's tags and ResetState empties it. The list is also rebuilt whenever the item
 * reports a change to Tags. Old tag view models are disposed before they are removed from the
 * list.
 */
namespace Connecter.ViewModels.ItemDetails
{
	using System;
	using System.ComponentModel;
	using System.Windows.Data;
	using sybelio.Collections;
	using sybelio.Diagnostics;
	using sybelio.Presentation.WPF.Commands;
	using Connecter.Components.ItemTagsManagement;
	using Model;
	using Services;

	internal class ItemTagsDetailsViewModel : ItemDetailsViewModelBase
	{
		#region Fields

		/// <summary>
		/// Backing list for the Tags view; every entry is disposed by ClearTagViewModels before
		/// being removed.
		/// </summary>
		protected readonly ObservableCollectionEx<ItemTagsDetailsTagViewModel> mTags
		= new ObservableCollectionEx<ItemTagsDetailsTagViewModel>();

		private readonly ListCollectionView mTagsCollectionView;

		#endregion

		#region Properties

		internal IIconsProvider TagIconsProvider { get; private set; }

		/// <summary>
		/// Exposes internally the base class's dispatcher field, which holds the service passed to
		/// the base constructor.
		/// </summary>
		internal IDispatcherService DispatcherService
		{
			get { return mDispatcherService; }
		}

		internal ICurrentStateService CurrentStateService { get; private set; }

		internal Connecter.Components.ItemTagsManagement.IItemTagsManagementComponentPresenterService ItemTagsManagementComponentPresenterService { get; private set; }

		public ICollectionView Tags
		{
			get { return mTagsCollectionView; }
		}

		#endregion

		#region Commands

		public DelegateCommand ManageItemTagsCommand { get; private set; }

		private void ManageItemTagsCommandAction()
		{
			try
			{
				if (Item == null)
				{
					return;
				}

				ItemTagsManagementComponentPresenterService.Show(Item);
			}
			catch (Exception ex)
			{
				// A failure to open tag management is logged and swallowed.
				Log.Error(ex, "Error while managing item tags");
			}
		}

		#endregion  

		#region Constructors

		public ItemTagsDetailsViewModel(IIconsProvider tagIconsProvider, IDispatcherService dispatcherService, ICurrentStateService currentStateService,
										Connecter.Components.ItemTagsManagement.IItemTagsManagementComponentPresenterService itemTagsManagementComponentPresenterService)
			: base("TAGS", dispatcherService)
		{
			TagIconsProvider = tagIconsProvider;
			CurrentStateService = currentStateService;
			ItemTagsManagementComponentPresenterService = itemTagsManagementComponentPresenterService;

			mTagsCollectionView = new ListCollectionView(mTags);

			ManageItemTagsCommand = new DelegateCommand(ManageItemTagsCommandAction);
		}

		#endregion

		#region Methods

		protected override bool CanShowItemProperties(Model.BusinessObjects.IBaseItem item)
		{
			// tags can be shown for all kind of items
			return true;
		}

		protected override void ResetState()
		{
			ClearTagViewModels();
		}

		protected override void ShowItemProperties()
		{
			// Clearing first means a repeated call replaces the list rather than appending to it;
			// with no item the list ends empty.
			ClearTagViewModels();

			if (Item == null)
			{
				return;
			}

			foreach (var tag in Item.GetTags())
			{
				mTags.Add(new ItemTagsDetailsTagViewModel(this, tag));
			}
		}

		private void ClearTagViewModels()
		{
			foreach (var tagViewModel in mTags)
			{
				tagViewModel.Dispose();
			}

			mTags.Clear();
		}

		protected override void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The base handler runs first, and only a Tags change rebuilds the list here.
			base.OnItemPropertyChanged(sender, e);

			if (e.PropertyName == nameof(Item.Tags))
			{
				ShowItemProperties();
			}
		}

		#endregion  
	}
}
