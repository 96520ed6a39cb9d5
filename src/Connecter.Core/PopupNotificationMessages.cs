/*
 * Supplies the texts for short pop-up notifications, grouped into nested static classes by feature
 * area, so callers reference them as PopupNotificationMessages.Area.Member. Most members are
 * constants. The methods are pure helpers that hold no state and need no call order. Each builds
 * its message in one of three ways: it picks a singular or plural constant from a count, it adds a
 * quoted instance name only when that name differs from the app name, or it fills placeholders
 * with string.Format. Several constants still carry raw {0} placeholders that no helper fills, so
 * callers must format those themselves.
 */
using System;
using System.Linq;

namespace Connecter
{
    /// <summary>
    /// Top-level constants cover general file, preview, undo/redo, selection and navigation
    /// results. Feature-specific texts live in the nested classes below, so the same short member
    /// name (for example NoActiveProject) can exist in more than one class without clashing.
    /// </summary>
    public static class PopupNotificationMessages
    {
        public const string FilesMovesSuccessfuly = "FILES MOVED SUCCESSFULLY";
        public const string FilesCopiedSuccessfuly = "FILES COPIED SUCCESSFULLY";
        public const string PreviewsRemoved = "PREVIEWS REMOVED";
        public const string AddingPreviewsFailed = "ADDING PREVIEWS FAILED";
        public const string PreviewSuccessfullyAdded = "PREVIEW SUCCESSFULLY ADDED";
        public const string PreviewsAreBeingRemoved = "PREVIEWS ARE BEING REMOVED NOW";
        public const string UpdatingShowFilesInSubtagsFailed = "Updating Show files in subtags failed";
        public const string UpdatingShowFilesInSubtagsOnSomeTagsFailed = "Updating Show files in subtags on some tags failed";

        public const string UndoSuccessful = "UNDO SUCCESSFUL";
        public const string RedoSuccessful = "REDO SUCCESSFUL";

        public const string ErrorWhileUndointAction = "Error while undoing action";
        public const string ErrorWhileRedoingAction = "Error while redoing action";

        public const string InvalidSelection = "Invalid selection!";

        public const string ThisFolderPathIsNotContained = "THIS FOLDER PATH IS NOT CONTAINED IN CONNECTER";
        public const string SelectValidFolderAndTryAgain = "SELECT A VALID FOLDER PATH AND TRY AGAIN";

        /// <summary>
        /// Both format constants hold one {0} slot and nothing here fills it. Callers must pass
        /// them through string.Format with the folder text; shown unformatted, the literal braces
        /// would appear in the pop-up.
        /// </summary>
        public const string NavigatingToFolderFormat = "NAVIGATING TO FOLDER {0}";
        public const string FolderAlreadySelectedFormat = "FOLDER {0} IS ALREADY SELECTED";


        /// <summary>
        /// The format strings are private, so packaged texts are reachable only through the three
        /// helpers, while the plain labels stay public constants used directly.
        /// </summary>
        public static class CustomIconsInstaller
        {
            private const string InstallingPackageFormat = "Installing package {0}";
            private const string PackageInstalledSuccessfullyFormat = "Icons Package {0} installed successfully";
            private const string IconsPackageUninstalledSuccessfullyFormat = "Icons Package {0} uninstalled successfully";

            public const string InstallPackage = "Install Package";
            public const string UninstallPackage = "Uninstall Package";
            public const string SelectPackageToUninstall = "SELECT PACKAGE TO UNINSTALL";
            public const string DownloadingIconPackages = "Downlaoding icon packages...";
            public const string SelectPackage = "SELECT PACKAGE";

            /// <summary>
            /// string.Format puts packageName into the {0} slot; for example "Wood" gives
            /// "Installing package Wood". The two helpers below follow the same pattern with their
            /// own private formats.
            /// </summary>
            public static string InstallingPackage(string packageName) => string.Format(InstallingPackageFormat, packageName);
            public static string PackageInstalledSuccessfully(string packageName) => string.Format(PackageInstalledSuccessfullyFormat, packageName);
            public static string PackageUninstalledSuccessfully(string packageName) => string.Format(IconsPackageUninstalledSuccessfullyFormat, packageName);
        }


        public static class Integrations
        {
            public const string PluginsUpToDate = "All integrations are up-to-date";
            public const string PluginPackageIsCorrupted = "This plugin package is corrupted";

            public const string ErrorWhileInstallingPlugin = "ERROR WHILE INSTALLING PLUGIN";
            public const string ErrorWhileReinstallingPlugin = "ERROR WHILE REINSTALLING PLUGIN";

