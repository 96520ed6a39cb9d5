/*
 * Supplies a shared, MEF-exported context menu command for the items view that copies the full
 * directory path of the selected repository to the clipboard. It is enabled only while the current
 * state service reports a selected repository.
 */
using System.ComponentModel.Composition;
using System.Windows;

namespace Connecter.Model.Items
{
    [Export(typeof(IItemsViewContextMenuCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class CopyRepositoryPathItemsViewCommand : ItemsViewContextMenuCommandBase
    {
        private readonly ICurrentStateService mCurrentStateService;

        public override double OrderingPriority
        {
            get { return ItemsViewContextMenuCommandsOrdering.CopyRepositoryPath; }
        }

        public override GroupDescription Group
        {
            get { return ItemsViewContextMenuCommandsGroups.Main; }
        }

        [ImportingConstructor]
        public CopyRepositoryPathItemsViewCommand(ICurrentStateService currentStateService)
        {
            mCurrentStateService = currentStateService;
        }

        public override CommandStatus GetStatus()
        {
            // The label is the same in both states; only the enabled flag follows the selection.
            return mCurrentStateService.SelectedRepository == null ? CommandStatus.Disabled("Copy Path") : CommandStatus.Enabled("Copy Path");
        }

        protected override void OnExecute()
        {
            // The selection is read again here because it can change after GetStatus ran; with no
            // selection this does nothing.
            if (mCurrentStateService.SelectedRepository != null)
            {
                ClipboardService.CopyStringToClipboard(mCurrentStateService.SelectedRepository.DirectoryPath.FullPath);
            }
        }
    }
}
