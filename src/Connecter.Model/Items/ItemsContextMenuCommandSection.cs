using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Connecter.Model.Items {
	/// <summary>
	/// Elements is replaced on every change, so enumerating it never sees a change made partway
	/// through.
	/// </summary>
	class ItemsContextMenuCommandSection : IItemsContextMenuCommandSection {


		public ItemsContextMenuCommandType CommandType { get; private set; }
		public IEnumerable<IItemsContextMenuElement> Elements { get { return mElements; } }

		ImmutableArray<IItemsContextMenuElement> mElements;

		#region Constructor

		public ItemsContextMenuCommandSection(ItemsContextMenuCommandType commandType, ImmutableArray<IItemsContextMenuElement> elements) {
			CommandType = commandType;
			mElements = elements;
		}

		#endregion

		#region Public functions

		/// <summary>
		/// Returns true if the section contains the command or group
		/// </summary>
		public bool ContainsCommand(IItemsContextMenuElement command) {
			return Elements.Contains(command);
		}

		/// <summary>
		/// Add a command or group
		/// </summary>
		/// <returns>True if the command was added</returns>
		public bool AddCommand(IItemsContextMenuElement command) {
			if (!ContainsCommand(command)) {
				// The list is re-sorted after each add, so elements stay ordered by
				// OrderingPriority. Equality is the element's own Equals, so a second distinct
				// instance with the same ID would still be added.
				mElements = mElements.Add(command).Sort((c1, c2) => c1.OrderingPriority.CompareTo(c2.OrderingPriority));
				return true;
			}
			return false;
		}

		/// <summary>
		/// Removes a command or group
		/// </summary>
		/// <returns>True if the command was removed</returns>
		public bool RemoveCommand(IItemsContextMenuElement command) {
			if (mElements.Contains(command)) {
				mElements = mElements.Remove(command);
				return true;
			}
			return false;
		}

		#endregion

	}
}
