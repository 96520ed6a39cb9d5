/*
 * Offers Remove for the selected repositories when every one is either missing on disk or a user
 * root. It sends them to the repositories application service along with a progress object built
 * from their tree nodes.
 */
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Model.BusinessObjects;
using sybelio;
using sybelio.Diagnostics;
using Connecter.UI;

namespace Connecter.Model.Repositories.ContextMenuCommands
{
	[Export(typeof (IRepositoriesContextMenuCommand))]
	[PartCreationPolicy(CreationPolicy.Shared)]
    internal class RemoveRepositoriesContextMenuCommand : RepositoriesContextMenuCommandBase
    {
        public override ElementType CommandType
        {
            get { return RepositoriesContextMenuCommandTypes.Group1; }
        }

        public override double OrderingPriority
        {
            get { return RepositoriesContextMenuCommandOrdering.RemoveRepositories; }
        }

		readonly IRepositoriesApplicationService mRepositoriesApplicationService;

		[ImportingConstructor]
        public RemoveRepositoriesContextMenuCommand(IRepositoriesApplicationService repositoriesApplicationService)
        {
            mRepositoriesApplicationService = repositoriesApplicationService;
        }
		
        public override CommandStatus GetStatus(RepositoriesContextMenuCommandContext ctx)
        {
            if (CanRemoveRepositories(ctx))
            {
                return CommandStatus.Enabled("Remove");
            }
            return CommandStatus.NotAvailable;
        }

        public override void Execute(RepositoriesContextMenuCommandContext ctx)
        {
            // The progress is built from the node views and the repositories are copied to an
            // array before the service call. That call is not awaited, so Execute returns without
            // waiting.
            var progress = RepositoriesActionProgressFactory.CreateRemovingRepositoriesActionProgress(ctx.RepositoryNodes);
	        var repositories = ctx.Repositories.ToArray();

	        mRepositoriesApplicationService.RemoveRepositoriesAsync(repositories, progress);
        }


        bool CanRemoveRepositories(RepositoriesContextMenuCommandContext ctx)
        {
	        // This works on any number of selected repositories, with no single-selection check.
	        // Because All returns true for an empty sequence, an empty selection also yields
	        // Enabled.
	        return ctx.Repositories.All(r => r.IsMissingInFS || r.IsUserRoot);
        }
    }
}
