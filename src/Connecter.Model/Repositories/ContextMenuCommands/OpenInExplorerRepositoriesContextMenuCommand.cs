/*
 * Adds an "Open in Explorer" entry for one selected repository that exists on disk, and opens its
 * directory in Windows Explorer. Any failure is both logged and shown to the user as an error
 * dialog.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Media.Animation;
using Connecter.IO;
using Connecter.Model;
using Connecter.Services;
using sybelio.Diagnostics;
using Connecter.Messaging;

namespace Connecter.Model.Repositories.ContextMenuCommands
{
	[Export( typeof ( IRepositoriesContextMenuCommand ) )]
	[PartCreationPolicy( CreationPolicy.Shared )]
	internal class OpenInExplorerRepositoriesContextMenuCommand : RepositoriesContextMenuCommandBase
	{
		/// <summary>
		/// Used only to report a failure to open the folder.
		/// </summary>
		private readonly IMessageDialog mMessageDialog;

		[ImportingConstructor]
		public OpenInExplorerRepositoriesContextMenuCommand( IMessageDialog messageDialog)
		{
			mMessageDialog = messageDialog;
		}

		public override ElementType CommandType
		{
			get { return RepositoriesContextMenuCommandTypes.Group5; }
		}

		public override double OrderingPriority
		{
			get { return RepositoriesContextMenuCommandOrdering.OpenInExplorer; }
		}

		public override CommandStatus GetStatus( RepositoriesContextMenuCommandContext ctx )
		{
			if ( CanOpenInExplorer( ctx ) )
				return CommandStatus.Enabled( "Open in Explorer" );
			return CommandStatus.NotAvailable;
		}

		public override void Execute( RepositoriesContextMenuCommandContext ctx)
		{
		    try
		    {
		       // The folder can disappear between the status check and this call, so a failure
		       // here is expected and handled below rather than left to escape.
		       WindowsUtils.OpenDirectoryInExplorer(ctx.Target.DirectoryPath);
		    }
		    catch ( Exception ex )
		    {
		        Log.Error(ex, "exception while trying to open in explorer folder");
		        // The exception is logged first, so the failure is recorded even if showing the
		        // dialog goes wrong.
		        mMessageDialog.ShowError(ex, "Could not locate that folder :/");
		    }
		}

	  

		private bool CanOpenInExplorer( RepositoriesContextMenuCommandContext ctx )
		{
			// Example: a single existing folder enables the entry; a missing folder or a selection
			// of two repositories hides it, because Explorer is opened for one directory only.
			return ctx.ContainsSingleRepository && !ctx.Target.IsMissingInFS;
		}
	}
}
