/*
 * Workspace event listing the added items. The single-item constructor wraps its item in a
 * one-element array.
 */
namespace Connecter
{
	public sealed class ItemsAddedWorkspaceEvent : IWorkspaceEvent
	{
		public WorkspaceEventItemInfo[] Items { get; set; }

		public ItemsAddedWorkspaceEvent()
		{

		}

		public ItemsAddedWorkspaceEvent(WorkspaceEventItemInfo item) : this(new[] { item })
		{

		}

		public ItemsAddedWorkspaceEvent(WorkspaceEventItemInfo[] items)
		{
			Items = items;
		}
	}
}
