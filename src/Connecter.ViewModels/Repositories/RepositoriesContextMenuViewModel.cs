/*
 * Context menu view model for the repository tree, built on a generic base that takes its sections
 * from the repositories context menu service. CreateContext supplies the base with a command
 * context made from a tree node and that node's own command targets.
 */
using System.ComponentModel.Composition;
using Connecter.Composition;
using Connecter.Model.Repositories;
using Connecter.Services;
using Connecter.UI;

namespace Connecter.ViewModels.Repositories
{
    /// <summary>
    /// Exported under this name so the view layer can look the view model up by name; NonShared
    /// gives each request a fresh instance.
    /// </summary>
    [ExportViewModel("RepositoriesContextMenuViewModel")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class RepositoriesContextMenuViewModel : ContextMenuWithCommandsViewModelBase<IRepositoriesTreeNodeViewModel, RepositoriesContextMenuCommandContext>, IRepositoriesContextMenuViewModel
    {
        [ImportingConstructor]
        public RepositoriesContextMenuViewModel(IDispatcherService dispatcherService, IRepositoriesContextMenuService repositoriesContextMenuService)
            : base(dispatcherService, repositoriesContextMenuService.Sections)
        {
        }

        /// <summary>
        /// The older entry point of the menu: setting a target opens the menu on it (null clears the
        /// context of every section).
        /// </summary>
        public void SetTarget(IRepositoriesTreeNodeViewModel viewModel)
        {
            ContextMenuOpened(viewModel);
        }

        protected override RepositoriesContextMenuCommandContext CreateContext(IRepositoriesTreeNodeViewModel target)
        {
            // Dereferences target, so a non-null node is required here.
            return new RepositoriesContextMenuCommandContext(target, target.GetContextCommandCommandTargets());
        }
    }
}
