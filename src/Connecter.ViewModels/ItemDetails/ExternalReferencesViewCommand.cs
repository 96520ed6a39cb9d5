/*
 * A command that is visible only while the parent details view model has a current item. Running
 * it switches the current-state service into references-view mode for that item.
 */
using Connecter.Model;

namespace Connecter.ViewModels.ItemDetails
{
    internal class ExternalReferencesViewCommand : ViewModelCommand
    {
        private readonly MaxItemDetailsViewModel mParent;

        ICurrentStateService CurrentStateService
        {
            get { return mParent.CurrentStateService; }
        }

        public ExternalReferencesViewCommand(MaxItemDetailsViewModel parent)
            : base("External References View", true)
        {
            mParent = parent;
            mIsVisible = false; // Should be changed in our refresh
        }

        protected override void OnRefreshProperties()
        {
            base.IsVisible = mParent.CurrentItem != null;
        }

        protected override void Execute()
        {
            if(mParent.CurrentItem != null)
            {
                CurrentStateService.EnterReferencesViewItemsMode(mParent.CurrentItem);
            }
        }

    }
}
