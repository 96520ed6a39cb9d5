/*
 * Offers "Setup Version Control" in the item, tag and folder context menus. It is always enabled,
 * and in every context it only tries to open a fixed external page. It needs no dependencies and
 * checks no permissions.
 */
using Connecter.Model;
using Connecter.Model.Items;
using Connecter.Model.Repositories;
using Connecter.Model.Tags;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
	internal class SetupVersionControlItemsContextMenuCommand : VCSContextMenuCommandBase,

		IRepositoriesContextMenuCommand, ITagsContextMenuCommand, IOrderable
	{
		/// <summary>
		/// This is the lowest value among these version control commands, which places setup
		/// relative to update at 100 and remove at 140.
		/// </summary>
		public override double OrderingPriority => 20.0;

		public override CommandStatus GetStatus(TagsContextMenuCommandContext ctx)
		{
			return CommandStatus.Enabled("Setup Version Control");
		}

		public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
		{
			return CommandStatus.Enabled("Setup Version Control");
		}

		public override CommandStatus GetStatus(RepositoriesContextMenuCommandContext ctx)
		{
			return CommandStatus.Enabled("Setup Version Control");
		}

		public override void Execute(TagsContextMenuCommandContext ctx)
		{
			OpenUrl();
		}

		protected override void OnExecute(ItemsContextMenuCommandContext ctx)
		{
			OpenUrl();
		}

		public override void Execute(RepositoriesContextMenuCommandContext ctx)
		{
			OpenUrl();
		}

		/// <summary>
		/// Static because it uses no instance state. The same call serves all three menu contexts.
		/// </summary>
		static void OpenUrl()
		{
			Connecter.WindowsUtils.TryOpenUrl("https://versioning.example");
		}
	}
}
