/*
 * Declares contracts for menu entries and their groups. Each item exposes checked, visible and
 * enabled state, with events for the checked change while it happens and after it is done. Each
 * group has an ordering priority, a visibility flag and its items.
 */
using System;
using System.Collections.Generic;

namespace Connecter.UI
{
	public interface IMenuItem
	{
		string DisplayName { get; }
		bool IsChecked { get; set; }
		bool IsVisible { get; }
		bool IsEnabled { get; }

		event EventHandler<IsCheckedChangingEventArgs> IsCheckedChanging;
		event EventHandler IsCheckedChanged;
		event EventHandler IsVisibleChanged;
		event EventHandler IsEnabledChanged;
	}

	public interface IMenuItemGroup
	{
		double OrderingPriority { get; }
		bool IsVisible { get; }
		IEnumerable<IMenuItem> MenuItems { get; }

		event EventHandler IsVisibleChanged;
	}
}
