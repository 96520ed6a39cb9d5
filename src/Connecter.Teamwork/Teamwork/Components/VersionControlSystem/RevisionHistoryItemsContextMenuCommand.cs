/*
 * Context menu command titled Revision history. It passes the result of the first selected item to
 * the version control view, which shows that item's revision history.
 */
using System.Linq;
using Connecter.Services;
using Connecter.Model.Items;
namespace Connecter.Teamwork.Components.VersionControlSystem
{
	internal class RevisionHistoryItemsContextMenuCommand : VCSItemsContextMenuCommandBase
	{
		private const string Title = "Revision history";

		public override double OrderingPriority { get { return 120; } }

		public RevisionHistoryItemsContextMenuCommand( VersionControlView versionControlView )
			: base( versionControlView, Title )
		{
		}

		protected override void OnExecute( ItemsContextMenuCommandContext ctx )
		{
			// Only the first selected item is used; any further selections are ignored.
			mVersionControlView.ViewRevisionHistory( ctx.SelectedItems.First().Result );
		}
	}
}
