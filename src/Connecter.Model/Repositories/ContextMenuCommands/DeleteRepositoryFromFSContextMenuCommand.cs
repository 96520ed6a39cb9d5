/*
 * Adds a "Delete" entry that removes the selected repositories' folders from disk through the
 * repositories application service. A repository qualifies only if it exists on disk and is not a
 * user root. GetStatus and Execute share that rule through CanDeleteRepository, so the entry shows
 * exactly when Execute would have work to do. The Shift key at the moment of execution decides
 * whether metadata is kept.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Services;
using sybelio.Diagnostics;

namespace Connecter.Model.Repositories.ContextMenuCommands
{
	[Export( typeof ( IRepositoriesContextMenuCommand ) )]
	[PartCreationPolicy( CreationPolicy.Shared )]
	internal class DeleteRepositoryFromFSContextMenuCommand : RepositoriesContextMenuCommandBase
	{
	    /// <summary>
	    /// Injected by MEF in the constructor and used only in Execute.
	    /// </summary>
	    private IRepositoriesApplicationService mRepositoriesApplicationService;

	    [ImportingConstructor]
		public DeleteRepositoryFromFSContextMenuCommand(IRepositoriesApplicationService repositoriesApplicationService )
		{
		    mRepositoriesApplicationService = repositoriesApplicationService;
		}

        public override ElementType CommandType
		{
			get { return RepositoriesContextMenuCommandTypes.Group6; }
		} 

		public override double OrderingPriority
		{
			get { return RepositoriesContextMenuCommandOrdering.DeleteRepositoryFromFS; }
		}

		public override CommandStatus GetStatus( RepositoriesContextMenuCommandContext ctx )
		{
			if ( HasRepositoriesToDelete( ctx ) )
				return CommandStatus.Enabled( "Delete" );
			return CommandStatus.NotAvailable;
		}

		/// <summary>
		/// async void is the only shape the base override allows here; the whole body is inside
		/// try/catch so a failed delete is logged instead of escaping an un-awaited method.
		/// </summary>
		public override async void Execute( RepositoriesContextMenuCommandContext ctx )
		{
		    try
		    {
		        // Example: a plain click keeps metadata (true), while Shift+click passes false so
		        // the metadata is removed as well.
		        var keepMetadata = !Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);

                var repositories = ctx.Repositories.Where(r => CanDeleteRepository(r)).ToArray(); // excludes MissingInFS
                // The selection can change after GetStatus ran, so the filter is applied again and
                // an empty result ends the call without touching the service.
                if ( !repositories.Any() )
		            return;

                // The progress is built from all selected nodes, not only from the filtered
                // repositories passed to the service.
                var actionProgress = RepositoriesActionProgressFactory.CreateRemovingRepositoriesActionProgress(ctx.RepositoryNodes);
                await mRepositoriesApplicationService.DeleteRepositoriesFromFSAsync(repositories, keepMetadata, actionProgress);
		    }
		    catch ( Exception ex )
		    {
		        Log.Error(ex, "Error while deleting repository from FS");
		    }
		}

		private bool HasRepositoriesToDelete( RepositoriesContextMenuCommandContext ctx )
		{
			return ctx.Repositories.Any( r => CanDeleteRepository( r ) );
		}

		private bool CanDeleteRepository( Model.BusinessObjects.IRepository repository)
		{
			return !repository.IsMissingInFS && !repository.IsUserRoot;
		}
	}
}
