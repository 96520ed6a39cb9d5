/*
 * Offers a Copy entry in the repositories context menu that puts the selected repository's
 * directory on the clipboard. MEF exports it as a shared IRepositoriesContextMenuCommand, and the
 * menu calls GetStatus to decide whether to show it before Execute runs.
 */
using System.ComponentModel.Composition;
using System.Windows;
using sybelio;
using Connecter.Model.BusinessObjects;
using Connecter.UI;

namespace Connecter.Model.Repositories.ContextMenuCommands
{
	[Export(typeof (IRepositoriesContextMenuCommand))]
	[PartCreationPolicy(CreationPolicy.Shared)]
    internal class CopyRepositoriesContextMenuCommand : RepositoriesContextMenuCommandBase
    {
        public override ElementType CommandType
        {
            get { return RepositoriesContextMenuCommandTypes.Group6; }
        }

        public override double OrderingPriority
        {
            get { return RepositoriesContextMenuCommandOrdering.CopyRepositories; }
        }
        
        public override CommandStatus GetStatus(RepositoriesContextMenuCommandContext ctx)
        {
            if (CanCopyRepository(ctx))
            {
                return CommandStatus.Enabled("Copy");
            }
            return CommandStatus.NotAvailable;
        }

        public override void Execute(RepositoriesContextMenuCommandContext ctx)
        {
			ClipboardService.CopyDirectoryToClipboard(ctx.Target.DirectoryPath);
        }

        
        /// <summary>
        /// Only a single selected repository whose folder still exists on disk qualifies, since a
        /// missing folder has nothing to copy.
        /// </summary>
        bool CanCopyRepository(RepositoriesContextMenuCommandContext ctx)
        {
	        return ctx.ContainsSingleRepository && ctx.Target.IsMissingInFS == false;
        }
    }
}