            /// <summary>
            /// Unlike its neighbours, this is a raw format with a {0} slot and no helper, so
            /// callers fill it themselves.
            /// </summary>
            public const string ErrorWhileSendingMessageFormat = "Error while sending message {0}";

            /// <summary>
            /// The count is inserted as it is and the wording is fixed plural whatever its value;
            /// for example 3 gives "3 integration updates are available".
            /// </summary>
            public static string PluginUpdatesAvailable(int count) => $"{count} integration updates are available";
            /// <summary>
            /// Interpolation renders the VersionInfo through its ToString, so the version text
            /// shown depends on that type's implementation. The same holds for the next helper.
            /// </summary>
            public static string PluginUpdateAvailable(string pluginName, VersionInfo version) => $"{pluginName} {version} is available";
            public static string PluginInstalledSuccessfully(string pluginName, VersionInfo version) => $"{pluginName} {version} installed successfully";
            /// <summary>
            /// The four dedicated-instance helpers share one rule: when the instance name equals
            /// the app name, the instance name is left out; otherwise it follows the app name in
            /// double quotes. The static string.Equals compares ordinally and case-sensitively, so
            /// ("AppA", "AppA") takes the short branch, while ("AppA", "appa") or ("AppA", "Night")
            /// gives Starting AppA "Night" dedicated instance. This may take some moments. Two null
            /// names also compare equal and take the short branch.
            /// </summary>
            public static string StartingDedicatedInstance(string appName, string instanceName)
            {
                if (string.Equals(appName, instanceName))
                    return $"Starting {appName} dedicated instance. This may take some moments.";

                return $"Starting {appName} \"{instanceName}\" dedicated instance. This may take some moments.";
            }

            public static string AppExecutableNotFound(string appName) => $"{appName} executable not found";
            public static string AppNotInstalled(string appName) => $"{appName} is not installed";

            /// <summary>
            /// This uses the same equality rule as StartingDedicatedInstance: matching names drop
            /// the quoted instance name, and any difference, including case, keeps it.
            /// </summary>
            public static string DedicatedInstanceIsRunning(string appName, string instanceName)
            {
                if (string.Equals(appName, instanceName))
                    return $"{appName} dedicated instance is running.";

                return $"{appName} \"{instanceName}\" dedicated instance is running.";
            }

            /// <summary>
            /// This uses the same branch rule as the helpers above, so the closed message shows the
            /// instance name only when it differs from the app name.
            /// </summary>
            public static string DedicatedInstanceClosed(string appName, string instanceName)
            {
                if (string.Equals(appName, instanceName))
                    return $"{appName} dedicated instacne successfully closed";

                return $"{appName} \"{instanceName}\" dedicated instacne successfully closed";
            }

            /// <summary>
            /// This uses the same branch rule again. The error text is the same in both branches
            /// apart from the quoted instance name.
            /// </summary>
            public static string DedicatedInstanceStoppedBecauseOfError(string appName, string instanceName)
            {
                if (string.Equals(appName, instanceName))
                    return $"{appName} dedicated instance encountered and error and has stopped";

                return $"{appName} \"{instanceName}\" dedicated instance encountered and error and has stopped";
            }

            /// <summary>
            /// The application name is inserted twice, once in the sentence and once at the end of
            /// the menu path the message points to.
            /// </summary>
            public static string GetToSetupDedicatedInstanceMessageText(string applicationName)
                => $"To setup {applicationName} dedicated instance go to Integrations >  Dedicated {applicationName}";

            public static string ApplicationNotAvailable(string name) => $"{name} is not available";

            public static string NewIntegrationsAvailable(string pluginName) => $"{pluginName} new versions are available";
        }

        /// <summary>
        /// This class mixes public constants with private format strings. The formats are static
        /// readonly fields that are read only through the helper methods below.
        /// </summary>
        public static class Revit
        {
            public const string RevitNotAvailable = "Revit is not available";
            public const string AddInInstallFailed = "Revit Plugin installation failed";
            public const string AddInInstalledSuccessfully = "Revit Plugin installed successfully";

            public const string NoPluginInstallationFound = "No Revit plugin installations found";

            public const string NoActiveProject = "There are no active projects";

            public const string UpdatingPluginFailed = "Updating Plugin failed";

            public const string ChangingPreviewOfAllAssetsFailed = "Changing previews of all assets failed";
            public const string ChangingPrevoewOfSomeAssetsFailed = "Changing previews of some assets failed";

