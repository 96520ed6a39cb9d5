/*
 * Adds a "Copy Path" entry that puts the full directory path of the single selected repository on
 * the clipboard as text.
 */
using System.ComponentModel.Composition;
using System.Windows;
using Connecter.IO;
using Connecter.Model;
using sybelio.Diagnostics;

namespace Connecter.Model.Repositories.ContextMenuCommands
{
	[Export( typeof ( IRepositoriesContextMenuCommand ) )]
	[PartCreationPolicy( CreationPolicy.Shared )]
	internal class CopyPathRepositoriesContextMenuCommand : RepositoriesContextMenuCommandBase
	{
		public override ElementType CommandType
		{
			get { return RepositoriesContextMenuCommandTypes.Group5; }
		}

		public override double OrderingPriority
		{
			get { return RepositoriesContextMenuCommandOrdering.CopyPath; }
		}

		public override CommandStatus GetStatus( RepositoriesContextMenuCommandContext ctx )
		{
			// Unlike most entries here, this one has no check for a folder missing in the file
			// system, so a path can be copied even when the folder no longer exists.
			if ( ctx.ContainsSingleRepository )
				return CommandStatus.Enabled( "Copy Path" );
			return CommandStatus.NotAvailable;
		}

		public override void Execute( RepositoriesContextMenuCommandContext ctx )
		{
			// Execute relies on GetStatus having allowed only a single selection, so Target is the
			// one repository whose path is copied.
			ClipboardService.CopyStringToClipboard( ctx.Target.DirectoryPath.FullPath );
		}

		
	}
}
