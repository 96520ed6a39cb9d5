/*
 * A group of menu items with an ordering priority and an observable IsVisible flag. The items live
 * in an ImmutableArray that is never changed in place; the protected helpers replace the whole
 * field. An enumeration taken earlier from MenuItems therefore keeps seeing the old contents. The
 * group's visibility is stored apart from each item's own IsVisible.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Connecter.UI
{
	public	class MenuItemGroup : IMenuItemGroup
	{
		#region ctor
		/// <summary>
		/// Starts with no items. Subclasses fill the list later through SetMenuItems or
		/// AddMenuItem.
		/// </summary>
		protected	MenuItemGroup(bool isVisibleInitialValue, double orderingPriority)
		{
			mMenuItems = ImmutableArray<IMenuItem>.Empty;
			OrderingPriority = orderingPriority;
			mIsVisible = isVisibleInitialValue;
		}

		public	MenuItemGroup(IMenuItem menuItem, bool isVisibleInitialValue, double orderingPriority)
			: this(isVisibleInitialValue, orderingPriority)
		{
			mMenuItems = ImmutableArray.Create(menuItem);
		}

		public	MenuItemGroup(IEnumerable<IMenuItem> menuItems, bool isVisibleInitialValue, double orderingPriority)
		{
			// Copies the sequence once, so later changes to the source are not seen.
			mMenuItems = menuItems.ToImmutableArray();
			OrderingPriority = orderingPriority;
			mIsVisible = isVisibleInitialValue;
		}
		#endregion
		#region IMenuItemGroup members
		private	ImmutableArray<IMenuItem>	mMenuItems;
		public	IEnumerable<IMenuItem>	MenuItems
		{
			// Returns the ImmutableArray boxed as IEnumerable, so callers cannot alter the group's
			// list.
			get { return mMenuItems; }
		}

		public	double	OrderingPriority	{	get;	protected	set; }
		#endregion
		#region	ITraversable members
		bool	mIsVisible;
		public bool IsVisible
		{
			get { return mIsVisible; }
			set
			{
				if (mIsVisible == value)
				{
					return;
				}

				// Unlike MenuItem, there is no overridable hook; only the event reports the
				// change.
				mIsVisible = value;
				RaiseIsVisibleChanged();
			}
		}

		public	event	EventHandler	IsVisibleChanged;
		#endregion
		#region helpers
		protected	 void	SetMenuItems(ImmutableArray<IMenuItem> menuItems)
		{
			mMenuItems = menuItems;
		}

		protected	 void	SetMenuItems(params IMenuItem[]	menuItems)
		{
			mMenuItems = menuItems.ToImmutableArray();
		}

		protected	 void	AddMenuItem(IMenuItem menuItem)
		{
			// Duplicates are allowed, so adding the same item twice lists it twice.
			mMenuItems = mMenuItems.Add(menuItem);
		}

		protected	 void	RemoveMenuItem(IMenuItem menuItem)
		{
			// Removes only the first match by default equality. If the item is absent, the array
			// is left as it was.
			mMenuItems = mMenuItems.Remove(menuItem);
		}

		private	void	RaiseIsVisibleChanged()
		{
			var handler = IsVisibleChanged;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
		#endregion
	}
}
