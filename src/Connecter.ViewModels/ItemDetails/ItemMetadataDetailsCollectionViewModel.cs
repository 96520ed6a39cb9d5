/*
 * Shows one collection that an item belongs to as a selectable entry. Its label combines the
 * collection's name and its item count, for example "Photos  (3)". The label is built once in the
 * constructor. It is rebuilt when the collection reports a change to its name or item IDs, and
 * that rebuild waits until the application is idle; RefreshItemsCount rebuilds it at once. The
 * select command hands the collection to the current-state service's collection selection, and
 * disposing stops listening to the collection.
 */
namespace Connecter.ViewModels.ItemDetails
{
	using System;
	using System.ComponentModel;
	using sybelio.Diagnostics;
	using sybelio.Presentation.WPF.Commands;
	using Model;
	using Model.BusinessObjects;
	using Services;

	internal class ItemMetadataDetailsCollectionViewModel : BaseViewModel, IContainName
	{
		#region Fields

		private readonly ItemMetadataDetailsViewModel mParent;
		private string mName;

		#endregion

		#region Properties

		internal IItemsCollection Collection { get; private set; }

		internal ICurrentStateService CurrentStateService
		{
			get { return mParent.CurrentStateService; }
		}

		public string Name
		{
			get { return mName; }
			private set
			{
				if (string.Equals(mName, value))
				{
					return;
				}

				mName = value;
				OnPropertyChanged(nameof(Name));
			}
		}

		#endregion

		#region Commands

		public DelegateCommand SelectCollectionCommand { get; private set; }

		private void SelectCollectionCommandAction()
		{
			try
			{
				CurrentStateService.CollectionsSelection.SetSelection(Collection);
			}
			catch (Exception ex)
			{
				// A failed selection is logged and swallowed, so the command never throws to the
				// caller.
				Log.Error(ex, "Error while selection colletion");
			}
		}

		#endregion

		#region Constructors

		public ItemMetadataDetailsCollectionViewModel(ItemMetadataDetailsViewModel parent, IItemsCollection collection)
		{
			mParent = parent;
			Collection = collection;

			// Assigns the field directly, so no change notification is raised while constructing.
			mName = GetDisplayName();

			SelectCollectionCommand = new DelegateCommand(SelectCollectionCommandAction);

			// This subscription lasts until OnDispose removes it.
			Collection.PropertyChanged += OnCollectionPropertyChangedEventHandler;
		}

		#endregion  

		#region Methods

		internal void RefreshItemsCount()
		{
			Name = GetDisplayName();
		}

		private string GetDisplayName()
		{
			return string.Format("{0}  ({1})", Collection.Name, Collection.ItemIDs.Count);
		}

		private void OnCollectionPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(Collection.Name) || e.PropertyName == nameof(Collection.ItemIDs))
			{
				// The rebuild is queued through the parent's dispatcher service to run when the
				// application is idle, not inside the handler.
				mParent.DispatcherService.OnApplicationIdle(() => { Name = GetDisplayName(); });
			}
		}

		protected override void OnDispose()
		{
			base.OnDispose();

			Collection.PropertyChanged -= OnCollectionPropertyChangedEventHandler;
		}

		#endregion
	}
}
