/*
 * Offers a Paste Folder entry for one repository when the clipboard's drop list holds folder
 * paths, and hands the paste to a PasteFoldersFromClipboardMenuAction built around the target tree
 * node. The copy/move service arrives through the MEF importing constructor and is passed on to
 * each action.
 */
using System.ComponentModel.Composition;
using System.Windows;
using sybelio;
using sybelio.Diagnostics;
using Connecter.Model.BusinessObjects;
using Connecter.UI;

namespace Connecter.Model.Repositories.ContextMenuCommands
{
	[Export(typeof (IRepositoriesContextMenuCommand))]
	[PartCreationPolicy(CreationPolicy.Shared)]
    internal class PasteFoldersRepositoriesContextMenuCommand : RepositoriesContextMenuCommandBase
    {
        private readonly ICopyMoveFilesApplicationService mCopyMoveFilesApplicationService;

        public override ElementType CommandType
        {
            get { return RepositoriesContextMenuCommandTypes.Group6; }
        }

        public override double OrderingPriority
        {
            get { return RepositoriesContextMenuCommandOrdering.PasteFoldersRepositories; }
        }


		[ImportingConstructor]
        public PasteFoldersRepositoriesContextMenuCommand(ICopyMoveFilesApplicationService copyMoveFilesApplicationService)
        {
            mCopyMoveFilesApplicationService = copyMoveFilesApplicationService;
        }


        public override CommandStatus GetStatus(RepositoriesContextMenuCommandContext ctx)
        {
            if (CanPasteFolders(ctx))
            {
                return CommandStatus.Enabled("Paste Folder");
            }
            return CommandStatus.NotAvailable;
        }

        public override void Execute(RepositoriesContextMenuCommandContext ctx)
        {
            // A new action is built for each click from the tree node rather than the repository,
            // and ExecuteAsync is started without awaiting, so Execute returns at once.
            var action = new PasteFoldersFromClipboardMenuAction(mCopyMoveFilesApplicationService, ctx.TargetNode);
            action.ExecuteAsync();
        }


        /// <summary>
        /// All three conditions must hold: exactly one repository selected, folder paths on the
        /// clipboard, and the target's folder present on disk.
        /// </summary>
        private bool CanPasteFolders(RepositoriesContextMenuCommandContext ctx)
        {
	        return ctx.ContainsSingleRepository 
		        && ClipboardService.ContainsFolderPathsInDropList()
		        && ctx.Target.IsMissingInFS == false;
        }
    }
}
