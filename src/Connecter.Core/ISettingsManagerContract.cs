/*
 * Abstract ISettingsManager implementation with no behavior: methods do nothing, getters return
 * null, zero, false or a fixed enum value, and setters discard their input. The SettingChanged
 * event is the one working member; its add and remove accessors update the handler field without a
 * lock, using compare-and-swap. The file also defines event args carrying a setting key, and
 * SettingsKeysUtil, which splits ushort keys into three ranges: application up to 2000, workspace
 * 2001 to 4000, and web products workspace above 4000.
 */
using System;
using System.Windows;
using Connecter.IO;
using sybelio;

namespace Connecter
{
    internal abstract class ISettingsManagerContract : ISettingsManager
    {
        /// <summary>
        /// All arguments are ignored.
        /// </summary>
        public void Initialize(string applicationDataDir, string defaultUserDataDirectory, string pluginsDataDir, string logsDir, string libDir)
        {
        }

        public void InitializeActiveWorkspace(IWorkspace workspace)
        {
        }

        /// <summary>
        /// Here and below, setters discard the value, so a read after a write still returns the
        /// fixed default.
        /// </summary>
        public LastActiveSorterSetting LastActiveSorter { get { return null; } set { } }

        public WorkspaceType CurrentApplicationMode { get { return WorkspaceType.Unknown;}
        }

        public Connecter.IO.DirectoryPath ApplicationDataDirectory { get { return null; }}
        public Connecter.IO.DirectoryPath ComponentsDataDirectory { get { return null; }}
        public Connecter.IO.DirectoryPath TemporaryDataDirectory { get { return null; }}

        public IWorkspace ActiveWorkspace { get { return null; } set { } }
        public ImageStorageMode ImageStorageMode { get { return ImageStorageMode.Default; }}

        public IWebProductsWorkspace ActiveWebProductsWorkspace { get { return null; } set { } }
        public Connecter.IO.DirectoryPath LocalPersonalDataDirectory { get { return null; }}
        public Connecter.IO.DirectoryPath LocalTeamworkDataDirectory { get { return null; }}
        public Connecter.IO.DirectoryPath LogsDirectory { get { return null; }}
        public Connecter.IO.DirectoryPath LibDirectory { get { return null; }}
        public Connecter.IO.DirectoryPath PluginsDataDirectory { get { return null; }}
        public Connecter.IO.DirectoryPath IntegrationBufferDirectory { get { return null; }}

        public int MaxAllowedThumbnailSize { get { return 0; }}
        public int MinAllowedThumbnailSize { get { return 0; }}

        public double MinWindowWidth { get { return 0; }}
        public double MinWindowHeight { get { return 0; }}

        public double LastWindowPosX { get { return 0; } set { } }
        public double LastWindowPosY { get { return 0; } set { } }
        public double LastWindowSizeX { get { return 0; } set { } }
        public double LastWindowSizeY { get { return 0; } set { } }
        public double LastWindowLeftContainerSizeX { get { return 0; } set { } }
        public double LastWindowRightContainerSizeX { get { return 0; } set { } }
        public double LastGalleryThumbnailWidth { get { return 0; } set { } }
        public double NormalWidth { get { return 0; } set { } }
        public double NormalHeight { get { return 0; } set { } }
        public double RepositoriesRowHeight { get { return 0; } set { } }
        public double ProductivityPanelRowHeight { get { return 0; } set { } }

        public string LastActiveItemsFilters { get { return null; } set { } }
        public System.Collections.Generic.IEnumerable<string> LastActiveRepositoriesAddingFilters { get { return null; } set { } }

        public bool GroupByTypeWhenArrangingItems { get { return false; } set { } }
        public bool GroupByVersionWhenArrangingItems { get { return false; } set { } }
        public bool GroupByRendererWhenArrangingItems { get { return false; } set { } }

        public TagsSortMode TagsSortMode { get { return TagsSortMode.ByNameAscending; } set { } }
        public TagsTreeViewMode TagsTreeViewMode { get { return TagsTreeViewMode.Normal; } set { } }

        public string GlobalFileTypesList { get { return null; } set { } }
        public string GlobalFolderNamesIgnoreList { get { return null; } set { } }

        public bool DontShowExitConfirmation { get { return false; } set { } }
        public bool DontShowWhatsNew { get { return false; } set { } }

