/*
 * Context-menu command that deletes the dynamic subset the shared context menu was opened on.
 */
using Connecter.ViewModels.DynamicSubsets;
using Connecter.ViewModels.Items;

namespace Connecter.ViewModels.DynamicSubsets
{
    internal class DeleteDynamicSubsetContextMenuCommand : ViewModelCommandBase
    {
        private readonly DynamicSubsetsViewModel mDynamicSubsetsViewModel;

        public DeleteDynamicSubsetContextMenuCommand(
            DynamicSubsetsViewModel dynamicSubsetsViewModel) :
            base("Delete", true, true)
        {
            mDynamicSubsetsViewModel = dynamicSubsetsViewModel;
        }

        protected override void Execute()
        {
            // The target is read from the context menu each time the command runs; if it is not a
            // DynamicSubsetViewModel the cast yields null and the null-conditional call does
            // nothing.
            var dynamicSubset = mDynamicSubsetsViewModel.ContextMenuViewModel.Target as DynamicSubsetViewModel;
            dynamicSubset?.Delete();
        }
    }
}
