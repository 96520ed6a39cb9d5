/*
 * Offers Relocate Folder for a single user-root repository whose folder exists on disk. It hands
 * the repository and a busy-flag progress object to the repositories application service,
 * mirroring the missing-folder relocation command apart from its condition and title.
 */
using System.ComponentModel.Composition;
using Connecter.Model.BusinessObjects;
using sybelio;
using Connecter.UI;

namespace Connecter.Model.Repositories.ContextMenuCommands
{
	[Export(typeof (IRepositoriesContextMenuCommand))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class RelocateRootRepositoriesContextMenuCommand : RepositoriesContextMenuCommandBase
	{
		public override ElementType CommandType
		{
			get { return RepositoriesContextMenuCommandTypes.Group1; }
		}

		public override double OrderingPriority
		{
			get { return RepositoriesContextMenuCommandOrdering.RelocateRootRepositories; }
		}


		[ImportingConstructor]
		public RelocateRootRepositoriesContextMenuCommand(IRepositoriesApplicationService repositoriesApplicationService)
		{
			mRepositoriesApplicationService = repositoriesApplicationService;
		}

		public override CommandStatus GetStatus(RepositoriesContextMenuCommandContext ctx)
		{
			if (CanRelocateRepository(ctx))
			{
				return CommandStatus.Enabled("Relocate Folder");
			}
			return CommandStatus.NotAvailable;
		}

		public override void Execute(RepositoriesContextMenuCommandContext ctx)
		{
			RelocateRepositoryAction(ctx.TargetNode);
		}


		bool CanRelocateRepository(RepositoriesContextMenuCommandContext ctx)
		{
			// Needs exactly one selected repository that is a user root and present on disk; a
			// non-root repository or a missing folder hides the entry.
			return ctx.ContainsSingleRepository && ctx.Target.IsUserRoot && ctx.Target.IsMissingInFS == false;
		}

		void RelocateRepositoryAction(IRepositoryTreeNodeView view)
		{
			var repository = view.Repository;

			// The two delegates switch the tree node's busy flag on and off. The relocation task
			// is not awaited, so Execute returns without waiting.
			var progress = new DelegateActionProgress<IRepository>(() => view.SetIsBusy(true),
			                                                       () => view.SetIsBusy(false));

			mRepositoriesApplicationService.RelocateRepositoryAsync(repository, progress);
		}

		readonly IRepositoriesApplicationService mRepositoriesApplicationService;
	}
}
