/*
 * Context menu command titled "Check file revision" that hands the first selected item to
 * VersionControlView.CheckFileRevision.
 */
using Connecter.Model.Items;
using System.Linq;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    class CheckFileRevisionItemsContextMenuCommand : VCSItemsContextMenuCommandBase
    {
        private const string Title = "Check file revision";

        /// <summary>
        /// One of the values 40, 60 and 80 used by the three version control commands in this
        /// namespace.
        /// </summary>
        public override double OrderingPriority
        {
            get { return 80; }
        }

        public override ItemsContextMenuCommandType CommandType
        {
            get
            {
                return ItemsContextMenuCommandType.VersionControl;
            }
        }

        public CheckFileRevisionItemsContextMenuCommand(VersionControlView versionControlView)
            : base(versionControlView, Title)
        {
        }

        /// <summary>
        /// Only the first selected entry is used; if nothing is selected, First throws
        /// InvalidOperationException.
        /// </summary>
        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            mVersionControlView.CheckFileRevision(ctx.SelectedItems.First().Result);
        }
    }
}
