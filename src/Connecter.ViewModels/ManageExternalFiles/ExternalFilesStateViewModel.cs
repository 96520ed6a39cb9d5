/*
 * Holds the filter and selection state of the external files view and exposes it for binding. The
 * search text, the missing-only filter and the select-all flag live only in memory.
 * ApplyToAllInstances and ShowPreviews read and write the settings provider, so they persist.
 * Every setter returns early on an unchanged value, so PropertyChanged fires only on real changes.
 */
using System;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels.ManageExternalFiles
{
    internal class ExternalFilesStateViewModel : BaseViewModel
    {
        private readonly ExternalFilesSettingsProvider mSettings;
        private string mSearchString;
        private bool mShowOnlyMissingFiles;
        private bool mSelectAllExternalFiles;

        public string SearchString
        {
            get { return mSearchString; }
            set
            {
                // The comparison ignores case, so changing "wall" to "WALL" is dropped. The old
                // casing stays and no notification is raised.
                if (String.Equals(mSearchString, value, StringComparison.OrdinalIgnoreCase))
                    return;

                mSearchString = value;
                OnPropertyChanged("SearchString");
            }
        }

        public bool ShowOnlyMissingFiles
        {
            get { return mShowOnlyMissingFiles; }
            set
            {
                if (mShowOnlyMissingFiles == value)
                    return;

                mShowOnlyMissingFiles = value;
                OnPropertyChanged("ShowOnlyMissingFiles");
            }
        }

        public bool ApplyToAllInstances
        {
            get { return mSettings.ApplyChangesToAllFileInstances; }
            set
            {
                // Compares against the stored setting, so an unchanged value causes neither a
                // write nor a notification.
                if (mSettings.ApplyChangesToAllFileInstances == value)
                    return;

                mSettings.ApplyChangesToAllFileInstances = value;
                OnPropertyChanged("ApplyToAllInstances");
            }
        }

        public bool SelectAllExternalFiles
        {
            get { return mSelectAllExternalFiles; }
            set
            {
                if (mSelectAllExternalFiles == value)
                    return;

                mSelectAllExternalFiles = value;
                OnPropertyChanged("SelectAllExternalFiles");
            }
        }

        public bool ShowPreviews
        {
            get { return mSettings.ShowPreviews; }
            set
            {
                if (mSettings.ShowPreviews == value)
                    return;

                mSettings.ShowPreviews = value;
                OnPropertyChanged("ShowPreviews");
            }
        }

        public DelegateCommand SelectAllExternalFilesCommand { get; private set; }

        private void SelectAllExternalFilesCommandAction()
        {
            // The command only ever sets true. Once the flag is true, further invocations raise
            // nothing until something sets it back to false.
            SelectAllExternalFiles = true;
        }

        public DelegateCommand ClearSearchStringCommand { get; private set; }

        private void ClearSearchStringAction()
        {
            // Clearing a null search string still notifies, because String.Equals(null, "") is
            // false.
            SearchString = String.Empty;
        }

        public DelegateCommand QuickFilterCommand { get; private set; }

        private void QuickFilterAction()
        {

        }

        public ExternalFilesStateViewModel(ExternalFilesSettingsProvider settings)
        {
            mSettings = settings;
            // The commands are created here, so they are non-null as soon as construction
            // finishes.
            QuickFilterCommand = new DelegateCommand(QuickFilterAction);
            ClearSearchStringCommand = new DelegateCommand(ClearSearchStringAction);
            SelectAllExternalFilesCommand = new DelegateCommand(SelectAllExternalFilesCommandAction);
        }

        public void ClearSearchString()
        {
            // Does the same as the command's action, for callers working in code rather than
            // through the bound command.
            SearchString = String.Empty;
        }
    }
}