        public bool ShowHiddenFolders { get { return false; } set { } }
        public bool ShowOnlyStarredFolders { get { return false; } set { } }
        public bool ShowOnlyStarredProducts { get { return false; } set { } }
        public bool ShowProductsPanel { get { return false; } set { } }
        public bool ShowMaterialBuilderPanel { get { return false; } set { } }
        public bool ShowFoldersPanel { get { return false; } set { } }
        public bool ShowProductivityPanel { get { return false; } set { } }
        public bool ShowDetailsPanel { get { return false; } set { } }

        public bool WindowStateMaximized { get { return false; } set { } }

        /// <summary>
        /// Returns null, not an empty array.
        /// </summary>
        public long[] SampleProductsIDs { get { return null; }}
        public bool ShowSampleProducts { get { return false; } set { } }

        public int ProductUpdatesCheckInterval { get { return 0; } set { } }

        public bool AllowAnalytics { get { return false; } set { } }

        public int MaxNavigationActionsCount { get { return 0; }}
        public int WhatsNewVersion { get { return 0; } set { } }

        /// <summary>
        /// Reports every key as absent.
        /// </summary>
        public bool SettingExists(ushort settingKey)
        {
            return false;
        }

        public Connecter.IO.DirectoryPath SampleProductsDirectory { get { return null; }}

        public bool ShowMissingFilesFriendlyState { get { return false; } set { } }
        public int ItemThumbnailsMaxSize { get { return 0; } set { } }
        public int ItemThumbnailsMinSize { get { return 0; } set { } }

        public bool LastIntersectTagsValue { get { return false; } set { } }
        public bool ShowLightboxTooltip { get { return false; } set { } }
        public StackingSettings StackingSettings { get { return null; } set { } }
        public PreviewsPanelSettings PreviewsPanelSettings { get { return null; } set { } }

        /// <summary>
        /// Returns null even when the caller passes a default value.
        /// </summary>
        public T TryGetSettingValueJSON<T>(ushort settingKey, T defaultValueIfNotFound)
            where T : class
        {
            return null;
        }

        /// <summary>
        /// The factory is never invoked.
        /// </summary>
        public T TryGetSettingValueJSON_WithFactoryMethod<T>(ushort settingKey, Func<T> defaultValueIfNotFound)
            where T : class
        {
            return null;
        }

        public void SetSettingValueJSON<T>(ushort settingKey, T value)
            where T : class
        {
        }

        public void RemoveSetting(ushort settingKey)
        {
        }

        /// <summary>
        /// Backing delegate for SettingChanged; null means no subscribers.
        /// </summary>
        private SettingChangedEventHandler mSettingChanged;

        public event SettingChangedEventHandler SettingChanged
        {
            // Reads the current delegate, combines it with the new handler, and stores the result
            // only if the field still holds what was read. If another thread changed it meanwhile,
            // CompareExchange returns the newer delegate and the loop retries from it, so no
            // concurrent subscription is lost.
            add
            {
                SettingChangedEventHandler previousHandler;
                SettingChangedEventHandler currentHandler = mSettingChanged;
                do
                {
                    previousHandler = currentHandler;
                    var newHandler = (SettingChangedEventHandler)Delegate.Combine(previousHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref mSettingChanged, newHandler, previousHandler);
                } while (currentHandler != previousHandler);
            }
            // The same retry loop with Delegate.Remove. Removing a handler that was never added
            // leaves the delegate as it was, and removing the last one stores null.
            remove
            {
                SettingChangedEventHandler previousHandler;
                SettingChangedEventHandler currentHandler = mSettingChanged;
                do
                {
                    previousHandler = currentHandler;
                    var newHandler = (SettingChangedEventHandler)Delegate.Remove(previousHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref mSettingChanged, newHandler, previousHandler);
                } while (currentHandler != previousHandler);
            }
        }
    }

    public class SettingChangedEventArgs : SingleValueEventArgs<ushort>
    {
        public SettingChangedEventArgs(ushort key)
            : base(key)
        {
        }
    }

    /// <summary>
    /// The three ranges cover every ushort value exactly once. For example, 2000 is an application
    /// key, 2001 and 4000 are workspace keys, and 4001 is a web products workspace key.
    /// </summary>
    public static class SettingsKeysUtil
    {
        public static bool IsApplicationSettingKey(ushort key)
        {
            return key <= 2000;
        }

        public static bool IsWorkspaceSettingKey(ushort key)
        {
            return key > 2000 && key <= 4000;
        }

        public static bool IsWebProductsWorkspaceSettingKey(ushort key)
        {
            return key > 4000;
        }
    }
}