            /// <summary>
            /// {0} takes the noun chosen by a helper and {1} the project name. The helpers
            /// therefore pass their arguments in the reverse of their parameter order.
            /// </summary>
            private static readonly string LoadingFamilyIntoProjectFormat = "Loading {0} into project \"{1}\"";
            /// <summary>
            /// The plural is chosen only when familiesCount exceeds 1, so 0 and negative counts
            /// fall to the singular. Example: ("Tower", 3) gives Loading Families into project
            /// "Tower", and ("Tower", 1) gives Loading Family into project "Tower".
            /// </summary>
            public static string LoadingFamilyIntoProject(string projectName, int familiesCount)
                => string.Format(LoadingFamilyIntoProjectFormat, familiesCount > 1 ? "Families" : "Family", projectName);


            private static readonly string FamilyLoadedIntoProjectFormat = "{0} loaded successfully in \"{1}\"";
            public static string FamilyLoadedIntoProject(string projectName, int familiesCount)
                => string.Format(FamilyLoadedIntoProjectFormat, familiesCount > 1 ? "Families" : "Family", projectName);


            /// <summary>
            /// This reuses the family format with a different noun, so ("Tower", 2) gives Loading
            /// Family types into project "Tower". Editing LoadingFamilyIntoProjectFormat changes
            /// both the family and family-type messages.
            /// </summary>
            public static string LoadingFamilyTypeIntoProject(string projectName, int familiesCount)
                => string.Format(LoadingFamilyIntoProjectFormat, familiesCount > 1 ? "Family types" : "Family type", projectName);


            /// <summary>
            /// This shares FamilyLoadedIntoProjectFormat with FamilyLoadedIntoProject and uses the
            /// same &gt; 1 test; for example ("Tower", 1) gives Family type loaded successfully in
            /// "Tower".
            /// </summary>
            public static string FamilyTypeLoadedIntoProject(string projectName, int familiesCount)
                => string.Format(FamilyLoadedIntoProjectFormat, familiesCount > 1 ? "Family types" : "Family type", projectName);


            public static string RevitPluginUpdatedTo(VersionInfo version) => $"Revit Plugin updated to ver {version}";

            /// <summary>
            /// The file name is rendered by interpolation through IO.FileName's ToString.
            /// </summary>
            public static string ChangingPreviewFailed(IO.FileName fileName) => $"Changing {fileName} preview failed";
        }

        /// <summary>
        /// The count helpers in this class test count == 1, unlike the Revit helpers, which test
        /// &gt; 1. Here a count of 0 selects the plural text.
        /// </summary>
        public static class UnrealEngine
        {
            private const string AddingSingleAssetFailed = "Adding asset failed";
            private const string AddingMultipleAssetFailed = "Adding assets failed";

            /// <summary>
            /// Example: 1 gives "Adding asset failed", while 0 or 5 give "Adding assets failed".
            /// </summary>
            public static string AddingAssetsFailed(int count) => count == 1 ? AddingSingleAssetFailed : AddingMultipleAssetFailed;


            private const string SingleAssetAddedToSomeProject = "Asset added to some projects";
            private const string MultipeAssetAddedToSomeProject = "Assets added to some projects";

            /// <summary>
            /// This follows the same exactly-one rule: 1 returns the singular constant and every
            /// other value returns the plural one.
            /// </summary>
            public static string AssetAddedToSomeProjects(int count) => count == 1
                ? SingleAssetAddedToSomeProject
                : MultipeAssetAddedToSomeProject;


            private const string SingleAssetAddedSuccessfully = "Asset added successfully";
            private const string MultipeAssetsAddedSuccessfully = "Assets added successfully";

            public static string AssetsAddedSuccessfully(int count) => count == 1
                ? SingleAssetAddedSuccessfully
                : MultipeAssetsAddedSuccessfully;


            public const string LocatingAssetFailed = "Locating asset failed";

            public const string AssetLocatedSuccessfully = "Asset located successfully";

            public const string LocatingAssetInSomeEditorsFailed = "Locating asset in some editors failed";

            public const string NoActiveProjectThatContainAsset = "There are not active projects that contain this asset";

            public const string GettingActiveProjectsFailed = "Retrieving active project failed";

            public const string AssetNotFromProject = "The asset is not from the current project";

            public const string NoActiveProject = "There are no active projects";

            /// <summary>
            /// The embedded \n splits the guidance onto two lines, with the menu path starting the
            /// second.
            /// </summary>
            public const string EnablePluginAfterInstallText = "Restart Unreal Editor if it's running and go to\nEdit -> Plugins and enable the 'Connecter Integration' plugin";
        }

        public static class Tags
        {
            public const string TagDeleted = "TAG DELETED";
            public const string TagReplaced = "TAGS REPLACED";
            public const string AssetTagged = "ASSET TAGGED";
            public const string AssetsTagged = "ASSETS TAGGED";
            public const string AssetUntagged = "ASSET UNTAGGED";
            public const string AssetsUntagged = "ASSETS UNTAGGED";

