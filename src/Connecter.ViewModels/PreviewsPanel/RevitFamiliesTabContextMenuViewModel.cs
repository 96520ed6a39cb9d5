/*
 * Context menu for the families tab, with one Refresh entry that calls ForceRefreshView on the tab
 * view model.
 */
using sybelio.Collections;

namespace Connecter.ViewModels.PreviewsPanel
{
    internal class RevitFamiliesTabContextMenuViewModel : CommonContextMenuViewModel
    {
        readonly RevitFamiliesTabViewModel mFamiliesTabViewModel;

        public RevitFamiliesTabContextMenuViewModel(RevitFamiliesTabViewModel familiesTabViewModel)
        {
            mFamiliesTabViewModel = familiesTabViewModel;

            // Created enabled, so Refresh is available whatever is selected.
            mContextMenuCommands.Add(new ViewModelCommand("Refresh", RefreshCommandAction, initialIsEnabled: true));
        }

        void RefreshCommandAction()
        {
            mFamiliesTabViewModel.ForceRefreshView();
        }
    }
}
