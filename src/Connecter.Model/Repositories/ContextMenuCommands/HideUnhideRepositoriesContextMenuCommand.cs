/*
 * Adds one entry whose title switches between "Hide" and "Unhide" depending on the selection, and
 * applies that choice through the repositories manager. GetTitle decides the title, and Execute
 * calls GetTitle again, so the label shown and the action taken follow the same rule. Each hide or
 * unhide is started separately without waiting. A user-root repository is never hidden, but it can
 * be unhidden.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Services;
using Connecter.IO;
using sybelio.Diagnostics;

namespace Connecter.Model.Repositories.ContextMenuCommands
{
	[Export( typeof ( IRepositoriesContextMenuCommand ) )]
	[PartCreationPolicy( CreationPolicy.Shared )]
	class HideUnhideRepositoriesContextMenuCommand : RepositoriesContextMenuCommandBase
	{
	    private readonly IRepositoriesManager mRepositoriesManager;
	    
        [ImportingConstructor]
		public HideUnhideRepositoriesContextMenuCommand(IRepositoriesManager repositoriesManager)
		{
	        mRepositoriesManager = repositoriesManager;
	    }

        public override ElementType CommandType
		{
			get { return RepositoriesContextMenuCommandTypes.Group1; }
		}

		public override double OrderingPriority
		{
			get { return RepositoriesContextMenuCommandOrdering.HideUnhide; }
		}

        public override CommandStatus GetStatus(RepositoriesContextMenuCommandContext ctx)
        {
            if (CanExecute(ctx))
                return CommandStatus.Enabled(GetTitle(ctx));
            return CommandStatus.NotAvailable;
        }

        public override void Execute( RepositoriesContextMenuCommandContext ctx )
		{
	        // The title string is compared to choose the branch, so a change to the title wording
	        // in GetTitle must also be made here.
	        bool hideRepo = GetTitle(ctx) == "Hide";
		    if( hideRepo ) 
                HideRepositories(ctx.Repositories);
		    else 
                UnhideRepositories(ctx.Repositories);
		}

		
	    private bool CanExecute(RepositoriesContextMenuCommandContext ctx)
	    {
	        // For one repository, a user root is offered only when it is already hidden, which
	        // means only "Unhide" can appear for it; for several, at least one non-root repository
	        // must be selected.
	        if (ctx.RepositoriesCount == 1)
	            return !ctx.Target.IsUserRoot || ctx.Target.IsHidden;
	        else 
	            return ctx.Repositories.Any(r => !r.IsUserRoot);
	    }

	    private string GetTitle(RepositoriesContextMenuCommandContext ctx) 
	    {
	        if (ctx.ContainsSingleRepository)
	            return ctx.Target.IsHidden ? "Unhide" : "Hide";
	        // Example: a hidden folder plus a visible non-root folder gives "Hide", because a
	        // visible non-root folder exists; if every non-root folder is already hidden, the
	        // title is "Unhide".
	        return ctx.Repositories.Where(r=> !r.IsUserRoot).Any(r => !r.IsHidden) ? "Hide" : "Unhide";
	    }

	    private void HideRepositories(IEnumerable<Model.BusinessObjects.IRepository> repositories)
	    {
	        // Roots and already hidden repositories are skipped, so a mixed selection hides only
	        // the visible non-root ones.
	        var target = repositories.Where(r => !r.IsUserRoot && !r.IsHidden);
	        // The loop starts one hide per repository without waiting; the OnError callback logs a
	        // failure with that repository in the message, so other repositories are not held up.
	        foreach(var repository in target)
	            mRepositoriesManager.HideRepositoryAsync(repository).ContinueOnDefaultContext().OnError(x => Log.Error(x, "exception while trying to hide repository - " + repository));
	    }

        private void UnhideRepositories(IEnumerable<Model.BusinessObjects.IRepository> repositories)
	    {
            // Unhide has no root filter, so a hidden user root in the selection is unhidden too.
            var target = repositories.Where(r => r.IsHidden);
	        foreach (var repository in target)
	            mRepositoriesManager.UnhideRepositoryAsync(repository).ContinueOnDefaultContext().OnError(x => Log.Error(x, "exception while trying to unhide repository - " + repository));
	    }
	}
}
