/*
 * Adds a "Cut" entry that places the directory of the single selected repository on the clipboard
 * as a cut, to be moved on a later paste.
 */
using System.ComponentModel.Composition;
using System.Windows;
using Connecter.IO;
using Connecter.Model;

namespace Connecter.Model.Repositories.ContextMenuCommands
{
	[Export( typeof ( IRepositoriesContextMenuCommand ) )]
	[PartCreationPolicy( CreationPolicy.Shared )]
	internal class CutRepositoriesContextMenuCommand : RepositoriesContextMenuCommandBase
	{
		public override ElementType CommandType
		{
			get { return RepositoriesContextMenuCommandTypes.Group6; }
		}

		public override double OrderingPriority
		{
			get { return RepositoriesContextMenuCommandOrdering.CutRepositories; }
		}

		public override CommandStatus GetStatus( RepositoriesContextMenuCommandContext ctx )
		{
			if ( CanCutRepository( ctx ) )
				return CommandStatus.Enabled( "Cut" );
			return CommandStatus.NotAvailable;
		}

		public override void Execute( RepositoriesContextMenuCommandContext ctx )
		{
			// Only the directory path is handed to the clipboard service; the folder is not moved
			// here, only when a paste later reads the clipboard.
			ClipboardService.CutDirectory( ctx.Target.DirectoryPath );
		}

		private bool CanCutRepository( RepositoriesContextMenuCommandContext ctx )
		{
			// Example: one repository present on disk enables "Cut"; the same repository marked
			// missing on disk, or any selection of two, shows nothing.
			return ctx.ContainsSingleRepository && !ctx.Target.IsMissingInFS;
		}
	}
}
