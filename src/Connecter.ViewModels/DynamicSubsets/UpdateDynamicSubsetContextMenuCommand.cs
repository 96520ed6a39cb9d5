/*
 * Context-menu command that updates the dynamic subset under the shared context menu from the
 * current state.
 */
using Connecter.ViewModels.Items;

namespace Connecter.ViewModels.DynamicSubsets
{
    internal class UpdateDynamicSubsetContextMenuCommand : ViewModelCommandBase
    {
        private readonly DynamicSubsetsViewModel mDynamicSubsetsViewModel;

        public UpdateDynamicSubsetContextMenuCommand(
            DynamicSubsetsViewModel dynamicSubsetsViewModel) :
            base("Update from current state", true, true)
        {
            mDynamicSubsetsViewModel = dynamicSubsetsViewModel;
        }

        protected override void Execute()
        {
            // Only a DynamicSubsetViewModel target is acted on; for any other target, or none, the
            // cast gives null and nothing is updated.
            var dynamicSubset = mDynamicSubsetsViewModel.ContextMenuViewModel.Target as DynamicSubsetViewModel;
            dynamicSubset?.UpdateFromCurrentState();
        }
    }
}
