/*
 * Adds a "Manage External Files" entry that opens the external-files manager for the directories
 * of all selected repositories that exist on disk. The availability check and the execution use
 * the same missing-in-file-system filter, so the manager is opened only when at least one folder
 * qualifies. Unlike the single-target commands, this one works on a multi-selection as a group.
 */
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Components.ManageExternalFiles;
using Connecter.IO;
using Connecter.Model;

namespace Connecter.Model.Repositories.ContextMenuCommands
{
	[Export(typeof(IRepositoriesContextMenuCommand))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class OpenManagerExternalFilesOnFoldersContextMenuCommand : RepositoriesContextMenuCommandBase
	{
		/// <summary>
		/// Injected through the constructor; Execute uses it to show the manager with the chosen
		/// folders.
		/// </summary>
		private readonly IManageExternalFilesPresenterService mManageExternalFilesPresetnerService;

		[ImportingConstructor]
		public OpenManagerExternalFilesOnFoldersContextMenuCommand( IManageExternalFilesPresenterService manageExternalFilesPresetnerService )
		{
			mManageExternalFilesPresetnerService = manageExternalFilesPresetnerService;
		}

		public override ElementType CommandType
		{
			get { return RepositoriesContextMenuCommandTypes.Group2; }
		}

		public override double OrderingPriority
		{
			get { return RepositoriesContextMenuCommandOrdering.ManageExternalFiles; }
		}

		public override CommandStatus GetStatus( RepositoriesContextMenuCommandContext ctx )
		{
			if ( CanOpenMEF( ctx ) )
				return CommandStatus.Enabled("Manage External Files");

			return CommandStatus.NotAvailable;
		}

		/// <summary>
		/// Folders missing on disk are dropped, and only the directory paths are passed on.
		/// Example: three selected repositories, one missing, open the manager with two folders.
		/// </summary>
		public override void Execute( RepositoriesContextMenuCommandContext ctx)
		{
			// exclude MissingInFS
			var folders = ctx.Repositories.Where( r => !r.IsMissingInFS ).Select( r => r.DirectoryPath ).ToArray();
			// The parameters are built with ForRepositories, so the manager gets the whole set of
			// folders in one call rather than one call per repository.
			mManageExternalFilesPresetnerService.ShowAsync( ManageExternalFilesParams.ForRepositories( folders ) );
		}

		private bool CanOpenMEF( RepositoriesContextMenuCommandContext ctx )
		{
			// Example: a selection in which every repository is missing on disk returns false and
			// the entry is not available.
			return ctx.Repositories.Any( r => !r.IsMissingInFS);
		}
	}
}
