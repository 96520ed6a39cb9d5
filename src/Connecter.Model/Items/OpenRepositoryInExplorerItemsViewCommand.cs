/*
 * Provides a shared, MEF-exported items-view context menu command that opens the selected
 * repository's directory in Explorer. It sits in the main group, is placed by its constant in the
 * ordering table, and is enabled only while the current state service has a selected repository.
 */
using System.ComponentModel.Composition;
using System.Windows;

namespace Connecter.Model.Items
{
    [Export(typeof(IItemsViewContextMenuCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class OpenRepositoryInExplorerItemsViewCommand : ItemsViewContextMenuCommandBase
    {
        private readonly ICurrentStateService mCurrentStateService;

        public override double OrderingPriority
        {
            get { return ItemsViewContextMenuCommandsOrdering.OpenRepositoryInExplorer; }
        }

        public override GroupDescription Group
        {
            get { return ItemsViewContextMenuCommandsGroups.Main; }
        }

        [ImportingConstructor]
        public OpenRepositoryInExplorerItemsViewCommand(ICurrentStateService currentStateService)
        {
            mCurrentStateService = currentStateService;
        }

        public override CommandStatus GetStatus()
        {
            return mCurrentStateService.SelectedRepository == null
                ? CommandStatus.Disabled("Open in Explorer")
                : CommandStatus.Enabled("Open in Explorer");
        }

        protected override void OnExecute()
        {
            // The selection is checked again rather than trusting GetStatus, since it can change
            // between the status query and execution; without one nothing is opened.
            if (mCurrentStateService.SelectedRepository != null)
            {
                WindowsUtils.OpenDirectoryInExplorer(mCurrentStateService.SelectedRepository.DirectoryPath);
            }
        }
    }
}
