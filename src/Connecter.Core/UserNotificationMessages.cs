/*
 * Supplies status, progress and informational texts for user notifications, as constants grouped
 * into nested static classes by feature, plus two pure helpers. Some constants end in an ellipsis
 * for in-progress states. A few carry {0} or {1} slots that callers fill with string.Format; only
 * the preview-studio compatibility message has a helper that fills its slots. Line breaks are
 * written as \n inside the literals, and \n\n leaves a blank line.
 */
using Connecter.IO;

namespace Connecter
{
    public static class UserNotificationMessages
    {
        /// <summary>
        /// This is a singular and plural pair with no selector method, so callers choose by how
        /// many files were copied.
        /// </summary>
        public const string FileCopiedToClipboard = "File copied to clipboard";
        public const string FilesCopiedToClipboard = "Files copied to clipboard";

        public const string RestartIsRequiredToApplyThisChange = "Connecter needs restart to apply this change";

        public const string SelectfolderAccessibleToAllUsersWherePreivewsWillBeStored = "Select a folder accessbile to all users where previews will be stored";


        public const string InstallUpdate = "Install update";
        public const string YouAreUsingTheLatestVersion = "You are using the latest version";
        public const string UpdateSuccessful = "Update has been successful";
        public const string UpdateIsAvailable = "Update is available";
        /// <summary>
        /// This differs from UpdateIsAvailable by saying when the update will be applied, so the
        /// two are not interchangeable.
        /// </summary>
        public const string UpdateIsAvailableAndWillBeInstalled = "Update is available and will be installed on next startup";
        public const string UpdateFailed = "Update has failed";
        public const string DownloadUpdateFailed = "Could not download update";
        public const string ExtractingDownloadedUpdateFailed = "Could not extract downloaded update";
        public const string CheckForUpdateFailed = "Could not check for update";

        public const string SelectOneOrMoreAssets = "Please select at least one assets";
        public const string SelectTwoOrMoreAssets = "Please select at least two assets";
        public const string CannotRenameMissingAssets = "Renaming missing items is not supported";

        public const string RestoreSuccessfulRestartRequired = "Restore successful\n\nYou need to restart Connecter";

        /// <summary>
        /// One {0} slot sits at the end, after the menu path, and callers fill it through
        /// string.Format. The two \n characters leave a blank line before the instructions.
        /// </summary>
        public const string ToolRunsOnBackgroundCheckProcessManagerFormat = "This tool will run on the backgrond.\n\nTo check it's status to go Tools -> Process Manager and check {0}";
        /// <summary>
        /// The name is interpolated into the sentence as given, for example "AppA" gives "Runs a
        /// dedicated AppA instance".
        /// </summary>
        public static string RunsDedicatedAppInstance(string name) => $"Runs a dedicated {name} instance";


        public const string Cancelling = "Canceling...";

        public const string Running = "Running...";

        public const string RemovingPreviews = "Removing previews...";

        public const string Starting = "Starting...";

        public const string Restarting = "Restarting...";

        public const string GatheringData = "Gathering data...";

        /// <summary>
        /// This is a format with one {0} slot for the count;
        /// string.Format(DiscoverMissingPreviewsFormat, 7) gives "Discovered 7 missing previews".
        /// </summary>
        public const string DiscoverMissingPreviewsFormat = "Discovered {0} missing previews";

        public const string DiscoveringMissingPreviews = "Discovering missing previews...";

        public const string RestoreMissingPreviewsFromExistingWorkspace = "Restores missing previews from existing workspace";

        public const string EnterFileName = "Please enter new file name:";

        public const string SelectImagesToAdd = "Select images to add";
        public const string SelectImageFilesToAddAsPreviews = "Select image files to add as asset’s previews";

        public const string SettingsUpdated = "Settings updated successfully";

        public const string CopyTo = "Copy to";
        public const string MoveTo = "Move to";
        public const string ExtractTo = "Extract to";

        public const string MaterialLibraryLowercase = "material library";

        public const string NoInstallationsFound = "No installations found";

        public const string PreviewNotAvailableForTheSelection = "Preview not available for the selection";
        public const string SelectOneOrMoreAssetsToPreview = "Select one or more assets to preview";
        public const string NothingToSeeHere = "Nothing to see here";

        public const string RebuildingMaterial = "Rebuilding material";

        public const string NoActiveProcessesToShow = "No active processes to show";

        public const string VerifyingContent = "Verifying content...";

