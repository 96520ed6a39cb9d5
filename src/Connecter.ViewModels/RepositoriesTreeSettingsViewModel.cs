/*
 * Holds the repository tree's display settings and keeps two of them in step with the settings
 * manager: hidden-folder visibility and the ignored-folders list are written through to it when
 * set, while the starred-only filter lives only here. Values are loaded from the manager once
 * "ApplicationFullyInitializedMessage" arrives. Later messages can switch hidden folders on or
 * remove one ignored folder, and a manager SettingChanged event whose Value is 18 re-reads the
 * hidden-folders flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sybelio.Diagnostics;
using sybelio.IO;
using Connecter.Messaging;

namespace Connecter.ViewModels
{
    public class RepositoriesTreeSettingsViewModel : BaseViewModel
    {
        public bool ShowOnlyStarredRepositories
        {
            get
            {
                return mShowOnlyStarredRepositories;
            }
            set
            {
                // An unchanged value returns early without raising PropertyChanged.
                if (mShowOnlyStarredRepositories == value) { return; }

                mShowOnlyStarredRepositories = value;
                OnPropertyChanged(nameof(ShowOnlyStarredRepositories));
            }
        }

        public bool ShowHiddenFolders
        {
            get
            {
                return mShowHiddenFolders;
            }
            set
            {
                // The early return also ends the round trip when the SettingChanged handler copies
                // the manager's value back in, since an equal value causes no write to the
                // manager.
                if (mShowHiddenFolders == value) { return; }

                mShowHiddenFolders = value;
                OnPropertyChanged(nameof(ShowHiddenFolders));
                // The write happens after the notification, so a failing write leaves the view
                // model showing the new value while the manager keeps the old one.
                OnShowHiddenFoldersChanged(value);
            }
        }

        private void OnShowHiddenFoldersChanged(bool newValue)
        {
            try
            {
                mSettingsManager.ShowHiddenFolders = newValue;
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the setter never throws to the UI.
                Log.Error(ex, "exception while trying to change SettingsManager.ShowHiddenFolders");
            }
        }

        [DynamicAttributeDescriptor("Ignore Folders",
            10,
            10,
            "",
            10,
            GroupCollapseOptions.None,
            DynamicAttributeControlType.TextEntryList, "FolderIconGeometry", 
            "Enter folder name")]
        public IEnumerable<string> IgnoredFolders
        {
            get
            {
                return mIgnoredFolders;
            }
            // There is no equality check, so every assignment notifies and writes the whole list
            // to the manager.
            set
            {
                mIgnoredFolders = value;
                OnPropertyChanged(nameof(IgnoredFolders));
                // A null list would throw inside the guarded callback at Any.
                IgnoredFoldersChanged();
            }
        }

        private void IgnoredFoldersChanged()
        {
            mIgnoredFoldersGuard.Guard(() =>
            {
                // An empty list writes a new filter's string unchanged, which replaces the
                // manager's list with that empty filter.
                var filter = new FilesFilter();
                if (mIgnoredFolders.Any())
                {
                    filter = FilesFilter.AddFoldersToFilter(filter, mIgnoredFolders);
                }

                try
                {
                    mSettingsManager.GlobalFolderNamesIgnoreList = filter.FilterString;
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "exception while trying to set SettingsManager.GlobalFolderNamesIgnoreList to: " + filter.FilterString);
                }
            });
        }

        public RepositoriesTreeSettingsViewModel(ISettingsManager settingsManager, IMessageMediator messageMediator)
        {
            mSettingsManager = settingsManager;
            mMessageMediator = messageMediator;
            // The first and third registrations use message names as strings, while the second
            // uses a typed message.
            mMessageMediator.RegisterHandler(@"ApplicationFullyInitializedMessage", OnApplicationFullyInitializedMessageHandler);
            mMessageMediator.RegisterHandler<RemoveFolderFromIgnoreListMessage>(OnRemoveFolderFromIgnoreListMessageHandler);
            mMessageMediator.RegisterHandler("ShowHiddenFoldersMessage", SetShowHiddenFolders);
            mSettingsManager.SettingChanged += OnSettingsManagerSettingChangedEventHandler;
        }

        /// <summary>
        /// This message can only switch hidden folders on; it never turns them off.
        /// </summary>
        private void SetShowHiddenFolders()
        {
            ShowHiddenFolders = true;
        }

        private readonly EventCascadeGuard mIgnoredFoldersGuard = new EventCascadeGuard();

        private readonly IMessageMediator mMessageMediator;
        private readonly ISettingsManager mSettingsManager;
        /// <summary>
        /// Only InitializeIgnoredFolders assigns this filter; the list itself is kept in
        /// mIgnoredFolders.
        /// </summary>
        private FilesFilter mIgnoredFoldersFilter;
        private IEnumerable<string> mIgnoredFolders = Enumerable.Empty<string>();
        private bool mShowOnlyStarredRepositories;
        private bool mShowHiddenFolders;

        private void InitializeIgnoredFolders()
        {
            mIgnoredFoldersFilter = FilesFilter.FromString(mSettingsManager.GlobalFolderNamesIgnoreList);
            // When the stored filter has no folders, the property keeps its initial empty sequence
            // and no write-back happens.
            if (mIgnoredFoldersFilter.Folders.Any())
            {
                // Setting IgnoredFolders runs its write-back through mIgnoredFoldersGuard.Guard,
                // and this load runs inside mIgnoredFoldersGuard.ActivateFor on the same guard.
                mIgnoredFoldersGuard.ActivateFor(() =>
                {
                    IgnoredFolders = mIgnoredFoldersFilter.Folders.ToArray();
                });
            }
        }

            private void OnApplicationFullyInitializedMessageHandler()
        {
                // Assigning the field directly skips the setter, so the loaded value is not
                // written back to the manager; the notification is therefore raised by hand.
                mShowHiddenFolders = mSettingsManager.ShowHiddenFolders;
                OnPropertyChanged(nameof(ShowHiddenFolders));
                InitializeIgnoredFolders();
                }

        private void OnRemoveFolderFromIgnoreListMessageHandler(RemoveFolderFromIgnoreListMessage message)
        {
            try
            {
                // Copies into a List so one item can be removed; assigning the new list goes
                // through the setter, which writes it to the manager.
                var allIgnoredFolders = IgnoredFolders.ToList();
                // Matching ignores case, and only the first match is removed.
                var ignoredFolder = allIgnoredFolders.FirstOrDefault(s => StringMatcher.ExactMatchNoCase(s, message.FolderName));
                // If no entry matches, the list and the manager stay unchanged.
                if (StringUtil.IsNotNullOrEmpty(ignoredFolder))
                {
                    allIgnoredFolders.Remove(ignoredFolder);
                    IgnoredFolders = allIgnoredFolders;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while removing ignored folder");
            }
        }

        private void OnSettingsManagerSettingChangedEventHandler(object sender, SettingChangedEventArgs e)
        {
            if (e.Value == 18)
            {
                // Goes through the setter, so the value is written back to the manager only if it
                // differs from this view model's copy.
                ShowHiddenFolders = mSettingsManager.ShowHiddenFolders;
            }
        }
    }
}
