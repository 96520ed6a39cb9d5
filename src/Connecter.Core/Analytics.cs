/*
 * Wraps one analytics monitor in a static facade that the rest of the app calls to record feature
 * usage, numeric values and exceptions. Start creates the shared instance on first use and then
 * starts its monitor. Every tracking method checks for that instance first, so any call made
 * before Start does nothing and raises no error. Stop halts the monitor but keeps the instance. A
 * later Start therefore restarts the same monitor rather than building a new one. Feature names
 * come from the nested Features class as dotted strings.
 */
using EQATEC.Analytics.Monitor;
using System;

namespace Connecter
{
    public class Analytics
    {
        /// <summary>
        /// The monitor factory receives this key once, when the single instance is built in the
        /// private constructor.
        /// </summary>
        private const string ProductKey = "YOUR_ANALYTICS_PRODUCT_KEY";

        private readonly IAnalyticsMonitor mAnalyticsMonitor;
        /// <summary>
        /// This stays null until the first Start. Stop never clears it, so once it is set it holds
        /// for the rest of the process.
        /// </summary>
        private static Analytics mInstance = null;

        /// <summary>
        /// The constructor is private, so Start is the only place an instance is built and the
        /// monitor is created at most once.
        /// </summary>
        private Analytics()
        {
            mAnalyticsMonitor = AnalyticsMonitorFactory.CreateMonitor(ProductKey);
        }

        /// <summary>
        /// Every call passes on the monitor's own Start, including repeat calls. Only the first
        /// call builds the instance.
        /// </summary>
        public static void Start()
        {
            if (mInstance == null)
            {
                mInstance = new Analytics();
            }

            mInstance.mAnalyticsMonitor.Start();
        }

        /// <summary>
        /// If Start has not run, this does nothing. The instance is kept, so later Track calls
        /// still reach the stopped monitor.
        /// </summary>
        public static void Stop()
        {
            if (mInstance != null)
            {
                mInstance.mAnalyticsMonitor.Stop();
            }
        }

        /// <summary>
        /// Track state of the UI during cxApp startup.
        /// </summary>
        public static void TrackInitialUIState(double windowWidth, double windowHeight, double folderPanelWidth, double webProductsPanelWidth)
        {
            // Convert.ToInt64 rounds a double to the nearest whole number, with halves going to
            // the even neighbour. For example, 1280.6 becomes 1281 and 2.5 becomes 2. NaN or a
            // value outside the long range throws OverflowException before anything is tracked.
            TrackFeature(Features.UI_State_WindowWidth, Convert.ToInt64(windowWidth));
            TrackFeature(Features.UI_State_WindowHeight, Convert.ToInt64(windowHeight));
            TrackFeature(Features.UI_State_FoldersPanelWidth, Convert.ToInt64(folderPanelWidth));
            TrackFeature(Features.UI_State_WebProductsPanelWidth, Convert.ToInt64(webProductsPanelWidth));
        }

        /// <summary>
        /// Track feature usage event by incrementing the counter for the given feature.
        /// </summary>
        public static void TrackFeature(string name)
        {
            // Skipping the call when Start has not run lets callers track features without first
            // checking whether analytics is active.
            if (mInstance != null)
            {
                mInstance.mAnalyticsMonitor.TrackFeature(name);
            }
        }

        /// <summary>
        /// Track feature usage event by storing the value.
        /// </summary>
        public static void TrackFeature(string name, long value)
        {
            // This goes to TrackFeatureValue, which records the given number. The other overload
            // records only that the feature was used.
            if (mInstance != null)
            {
                mInstance.mAnalyticsMonitor.TrackFeatureValue(name, value);
            }
        }

        public static void TrackException(Exception ex, string message = "")
        {
            if (mInstance != null)
            {
                // Both null and an empty string count as no message, so the overload without a
                // message is used for either.
                if (!string.IsNullOrEmpty(message))
                {
                    mInstance.mAnalyticsMonitor.TrackException(ex, message);
                }
                else
                {
                    mInstance.mAnalyticsMonitor.TrackException(ex);
                }
            }
        }

        /// <summary>
        /// Each field is a plain, non-readonly static string holding a dotted key of the form
        /// Area.Name, or Area.State.Name for recorded values. The key text is what the monitor
        /// receives, and it does not always match the field name:
        /// ExternalFiles_StartSetNewPathAction sends "ExternalFiles.SetNewPath".
        /// </summary>
        public static class Features
        {
            public static string General_SwithFoldersCategories = "General.SwithFoldersCategories";
            public static string General_QuickFilter = "General.QuickFilter";
            public static string General_SearchFiles = "General.SearchFiles";
            public static string General_SearchFilesInSelectedFolder = "General.SearchFilesInSelectedFolder";
            public static string General_SearchFilesInTags = "General.SearchFilesInTags";
            public static string General_SearchFolders = "General.SearchFolders";
            public static string General_SearchWebProducts = "General.SearchWebProducts";
            public static string General_BackwardForwardNavigation = "General.BackwardForwardNavigation";

