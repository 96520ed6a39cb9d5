/*
 * Acts as the drop-down menu's view model and also as the IItemsDropDownMenuService that adds and
 * removes menu item groups. Because the part is shared, groups added through the service are the
 * ones the view shows. Each group is wrapped in a MenuItemGroupViewModel and placed by
 * OrderingPriority. IsLast is recomputed after every add, every remove and every IsVisible change
 * of a wrapper, so only the last visible group carries it. Opening the drop-down records an
 * analytics feature event.
 */
using Connecter.Composition;
using Connecter.UI;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using sybelio.Collections;

namespace Connecter.ViewModels
{
	[ExportViewModel("ItemsDropDownViewModel")]
	[Export(typeof(IItemsDropDownMenuService))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	class ItemsDropDownViewModel : BaseViewModel, IItemsDropDownMenuService
	{
		#region Fields

		private readonly ObservableCollectionEx<MenuItemGroupViewModel> mMenuItemGroups;
		private ListCollectionView mMenuItemGroupsCollectionView;

		private bool mIsDropDownOpen;

		#endregion

		#region Properties (public)

		public ICollectionView MenuItemGroups { get { return mMenuItemGroupsCollectionView; } }

		public bool IsDropDownOpen
		{
			get { return mIsDropDownOpen; }

			set
			{
				if (mIsDropDownOpen == value)
				{
					return;
				}

				mIsDropDownOpen = value;
				OnPropertyChanged("IsDropDownOpen");
				// Runs only on a real change, after the property notification.
				OnIsDropDownOpenChanged(value);
			}
		}

		private void OnIsDropDownOpenChanged(bool newVal)
		{
			//track the feature
			if (newVal)
			{
				// Only opening is tracked; closing records nothing.
				Analytics.TrackFeature(Analytics.Features.UI_FilterDropDownOpen);
			}
		}

		#endregion

		#region Constructors

		public ItemsDropDownViewModel()
		{
			mMenuItemGroups = new ObservableCollectionEx<MenuItemGroupViewModel>();
			mMenuItemGroupsCollectionView = new ListCollectionView(mMenuItemGroups);
		}

		#endregion

		#region Methods (IItemsDropDownMenuService)

		/// <summary>
		/// Explicit implementation, so groups can be added only through the service interface.
		/// </summary>
		void IItemsDropDownMenuService.AddMenuItemGroup(IMenuItemGroup group)
		{
			AddMenuItemGroupCore(group);
		}

		void IItemsDropDownMenuService.RemoveMenuItemGroup(IMenuItemGroup group)
		{
			RemoveMenuItemGroupCore(group);
		}

		#endregion

		#region Non-public Methods

		void AddMenuItemGroupCore(IMenuItemGroup group)
		{
			var groupVM = new MenuItemGroupViewModel(group);
			// Lets IsVisible changes refresh IsLast; RemoveMenuItemGroupCore removes this
			// subscription.
			groupVM.PropertyChanged += OnMenuItemGroupViewModelPropertyChangedEventHandler;

			if (!mMenuItemGroups.Any())
			{
				//there's nothing in the collection - add it directly
				mMenuItemGroups.Add(groupVM);
			}
			else
			{
				// Ends as one past the last group with a lower priority. Example: for priorities
				// [1, 3, 5] and a new group of 4, the index becomes 2, giving [1, 3, 4, 5]. A new
				// group of 3 goes to index 1, ahead of the existing 3.
				int indexToInsertAt = 0;

				//add it according to its priority
				for (int i = 0; i < mMenuItemGroups.Count; i++)
				{
					MenuItemGroupViewModel currentGroup = mMenuItemGroups[i];

					if (group.OrderingPriority > currentGroup.OrderingPriority)
					{
						indexToInsertAt = i + 1;
					}
				}

				//insert it at the specified position
				mMenuItemGroups.Insert(indexToInsertAt, groupVM);
			}

			RefreshGourpIsLastPropertyValue();
		}

		void RemoveMenuItemGroupCore(IMenuItemGroup group)
		{
			// Matched by reference to the wrapped group; an unknown group removes nothing.
			var vmToRemove = mMenuItemGroups.FirstOrDefault(vm => vm.Group == group);

			if (vmToRemove != null)
			{
				vmToRemove.PropertyChanged -= OnMenuItemGroupViewModelPropertyChangedEventHandler;
				mMenuItemGroups.Remove(vmToRemove);
			}

			//if the collection count is still bigger than 0, we might have to adjust 'IsLast' property for some of the MenuItemGroupVMs
			if (mMenuItemGroups.Count > 0)
			{
				RefreshGourpIsLastPropertyValue();
			}
		}

		/// <summary>
		/// Every flag is cleared first, so a group that was last before an insert or removal does
		/// not keep the flag.
		/// </summary>
		void RefreshGourpIsLastPropertyValue()
		{
			if (mMenuItemGroups.Count == 0)
			{
				return;
			}

			//reset the IsLast value
			foreach (var mig in mMenuItemGroups)
			{
				mig.IsLast = false;
			}

			// Example: with A visible, B visible and C hidden, B gets IsLast. If no group is
			// visible, none gets it.
			var lastVisibleGroup = mMenuItemGroups.LastOrDefault(g => g.IsVisible);

			if (lastVisibleGroup != null)
			{
				lastVisibleGroup.IsLast = true;
			}
		}

		#endregion

		#region Eventhandling Methods

		void OnMenuItemGroupViewModelPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
		{
			//if the 'visibility' of a menu item group viewmodel changes, we might have to update other VMs
			if (e.PropertyName == "IsVisible")
			{
				RefreshGourpIsLastPropertyValue();
			}
		}

		#endregion
	}
}
