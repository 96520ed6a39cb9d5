/*
 * Context menu command titled "Review revision" that passes the first selected item to
 * VersionControlView.ReviewRevision; its ordering priority of 60 lies between those of the publish
 * and check commands.
 */
using Connecter.Model.Items;
using System.Linq;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    class ReviewRevisionItemsContextMenuCommand : VCSItemsContextMenuCommandBase
    {
        private const string Title = "Review revision";

        public override double OrderingPriority
        {
            get { return 60; }
        }

        public ReviewRevisionItemsContextMenuCommand(VersionControlView versionControlView)
            : base(versionControlView, Title)
        {
        }

        /// <summary>
        /// Uses only the first selected entry; an empty selection makes First throw
        /// InvalidOperationException.
        /// </summary>
        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            mVersionControlView.ReviewRevision(ctx.SelectedItems.First().Result);
        }
    }
}
