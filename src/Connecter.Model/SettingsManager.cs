/*
 * Central settings store, exported as a single shared instance under both ISettingsManager and
 * IObjectWithSettings. Most properties are thin typed wrappers. Their getters go through the
 * GetApp*SettingValue helpers, which ask the injected application settings provider and, when the
 * key is absent and a fallback is requested, substitute the boxed default from
 * GetDefaultSettingValue. Setters write straight back to the provider, and complex values travel
 * as JSON. Initialize fixes the directory properties and must run before they, or the
 * integration-buffer default, are used; it also makes sure the application's registry key and
 * integration-buffer value exist for the current user. Provider change notifications are re-raised
 * as this class's SettingChanged event with the same key.
 */
using Connecter.Extensibility;
using Connecter.Messaging;
using sybelio.Diagnostics;
using Microsoft.Win32;
using Connecter.IO;
using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Security;

namespace Connecter.Model
{
    [Export(typeof(IObjectWithSettings))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ISettingsManager))]
    internal class SettingsManager : ISettingsManager, IObjectWithSettings
    {
        /// <summary>
        /// Name of the subfolder under ApplicationDataDirectory that serves as the default
        /// integration-buffer location.
        /// </summary>
        private const string mIntegrationBufferDirName = "integrationBuffer";
        /// <summary>
        /// Built-in default for ItemThumbnailsMaxSize, returned when the provider has no stored
        /// value.
        /// </summary>
        private const int DefaultThumSize = 256;
        /// <summary>
        /// Lower bound that both thumbnail-size setters enforce.
        /// </summary>
        private const int MinAllowedThumbSize = 64;
        /// <summary>
        /// Upper bound enforced by the ItemThumbnailsMaxSize setter.
        /// </summary>
        private const int MaxAllowedThumbSize = 400;
        /// <summary>
        /// Fixed value returned by MaxNavigationActionsCount. It is not read from or written to any
        /// store.
        /// </summary>
        private const int MaxAllowedNavigationActionscount = 10;
        /// <summary>
        /// Backing store for every application-scoped value. It is injected once and subscribed to
        /// in the constructor.
        /// </summary>
        private readonly IApplicationSettingsProvider mAppSettingsProvider;
        /// <summary>
        /// Set to true at the end of Initialize, after the registry checks have run.
        /// </summary>
        private bool mIsInitialized = false;
        /// <summary>
        /// Per-key memo of workspace-scoped existence checks. It is filled by SettingExists through
        /// CacheSettingExistence.
        /// </summary>
        private ConcurrentDictionary<ushort, bool> mSettingsExistenceCache;
        /// <summary>
        /// Per-key string cache, read by GetCachedSettingValue and written by CacheSettingValue.
        /// </summary>
        private ConcurrentDictionary<ushort, String> mSettingsCache;
        /// <summary>
        /// Invariant-culture number format. It is used to turn a numeric setting key into the
        /// registry value name, so the name does not depend on the user's locale.
        /// </summary>
        private readonly IFormatProvider mNumberFormatter;
        /// <summary>
        /// Raised with the changed key whenever the application settings provider reports a change;
        /// see OnSettingChanged.
        /// </summary>
        public event SettingChangedEventHandler SettingChanged;

        #region Properties

        /// <summary>
        /// Stays unset until InitializeActiveWorkspace is called. ImageStorageMode and the
        /// workspace branch of SettingExists both dereference it.
        /// </summary>
        public IWorkspace ActiveWorkspace
        {
            get;
            private set;
        }

        public ImageStorageMode ImageStorageMode
        {
            get
            {
                // Personal workspaces keep a full-size preview; every other workspace type stores
                // only a link. This getter needs ActiveWorkspace to be set first.
                return (this.ActiveWorkspace.WorkspaceType == WorkspaceType.Personal) ? ImageStorageMode.StoreFullSizePreview : ImageStorageMode.LinkOnly;
            }
        }

        public IWebProductsWorkspace ActiveWebProductsWorkspace
        {
            get;
            set;
        }

        /// <summary>
        /// Set only by Initialize, from the logs directory string passed in.
        /// </summary>
        public DirectoryPath LogsDirectory
        {
            get;
            private set;
        }

        public DirectoryPath LibDirectory
        {
            get;
            private set;
        }

        /// <summary>
        /// Set by Initialize. The child-directory properties below and the integration-buffer
        /// default are all derived from it, so none of them can be used before Initialize.
        /// </summary>
        public DirectoryPath ApplicationDataDirectory
        {
            get;
            private set;
        }

        public DirectoryPath ComponentsDataDirectory
        {
            get
            {
                // Recomputed on every get from ApplicationDataDirectory, so it follows whatever
                // Initialize set.
                return this.ApplicationDataDirectory.GetChildDirectoryPath("components_data");
            }
        }

        public DirectoryPath TemporaryDataDirectory
        {
            get
            {
                return this.ApplicationDataDirectory.GetChildDirectoryPath("temp_data");
            }
        }

        public DirectoryPath PluginsDataDirectory
        {
            get;
            private set;
        }

        /// <summary>
        /// Read from the application's registry value rather than from the settings provider.
        /// </summary>
        public DirectoryPath IntegrationBufferDirectory
        {
            get
            {
                String dirPath = null;

                try
                {
                    // The setting key is passed as its numeric value;
                    // EnsureIntegrationBufferRegistrySetting matches registry value names in the
                    // same numeric form.
                    dirPath = WindowsRegistryService.GetApplicationRegistryStringValue((ushort)SettingKeys.IntegrationBufferDir);
                }
                catch (Exception exc)
                {
                    // A missing value or a denied registry read both fall back to the
                    // integration-buffer subfolder of ApplicationDataDirectory.
                    if (exc is SettingNotFoundException || exc is SecurityException)
                    {
                        dirPath = (String)this.GetDefaultSettingValue((ushort)SettingKeys.IntegrationBufferDir);
                    }
                }

                return StringUtil.ToDirectoryPath(dirPath);
            }
        }
        /// <summary>
        /// Constant cap of 10. Assigning it is not possible, and the provider is never consulted.
        /// </summary>
        public Int32 MaxNavigationActionsCount
        {
            get
            {
                return SettingsManager.MaxAllowedNavigationActionscount;
            }
        }

        public double MinWindowWidth
        {
            get
            {
                // Taken from MainWindowSizes. It also serves as the default for LastWindowSizeX
                // and NormalWidth in GetDefaultSettingValue.
                return MainWindowSizes.MainWindowMinWidth;
            }
        }

        public double MinWindowHeight
        {
            get
            {
                return MainWindowSizes.MainWindowMinHeight;
            }
        }

        public double LastWindowPosX
        {
            get
            {
                // Passing false skips the default lookup, and GetDefaultSettingValue has no case
                // for the window position keys. What comes back for an absent key is therefore
                // decided by the provider's GetDoubleValue.
                return this.GetAppDoubleSettingValue((ushort)SettingKeys.LastWindowPosX, false);
            }
            set
            {
                this.mAppSettingsProvider.SetDoubleValue((ushort)SettingKeys.LastWindowPosX, value);
            }
        }

        public double LastWindowPosY
        {
            get
            {
                return this.GetAppDoubleSettingValue((ushort)SettingKeys.LastWindowPosY, false);
            }
            set
            {
                this.mAppSettingsProvider.SetDoubleValue((ushort)SettingKeys.LastWindowPosY, value);
            }
        }

        public double LastWindowSizeX
        {
            get
            {
                // With the fallback on, an absent value returns MinWindowWidth, so a first run
                // opens at the minimum width.
                return this.GetAppDoubleSettingValue((ushort)SettingKeys.LastWindowSizeX, true);
            }

            set
            {
                this.mAppSettingsProvider.SetDoubleValue((ushort)SettingKeys.LastWindowSizeX, value);
            }
        }

        public double LastWindowSizeY
        {
            get
            {
                return this.GetAppDoubleSettingValue((ushort)SettingKeys.LastWindowSizeY, true);
            }

            set
            {
                this.mAppSettingsProvider.SetDoubleValue((ushort)SettingKeys.LastWindowSizeY, value);
            }
        }

        public double LastWindowLeftContainerSizeX
        {
            get
            {
                // Falls back to 220 when nothing is stored; the right container falls back to 425.
                return this.GetAppDoubleSettingValue((ushort)SettingKeys.LastWindowLeftContainerSizeX, true);
            }
            set
            {
                this.mAppSettingsProvider.SetDoubleValue((ushort)SettingKeys.LastWindowLeftContainerSizeX, value);
            }
        }

        public double LastWindowRightContainerSizeX
        {
            get
            {
                return this.GetAppDoubleSettingValue((ushort)SettingKeys.LastWindowRightContainerSizeX, true);
            }
            set
            {
                this.mAppSettingsProvider.SetDoubleValue((ushort)SettingKeys.LastWindowRightContainerSizeX, value);
            }
        }

        public double LastGalleryThumbnailWidth
        {
            get
            {
                // Falls back to 150 when nothing is stored.
                return this.GetAppDoubleSettingValue((ushort)SettingKeys.LastGalleryThumbnailWidth, true);
            }
            set
            {
                this.mAppSettingsProvider.SetDoubleValue((ushort)SettingKeys.LastGalleryThumbnailWidth, value);
            }
        }

        public double NormalWidth
        {
            get
            {
                // Shares its defaults with LastWindowSizeX/Y: MinWindowWidth and MinWindowHeight.
                return this.GetAppDoubleSettingValue((ushort)SettingKeys.NormalWidth, true);
            }
            set
            {
                this.mAppSettingsProvider.SetDoubleValue((ushort)SettingKeys.NormalWidth, value);
            }
        }

        public double NormalHeight
        {
            get
            {
                return this.GetAppDoubleSettingValue((ushort)SettingKeys.NormalHeight, true);
            }
            set
            {
                this.mAppSettingsProvider.SetDoubleValue((ushort)SettingKeys.NormalHeight, value);
            }
        }

        public double RepositoriesRowHeight
        {
            get
            {
                // Falls back to 1 when nothing is stored, as ProductivityPanelRowHeight does.
                return this.GetAppDoubleSettingValue((ushort)SettingKeys.RepositoriesRowHeight, true);
            }
            set
            {
                this.mAppSettingsProvider.SetDoubleValue((ushort)SettingKeys.RepositoriesRowHeight, value);
            }
        }

        public double ProductivityPanelRowHeight
        {
            get
            {
                return this.GetAppDoubleSettingValue((ushort)SettingKeys.ProductivityPanelRowHeight, true);
            }
            set
            {
                this.mAppSettingsProvider.SetDoubleValue((ushort)SettingKeys.ProductivityPanelRowHeight, value);
            }
        }

        public String LastActiveItemsFilters
        {
            get
            {
                // Falls back to an empty string, so callers get "" rather than null on a first
                // run.
                return this.GetAppStringSettingValue((ushort)SettingKeys.LastActiveItemsFilters, true);
            }
            set
            {
                this.mAppSettingsProvider.SetStringValue((ushort)SettingKeys.LastActiveItemsFilters, value);
            }
        }

        public TagsSortMode TagsSortMode
        {
            get
            {
                // Stored as the enum's integer value. The int read back is cast to the enum
                // without a range check, so any number stored under this key becomes a
                // TagsSortMode value.
                return (TagsSortMode)this.GetAppIntSettingValue((ushort)SettingKeys.TagsSortMode, true);
            }
            set
            {
                // Written through SetIntValue, matching the int read in the getter.
                this.mAppSettingsProvider.SetIntValue((ushort)SettingKeys.TagsSortMode, (Int32)value);
            }
        }

        public TagsTreeViewMode TagsTreeViewMode
        {
            get
            {
                return (TagsTreeViewMode)this.GetAppIntSettingValue((ushort)SettingKeys.TagsTreeViewMode, true);
            }
            set
            {
                this.mAppSettingsProvider.SetIntValue((ushort)SettingKeys.TagsTreeViewMode, (Int32)value);
            }
        }

        public Boolean GroupByTypeWhenArrangingItems
        {
            get
            {
                // All the boolean flags below follow the same pattern: they read the provider when
                // a value is stored and otherwise return the per-key default from
                // GetDefaultSettingValue (false here).
                return this.GetAppBoolSettingValue((ushort)SettingKeys.GroupByTypeWhenArrangingItems, true);
            }
            set
            {
                this.mAppSettingsProvider.SetBoolValue((ushort)SettingKeys.GroupByTypeWhenArrangingItems, value);
            }
        }

        public Boolean GroupByVersionWhenArrangingItems
        {
            get
            {
                return this.GetAppBoolSettingValue((ushort)SettingKeys.GroupByVersionWhenArrangingItems, true);
            }
            set
            {
                this.mAppSettingsProvider.SetBoolValue((ushort)SettingKeys.GroupByVersionWhenArrangingItems, value);
            }
        }

        public Boolean GroupByRendererWhenArrangingItems
        {
            get
            {
                return this.GetAppBoolSettingValue((ushort)SettingKeys.GroupByRendererWhenArrangingItems, true);
            }
            set
            {
                this.mAppSettingsProvider.SetBoolValue((ushort)SettingKeys.GroupByRendererWhenArrangingItems, value);
            }
        }

        public String GlobalFolderNamesIgnoreList
        {
            get
            {
                return this.GetAppStringSettingValue((ushort)SettingKeys.GlobalFolderNamesIgnoreList, true);
            }
            set
            {
                this.mAppSettingsProvider.SetStringValue((ushort)SettingKeys.GlobalFolderNamesIgnoreList, value);
            }
        }

        public Boolean LastIntersectTagsValue
        {
            get
            {
                return this.GetAppBoolSettingValue((ushort)SettingKeys.LastIntersectTagsValue, true);
            }
            set
            {
                this.mAppSettingsProvider.SetBoolValue((ushort)SettingKeys.LastIntersectTagsValue, value);
            }
        }

        public Boolean DontShowExitConfirmation
        {
            get
            {
                return this.GetAppBoolSettingValue((ushort)SettingKeys.DontShowExitConfirmation, true);
            }
            set
            {
                this.mAppSettingsProvider.SetBoolValue((ushort)SettingKeys.DontShowExitConfirmation, value);
            }
        }

        public Boolean DontShowWhatsNew
        {
            get
            {
                return this.GetAppBoolSettingValue((ushort)SettingKeys.DontShowWhatsNew, true);
            }
            set
            {
                this.mAppSettingsProvider.SetBoolValue((ushort)SettingKeys.DontShowWhatsNew, value);
            }
        }

        public Boolean ShowHiddenFolders
        {
            get
            {
                return this.GetAppBoolSettingValue((ushort)SettingKeys.ShowHiddenFolders, true);
            }
            set
            {
                this.mAppSettingsProvider.SetBoolValue((ushort)SettingKeys.ShowHiddenFolders, value);
            }
        }

        public Boolean ShowOnlyStarredFolders
        {
            get
            {
                return this.GetAppBoolSettingValue((ushort)SettingKeys.ShowOnlyStarredFolders, true);
            }
            set
            {
                this.mAppSettingsProvider.SetBoolValue((ushort)SettingKeys.ShowOnlyStarredFolders, value);
            }
        }

        public Boolean ShowOnlyStarredProducts
        {
            get
            {
                return this.GetAppBoolSettingValue((ushort)SettingKeys.ShowOnlyStarredProducts, true);
            }
            set
            {
                this.mAppSettingsProvider.SetBoolValue((ushort)SettingKeys.ShowOnlyStarredProducts, value);
            }
        }

        public Boolean ShowProductsPanel
        {
            get
            {
                // Unlike the other panel flags, this one defaults to false; the folders,
                // productivity, materials-builder and details panels default to true.
                return this.GetAppBoolSettingValue((ushort)SettingKeys.ShowProductsPanel, true);
            }
            set
            {
                this.mAppSettingsProvider.SetBoolValue((ushort)SettingKeys.ShowProductsPanel, value);
            }
        }

        public Boolean ShowMaterialBuilderPanel
        {
            get
            {
                // Backed by the ShowMaterialsBuilderPanel key, whose name differs from the
                // property's.
                return this.GetAppBoolSettingValue((ushort)SettingKeys.ShowMaterialsBuilderPanel, true);
            }
            set
            {
                this.mAppSettingsProvider.SetBoolValue((ushort)SettingKeys.ShowMaterialsBuilderPanel, value);
            }
        }

        public Boolean ShowFoldersPanel
        {
            get
            {
                return this.GetAppBoolSettingValue((ushort)SettingKeys.ShowFoldersPanel, true);
            }
            set
            {
                this.mAppSettingsProvider.SetBoolValue((ushort)SettingKeys.ShowFoldersPanel, value);
            }
        }

        public Boolean ShowProductivityPanel
        {
            get
            {
                return this.GetAppBoolSettingValue((ushort)SettingKeys.ShowProductivityPanel, true);
            }
            set
            {
                this.mAppSettingsProvider.SetBoolValue((ushort)SettingKeys.ShowProductivityPanel, value);
            }
        }

        public Boolean ShowDetailsPanel
        {
            get
            {
                // Backed by the ShowItemDetails key.
                return this.GetAppBoolSettingValue((ushort)SettingKeys.ShowItemDetails, true);
            }
            set
            {
                this.mAppSettingsProvider.SetBoolValue((ushort)SettingKeys.ShowItemDetails, value);
            }
        }

        public Boolean WindowStateMaximized
        {
            get
            {
                return this.GetAppBoolSettingValue((ushort)SettingKeys.WindowStateMaximized, true);
            }
            set
            {
                this.mAppSettingsProvider.SetBoolValue((ushort)SettingKeys.WindowStateMaximized, value);
            }
        }

        public Int32 ProductUpdatesCheckInterval
        {
            get
            {
                // Falls back to the built-in int default of 600000 when nothing is stored.
                return this.GetAppIntSettingValue((ushort)SettingKeys.ProductUpdatesCheckInterval, true);
            }
            set
            {
                this.mAppSettingsProvider.SetIntValue((ushort)SettingKeys.ProductUpdatesCheckInterval, value);
            }
        }

        public Int32 WhatsNewVersion
        {
            get
            {
                // Falls back to 0 when nothing is stored.
                return this.GetAppIntSettingValue((ushort)SettingKeys.WhatsNewVersion, true);
            }
            set
            {
                this.mAppSettingsProvider.SetIntValue((ushort)SettingKeys.WhatsNewVersion, value);
            }
        }

        public Boolean AllowAnalytics
        {
            get
            {
                // Defaults to false, so nothing is enabled until a value is stored.
                return this.GetAppBoolSettingValue((ushort)SettingKeys.AllowAnalytics, true);
            }
            set
            {
                this.mAppSettingsProvider.SetBoolValue((ushort)SettingKeys.AllowAnalytics, value);
            }
        }

        /// <summary>
        /// Set in Initialize to a "Sample Products" folder under the default user data directory.
        /// </summary>
        public DirectoryPath SampleProductsDirectory
        {
            get;
            private set;
        }

        public Boolean ShowSampleProducts
        {
            get
            {
                return this.GetAppBoolSettingValue((ushort)SettingKeys.ShowSampleProducts, true);
            }
            set
            {
                this.mAppSettingsProvider.SetBoolValue((ushort)SettingKeys.ShowSampleProducts, value);
            }
        }

        public Boolean ShowMissingFilesFriendlyState
        {
            get
            {
                return this.GetAppBoolSettingValue((ushort)SettingKeys.ShowMissingFilesFriendlyState, true);
            }
            set
            {
                this.mAppSettingsProvider.SetBoolValue((ushort)SettingKeys.ShowMissingFilesFriendlyState, value);
            }
        }

        public Int32 MaxAllowedThumbnailSize
        {
            get
            {
                // Read by the ItemThumbnailsMaxSize and ItemThumbnailsMinSize setters as their
                // bounds.
                return MaxAllowedThumbSize;
            }
        }

        public Int32 MinAllowedThumbnailSize
        {
            get
            {
                return MinAllowedThumbSize;
            }
        }

        public Int32 ItemThumbnailsMaxSize
        {
            get
            {
                // Falls back to DefaultThumSize, 256, when nothing is stored.
                return this.GetAppIntSettingValue((ushort)SettingKeys.ItemThumbnailsMaxSize, true);
            }
            set
            {
                // Out-of-range values are dropped silently, with no log and no exception. For
                // example, 500 or 32 leave the stored value unchanged, while 256 is written.
                if (value < MinAllowedThumbnailSize || value > MaxAllowedThumbnailSize)
                {
                    return;
                }
                mAppSettingsProvider.SetIntValue((ushort)SettingKeys.ItemThumbnailsMaxSize, value);
            }
        }

        public Int32 ItemThumbnailsMinSize
        {
            get
            {
                // Falls back to 42 when nothing is stored.
                return this.GetAppIntSettingValue((ushort)SettingKeys.ItemThumbnailsMinSize, true);

            }
            set
            {
                // The upper bound is the current maximum read through the getter, so it may be the
                // default 256. With that maximum, 100 is stored, while 256 or 300 are dropped
                // because the minimum must be strictly smaller.
                if (value < MinAllowedThumbnailSize || value >= ItemThumbnailsMaxSize)
                {
                    return;
                }
                mAppSettingsProvider.SetIntValue((ushort)SettingKeys.ItemThumbnailsMinSize, value);
            }
        }

        public DirectoryPath LocalTeamworkDataDirectory
        {
            get
            {
                // Recomputed on each get as the "teamwork" subfolder of ApplicationDataDirectory;
                // LocalPersonalDataDirectory uses "personal".
                return this.ApplicationDataDirectory.GetChildDirectoryPath("teamwork");
            }
        }

        public DirectoryPath LocalPersonalDataDirectory
        {
            get
            {
                return this.ApplicationDataDirectory.GetChildDirectoryPath("personal");
            }
        }

        public StackingSettings StackingSettings
        {
            get
            {
                // Returns the stored JSON object, else StackingSettings.Default, else null if the
                // lookup itself fails.
                return GetAppJsonSettingValue<StackingSettings>((ushort)SettingKeys.StackItems);
            }
            set
            {
                // Null is rejected with a log entry and nothing is written, so the stored JSON
                // value can be replaced but not cleared through this property.
                if (value == null)
                {
                    Log.Error("cannot set null value for StackItems setting");
                    return;
                }

                mAppSettingsProvider.SetSettingValueJSON((ushort)SettingKeys.StackItems, value);
                return;
            }
        }

        public PreviewsPanelSettings PreviewsPanelSettings
        {
             get
            {
                // Falls back to PreviewsPanelSettings.Default(), which is called again on every
                // lookup that finds nothing stored.
                return GetAppJsonSettingValue<PreviewsPanelSettings>((ushort)SettingKeys.PreviewsPanel);
            }
            set
            {
                if (value == null)
                {
                    Log.Error("cannot set null value for PreviewsPanelSettings setting");
                    return;
                }

                mAppSettingsProvider.SetSettingValueJSON((ushort)SettingKeys.PreviewsPanel, value);
                return;
            }
        }

        public LastActiveSorterSetting LastActiveSorter
        {
            get
            {
                // The default for this key is null, so callers must handle a null result until a
                // sorter has been saved.
                return GetAppJsonSettingValue<LastActiveSorterSetting>((ushort)SettingKeys.LastActiveSorterOrder);
            }
            set
            {
                if (value == null)
                {
                    Log.Error("cannot set null value for StackItems setting");
                    return;
                }

                mAppSettingsProvider.SetSettingValueJSON((ushort)SettingKeys.LastActiveSorterOrder, value);
                return;
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Called by MEF with the mediator and provider exports. The mediator argument is accepted
        /// but not kept.
        /// </summary>
        [ImportingConstructor]
        public SettingsManager(IMessageMediator messageMediator, IApplicationSettingsProvider appSettingsProvider)
        {
            this.mAppSettingsProvider = appSettingsProvider;
            // Subscribing here means every provider change is forwarded through
            // OnAppSettingChanged for the whole lifetime of the shared instance.
            this.mAppSettingsProvider.SettingChanged += OnAppSettingChanged;

            CultureInfo invCulture = CultureInfo.InvariantCulture;
            this.mNumberFormatter = invCulture.NumberFormat;

            this.mSettingsExistenceCache = new ConcurrentDictionary<UInt16, Boolean>();
            // Concurrency level 2 with an initial capacity of 31.
            this.mSettingsCache = new ConcurrentDictionary<UInt16, String>(2, 31);
        }

        /// <summary>
        /// Must be called before any directory property or the integration-buffer default is used.
        /// ApplicationDataDirectory has to be assigned before the registry step, because
        /// EnsureIntegrationBufferRegistrySetting may compute its default from it.
        /// </summary>
        public void Initialize(String applicationDataDir, String defaultUserDataDirectory, String pluginsDataDir, String logsDirectory, String libDir)
        {
            this.LogsDirectory = StringUtil.ToDirectoryPath(logsDirectory);
            this.ApplicationDataDirectory = StringUtil.ToDirectoryPath(applicationDataDir);
            this.PluginsDataDirectory = StringUtil.ToDirectoryPath(pluginsDataDir);
            this.LibDirectory = StringUtil.ToDirectoryPath(libDir);

            // Path.Combine appends the folder name to the default user data directory.
            this.SampleProductsDirectory = StringUtil.ToDirectoryPath(System.IO.Path.Combine(defaultUserDataDirectory, "Sample Products"));

            // The provider receives the raw application data string, not the converted
            // DirectoryPath.
            mAppSettingsProvider.Initialize(applicationDataDir);

            // The integration-buffer value is written only when the application's registry key
            // could be opened or created. A security failure skips that step rather than aborting
            // Initialize.
            Boolean createdApplicationKey = EnsureApplicationRegistryKey();
            if (createdApplicationKey)
            {
                this.EnsureIntegrationBufferRegistrySetting();
            }

            this.mIsInitialized = true;
        }

        public void InitializeActiveWorkspace(IWorkspace workspace)
        {
            // Replaces any earlier workspace. Values already in mSettingsExistenceCache are not
            // touched here.
            this.ActiveWorkspace = workspace;
        }

        /// <summary>
        /// Application keys are checked against the provider. Workspace keys are checked against the
        /// active workspace's settings once, then answered from the existence cache, and any other
        /// key returns false.
        /// </summary>
        public Boolean SettingExists(UInt16 settingKey)
        {
            // determine the type of the setting key
            Boolean isAppSettingKey = SettingsKeysUtil.IsApplicationSettingKey(settingKey);
            if (isAppSettingKey)
            {
                return this.mAppSettingsProvider.Exists(settingKey);
            }
            Boolean isWorkspaceSettingKey = SettingsKeysUtil.IsWorkspaceSettingKey(settingKey);
            if (isWorkspaceSettingKey)
            {
                Boolean cachedExists;
                Boolean keyExistenceInCache = mSettingsExistenceCache.TryGetValue(settingKey, out cachedExists);
                if (keyExistenceInCache)
                {
                    return cachedExists;
                }

                // Only reached when the key has no cached answer; the result is stored so later
                // calls skip the workspace provider.
                cachedExists = this.ActiveWorkspace.SettingsProvider.Exists(settingKey);
                this.CacheSettingExistence(settingKey, cachedExists);
                return cachedExists;
            }
            return false;
        }

        public T TryGetSettingValueJSON<T>(UInt16 settingKey, T defaultValueIfNotFound) where T : class
        {
            // GetAppJsonSettingValue already falls back to the built-in default, so the caller's
            // default applies only when neither a stored value nor a default of type T exists. For
            // example, StackItems with nothing stored returns StackingSettings.Default, whereas
            // LastActiveSorterOrder, whose default is null, returns the caller's value.
            var val = GetAppJsonSettingValue<T>(settingKey);
            if (val != null)
            {
                return val;
            }
            return defaultValueIfNotFound;
        }
        /// <summary>
        /// Same lookup as TryGetSettingValueJSON, but the factory is invoked only when both the
        /// stored value and the built-in default are missing, so a costly default is not built
        /// needlessly.
        /// </summary>
        public T TryGetSettingValueJSON_WithFactoryMethod<T>(UInt16 settingKey, Func<T> defaultValueIfNotFound) where T : class
        {
            var val = GetAppJsonSettingValue<T>(settingKey);
            if (val != null)
            {
                return val;
            }
            return defaultValueIfNotFound();
        }

        public void SetSettingValueJSON<T>(ushort settingKey, T value) where T : class
        {
            // Passes the value straight to the provider, without the null check the typed JSON
            // property setters apply.
            mAppSettingsProvider.SetSettingValueJSON<T>(settingKey, value);
        }

        public void RemoveSetting(ushort settingKey)
        {
            // After deletion, getters that request a fallback return the built-in default for that
            // key.
            this.mAppSettingsProvider.DeleteSetting(settingKey);
        }

        #region Private methods
        /// <summary>
        /// Opens or creates the application's nested key under HKEY_CURRENT_USER\Software. It
        /// returns false when either CreateSubKey yields null or access is refused. A key that
        /// already exists also yields true, because CreateSubKey opens existing keys.
        /// </summary>
        private Boolean EnsureApplicationRegistryKey()
        {
            try
            {
                // The Software key is opened writable because the subkeys below are created inside
                // it.
                using (RegistryKey softwareKey = Registry.CurrentUser.OpenSubKey("Software", true))
                {
                    using (RegistryKey sybeLioKey = softwareKey.CreateSubKey("SybeLio"))
                    {
                        if (sybeLioKey == null)
                        {
                            Log.Error("could not create the application's registry key");
                            return false;
                        }


                        // The handle is disposed right away; creating the key is all that is
                        // needed.
                        using (RegistryKey connecterKey = sybeLioKey.CreateSubKey("Connecter"))
                        {
                            if (connecterKey == null)
                            {
                                Log.Error("could not create the application's registry key");
                                return false;
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // no idea how to check the write access to the registry without triggering an exception
                if (exc is SecurityException || exc is UnauthorizedAccessException)
                {
                    // Security-related failures are logged and reported as false, so Initialize
                    // skips the integration-buffer step.
                    Log.Error("could not create the application's registry key, due to security constraints");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Writes the default integration-buffer path to the registry only if no value with that
        /// key's name exists yet, so a user-changed path is never overwritten.
        /// </summary>
        private void EnsureIntegrationBufferRegistrySetting()
        {
            Boolean integrationBufferDirRegistrySettingExists;
            try
            {
                using (RegistryKey appKey = WindowsRegistryService.OpenApplicationRegistryKey(false))
                {
                    String[] valueNames = appKey.GetValueNames();
                    // Registry value names are the setting key's number formatted with the
                    // invariant culture, and they are compared by exact string equality.
                    integrationBufferDirRegistrySettingExists = valueNames.Any((String key) => { return key == ((UInt16)SettingKeys.IntegrationBufferDir).ToString(this.mNumberFormatter); });
                }
            }
            catch (SecurityException)
            {
                // If the key cannot be opened for security reasons, the method returns without
                // writing, leaving IntegrationBufferDirectory to use its own fallback.
                Log.Error("could not ensure integration buffer registry key due to security restrictions");
                return;
            }

            if (!integrationBufferDirRegistrySettingExists)
            {
                // Needs ApplicationDataDirectory, which Initialize assigns before calling this
                // method.
                var dir = (String)this.GetDefaultSettingValue((UInt16)SettingKeys.IntegrationBufferDir);
                WindowsRegistryService.SetApplicationRegistryStringValue((UInt16)SettingKeys.IntegrationBufferDir, dir);
            }
        }

        /// <summary>
        /// Looks up the value in three stages: the stored JSON value, then the built-in default for
        /// the key, then null. Exceptions from the provider are logged instead of thrown, so a
        /// corrupt stored value ends in the default.
        /// </summary>
        private T GetAppJsonSettingValue<T>(UInt16 settingkey) where T : class
        {
            try
            {
                var value = mAppSettingsProvider.TryGetSettingValueJSON<T>(settingkey);
                if (value != null)
                {
                    return value;
                }
            }
            catch (Exception exc)
            {
                Log.Error(exc, "Error stying to get setting key {0}", settingkey);
            }


            try
            {
                // The "as" cast returns null when the default is not a T, and an unknown key's
                // SettingNotFoundException is turned into null. Callers therefore see null rather
                // than an exception.
                return GetDefaultSettingValue(settingkey) as T;
            }
            catch (SettingNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// The boxed type of each default must match the cast in the typed getter that reads it.
        /// Double keys box doubles (for example 220D), int keys box Int32 values, and boolean keys
        /// box bools; a mismatch throws InvalidCastException when the value is unboxed.
        /// </summary>
        private Object GetDefaultSettingValue(UInt16 settingKey)
        {
            Object retVal = null;
            switch (settingKey)
            {
                case (UInt16)SettingKeys.LastWindowSizeX:
                    // MinWindowWidth is a double, so this default unboxes correctly in
                    // GetAppDoubleSettingValue.
                    retVal = this.MinWindowWidth;
                    break;
                case (UInt16)SettingKeys.LastWindowSizeY:
                    retVal = this.MinWindowHeight;
                    break;
                case (UInt16)SettingKeys.LastWindowLeftContainerSizeX:
                    retVal = 220D;
                    break;
                case (UInt16)SettingKeys.LastWindowRightContainerSizeX:
                    retVal = 425D;
                    break;
                case (UInt16)SettingKeys.LastGalleryThumbnailWidth:
                    retVal = 150D;
                    break;
                case (UInt16)SettingKeys.NormalWidth:
                    retVal = this.MinWindowWidth;
                    break;
                case (UInt16)SettingKeys.NormalHeight:
                    retVal = this.MinWindowHeight;
                    break;
                case (UInt16)SettingKeys.RepositoriesRowHeight:
                    retVal = 1D;
                    break;
                case (UInt16)SettingKeys.ProductivityPanelRowHeight:
                    retVal = 1D;
                    break;
                case (UInt16)SettingKeys.LastActiveItemsFilters:
                    retVal = String.Empty;
                    break;
                case (UInt16)SettingKeys.LastSearchTags:
                    retVal = String.Empty;
                    break;
                case (UInt16)SettingKeys.GroupByTypeWhenArrangingItems:
                    retVal = false;
                    break;
                case (UInt16)SettingKeys.GroupByVersionWhenArrangingItems:
                    retVal = false;
                    break;
                case (UInt16)SettingKeys.GroupByRendererWhenArrangingItems:
                    retVal = false;
                    break;
                case (UInt16)SettingKeys.IntegrationBufferDir:
                    // Built from ApplicationDataDirectory on each call, so it reflects the
                    // directory set by Initialize.
                    retVal = this.ApplicationDataDirectory.GetChildDirectoryPath(mIntegrationBufferDirName).FullPath;
                    break;
                case (UInt16)SettingKeys.GlobalFolderNamesIgnoreList:
                    retVal = String.Empty;
                    break;
                case (UInt16)SettingKeys.DontShowExitConfirmation:
                    retVal = false;
                    break;
                case (UInt16)SettingKeys.DontShowWhatsNew:
                    retVal = false;
                    break;
                case (UInt16)SettingKeys.ShowHiddenFolders:
                    retVal = false;
                    break;
                case (UInt16)SettingKeys.ShowOnlyStarredFolders:
                    retVal = false;
                    break;
                case (UInt16)SettingKeys.ShowOnlyStarredProducts:
                    retVal = false;
                    break;
                case (UInt16)SettingKeys.ShowProductivityPanel:
                    retVal = true;
                    break;
                case (UInt16)SettingKeys.ShowFoldersPanel:
                    retVal = true;
                    break;
                case (UInt16)SettingKeys.ShowProductsPanel:
                    retVal = false;
                    break;
                case (UInt16)SettingKeys.ShowMaterialsBuilderPanel:
                    retVal = true;
                    break;
                case (UInt16)SettingKeys.ShowItemDetails:
                    retVal = true;
                    break;
                case (UInt16)SettingKeys.WindowStateMaximized:
                    retVal = true;
                    break;
                case (UInt16)SettingKeys.ProductUpdatesCheckInterval:
                    // Boxed as Int32, as GetAppIntSettingValue's cast requires.
                    retVal = 600000;
                    break;
                case (UInt16)SettingKeys.WhatsNewVersion:
                    retVal = 0;
                    break;
                case (UInt16)SettingKeys.AllowAnalytics:
                    retVal = false;
                    break;
                case (UInt16)SettingKeys.ShowSampleProducts:
                    retVal = true;
                    break;
                case (UInt16)SettingKeys.ShowMissingFilesFriendlyState:
                    retVal = true;
                    break;
                case (UInt16)SettingKeys.ItemThumbnailsMaxSize:
                    retVal = SettingsManager.DefaultThumSize;
                    break;
                case (UInt16)SettingKeys.ItemThumbnailsMinSize:
                    retVal = 42;
                    break;
                case (UInt16)SettingKeys.AdobeUXPToolLocation:
                    retVal = String.Empty;
                    break;
                case (UInt16)SettingKeys.BlenderExecutablePath:
                    retVal = String.Empty;
                    break;
                case (UInt16)SettingKeys.SubstanceLibraryLocation:
                    retVal = String.Empty;
                    break;
                case (UInt16)SettingKeys.TagsSortMode:
                    // Boxed as the enum itself; reading it through GetAppIntSettingValue depends
                    // on the enum unboxing to Int32.
                    retVal = TagsSortMode.ByOrderingPriority;
                    break;
                case (UInt16)SettingKeys.TagsTreeViewMode:
                    retVal = TagsTreeViewMode.Normal;
                    break;
                case (UInt16)SettingKeys.LastIntersectTagsValue:
                    retVal = false;
                    break;
                case (UInt16)SettingKeys.StackItems:
                    retVal = StackingSettings.Default;
                    break;
                case (UInt16)SettingKeys.LastActiveSorterOrder:
                    // An explicit null, so both JSON helpers return null or the caller's default
                    // instead of throwing.
                    retVal = null;
                    break;
                case (UInt16)SettingKeys.PreviewsPanel:
                    // A method call, evaluated each time this key's default is requested.
                    retVal = PreviewsPanelSettings.Default();
                    break;
                default:
                    // Any key without a case throws. The typed getters let this exception
                    // propagate, while GetAppJsonSettingValue turns it into null.
                    throw new SettingNotFoundException();
            }
            return retVal;
        }

        /// <summary>
        /// Reads an int setting, or returns the built-in default when defaultIfNotFound is set and
        /// the provider has no stored value. The default is cast with (Int32), so its boxed value
        /// must be an Int32. Boxed enum defaults such as TagsSortMode.ByOrderingPriority also unbox this
        /// way, because an enum boxed with an Int32 underlying type can be unboxed to Int32.
        /// </summary>
        private Int32 GetAppIntSettingValue(UInt16 settingkey, Boolean defaultIfNotFound)
        {
            if (defaultIfNotFound && !this.mAppSettingsProvider.Exists(settingkey))
            {
                return (Int32)this.GetDefaultSettingValue(settingkey);
            }
            return mAppSettingsProvider.GetIntValue(settingkey);
        }

        /// <summary>
        /// Same fallback as the int version; the (Int64) unbox requires the default to be boxed as
        /// a long.
        /// </summary>
        private Int64 GetAppLongSettingValue(UInt16 settingkey, Boolean defaultIfNotFound)
        {
            if (defaultIfNotFound && !this.mAppSettingsProvider.Exists(settingkey))
            {
                return (Int64)this.GetDefaultSettingValue(settingkey);
            }
            return mAppSettingsProvider.GetLongValue(settingkey);
        }

        /// <summary>
        /// When the fallback is off, the provider is read directly even if the key is absent; the
        /// window position getters rely on this.
        /// </summary>
        private Double GetAppDoubleSettingValue(UInt16 settingkey, Boolean defaultIfNotFound)
        {
            if (defaultIfNotFound && !this.mAppSettingsProvider.Exists(settingkey))
            {
                return (Double)this.GetDefaultSettingValue(settingkey);
            }
            return mAppSettingsProvider.GetDoubleValue(settingkey);

        }

        private Boolean GetAppBoolSettingValue(UInt16 settingkey, Boolean defaultIfNotFound)
        {
            if (defaultIfNotFound && !this.mAppSettingsProvider.Exists(settingkey))
            {
                // Every boolean default in GetDefaultSettingValue is a boxed bool, so this cast
                // succeeds for all of them.
                return (Boolean)this.GetDefaultSettingValue(settingkey);
            }
            return mAppSettingsProvider.GetBoolValue(settingkey);
        }

        private String GetAppStringSettingValue(UInt16 settingkey, Boolean defaultIfNotFound)
        {
            if (defaultIfNotFound && !this.mAppSettingsProvider.Exists(settingkey))
            {
                // A string default may be String.Empty but is not null for any of the string keys
                // listed.
                return (String)this.GetDefaultSettingValue(settingkey);
            }
            return mAppSettingsProvider.GetStringValue(settingkey);
        }

        private Boolean GetCachedSettingValue(UInt16 key, out String value)
        {
            // Returns false and leaves value null when the key has never been cached.
            return this.mSettingsCache.TryGetValue(key, out value);
        }

        private void CacheSettingValue(UInt16 key, String value)
        {
            // The indexer adds or overwrites, so a repeated key keeps only its latest value.
            this.mSettingsCache[key] = value;
        }

        private void CacheSettingExistence(UInt16 key, Boolean exists)
        {
            // Overwrites any earlier answer for the same key.
            this.mSettingsExistenceCache[key] = exists;
        }

        private void OnAppSettingChanged(Object sender, SettingChangedEventArgs e)
        {
            // The provider's event args carry the changed key in Value, and it is re-raised
            // unchanged.
            OnSettingChanged(e.Value);
        }

        private void OnSettingChanged(UInt16 key)
        {
            // Copying the delegate to a local first means an unsubscribe on another thread between
            // the null check and the call cannot leave the call with a null handler.
            SettingChangedEventHandler handler = SettingChanged;
            if (handler != null)
            {
                // Listeners receive this manager, not the provider, as the sender, together with a
                // new args object for the key.
                handler(this, new SettingChangedEventArgs(key));
            }
        }
        #endregion

        #endregion
    }
}