        /// <summary>
        /// The \n puts the pointer to the queue on its own line, after the explanation.
        /// </summary>
        public const string ThereAreOngoingProcesses = "There is ongoing process(es) related to the current selection that must be finalized first.\nCheck \"Sync Queue\" for details.";
        public const string PreviewNotAvailable = "Preview not available";

        public const string ActivityNoAvailable = "No activity for the selected version";

        public const string SwitchAccountNotification = "When you switch accounts, the current user is logged out.";

        public const string DynamicSubsetUpdateSuccessful = "Successfully updated from the current state.";

        public const string DropFilesToAddPreviews = "Drop the files to add custom previews";

        public const string YouHaveUnsavedChanges = "You have unsaved changes";

        /// <summary>
        /// This class mixes plain constants with one raw two-slot format and the helper that fills
        /// it.
        /// </summary>
        public static class PreviewsWithStudios
        {
            public const string UpdatingStudio = "Updating studio";
            public const string AddingStudioSuccessful = "Adding studio successful";
            public const string UpdateStudioSuccessful = "Updating studio successful";
            public const string SelectLocalStudiosFolder = "Select Workspace Studios Folder";
            public const string GeneratePreviewsTasksAdded = "Generate preview tasks added to the batch processing queue.";
            public const string PreviewStudioDownloadedSuccessfully = "Preview studio successfully downloaded.";
            /// <summary>
            /// The \n\n pairs here and in the team variant below break the text into separate
            /// paragraphs in the notification.
            /// </summary>
            public const string YouNeedToSelectStudiosFolder = "Before starting, you must choose a folder where\n\nConnecter will store the preview studios' files.";
            public const string YouNeedToSelectStudiosFolderForTeamwork
                = "Before starting, you must choose a folder from which all Connecter instances\n\nwithin the team will access the preview studios' files.\n\nEnsure all team members using this feature can access that folder.";

            /// <summary>
            /// {0} takes the number of queued tasks and {1} the failed ones. The \n starts the
            /// failure count on its own line.
            /// </summary>
            public const string SomeStuiosAndAssetsAreNotCompatible = "{0} tasks are added to the batch process queue.\n{1} tasks failed - there is a software mismatch between the studio and assets";
            /// <summary>
            /// The matched count goes to {0} and the non-matched count to {1}. For example, (8, 2)
            /// gives "8 tasks are added to the batch process queue." and, on a new line, "2 tasks
            /// failed - there is a software mismatch between the studio and assets". The constant
            /// stays public, so callers formatting it directly must keep the same argument order.
            /// </summary>
            public static string GetSomeStuiosAndAssetsAreNotCompatible(int matchedAssetsWithSutiosCount, int nontMatchedAssetsCount)
                => string.Format(SomeStuiosAndAssetsAreNotCompatible, matchedAssetsWithSutiosCount, nontMatchedAssetsCount);
            public const string AddStudioFinished = "The preview studio file is now copied into the dedicated folder structure, and\n\nConnecter will use it from there when generating previews.Before using it,\n\nmake sure that any related external files are discoverable by all Connecter instances,\n\nby setting their locations and paths in the studio scene.";
        }

        public static class ConnecterPaths
        {
            public const string ConnecterPathAlreadyAdded = "THIS CONNECTER PATH IS ALREADY ADDED";
            /// <summary>
            /// The escaped quotes make the command name appear in double quotes, and the \n breaks
            /// split the text over three lines.
            /// </summary>
            public const string NoConnecterPathInClipboard = "NO CONNECTER PATH IS COPIED TO THE CLIPBOARD!\nUse the \"Copy Connecter Path\" command on a folder\nor selection of assets to add to the clipboard.";
        }

        public static class CustomProperties
        {
            public const string PropertyAdded = "Property successfully added.";
            public const string PropertyDeleted = "Property successfully deleted.";

            public const string FeatureIsOnlyForConnecterServer = "This feature is exclusively available for Connecter Server teams.";
        }

        public static class Feedback
        {
            /// <summary>
            /// The "15 min." figure is fixed text in the string; nothing in this class reads it
            /// from a value.
            /// </summary>
            public const string EditIntervalElapsed = "Some unsaved changes were discarded!\nYou have 15 min. to edit a comment or reply in Feedback.\nTo avoid losing data, save any changes before time runs out.";

            /// <summary>
            /// This ends with the same closing sentence as GetVersionWithConnecterServer and
            /// GetWorkflowsWithConnecterServer. Each repeats it as a separate literal, so editing
            /// one leaves the others unchanged.
            /// </summary>
            public const string GetFeedbackWithConnecterServer = "Use Feedback for collaborative commenting and visual markups on assets.\n\nGet with Connecter Server.";
            public const string SelectMarkupFirst = "Select a markup tool or use the middle mouse button\nfor all zoom (double-click or scroll) and\npan (click+drag) interactions.";