            public static string Workspace_Move = "Workspace.Move";
            public static string Workspace_ActivateExisting = "Workspace.ActivateExisting";
            public static string Workspace_CreateNewPersonal = "Workspace.CreateNewPersonal";
            public static string Workspace_CreateNewTeamwork = "Workspace.CreateNewTeamwork";
            public static string Workspace_TeamworkManage = "Workspace.TeamworkManage";

            public static string Folders_State_NumberOfFolders = "Folders.State.NumberOfFolders";
            public static string Folders_State_NumberOfIgnoredFolderNames = "Folders.State.NumberOfIgnoredFolderNames";
            public static string Folders_AddWithButton = "Folders.AddWithButton";
            public static string Folders_AddWithDragDrop = "Folders.AddWithDragDrop";
            public static string Folders_Remove = "Folders.Remove";
            public static string Folders_Hide = "Folders.Hide";
            public static string Folders_Star = "Folders.Star";
            public static string Folders_StarredFolders = "Folders.StarredFolders";
            public static string Folders_ShowFiles = "Folders.ShowFiles";
            public static string Folders_ShowFilesInSubfolders = "Folders.ShowFilesInSubfolders";
            public static string Folders_LocateFolder = "Folders.LocateFolder";

            public static string Categories_State_NumberOfRootCategories = "Categories.State.NumberOfRootCategories";
            public static string Categories_State_NumberOfAllCategories = "Categories.State.NumberOfAllCategories";

            public static string Files_StarredFiles = "Files.StarredFiles";
            public static string Files_ShowLightbox = "Files.ShowLightbox";
            public static string Files_ShowModelsVisualizer = "Files.ShowModelsVisualizer";
            public static string Files_AddImagePreviewsWithDragDrop = "Files.AddImagePreviewsWithDragDrop";
            public static string Files_AddImagePreviewsFromLightbox = "Files.AddImagePreviewsFromLightbox";
            public static string Files_AddImagePreviewsFromContextMenu = "Files.AddImagePreviewsFromContextMenu";
            public static string Files_AutoAssignPreviews = "Files.AutoAssignPreviews";
            public static string Files_OpenManageExternalFilesWindow = "Files.OpenManageExternalFilesWindow";

            public static string ExternalFiles_QuickFilter = "ExternalFiles.QuickFilter";
            public static string ExternalFiles_ApplyToAllInstances = "ExternalFiles.ApplyToAllInstances";
            public static string ExternalFiles_SelectAll = "ExternalFiles.SelectAll";
            public static string ExternalFiles_ShowOnlyMissing = "ExternalFiles.ShowOnlyMissing";
            public static string ExternalFiles_StartRemoveAction = "ExternalFiles.StartRemoveAction";
            public static string ExternalFiles_StartCopyAction = "ExternalFiles.StartCopyAction";
            public static string ExternalFiles_StartSearchAction = "ExternalFiles.StartSearchAction";
            public static string ExternalFiles_StartEditAction = "ExternalFiles.StartEditAction";
            public static string ExternalFiles_StartRenameAction = "ExternalFiles.StartRenameAction";
            public static string ExternalFiles_FileRenamed = "ExternalFiles.FileRenamed";
            public static string ExternalFiles_OpenSelectFileToReplace = "ExternalFiles.OpenSelectFileToReplace";
            public static string ExternalFiles_StartReplaceAction = "ExternalFiles.StartReplaceAction";
            public static string ExternalFiles_OpenSelectFolderForNewPath = "ExternalFiles.OpenSelectFolderForNewPath";
            public static string ExternalFiles_StartSetNewPathAction = "ExternalFiles.SetNewPath";
            public static string ExternalFiles_StripPath = "ExternalFiles.StripPath";
            public static string ExternalFiles_SetPath = "ExternalFiles.SetPath";

            public static string WebProducts_StarredProducts = "WebProducts.StarredProducts";
            public static string WebProducts_ShowLightbox = "WebProducts.ShowLightbox";
            public static string WebProducts_ShowDetailsWindow = "WebProducts.ShowDetailsWindow";
            public static string WebProducts_ManualMatch = "WebProducts.ManualMatch";

            /// <summary>
            /// These four are internal, so code outside this assembly can record them only through
            /// TrackInitialUIState. The other UI keys are public.
            /// </summary>
            internal static string UI_State_WindowWidth = "UI.State.WindowWidth";
            internal static string UI_State_WindowHeight = "UI.State.WindowHeight";
            internal static string UI_State_FoldersPanelWidth = "UI.State.FoldersPanelWidth";
            internal static string UI_State_WebProductsPanelWidth = "UI.State.WebProductsPanelWidth";
            public static string UI_State_ItemThumbWidth = "UI.State.ItemThumbWidth";
            public static string UI_FilterDropDownOpen = "UI.FilterDropDownOpen";
            public static string UI_ArrangeDropDownOpen = "UI.ArrangeDropDownOpen";

            public static string Settings_AddExtension = "Settings.AddExtension";
            public static string Settings_RemoveExtension = "Settings.RemoveExtension";
        }
    }
}
