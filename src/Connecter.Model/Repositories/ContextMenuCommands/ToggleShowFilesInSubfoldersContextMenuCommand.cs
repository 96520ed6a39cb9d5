/*
 * A shared, checkable "Show Files in Subfolders" entry for the repositories context menu. It
 * appears only for a single repository that has children, and its check mark reflects the
 * repository's ShowFilesInSubfolders.IsEnabled. Executing it selects the target repository if its
 * node is not already selected. It then flips the setting through the repositories manager without
 * waiting for the result.
 */
using System;
using System.ComponentModel.Composition;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.UI;
using sybelio.Diagnostics;

namespace Connecter.Model.Repositories.ContextMenuCommands {
[Export(typeof(ICheckableRepositoriesContextMenuCommand))]
[PartCreationPolicy(CreationPolicy.Shared)]
internal class ToggleShowFilesInSubfoldersContextMenuCommand : CheckableRepositoriesContextMenuCommandBase {

    #region Construction
    [ImportingConstructor]
    public ToggleShowFilesInSubfoldersContextMenuCommand(ICurrentStateService currentStateService, IRepositoriesManager repositoriesManager) {
        mCurrentStateService = currentStateService;
        mRepositoriesManager = repositoriesManager;
    }
    #endregion
    #region IRepositoriesContextMenuCommand implementation
    public override ElementType CommandType {
        get {
            return RepositoriesContextMenuCommandTypes.Group7;
        }
    }

    public override double OrderingPriority {
        get {
            return RepositoriesContextMenuCommandOrdering.ToggleShowFilesInSubfolders;
        }
    }

    public override CheckableCommandStatus GetStatus(RepositoriesContextMenuCommandContext ctx) {
        if(IsVisible(ctx))
            return CheckableCommandStatus.Enabled("Show Files in Subfolders", IsChecked(ctx));

        return CheckableCommandStatus.NotAvailable;
    }

    public override void Execute(RepositoriesContextMenuCommandContext ctx) {
        ToggleShowFilesInSubfolders(ctx.TargetNode);
    }
    #endregion
    #region Privates
    private bool IsChecked(RepositoriesContextMenuCommandContext ctx) {
        return ctx.ContainsSingleRepository && ctx.Target.ShowFilesInSubfolders.IsEnabled;
    }

    private bool IsVisible(RepositoriesContextMenuCommandContext ctx) {
        return ctx.ContainsSingleRepository && ctx.Target.ChildrenCount > 0;
    }

    private void ToggleShowFilesInSubfolders(IRepositoryTreeNodeView repositoryNode) {
        // Selection is changed through the state service rather than the node, so the current
        // selection points at the repository whose setting is about to change.
        if(!repositoryNode.IsSelected)
            mCurrentStateService.SelectedRepository = repositoryNode.Repository;

        ToggleShowFilesInSubfoldersForRepository(repositoryNode.Repository);
    }

    /// <summary>
    /// Because the method is async void, Execute returns before the manager call completes. No task
    /// reaches the caller, so failures have to be caught and logged here.
    /// </summary>
    private async void ToggleShowFilesInSubfoldersForRepository(IRepository repository) {
        try {
            // The direction of the toggle depends on the value read at this point. For example, if
            // it is true, the setting is disabled; otherwise it is enabled.
            bool isEnabled = repository.ShowFilesInSubfolders.IsEnabled;
            if(isEnabled)
                await mRepositoriesManager.DisableShowFilesInSubfoldersAsync(repository);
            else
                await mRepositoriesManager.EnableShowFilesInSubfoldersAsync(repository, false);

        } catch (Exception exc) {
            sybelio.Diagnostics.Log.Error(exc, "exception while changing ShowFilesInSubfolders");
        }
    }

    private readonly ICurrentStateService mCurrentStateService;
    private readonly IRepositoriesManager mRepositoriesManager;
    #endregion
}
}
