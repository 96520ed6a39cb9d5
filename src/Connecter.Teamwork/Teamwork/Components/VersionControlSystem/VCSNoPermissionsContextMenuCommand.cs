/*
 * A version-control menu command that answers every invocation with the insufficient-permissions
 * message. It shows as enabled for items and tags, and for repositories only when one repository
 * is selected. Tags and repositories call Execute directly, while items arrive through the
 * OnExecute override, and all three paths end in the same dialog call.
 */
using Connecter.Model;
using Connecter.Model.Items;
using Connecter.Model.Repositories;
using Connecter.Model.Tags;
using Connecter.Services;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
	internal class VCSNoPermissionsContextMenuCommand : VCSContextMenuCommandBase, IRepositoriesContextMenuCommand, ITagsContextMenuCommand
	{
		private readonly IMessageDialog mMessageDialog;
		private readonly ElementType mElementType;

		public override ItemsContextMenuCommandType CommandType
		{
			get { return ItemsContextMenuCommandType.VersionControl; }
		}

		ElementType ICommonCommand.CommandType
		{
			get { return mElementType; }
		}

		public VCSNoPermissionsContextMenuCommand(IMessageDialog messageDialog, ElementType tagOrFoldersElementType)
			: base(tagOrFoldersElementType)
		{
			mMessageDialog = messageDialog;
			// The element type is passed to the base and also kept here, because the explicit
			// ICommonCommand.CommandType reads this copy.
			mElementType = tagOrFoldersElementType;
		}

		public override CommandStatus GetStatus(TagsContextMenuCommandContext ctx)
		{
			return CommandStatus.Enabled("Version Control");
		}

		public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
		{
			return CommandStatus.Enabled("Version Control");
		}

		public override CommandStatus GetStatus(RepositoriesContextMenuCommandContext ctx)
		{
			if (ctx.ContainsSingleRepository)
			{
				return CommandStatus.Enabled("Version Control");
			}

			return CommandStatus.NotAvailable;
		}

		public override void Execute(TagsContextMenuCommandContext ctx)
		{
			ShowDialog();
		}

		protected override void OnExecute(ItemsContextMenuCommandContext ctx)
		{
			ShowDialog();
		}

		public override void Execute(RepositoriesContextMenuCommandContext ctx)
		{
			ShowDialog();
		}

		private void ShowDialog()
		{
			// Called without awaiting or inspecting any result, so each execute path finishes as
			// soon as this call returns.
			mMessageDialog.ShowInsufficientPermissionsAync();
		}

	}
}
