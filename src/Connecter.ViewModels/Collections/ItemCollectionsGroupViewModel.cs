/*
 * View model for one group of item collections, whose children sit in an observable list exposed
 * as a ListCollectionView sorted by a name comparer. Services come from the parent view model. A
 * group built from a model group mirrors it: name changes and added or removed collections are
 * replayed through the dispatcher's idle callback, and names typed by the user are pushed back
 * through the collections manager. Delete state is passed down to every child, and disposal
 * unsubscribes from the model group.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using sybelio.Collections;
using sybelio.Diagnostics;

namespace Connecter.ViewModels.Collections
{
	using System;
	using System.Collections.Specialized;
	using System.Windows.Data;
	using Connecter.Input;

	internal partial class ItemCollectionsGroupViewModel
		: ItemCollectionsItemViewModelBase
		, IMouseButtonDownInputHandler
	{
		/// <summary>
		/// Backing list for Items. The view wraps it, so adds and removes here appear there under
		/// the custom sort.
		/// </summary>
		private readonly ObservableCollectionEx<ItemCollectionViewModel> mItems;
		private readonly ListCollectionView mItemsCollectionView;

		internal IDispatcherService Dispatcher
		{
			get { return mParent.Dispatcher; }
		}

		internal IItemCollectionsManager ItemCollectionsManager
		{
			get { return mParent.ItemCollectionsManager; }
		}

		internal IPopupNotificationsQueue PopupNotificationsQueue
		{
			get { return mParent.PopupNotificationsQueue; }
		}

		/// <summary>
		/// Null for groups built by the name-only constructors. Those groups never subscribe to its
		/// events.
		/// </summary>
		internal IItemsCollectionGroup Group { get; private set; }

		public System.ComponentModel.ICollectionView Items
		{
			get { return mItemsCollectionView; }
		}

		internal IEnumerable<ItemCollectionViewModel> ItemsInternal
		{
			get { return mItems; }
		}

		private bool mIsCollapsed = true;

		public bool IsCollapsed
		{
			get { return mIsCollapsed; }
			set
			{
				// Returning on equal values keeps redundant change notifications from reaching
				// bindings.
				if(mIsCollapsed == value)
					return;

				mIsCollapsed = value;
				OnPropertyChanged(nameof(IsCollapsed));
			}
		}

		public ItemCollectionsGroupViewModel(ItemCollectionsViewModel parent, string name, bool isCollapsed, IEnumerable<ItemCollectionViewModel> collections)
			: base(parent)
		{
			mName = name;
			mIsCollapsed = isCollapsed;
			mItems = new ObservableCollectionEx<ItemCollectionViewModel>(collections);
			mItemsCollectionView = new ListCollectionView(mItems);
			mItemsCollectionView.CustomSort = IContainNameComparer.Instance;
		}

		public ItemCollectionsGroupViewModel(ItemCollectionsViewModel parent, string name, IEnumerable<ItemCollectionViewModel> collections)
			: this(parent, name, true, collections)
		{
		}

		public ItemCollectionsGroupViewModel(ItemCollectionsViewModel parent, IItemsCollectionGroup group, IEnumerable<ItemCollectionViewModel> itemCollections)
			: base(parent)
		{
			Group = group;
			mName = group.Name;
			mIsCollapsed = true;

			// Each child is pointed at this group before the list is built.
			foreach(var itemCollection in itemCollections)
				itemCollection.Group = this;

			mItems = new ObservableCollectionEx<ItemCollectionViewModel>(itemCollections);
			mItemsCollectionView = new ListCollectionView(mItems);
			mItemsCollectionView.CustomSort = IContainNameComparer.Instance;

			// These subscriptions keep the model group referencing this view model until OnDispose
			// removes them.
			Group.PropertyChanged += OnGroupPropertyChangedEventHandler;
			Group.CollectionsChanged += OnGroupCollectionsChangedEventHandler;
		}

		public bool MouseButtonDown(MouseButtonInputEvent mouseInputEvent)
		{
			// Only a left double click is consumed, and it toggles collapse. Every other event
			// returns false.
			if(mouseInputEvent.IsForLeftButton && mouseInputEvent.IsDoubleClick)
			{
				ToggleIsCollapsed();
				return true;
			}

			return false;
		}

		internal void RefreshItems()
		{
			// Reapplies the sort to the current children, for example after one of them is
			// renamed.
			mItemsCollectionView.Refresh();
		}

		internal override void EnterDeleteState()
		{
			// The group enters delete state first, then each child follows in list order.
			base.EnterDeleteState();

			foreach(var vm in mItems)
				vm.EnterDeleteState();
		}

		internal override void ExitDeleteState()
		{
			base.ExitDeleteState();

			foreach(var vm in mItems)
				vm.ExitDeleteState();
		}

		internal void AddCollection(AddNewCollectionViewModel addNewCollectionViewModel)
		{
			mItems.Add(addNewCollectionViewModel);
		}

		internal void RemoveCollection(AddNewCollectionViewModel addNewCollectionViewModel)
		{
			mItems.Remove(addNewCollectionViewModel);
		}

		/// <summary>
		/// Leaving edit mode with a name that differs from Group.Name triggers the rename. This
		/// needs Group set, so groups built by the name-only constructors skip it.
		/// </summary>
		protected override async void OnIsInEditModeChanged()
		{
			base.OnIsInEditModeChanged();

			if(IsInEditMode == false
			   && Group != null
			   && string.Equals(Name, Group.Name) == false)
				await RenameCollectionAsync();
		}

		private void ToggleIsCollapsed()
		{
			IsCollapsed = !IsCollapsed;
		}

		private async Task RenameCollectionAsync()
		{
			try
			{
				await ItemCollectionsManager.RenameGroupAsync(Group, Name);
			}
			catch(Exception ex)
			{
				Log.Error(ex, "Error while renaming collection");
				PopupNotificationsQueue.PushErrorNotification("Error while renaming collection");
			}
		}

		private void OnGroupPropertyChangedEventHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// The work runs through the dispatcher's idle callback. Only Name changes are
			// mirrored, and the parent is refreshed after the new name is copied.
			Dispatcher.OnApplicationIdle(() =>
			{
				if(e.PropertyName == nameof(Group.Name))
				{
					Name = Group.Name;
					mParent.RefreshItems();
				}
			});
		}

		private void OnGroupCollectionsChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e)
		{
			Dispatcher.OnApplicationIdle(() =>
			{
				try
				{
					// Only Add and Remove are handled. Replace, Move and Reset leave the children
					// unchanged.
					if(e.Action == NotifyCollectionChangedAction.Add)
					{
						var collections = e.GetAddedItems();

						foreach(IItemsCollection collection in collections)
							mItems.Add(mParent.CreateViewModel(collection, this));
					}
					else if(e.Action == NotifyCollectionChangedAction.Remove)
					{
						var collections = e.GetRemovedItems();

						foreach(IItemsCollection collection in collections)
						{
							// Children are matched to removed model collections by reference. A
							// matched child is removed and disposed, and removed collections
							// without a view model are skipped.
							var vm = mItems.FirstOrDefault(c => ReferenceEquals(c.Collection, collection));

							if(vm != null)
							{
								mItems.Remove(vm);
								vm.Dispose();
							}
						}
					}
				}
				catch(Exception ex)
				{
					// The exception is logged on a thread-pool task rather than inside the idle
					// callback.
					Task.Run(() => { Log.Error(ex, "Error while updating collections"); });
				}
			});
		}

		protected override void OnDispose()
		{
			base.OnDispose();

			// Name-only groups never subscribed, so there is nothing to detach.
			if(Group != null)
			{
				Group.PropertyChanged -= OnGroupPropertyChangedEventHandler;
				Group.CollectionsChanged -= OnGroupCollectionsChangedEventHandler;
			}
		}
	}
}
