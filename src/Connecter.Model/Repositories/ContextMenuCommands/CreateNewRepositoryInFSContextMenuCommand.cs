/*
 * Adds a "Create New Folder" entry for one selected repository that exists on disk, and delegates
 * the creation to that repository's tree node.
 */
using System.ComponentModel.Composition;
using System.Windows;
using Connecter.IO;
using Connecter.Model;

namespace Connecter.Model.Repositories.ContextMenuCommands
{
	[Export( typeof ( IRepositoriesContextMenuCommand ) )]
	[PartCreationPolicy( CreationPolicy.Shared )]
	internal class CreateNewRepositoryInFSContextMenuCommand : RepositoriesContextMenuCommandBase
	{
		public override ElementType CommandType
		{
			get { return RepositoriesContextMenuCommandTypes.Group6; }
		}

		public override double OrderingPriority
		{
			get { return RepositoriesContextMenuCommandOrdering.CreateNewRepository; }
		}

		public override CommandStatus GetStatus( RepositoriesContextMenuCommandContext ctx )
		{
			if ( CanCreateRepository( ctx ) )
				return CommandStatus.Enabled( "Create New Folder" );
			return CommandStatus.NotAvailable;
		}

		public override void Execute( RepositoriesContextMenuCommandContext ctx )
		{
            // The menu command itself touches no file system; creating the folder and any naming
            // or error handling are left to the tree node from the context.
            ctx.TargetNode.CreateNewRepositoryInFS();
		}

		private bool CanCreateRepository( RepositoriesContextMenuCommandContext ctx )
		{
			// Both conditions are needed: a multi-selection has no single parent, and a folder
			// missing on disk cannot receive a new child folder.
			return ctx.ContainsSingleRepository && !ctx.Target.IsMissingInFS; 
		}
	}
}
