/*
 * Offers Star or Unstar for the selected repositories that exist on disk, and calls the
 * repositories manager once for each repository whose state must change. The menu title decides
 * the action: GetTitle serves both GetStatus and Execute, so the operation that runs matches the
 * label computed from the current context.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Model.BusinessObjects;
using sybelio.Diagnostics;
using Connecter.UI;

namespace Connecter.Model.Repositories.ContextMenuCommands
{
	[Export(typeof (IRepositoriesContextMenuCommand))]
	[PartCreationPolicy(CreationPolicy.Shared)]
    internal class StarUnstarRepositoriesContextMenuCommand : RepositoriesContextMenuCommandBase
    {
        public override ElementType CommandType
        {
            get { return RepositoriesContextMenuCommandTypes.Group1; }
        }

        public override double OrderingPriority
        {
            get { return RepositoriesContextMenuCommandOrdering.StarUnstar; }
        }


		readonly IRepositoriesManager mRepositoriesManager;

		[ImportingConstructor]
        public StarUnstarRepositoriesContextMenuCommand(IRepositoriesManager repositoriesManager)
        {
            mRepositoriesManager = repositoriesManager;
        }


        public override CommandStatus GetStatus(RepositoriesContextMenuCommandContext ctx)
        {
            if (CanExecute(ctx))
            {
                return CommandStatus.Enabled(GetTitle(ctx));
            }
            return CommandStatus.NotAvailable;
        }

        public override void Execute(RepositoriesContextMenuCommandContext ctx)
        {
            // True here means the repositories are to be starred, not that they already are.
            var isStarred = GetTitle(ctx) == "Star";
            if (isStarred) StartRepositories(ctx.NonMissingRepositories);
            else UnstartRepositories(ctx.NonMissingRepositories);
        }

        
        bool CanExecute(RepositoriesContextMenuCommandContext ctx)
		{
			// A single selection depends only on the target's folder existing; a multi-selection
			// needs at least one non-missing repository.
			if (ctx.ContainsSingleRepository) return ctx.Target.IsMissingInFS == false;
			return ctx.NonMissingRepositories.Any();
		}

        string GetTitle(RepositoriesContextMenuCommandContext ctx)
        {
            if (ctx.ContainsSingleRepository)
            {
                var repository = ctx.Target;
                return repository.IsStarred ? "Unstar" : "Star";
            }
            else
            {
	            // With several repositories, any unstarred one makes the title Star: one starred
	            // and one unstarred yields Star, and only the unstarred one is then starred.
	            if (ctx.NonMissingRepositories.Any(r => r.IsStarred == false)) return "Star";
				return "Unstar";
            }
        }

		void StartRepositories(IEnumerable<IRepository> repositories)
		{
			// Repositories that are already starred are skipped, so only real changes reach the
			// manager.
			var filteredRepositories = repositories.Where(r => r.IsStarred == false);

			foreach (var r in filteredRepositories)
			{
				var repository = r;
				// The loop variable is copied so each error callback logs its own repository. The
				// calls are not awaited, and failures are only logged.
				mRepositoriesManager.StarRepositoryAsync(repository).CaptureContext().OnError(x => Log.Error(x, "exception while trying to star repository - {0}", repository));
			}
		}

		private void UnstartRepositories(IEnumerable<IRepository> repositories)
		{
			var filteredRepositories = repositories.Where(r => r.IsStarred);

			foreach (var r in filteredRepositories)
			{
				var repository = r;
				mRepositoriesManager.UnstarRepositoryAsync(repository).CaptureContext().OnError(x => Log.Error(x, "exception while trying to unstar repository - {0}", repository));
			}
		}
    }
}
