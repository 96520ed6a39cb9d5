/*
 * Bundles what a context-menu command is invoked with: the target item, how the command was
 * triggered, the selected items wrapped as ItemSupplyResult, and a separate AdditionalData bag for
 * each instance. Factory methods build the common cases. ForKeyPress and ForMouseDoubleClick both
 * go through ForMultipleItems with a fixed execution context.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
	public	class ItemsContextMenuCommandContext
	{
		/// <summary>
		/// The target and the only selected entry are the same ItemSupplyResult instance, so
		/// TargetsSingleItem is true.
		/// </summary>
		public static ItemsContextMenuCommandContext ForSingleItem(IBaseItem item, ItemsContextMenuCommandExecutionContext executionContext)
		{
			var target = new ItemSupplyResult(item);
			return new ItemsContextMenuCommandContext(
				new ItemsContextMenuTarget(target), executionContext, new ItemSupplyResult[] { target });
		}

		/// <summary>
		/// The target item is wrapped apart from the list and need not be among items. If it is, it
		/// gets a distinct ItemSupplyResult. ToArray takes a snapshot of items when the context is
		/// built.
		/// </summary>
		public static ItemsContextMenuCommandContext ForMultipleItems(IBaseItem item, IEnumerable<IBaseItem> items, ItemsContextMenuCommandExecutionContext executionContext)
		{
			var target = new ItemSupplyResult(item);
			return new	ItemsContextMenuCommandContext
				(new ItemsContextMenuTarget(target), executionContext, items.Select(i => new ItemSupplyResult(i)).ToArray());
		}

		public static ItemsContextMenuCommandContext ForKeyPress(IBaseItem item, IEnumerable<IBaseItem> items)
		{
			return ForMultipleItems(item, items, ItemsContextMenuCommandExecutionContext.KeyPress);
		}

		public static ItemsContextMenuCommandContext ForMouseDoubleClick(IBaseItem item, IEnumerable<IBaseItem> items)
		{
			return ForMultipleItems(item, items, ItemsContextMenuCommandExecutionContext.MouseDoubleClick);
		}

		public ItemsContextMenuTarget Target
		{
			get; private set;
		}

		public ItemsContextMenuCommandExecutionContext ExecutionContext
		{
			get; private set;
		}

		/// <summary>
		/// True only for exactly one selected entry. An empty list gives false, and so do two
		/// entries, even when the target is one of them.
		/// </summary>
		public	bool	TargetsSingleItem
		{
			get
			{
				return SelectedItems.Count	==	1;
			}
		}

		public IReadOnlyList<ItemSupplyResult> SelectedItems
		{
			get; private set;
		}

		public Connecter.ExternalPropertiesCollection AdditionalData
		{
			get; private set;
		}

		public ItemsContextMenuCommandContext(ItemsContextMenuTarget target, ItemsContextMenuCommandExecutionContext executionContext, IReadOnlyList<ItemSupplyResult> selectedItems)
		{
			Target = target;
			ExecutionContext = executionContext;
			SelectedItems = selectedItems;
			// Each context gets its own collection, so data added for one invocation is not
			// visible through another context.
			AdditionalData = new Connecter.ExternalPropertiesCollection();
		}
	}
}
