/*
 * Context-menu command that switches the dynamic subset under the shared context menu into rename
 * mode.
 */
using Connecter.ViewModels.DynamicSubsets;
using Connecter.ViewModels.Items;

namespace Connecter.ViewModels.DynamicSubsets
{
    internal class RenameDynamicSubsetContextMenuCommand : ViewModelCommandBase
    {
        private readonly DynamicSubsetsViewModel mDynamicSubsetsViewModel;

        public RenameDynamicSubsetContextMenuCommand(
            DynamicSubsetsViewModel dynamicSubsetsViewModel) :
            base("Rename", true, true)
        {
            mDynamicSubsetsViewModel = dynamicSubsetsViewModel;
        }

        protected override void Execute()
        {
            // The target is looked up at execution time, not in the constructor, so one command
            // instance serves whichever subset the menu was last opened on; any other target type
            // is ignored.
            var dynamicSubset = mDynamicSubsetsViewModel.ContextMenuViewModel.Target as DynamicSubsetViewModel;
            if (dynamicSubset != null)
            {
                dynamicSubset.EnterRenameMode();
            }
        }
    }
}
