/*
 * Keeps the index of the selected tab on the settings screen and offers methods that switch to a
 * tab by setting that index, with a change notification only when the index differs.
 */
using System.ComponentModel.Composition;
using Connecter.Composition;

namespace Connecter.ViewModels
{
    /// <summary>
    /// NonShared gives each import its own instance, so each screen keeps its own selected tab.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("ApplicationSettingsViewModel")]
    internal class ApplicationSettingsViewModel : BaseViewModel, IApplicationSettingsViewModel
    {
        private int mSelectedTabIndex;

        public int SelectedTabIndex
        {
            get { return mSelectedTabIndex; }
            set
            {
                // Setting the same index, such as calling SwitchToGeneralTab twice, raises no
                // second notification.
                if (mSelectedTabIndex == value)
                    return;
                mSelectedTabIndex = value;
                OnPropertyChanged(() => SelectedTabIndex);
            }
        }

        public void SwitchToFileTypesTab()
        {
            // Tab indexes follow the tab order in the view: 0 is file types and 1 is general.
            SelectedTabIndex = 0;
        }

        public void SwitchToGeneralTab()
        {
            SelectedTabIndex = 1;
        }
    }
}