            public const string YouHaveInputInNewComment = "You have input in \"New Comment\" you'll lose if you leave this context now.\n\nClick Cancel if you want to fix this, or Leave Context and ignore it.";

            /// <summary>
            /// The quoted button names are literal text with no link to any control, so they change
            /// only by editing this string. The same holds for the quoted names in the other
            /// Feedback and Version Control texts.
            /// </summary>
            public const string DraftCommentsAvailableWarning = "You have Draft comments that will be lost if you close Connecter now!\n\nClick the \"Let me check\" button if you want to stay in Connecter and\n\nreview your drafts. Click \"Ignore and close\" to leave Connecter.";

            public const string ConnecterWillAddExternalContext = "This asset has no visual context. To use markups, you can\nadd a visual context from another asset.";

            /// <summary>
            /// This and the interactive-preview text below share their first line word for word and
            /// differ only after the \n.
            /// </summary>
            public const string ConnecterWillCreateVideoFrameContext = "To let you use the markups, Connecter will first create a new visual context\nfrom the current frame";

            public const string ConnecterWillCreateInteractivePreviewContext = "To let you use the markups, Connecter will first create a new visual context\nfrom the current state of the interactive preview.";

            public const string ThereAreOngoingPreviewTasks = "There are ongoing preview rendering tasks related to this asset selection.\n\nClick the \"I got it\" button to proceed or \"Open the Queue\" to review the\n\nPreviews Generation Queue and avoid duplicating tasks.";
        }

        public static class MEF
        {
            public const string RemovingExternalFiles = "Removing external files...";
        }

        public static class Plugins
        {
            public const string ExtractingPluginSuccessful = "Extracting plugin successful";
            public const string PluginUpdatesAreAvailable = "Plugin updates are available";

            /// <summary>
            /// The install and uninstall texts both end by stating that a restart is needed, so
            /// each is a single sentence-pair notification.
            /// </summary>
            public const string PluginInstalledSuccessfullyRestartRequired = "Plugin installed successfully. Restart is required";
            public const string PluginUninstalledRestartRequired = "Plugin uninstalled successfully. Restart is required";
        }

        public static class VersionControl
        {
            public const string VersionControlNotActivated = "Version Control is not activated for this workspace";

            public const string GetVersionWithConnecterServer = "Version Control system for empowered production and review workflows.\n\nGet with Connecter Server.";

            public const string VersionControlFolderWarningMessage = "This folder is contained in Connecter!\nUsing it may cause issues if this is a folder that is synchronized\nwith a storage like Google Drive, Dropbox, OneDrive or any other cloud storage";

            public const string RunningActionsAvailableWaring = "Ongoing Version Control processes will be aborted if you close Connecter now!\n\nClick the \"OK, I’ll wait\" button to stay in Connecter and let the processes finish.\n\nClick \"Ignore and close\" to leave Connecter.";
        }

        public static class Workflows
        {
            public const string GetWorkflowsWithConnecterServer = "Create and use custom workflows for your collaborative production tracking.\n\nGet with Connecter Server.";
        }

        public static class Workspaces
        {
            public const string ExportSuccessful = "Export successful";

            public const string ActivatingWorkspace = "Activating workspace...";
            public const string CreatingNewSharedWorkspace = "Creating new shared workspace...";
            public const string ChooseLocationForNewWorkspace = "Choose a location for the new workspace";
            public const string ConnectingToServerlessWorkspace = "Connecting to shared workspace...";
            public const string SelectFolderForSharedWorkspace = "Select folder to create new shared workspace in";
            public const string ExportingPersonalToSharedWorkspace = "Exporting your personal to shared workspace...";

            /// <summary>
            /// The \n\n breaks split the promotion into four paragraphs.
            /// </summary>
            public const string GetConnecterServer = "Get team members' management and collaborative workflows with\n\nFeedback and Version Control.Elevate your productivity with Custom Properties,\n\nWeb Catalog, Collections, Rating and more exclusive features.\n\nTry CONNECTER SERVER SaaS for FREE for three months.";

            /// <summary>
            /// Both this and the account-switch text say that a restart follows, with the \n
            /// putting that notice on its own line.
            /// </summary>
            public const string LogoutSuccessfulConnecterWillRestart = "Logout successful.\nConnecter will restart";

            public const string AccountSwitchedConnecterWillRestart = "You have switched the active account.\nConnecter will restart.";
        }
    }
}
