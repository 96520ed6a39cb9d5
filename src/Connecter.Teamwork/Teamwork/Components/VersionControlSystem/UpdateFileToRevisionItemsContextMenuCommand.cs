/*
 * Context menu command titled Update file to revision. It passes the result of the first selected
 * item to the version control view, which updates the file to that revision.
 */
using System.Linq;
using Connecter.Services;
using Connecter.Model.Items;
namespace Connecter.Teamwork.Components.VersionControlSystem
{
	internal class UpdateFileToRevisionItemsContextMenuCommand : VCSItemsContextMenuCommandBase
	{
		private const string Title = "Update file to revision";

		public override double OrderingPriority { get { return 100; } }

		public UpdateFileToRevisionItemsContextMenuCommand( VersionControlView versionControlView )
			: base( versionControlView, Title )
		{
		}

		protected override void OnExecute( ItemsContextMenuCommandContext ctx )
		{
			// Only the first selected item is used; any further selections are ignored.
			mVersionControlView.UpdateFileToRevision( ctx.SelectedItems.First().Result );
		}
	}
}
