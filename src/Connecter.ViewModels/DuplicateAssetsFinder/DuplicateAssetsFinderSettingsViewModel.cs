/*
 * View model for the duplicate finder's settings panel. The constructor loads the settings from
 * the parent's provider. If none are available it falls back to a new object initialized with the
 * item types. It then builds one file-format view model per known item type, all sharing that same
 * Settings object, and syncs the previews and subfolder options from it. RepositoryMode and
 * ShowPreviews write through to Settings, and SaveSettings stores the whole object back. Load and
 * save errors are logged, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Components.DuplicateAssetsFinder;
using sybelio.Presentation.WPF.Commands;
using System.Windows.Input;
using sybelio.Diagnostics;

namespace Connecter.ViewModels.DuplicateAssetsFinder
{
    internal class DuplicateAssetsFinderSettingsViewModel : BaseViewModel
    {
        readonly DuplicateAssetsFinderMainViewModel mParent;
        private bool mIsIncludeSubrepositoriesOptionEnabled;
        private bool mShowPreviews;

        readonly DelegateCommand mInfoBubbleCommand;

        public DuplicateAssetsFinderSettings Settings { get; private set; }

        public IEnumerable<DuplicateAssetsFinderFileFormatsViewModel> FileFormats { get; private set; }

        public DuplicateAssetsFinderRepositoryMode RepositoryMode
        {
            [DebuggerStepThrough]
            get { return Settings.RepositoryMode; }
            set
            {
                // Returning on an unchanged value avoids both the notification and the
                // recomputation of the subfolder option.
                if (Settings.RepositoryMode == value)
                {
                    return;
                }

                Settings.RepositoryMode = value;

                OnPropertyChanged(nameof(RepositoryMode));

                // Any mode change recomputes whether the subfolder option may be used.
                RefreshIsIncludeSubrepositoriesEnabled();
            }
        }

        public bool IsIncludeSubrepositoriesOptionEnabled
        {
            [DebuggerStepThrough]
            get { return mIsIncludeSubrepositoriesOptionEnabled; }
            set
            {
                if (mIsIncludeSubrepositoriesOptionEnabled.Equals(value))
                {
                    return;
                }

                mIsIncludeSubrepositoriesOptionEnabled = value;
                OnPropertyChanged(nameof(IsIncludeSubrepositoriesOptionEnabled));
            }
        }

        public bool ShowPreviews
        {
            [DebuggerStepThrough]
            get { return mShowPreviews; }
            set
            {
                if (mShowPreviews == value)
                {
                    return;
                }

                mShowPreviews = value;
                OnPropertyChanged(nameof(ShowPreviews));
                // Settings is updated after the notification. The field and Settings.ShowPreviews
                // hold the same value once the setter returns.
                Settings.ShowPreviews = mShowPreviews;
            }
        }

        public bool IsInternalSettingsVisible { get; private set; }

        public ICommand InfoBubbleCommand { get { return mInfoBubbleCommand; } }

        private void InfoBubbleAction()
        {
            WindowsUtils.TryOpenUrl("https://www.sybelio.com/connecter/guide/");
        }

        public DuplicateAssetsFinderSettingsViewModel(DuplicateAssetsFinderMainViewModel parent)
        {
            mInfoBubbleCommand = new DelegateCommand(InfoBubbleAction);
            mParent = parent;

            // Must run before FileFormats is built, because each format view model receives
            // Settings and would otherwise get null.
            LoadSettings();

            FileFormats = parent.ItemTypeSystem.ItemTypes
                .Where(f => f.TypeID != Model.ItemTypeID.Unknown)
                .Select(f => new DuplicateAssetsFinderFileFormatsViewModel(Settings, f))
                .ToArray();

            // The ShowPreviews field starts as false. A stored true therefore passes through the
            // setter, raises a notification and writes the same value back to Settings.
            SyncWithSettings();
        }

        internal void SaveSettings()
        {
            try
            {
                mParent.SettingsProvider.Settings = Settings;
            }
            catch (Exception ex)
            {
                // The exception is logged on a background task and swallowed. The in-memory
                // Settings stay as they are and the caller continues.
                Task.Run(() => Log.Error(ex, "Error while saving settings"));
            }
        }

        private void LoadSettings()
        {
            try
            {
                Settings = mParent.SettingsProvider.Settings;
            }
            catch (Exception ex)
            {
                Task.Run(() => Log.Error(ex, "Error while getting settings"));
            }

            // Null comes either from a failed read or from the provider having nothing stored.
            // Both cases lead to a fresh object.
            if (Settings == null)
            {
                Settings = new DuplicateAssetsFinderSettings();
            }

            // A fresh object, or a stored one that is not yet initialized, is seeded from the
            // parent's item types.
            if (!Settings.IsInitialized)
            {
                Settings.Initialize(mParent.ItemTypeSystem.ItemTypes);
            }
        }        

        private void SyncWithSettings()
        {
            ShowPreviews = Settings.ShowPreviews;
            RefreshIsIncludeSubrepositoriesEnabled();
        }

        private void RefreshIsIncludeSubrepositoriesEnabled()
        {
            // The sub-folders option belongs to the selected folder (as in the auto-assign window and
            // UseRepositoriesOption's "Selected folder and subfolders"); all folders are searched whole.
            IsIncludeSubrepositoriesOptionEnabled = Settings.RepositoryMode == DuplicateAssetsFinderRepositoryMode.SelectedFolder;
        }
    }
}