            /// <summary>
            /// The singular is returned only for exactly 1; zero and larger counts return the
            /// plural constant. The four constants stay public, so callers can also bypass these
            /// helpers.
            /// </summary>
            public static string GetAssetsTagged(int assetsCount) => assetsCount == 1 ? AssetTagged : AssetsTagged;
            public static string GetAssetsUntagged(int assetsCount) => assetsCount == 1 ? AssetUntagged : AssetsUntagged;
        }

        public static class ConnecterPath
        {
            public const string ConnecterPathCopiedToClipboard = "CONNECTER PATH COPIED TO CLIPBOARD!";
            public const string ConnecterPathIsNotValid = "CONNECTER PATH IS NOT VALID";

            public const string ConnecterFolderPathCopiedToClipboard = "CONNECTER FOLDER PATH COPIED TO CLIPBOARD!";

            public const string ConnectedrPathNotSupportedForStacks = "CONNECTER PATH IS NOT SUPPORTED FOR STACKS";
            public const string DelectAllStacksAndTryAgain = "Deselect all stacks and try again";

            public const string UseKeyCombinationToActivateIt = "Use CTRL+SHIFT+V to activate it.";
        }

        public static class Materials
        {
            public const string MoveFailed = "Move failed";
            public const string CopyFailed = "Copy failed";

            public const string MoveMaterialSuccessful = "Successfully moved material";
            public const string CopyMaterialSuccessful = "Successfully copied material";
            public const string RenameMaterialSuccessful = "Successfully renamed material";

            public const string SuccessfullyDeletedSingleMaterial = "Successfully deleted material";
            public const string SuccessfullyDeletedMultipleMaterials = "Successfully deleted materials";
        }

        public static class Max
        {
            public const string InstallingMaxPlugin = "INSTALLING MAX PLUGIN...";
            public const string MaxPluginInstalledSuccessfully = "MAX PLUGIN INSTALLED SUCCESSFULLY";
            public const string ErrorWhileInstallingMaxPlugin = "ERROR WHILE INSTALLING MAX PLUGIN";
        }

        public static class PBRMaterials
        {
            public const string InvalidTexture = "Invalid texture";
            public const string NoPBRTexturesFound = "No PBR textures found!";
            public const string TryAddingImagesOneByOne = "Try adding images one by one in the respective texture channels";

            public const string SomeImagesHaveBeenIgnored = "Some images have been ignored!";

            public const string ErrorWhileLoadingPBRMaterial = "Error while loading PBR Material";

            public const string FileHasMissingMaps = "This file has missing maps";

            public const string NoMaterialFound = "No materials found";

            public const string CannotDetermineWorkflowTypeForMaterial = "Cannot determine workflow tye for this material";

            public const string UnknownErrorWhileLoadingMaterial = "Unknown error occurred while loading material";
        }

        /// <summary>
        /// Every constant in this class holds a {0} slot and none has a helper, so each must go
        /// through string.Format with one argument. For example, string.Format(InstallingPlugin,
        /// "Viewer") gives "Installing Viewer plugin...".
        /// </summary>
        public static class PluginInstall
        {
            public const string InstallingPlugin = "Installing {0} plugin...";
            public const string PluginInstalledSuccessful = "{0} plugin installed successfully";
            public const string InstallingPluginFailed = "Installing {0} plugin failed";
            public const string InstallingPluginFailedInSomeFolder = "Installing {0} plugin in some folders failed";

            public const string UpdatingPlugin = "Updating {0} plugin...";
            public const string PluginUpdateSuccessful = "{0} plugin updated successfully";
            public const string PluginUpdteFailed = "Updating {0} plugin failed";
            public const string PluginUpdateInSomeFolderFailed = "Updating {0} plugin in some folders failed";

            public const string UninstallingPlugin = "Uninstalling {0} plugin...";
            public const string PluginUninstallSuccessful = "{0} plugin uninstalled successfully";
            public const string UninstallingPluginFailed = "Uninstalling {0} plugin failed";
            public const string SomeFilesCannotBeDeletedAppMaybeRunning = "Some files cannot be deleted. If {0} is running stop it and try again";
            public const string UninstallingPluginFromSomeFoldersFailed = "Uninstalling {0} plugin from some folders failed";

            /// <summary>
            /// The \n\n leaves a blank line between the finding and the yes/no question.
            /// </summary>
            public const string MultipleInstallationFound = "Multiple {0} installations found\n\nDo you want to install the plugin to all?";

            public const string YouNeedToReloadPluginsText = "You need to reload the plugins or restart {0}";
        }

        public static class Rhino
        {
            public const string ErrorWhileInstallingRhinoPlugin = "Error while installing Rhino plugin";
        }
    }
}
