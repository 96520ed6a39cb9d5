/*
 * Context menu command titled "Publish new revision" that passes the first selected item to
 * VersionControlView.PublishNewRevision; CommandType is not overridden here.
 */
using Connecter.Model.Items;
using System.Linq;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    class PublishNewRevisionItemsContextMenuCommand : VCSItemsContextMenuCommandBase
    {
        private const string Title = "Publish new revision";

        public override double OrderingPriority
        {
            get { return 40; }
        }

        public PublishNewRevisionItemsContextMenuCommand(VersionControlView versionControlView)
            : base(versionControlView, Title)
        {
        }

        /// <summary>
        /// Any further selected items are ignored, and an empty selection makes First throw.
        /// </summary>
        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            mVersionControlView.PublishNewRevision(ctx.SelectedItems.First().Result);
        }
    }
}
