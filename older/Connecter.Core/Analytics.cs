/*
 * Wraps one shared analytics monitor behind static methods, so any code can report feature use,
 * numeric values and exceptions without holding a reference. Start creates the shared instance on
 * its first call and starts its monitor; Stop stops the monitor but keeps the instance. Every
 * Track method checks the shared instance first, so before the first Start they do nothing.
 * Features supplies the dotted names passed as feature identifiers, grouped by area through their
 * prefixes.
 */
namespace Connecter
{
    using System;
    using EQATEC.Analytics.Monitor;

    public class Analytics
    {
        #region Constants

        /// <summary>
        /// Identifiers take the form Area.Action or Area.State.Measure, and the part before the
        /// first dot groups them by area. State names such as the UI ones are sent with a number
        /// through TrackFeature(name, value) rather than counted as plain uses.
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
            /// Internal, so only code in this assembly can use these four; TrackInitialUIState is
            /// one such user.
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

        #endregion
        /// <summary>
        /// Assigned once in the private constructor and never replaced, so a Start after Stop
        /// restarts the same monitor.
        /// </summary>
        private readonly IAnalyticsMonitor mAnalyticsMonitor;
        /// <summary>
        /// Shared singleton, null until the first Start. Stop and every Track method test it, so
        /// they are harmless before that.
        /// </summary>
        private static Analytics mInstance;

        /// <summary>
        /// Private, so instances come only from Start. Creating the monitor does not start it.
        /// </summary>
        private Analytics()
        {
            mAnalyticsMonitor = AnalyticsMonitorFactory.CreateMonitor("ANALYTICS_PRODUCT_KEY_PLACEHOLDER");
        }

        public static void Start()
        {
            // Only the first call creates the instance. Later calls reuse it and call Start on its
            // existing monitor again.
            if (mInstance == null)
            {
                mInstance = new Analytics();
            }

            mInstance.mAnalyticsMonitor.Start();
        }

        public static void Stop()
        {
            // Stop before any Start does nothing. The instance is not cleared, so later Track
            // calls still reach the stopped monitor.
            if (mInstance != null)
            {
                mInstance.mAnalyticsMonitor.Stop();
            }
        }

        /// <summary>
        /// Convert.ToInt64 rounds each size to a whole number, with halves going to the even
        /// neighbour: 1023.5 becomes 1024, 1022.5 becomes 1022 and 799.4 becomes 799. NaN or a
        /// value outside the long range throws OverflowException, and no values after it are sent.
        /// </summary>
        public static void TrackInitialUIState(double windowWidth, double windowHeight,
            double folderPanelWidth, double webProductsPanelWidth)
        {
            TrackFeature(Features.UI_State_WindowWidth, Convert.ToInt64(windowWidth));
            TrackFeature(Features.UI_State_WindowHeight, Convert.ToInt64(windowHeight));
            TrackFeature(Features.UI_State_FoldersPanelWidth, Convert.ToInt64(folderPanelWidth));
            TrackFeature(Features.UI_State_WebProductsPanelWidth, Convert.ToInt64(webProductsPanelWidth));
        }

        /// <summary>
        /// Counts one use of the named feature. Nothing is recorded when analytics was never
        /// started.
        /// </summary>
        public static void TrackFeature(string name)
        {
            if (mInstance != null) mInstance.mAnalyticsMonitor.TrackFeature(name);
        }

        /// <summary>
        /// Sends a numeric value under the name instead of a plain usage count.
        /// </summary>
        public static void TrackFeature(string name, long value)
        {
            if (mInstance != null) mInstance.mAnalyticsMonitor.TrackFeatureValue(name, value);
        }

        /// <summary>
        /// A null or empty message takes the overload without a message, so the default empty
        /// string is never passed to the monitor as text.
        /// </summary>
        public static void TrackException(Exception ex, string message = "")
        {
            if (mInstance != null)
            {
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
    }
}
