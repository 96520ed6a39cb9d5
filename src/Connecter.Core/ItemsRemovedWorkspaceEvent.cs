/*
 * Workspace event listing the removed items, stored as the given array.
 */
namespace Connecter
{
	public sealed class ItemsRemovedWorkspaceEvent : IWorkspaceEvent
	{
		public WorkspaceEventItemInfo[] Items { get; set; }

		public ItemsRemovedWorkspaceEvent()
		{

		}

		public ItemsRemovedWorkspaceEvent(WorkspaceEventItemInfo[] items)
		{
			Items = items;
		}
	}
}
