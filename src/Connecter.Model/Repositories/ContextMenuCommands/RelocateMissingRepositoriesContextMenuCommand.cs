/*
 * Offers Relocate Missing Folder for a single repository whose folder no longer exists on disk,
 * and asks the repositories application service to relocate it. Execute passes the tree node, the
 * repository is taken from that node, and the node's busy flag is wired into a progress object
 * that is handed to the service.
 */
using System.ComponentModel.Composition;
using Connecter.Model.BusinessObjects;
using sybelio;
using Connecter.UI;

namespace Connecter.Model.Repositories.ContextMenuCommands
{
	[Export(typeof (IRepositoriesContextMenuCommand))]
	[PartCreationPolicy(CreationPolicy.Shared)]
    internal class RelocateMissingRepositoriesContextMenuCommand : RepositoriesContextMenuCommandBase
    {
        public override ElementType CommandType
        {
            get { return RepositoriesContextMenuCommandTypes.Group1; }
        }

        public override double OrderingPriority
        {
            get { return RepositoriesContextMenuCommandOrdering.RelocateMissingRepositories; }
        }


		[ImportingConstructor]
        public RelocateMissingRepositoriesContextMenuCommand(IRepositoriesApplicationService repositoriesApplicationService)
        {
            mRepositoriesApplicationService = repositoriesApplicationService;
        }


        public override CommandStatus GetStatus(RepositoriesContextMenuCommandContext ctx)
        {
            if (CanRelocateRepository(ctx))
            {
                return CommandStatus.Enabled("Relocate Missing Folder");
            }
            return CommandStatus.NotAvailable;
        }

        public override void Execute(RepositoriesContextMenuCommandContext ctx)
        {
            RelocateRepositoryAction(ctx.TargetNode);
        }


        bool CanRelocateRepository(RepositoriesContextMenuCommandContext ctx)
        {
	        // This is the opposite disk check from the root-relocation command: it applies only
	        // when IsMissingInFS is true, so the two relocate entries never both show for the same
	        // repository.
	        return ctx.ContainsSingleRepository && ctx.Target.IsMissingInFS;
        }

        void RelocateRepositoryAction(IRepositoryTreeNodeView view)
        {
            var repository = view.Repository;

            // The first delegate sets the node busy and the second clears it. The service call
            // below is not awaited, so Execute does not wait for the relocation.
            var progress = new DelegateActionProgress<IRepository>(() => view.SetIsBusy(true),
                                                                   () => view.SetIsBusy(false));
            
			mRepositoriesApplicationService.RelocateRepositoryAsync(repository, progress);
        }

        readonly IRepositoriesApplicationService mRepositoriesApplicationService;
    }
}
