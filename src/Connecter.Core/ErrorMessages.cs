/*
 * Supplies the user-facing message text for errors and notices, grouped into regions and nested
 * classes by feature area. Most entries are compile-time string constants that callers read
 * directly. The rest are static readonly strings, or small static methods that splice a path,
 * name, count or limit into a template through string.Format or concatenation. Templates kept
 * private are reached only through their matching method, while a few public templates with "{0}"
 * are left for callers to fill. Nothing here holds mutable state, so members can be read or called
 * in any order.
 */
using System;
using System.Collections.Generic;
using Connecter.IO;

namespace Connecter
{
    public static class ErrorMessages
    {
        /// <summary>
        /// Shared second line for failure messages. It begins with a line break, so appending it to
        /// a first sentence shows the text on two lines: "Could not delete folders." plus this
        /// gives "Could not delete folders.\nSomething went very wrong ...". Both operands are
        /// constants, so the concatenation is itself a constant expression, which lets the results
        /// below still be declared const.
        /// </summary>
        private const string SomethingWentWrongOnNewLineText = "\nSomething went very wrong ...";

        #region General
        /// <summary>
        /// The General region opened above stays open until after the first Version Control region
        /// further down, and the regions in between are nested in it. Regions only fold the editor
        /// view and do not affect names or access, so every constant here is still read as
        /// ErrorMessages.Name.
        /// </summary>
        public const string UnexpectedError = "Unexpected error occured";
        public const string InstallationFailed = "Installation failed";
        public const string ErrorWhileRunningTool = "Error while running tool";
        public const string FolderIsMissing = "Folder is missing";
        public const string SomethingWentWrong = "Sorry... something went wrong";
        public const string PasteNotAllowed = "Select folder so you can execute paste";
        public const string InsufficientPermissions = "You don't have permissions to perform this action";

        #region Copy assets

        public const string CopyAllFilesFailed = "Copying files failed";
        /// <summary>
        /// Public template with one "{0}" slot for the number of files and no wrapping method, so
        /// the caller must format it. For example, string.Format(CopySomeFilesFailedFormat, 3)
        /// gives "Copying 3 files failed". Shown unformatted, the braces appear literally.
        /// </summary>
        public const string CopySomeFilesFailedFormat = "Copying {0} files failed";

        #endregion

        #region Assets

        /// <summary>
        /// These two spell out the same second line as the shared private suffix instead of
        /// appending it. The text is identical, but editing the suffix does not change them, so
        /// they must be updated by hand.
        /// </summary>
        public const string TaggingItemsFailed = "Could not tag items.\nSomething went very wrong ...";
        public const string UntaggingItemsFailed = "Could not untag items.\nSomething went very wrong ...";

        #endregion

        #region Folders

        public const string FolderNotSupported = "This folder is not supported";

        public const string DropNotAllowed = "Drop is not allowed";

        /// <summary>
        /// Built from the shared suffix, so each message reads as its first sentence followed by
        /// the common second line.
        /// </summary>
        public const string DeletingRepositoriesFromFSFailed = "Could not delete folders." + SomethingWentWrongOnNewLineText;
        public const string DeletingSomeRepositoriesFromFSFailed = "Could not delete some folders." + SomethingWentWrongOnNewLineText;

        public const string CannotMoveRootRepositories = "Cannot move root repositories";
        public const string MoveRepositoryFailed = "Could not move folder.\nSomething went very wrong ...";
        public const string CopyRepositoryFailed = "Could not copy folder.\nSomething went very wrong ...";
        public const string DestinationRepositoryIsSubfolderOfSourceRepository = "The destination folder is a subfolder of the source folder";

        public const string FolderWithTheSameNameAlreadyExists = "A folder with the same name already exists in this location";
        public const string FolderWithSameNameAndCataloguedFilesExists = "A folder with the same name with catalogued files already exists in this location";
        public const string ErrorChileChangingColorOfFolder = "Cloud not change color of folder\nSomething whent very wrong...";

        #endregion

        #region Tags on assets

        public const string CopyAssetTagsFailed = "Sorry... adding tags failed";
        public const string CopySomeAssetTagsFailed = "Sorry... adding tags to some assets failed";

        public const string ReplacingAssetTagsFailed = "Sorry... replacing tags failed";
        public const string ReplacingSomeAssetTagsFailed = "Sorry... replacing tags of some assets failed";

        #endregion

        #region Dedicated 3ds Max

        /// <summary>
        /// Fixed-text versions of the dedicated-instance prompt. DedicatedInstanceUnavailable
        /// further down produces the same shape for any application name passed in.
        /// </summary>
        public const string MaxUnavailable = "To setup 3ds Max dedicated instance go to Integrations > Dedicated 3ds Max";
        public const string RevitUnavailable = "To setup Revit dedicated instance go to Integrations > Dedicated Revit";
        public const string ExecutableNotFound = "Executable not found";

        #endregion

        #region Asset Metadata

        public const string ReadingFileMetadataFailed = "Reading metadata failed";
        public const string FileMetadataUnavailable = "This asset doesn't have metadata";

        #endregion

        #region File content and Preview studio file content

        public const string FileContentNotUnavailableOnDisk = "The content of the asset is not available on disk";
        public const string MultipleFilesContentNotUnavailableOnDisk = "The content of the assets is not available on disk";
        public const string SomeFilesContentNotUnavailableOnDisk = "The content of some assets is not available on disk";
        public const string FileContentMissingOrNotAccessible = "Asset content is missing or not accessible!";
        public const string ErrorWhileReadingFileContent = "Error while reading asset content!";

        public const string ErrorWhileReadingStudioContent = "Error while reading preview studio content!";
        public const string StudioContentMissingOrNotAccessible = "Preview studio content is missing or not accessible!";

        #endregion

        #region Preview

        public const string PreviewIsMissing = "Preview is missing";
        public const string PreviewIsNotAvailable = "Preview is not available";
        public const string PreviewSizeIsNotAvailable = "Preview size is not available";
        public const string PreviewContentNotUnavailableOnDisk = "The content of the preview is not available on disk";

        #endregion

        #region Plugin Updates

        public const string CheckingForPluginUpdatesFailed = "Sorry... checking for plugin updates failed";
        public const string InvalidPackage = "Package is not valid";

        #endregion

        #region External files

        public const string NoExternalFilesFound = "No external files found";

        public const string LoadingExternalFilesFailed = "Loading external files failed";
        public const string LoadingSomeExternalFilesFailed = "Loading external files from some assets failed";

        #endregion

        #region External files manager

        public const string NoExternalFiliesFoundToManage = "No files found to manage";
        public const string ErrorWhileTryingToManageExternalFiles = "Error while trying to manage external files";
        /// <summary>
        /// The embedded line break puts the parenthesised version note on its own line.
        /// </summary>
        public const string SelectSupportedFile = "Please select a MAX or MAT asset with external files to manage\n(Works for MAX 2010 and newer)";

        #endregion

        #region Folders

        public const string RemovingFolderFailed = "Could not remove that folder." + SomethingWentWrongOnNewLineText;
        public const string RemovingAllFoldersFailed = "Could not remove these folders." + SomethingWentWrongOnNewLineText;
        public const string RemovingSomeFoldersFailed = "Could not remove some folders." + SomethingWentWrongOnNewLineText;

        public const string FolderAlreadyAdded = "Folder is already added";

        public const string RelocatingFolderFailed = "Could not locate folder.\nSomething went very wrong ...";

        public const string AddingRepositoryFailed = "Could not add new folder." + SomethingWentWrongOnNewLineText;

        public const string RenameFolderFailed = "Cloud not rename folder\nSomething went very wrong..."; // <Cloud> and not <Could> is intentional

        #endregion

        #region App start

        public const string ErrorWhileStartingConnecterContactOurSupport = "Sorry... an error occured while starting Connecter\n\nContact support for more informaction";

        #endregion

        #region Files

        public const string RenamingMaterialFailed = "Renaming material failed";
        public const string RenameFileFailed = "Could not rename file." + SomethingWentWrongOnNewLineText;
        public const string DeleteFailed = "Delete failed";

        public const string YouMustTypeFileName = "You must type a file name";
        public const string ErrorWhileChangingPreview = "Error while changing preview";

        /// <summary>
        /// CannotRemoveSingleFile and CannotRemoveMultipleMissingFiles below carry the same text as
        /// this pair but are separate constants, so changing one pair does not carry over to the
        /// other.
        /// </summary>
        public const string CouldNotRemoveSingleFile = "Could not remove this file :/";
        public const string CouldNotRemoveMultipleFiles = "Could not remove files :/";

        public const string CannotRemoveSingleFile = "Could not remove this file :/";
        public const string CannotRemoveMultipleMissingFiles = "Could not remove files :/";
        public const string DeleteFileFailed = "Could not delete file." + SomethingWentWrongOnNewLineText;
        public const string MoveFileFailed = "Could not move file to Recycle bin." + SomethingWentWrongOnNewLineText;

        #endregion

        #region Settings

        public const string SavingSettingsFailed = "Settings could not be saved";
        /// <summary>
        /// Holds no leading space or punctuation, so code that joins it to another message has to
        /// supply its own separator.
        /// </summary>
        public const string WithUnknownErrorSuffix = "with Unknown error";
        #endregion

        #region Previews

        /// <summary>
        /// A Previews region appears more than once in this class. Regions don't scope anything, so
        /// a constant's position among them has no effect on how it is referenced.
        /// </summary>
        public const string StoringPreviewsInConnectersDatabaseNotSupported = "Storing previews in Connecter's database is not supported";

        public const string AssetIsMissing = "Asset is missing";

        public const string MultipleFilesNotSupportedForPreview = "These files are not supported for previews";
        public const string SingleFileNotSupportedForPreview = "This file is not supported for preview";
        public const string SomeFilesNotSupportedForPreview = "Some files are not supported for previews";

        public const string TaskCancelled = "The task was cancelled";

        #endregion

        #region Content

        public const string ContentNotFound = "Content not found";

        #endregion

        #region Account

        public const string EmailCannotBeEmpty = "Email cannot be empty";
        public const string PassworCannotBeEmpty = "Password cannot be empty";

        #endregion

        #region Previews

        public const string SomePreviewsHaveBeenSkipped = "Some previews have been skipped.";
        public const string FileNotReadable = "The file is not readable";

        #endregion

        #region Tags

        /// <summary>
        /// The three tag-move messages cover the one, many and some outcomes. Each writes its
        /// second line inline rather than appending the shared suffix.
        /// </summary>
        public const string MovingSingleTagFailed = "Could not move tag\nSomething went very wrong...";
        public const string MovingMultipleTagsFailed = "Could not move tags\nSomething went very wrong...";
        public const string MovingSomeTagsFailed = "Could not move some tags\nSomething went very wrong...";

        public const string DeleteTagFailed = "Could not delete the tag.\nSomething went very wrong ...";
        public const string RenameTagFailed = "Cloud not rename tag\nSomething went very wrong..."; // <Cloud> and not <Could> is intentional

        public const string DeletingSomeTagsFailed = "Deleting some tags failed";

        public const string CouldNotAddNewSubtag = "Could not add new subtag.\nSomething went very wrong ...";
        public const string AddingNewTagFailed = "Could not add new tag.\nSomething went very wrong ...";

        #endregion

        #region Generating previews

        public const string GeneratingPreviewsFailed = "Generating previews failed";
        public const string AddingPreviewsToAllItemsFailed = "Could not add previews.\nSomething went very wrong ...";
        public const string AddingPreviewsToSomeItemsFailed = "Adding previews to some files failed";
        /// <summary>
        /// The one-preview and many-preview texts are separate. AddingMultiplePreviewsFailedFormat
        /// needs the count supplied through its "{0}" slot, so 4 gives "Adding 4 previews failed",
        /// while this constant needs no formatting.
        /// </summary>
        public const string AddingOnePreviewFailed = "Adding 1 preview failed";
        public const string AddingPreviewsFailed = "Adding previews failed";
        public const string AddingMultiplePreviewsFailedFormat = "Adding {0} previews failed";
        public const string AddingSinglePreviewFailed = "Adding preview failed";

        #endregion

        #region Adding previews

        public const string SingleImageAlreadyAdded = "The image is already added as a preview";
        /// <summary>
        /// SingleImageIsNotSupported and SingleImageIsNotReadable hold the same text as independent
        /// constants, so callers of either show the same words.
        /// </summary>
        public const string SingleImageIsNotSupported = "The image is not readable";
        public const string SingleImageIsNotReadable = "The image is not readable";
        public const string SingleImageMissing = "The image is missing";
        public const string SingleImageNotAccessible = "The image is not accessible";
        public const string SingleImageIsFromUnsupportedFolder = "The image is from a folder that is not supported";

        public const string MultipleImagesNotReadable = "The images are not readable";
        public const string MultipleImagesAlreadyAdded = "The images are already added as previews";
        public const string MultipleImagesAreFromUnsupportedFolders = "The images are from folders that are not supported";

        #endregion

        #region Read preview

        public const string ReadingPreviewFailed = "Reading preview failed";

        #endregion

        #region Version Control

        public const string CannotMergeVersionedItems = "Cannot merge versioned items";

        #endregion
        #endregion

        #region Model

        #region Folder

        /// <summary>
        /// The private templates in this block are used only through the static methods that
        /// follow, which pass the argument for each "{0}" or "{1}" slot. The public constants here
        /// can be read directly.
        /// </summary>
        private const string TargetRepositoryIsMissingFormat = "Target repository {0} is missing";
        private const string TargetRepositoryIsNotContainedFormat = "Target repository {0} is not contained in workspace";
        public const string SourceAndTargetAreFromTheSameTree = "Target repository cannot be from the same tree";
        public const string CannotMergeRepositoriesWithVersionedItems = "Cannot merge folders with versioned items";
        public const string CannotMergeRepositoriesWithItemsWithFeedback = "Cannot merge folders with items with feedback";
        private const string FolderWithNameAlreadyExistsFormat = "Folder '{0}' already exists";
        private const string CannotRenameRepositoryOtherHasCataloguedItemsFormat = "Cannot rename repository from {0} to {1}. The other repository contains catalogued items";

        /// <summary>
        /// Passes the DirectoryPath object itself, so string.Format inserts that type's own string
        /// conversion. TargetRepositoryIsMissingInFS passes FullPath explicitly instead. A null
        /// argument here becomes empty text in the message.
        /// </summary>
        public static string TargetRepositoryIsNotContained(DirectoryPath directoryPath)
        {
            return string.Format(TargetRepositoryIsNotContainedFormat, directoryPath);
        }

        /// <summary>
        /// Reads FullPath before formatting, so a null directoryPath throws a
        /// NullReferenceException instead of producing a message.
        /// </summary>
        public static string TargetRepositoryIsMissingInFS(DirectoryPath directoryPath)
        {
            return string.Format(TargetRepositoryIsMissingFormat, directoryPath.FullPath);
        }

        /// <summary>
        /// The name object fills the single quoted slot through its own string conversion, giving
        /// "Folder '&lt;name&gt;' already exists".
        /// </summary>
        public static string FolderWithNameAlreadyExists(DirectoryName name)
        {
            return string.Format(FolderWithNameAlreadyExistsFormat, name);
        }

        /// <summary>
        /// Two slots, filled in this order: {0} takes the current repository path and {1} the
        /// requested new name, each through its own string conversion.
        /// </summary>
        public static string RenameFailedOtherRepositoryContainsCataloguedItems(DirectoryPath directoryPath, DirectoryName newName)
        {
            return string.Format(CannotRenameRepositoryOtherHasCataloguedItemsFormat, directoryPath, newName);
        }

        #endregion

        #region Workspace Partition

        public const string CannotRenamePartition = "Cannot rename partition";

        #endregion

        #region File

        public const string FolderAlreadyHasThisName = "This folder already has this name";
        public const string CannotRelocateFileTargetHasDifferentExtension = "Cannot relocate this file. Target file has different extension";
        public const string CannotRelocateFileToOneOutisdeRootRepositories = "Cannot relocate this file to a file outside Connecter";
        public const string CannotRelocateFileToMissingFile = "Cannot relocate this file to a missing file";
        public const string RelocateFileFailed = "Could not relocate this file :/";
        /// <summary>
        /// The same "{0}" slot appears twice, and string.Format fills both from the one argument.
        /// DedicatedInstanceUnavailable("Foo") returns "To setup Foo dedicated instance go to
        /// Integrations &gt; Dedicated Foo", and a null name leaves both slots empty.
        /// </summary>
        public const string DedicatedInstanceUnavailableFormat = "To setup {0} dedicated instance go to Integrations > Dedicated {0}";

        public static string DedicatedInstanceUnavailable(string appName)
        {
            return string.Format(DedicatedInstanceUnavailableFormat, appName);
        }

        #endregion
        #endregion

        #region FileTypes and FileTypes Directories

        /// <summary>
        /// The literal is split across source lines only for layout. Its text contains one line
        /// break and ends with a space after "matching preview example.".
        /// </summary>
        public const string CannotGeneratePattern =
            "Cannot find a matching pattern.\nTry another asset and matching preview example. ";
        /// <summary>
        /// Contains typographic quotation marks around the subset name and a line break after the
        /// first clause.
        /// </summary>
        public const string CannotCreateDynamicSubset =
            "To add new “Dynamic subsets”, first browse a folder,\nselect one or more tags or do a search.";

        #endregion

        #region Version Control

        /// <summary>
        /// This Version Control region sits outside General, unlike the earlier region of the same
        /// name. Both only group constants for the editor.
        /// </summary>
        public const string FileContentIsAlreadyThisVersion = "File content is already this version";
        public const string FileContentIsAlreadyLatestVersion = "File content is already the latest version";
        public const string VariantContentIsAlreadyLatestVersion = "Variant content is already the latest version";
        public const string FileContentSameAsLatestVersion = "File content is same as in the latest version";

        public const string VariantContentSameAsLatestVersion = "Variant content is same as in the latest version";

        public const string VariantContentIsMissing = "Variant content is missing";

        #endregion

        #region Previews

        private const string MaxNumberOfPreviewsReachedFormat = "The maximum number of previews is 10!";

        public static string MaxNumberOfPreviewsReached(int maxPreviewsCount)
        {
            return string.Format(MaxNumberOfPreviewsReachedFormat, maxPreviewsCount);
        }

        /// <summary>
        /// Builds the text by concatenation and delegates the size to
        /// FileAttributesFormatter.FormatFileSize, so the unit and rounding shown come from that
        /// formatter. The message then ends with "!".
        /// </summary>
        public static string FileTooLargeForVersionPreview(long maxFileSize)
        {
            return "The maximum preview size is " + FileAttributesFormatter.FormatFileSize(maxFileSize) + "!";
        }

        public const string ExecutingActionsOnFilesDownloadedToVSReviewFolderNotAllowed = "Executing actions on files downloaded in your version control review folder in not allowed";

        /// <summary>
        /// The "\n" before the list places the extensions from ToExtensionsStringWithComma on the
        /// line after the heading. The sequence is handed to that helper as given.
        /// </summary>
        public static string UnsupportedPreviewType(IEnumerable<FileExtension> supportedPreviewTypes)
        {
            return "Unsupported preview type! Supported file formats:\n" +
                   supportedPreviewTypes.ToExtensionsStringWithComma();
        }
        #endregion

        /// <summary>
        /// Concatenation turns the path into text through its string conversion and appends it
        /// after a single space. A null path adds nothing, which leaves the sentence ending in that
        /// space.
        /// </summary>
        public static string SourceAndDestinationFilePathsAreTheSame(FilePath destinationFilePath)
        {
            return "Source and destination file paths are the same " + destinationFilePath;
        }

        /// <summary>
        /// The file name is wrapped in single quotes inside the sentence. Because this is
        /// concatenation, a null name yields empty quotes.
        /// </summary>
        public static string FileAlreadyExistsInLocation(FileName fileName)
        {
            return "There is already a file '" + fileName + "' in this location";
        }

        #region Installation failures

        /// <summary>
        /// Only a count of exactly 1 picks the singular wording. Every other count, including 0 and
        /// negative values, gets the plural: 1 gives "Installing failed. The specified folder is
        /// missing", and 3 gives "Installing failed. The specified folders are missing".
        /// </summary>
        public static string GetInstallFailedFolderMissing(int folderCount)
        {
            var message = "Installing failed. ";
            if (folderCount == 1)
            {
                message += "The specified folder is missing";
            }
            else
            {
                message += "The specified folders are missing";
            }
            return message;
        }
        #endregion

        /// <summary>
        /// The limit is turned into text and placed mid-sentence, so 5 gives "You've reached the
        /// limit of 5 connections to the team workspace!".
        /// </summary>
        public static string MaxWorkspaceEonnectionLimit(int maxAccounts)
        {
            return "You've reached the limit of " + maxAccounts + " connections to the team workspace!";
        }

        #region Copy to other repository

        /// <summary>
        /// Inline template where {0} is the source repository path and {1} the new repository path,
        /// each through its own string conversion. The next method uses the same slot order.
        /// </summary>
        public static string RepositoryPathIsNotContained(DirectoryPath repositoryPath, DirectoryPath newRepositoryPath)
        {
            return string.Format("Cannot copy repository from {0} to {1}. This repository path is not contained", repositoryPath, newRepositoryPath);
        }

        public static string NewRepositoryContainsCataloguedItems(DirectoryPath repositoryPath, DirectoryPath newRepositoryPath)
        {
            return string.Format("Cannot copy repository from {0} to {1}. The other repositor contains catalogued items", repositoryPath, newRepositoryPath);
        }


        #endregion

        #region Interactive Viever

        /// <summary>
        /// Nested static classes like this one group messages by feature. They are reached as
        /// ErrorMessages.InteractiveViewer.Member.
        /// </summary>
        public static class InteractiveViewer
        {
            /// <summary>
            /// Converts the number to text and defers to the string overload, so both overloads
            /// give identical wording: 3 gives "glTF version 3 is not supported".
            /// </summary>
            public static string UnsupportedGltfVersion(int version)
            {
                return UnsupportedGltfVersion(version.ToString());
            }

            public static string UnsupportedGltfVersion(string version)
            {
                return string.Format("glTF version {0} is not supported", version);
            }

            /// <summary>
            /// Declared static readonly rather than const because a string.Format call is not a
            /// constant expression. Each value is computed once, when the nested class is
            /// initialized, and names the glTF extension in single quotes.
            /// </summary>
            public static readonly string UnsupportedKhrMeshQuantizationExtension = string.Format("Loading model failed. '{0}' extension not supported", "KHR_mesh_quantization");
            public static readonly string UnsupportedKhrDracoCompressionExtension = string.Format("Loading model failed. '{0}' extension not supported", "KHR_draco_mesh_compression");
            /// <summary>
            /// Plain literals declared static readonly, unlike the constants elsewhere. They
            /// therefore cannot be used where C# demands a constant, such as case labels or
            /// attribute arguments.
            /// </summary>
            public static readonly string SceneIsNotAvailable = "Scene is not available";
            public static readonly string SceneWithoutTexCoords = "This scene doesn't have texture coordinates";
            public static readonly string InvalidFormat = "Invalid gltf format";
        }

        #endregion

        #region Custom Icons

        /// <summary>
        /// The private templates here are filled only by the two methods below, each of which puts
        /// the package name in the single slot.
        /// </summary>
        public static class CustomIconsInstaller
        {
            private const string ErrorWhileInstallingPackageWithNameFormat = "Error while installing Icons Package {0}";
            private const string UninstallPackageWithNameFailedFormat = "Error while uninstalling Icons Package {0}";

            public const string ErrorWhileInstallingPackage = "Error while installing package";
            public const string CorruptedPackage = "Installation failed. This Package is corrupted";
            public const string PackageAlreadyInstalled = "Icons Package is already installed";
            public const string PackageNotFound = "Icons Package not found";
            public const string NoPackagesInstalled = "No packages are installed";

            public static string UninstallPackageWithNameFailed(string packageName)
            {
                return string.Format(UninstallPackageWithNameFailedFormat, packageName);
            }

            public static string ErrorWhileInstallingPackageWithName(string packageName)
            {
                return string.Format(ErrorWhileInstallingPackageWithNameFormat, packageName);
            }
        }
        /// <summary>
        /// Declared as a non-static class but holds only constants. These are reached through the
        /// type name, as ErrorMessages.PreviewsWithStudios.Member, without creating an instance.
        /// </summary>
        public class PreviewsWithStudios
        {
            public const string DownloadPreviewStudioFailed = "Downloading preview studio failed.";
            public const string StudiosDirectoryNotSet = "Studios library directory is not set!";
            /// <summary>
            /// The escaped quotes and the line break make the button name appear quoted on a second
            /// line.
            /// </summary>
            public const string StudiosDirectoryMissingFromFS = "Preview studios folder is missing or not accessible!\nClick on the \"SETTINGS\" button to manage.";
            public const string CannotFindMatchingStudiosForAsset = "There is a software mismatch between the studio and asset";
            public const string CannotFindMatchingStudiosForMultipleAssets = "There is a software mismatch between the studio and assets";
            public const string InsufficientPermissoinsToUpdateStudiosFolder = "You don't have permissions to update the workspace studios folder";
        }


        #endregion

        #region Workspaces

        public static class Workspaces
        {
            public const string ConnectingFailedWorkspaceIsMissing = "Connecting to workspace failed. Workspace is missing";
            public const string ConnectingFailedWorkspaceNotAccessible = "Connecting to workspace failed. Workspace is not accessible";
            public const string ErrorWhileConnectingToWorkspace = "Error occured while connecting to workspace";


            /// <summary>
            /// Inline template with one slot for the workspace path, which opens the sentence
            /// through the path's own string conversion.
            /// </summary>
            public static string CannotUserFolderForSharedWorksaceNotNetworkPath(DirectoryPath workspacePath)
            {
                return string.Format(
                    "{0} cannot be used as a shared workspace. The path is not a network path or it is not shared", workspacePath);
            }

            public const string FolderAlreadyContainsSharedWorkspace = "This folder already contains a shared workspace";
            public const string FolderAlreadyContainsPersonalWorkspace = "This folder already contains a personal workspace";

            public const string ExportPersonalToServerlessWorkspaceFailed = "Could not export personal to shared workspace.\nSomething went very wrong ...";

            public const string UnableToConnecterToSharedWorkspaceEnterConnectionName = "Unable to connect to a Workspace. Did you enter a connection name?";
            public const string WorkspaceNotSupportedCheckForConnecterUpdates = "This workspace is not supported.\nCheck for Connecter updates and try again";
            
            /// <summary>
            /// {0} takes the workspace path and {1} the length limit, so a limit of 200 ends the
            /// message with "Path is longer than 200".
            /// </summary>
            public static string CannotCreateWorkspacePathIsTooLong(DirectoryPath workspacePath, int workspaceFullPathMaxLength)
            {
                return string.Format("Cannot create workspace in {0}. Path is longer than {1}", workspacePath, workspaceFullPathMaxLength);
            }
        }

        #endregion

        #region Feedback

        public static class Feedback
        {
            public const string CannotMergeItemsWithFeedback = "Cannot merge items with feedback";

            public const string ContextWasDeletedByAnotherUser = "The context was deleted by another user";
        }

        #endregion

        #region File Types

        public static class ItemTypes
        {
            public const string ExtensionLengthInvalid = "The extension length is invalid";
            public const string ExtensionAlreadyContained = "This extension is already added";
            public const string ExtensionContainsInvalidChars = "This extension contains invalid characters";
        }

        #endregion

        #region MEF

        public static class MEF
        {
            public const string FolderPathTooLong = "Folder path is too long";
            public const string SelectDirectoryFirst = "Select directory first";
            public const string CreatingDirectoryFailed = "Creating directory failed";

            public const string NoFilesSelectedForCopying = "No files are selected for copying";
            /// <summary>
            /// Zero, one and many each have their own text. Only the many form has a "{0}" slot, so
            /// 7 gives "7 files selected to copy" once the caller formats it.
            /// </summary>
            public const string ZeroFilesSelectedToCopy = "0 files selected to copy";
            public const string SingleFileSelectedToCopy = "1 file selected to copy";
            public const string MultipleFileSelectedToCopyFormat = "{0} files selected to copy";

            /// <summary>
            /// Same pattern as above: the one-file text is fixed, and the format takes the count.
            /// </summary>
            public const string SingleFileCopied = "1 file copied";
            public const string MultipleFilesCopiedFormat = "{0} files copied";

            public const string DestinationFolderNotAccessibleLowercase = "destination folder is not accessible";

            public const string CopyingError = "Copying error:";
            /// <summary>
            /// Spells out the CopyingError prefix itself instead of building on that constant, so
            /// changing CopyingError leaves this text unchanged.
            /// </summary>
            public const string CopyErrorUserInterupted = "Copying error: user-interrupted";

            /// <summary>
            /// One-file and many-file failure texts; the caller fills the latter's "{0}" slot with
            /// the count.
            /// </summary>
            public const string OneFileFailed = "1 file failed";
            public const string MultipleFilesFailedFormat = "{0} files failed";

            public const string FilenameCannotBeEmpty = "Filename cannot be empty";
            public const string ExtensionCannotBeEmpty = "Extension cannot be empty";
            public const string FilenameIsInvalid = "Filename is invalid";
            public const string FilenameCannotContainInvalidChars = "Filename cannot contain invalid characters";

            public const string NotAccessible = "Not accessible";

            /// <summary>
            /// Uses the shared private suffix of the outer class. Nested classes in C# can read
            /// private members of their enclosing class.
            /// </summary>
            public const string RemoveExternalFilesFailed = "Could not remove files." + SomethingWentWrongOnNewLineText;
        }

        #endregion

        #region Plugins

        public static class Plugins
        {
            public const string ErrorWhileShowingPluginVersion = "Error while showing plugin version";
            public const string NoPluginAvailable = "No plugins are available";
            public const string NoPluginsAreInstalled = "No plugins are installed";
            public const string ErrorWhileInstallingPlugin = "Error occured while installing plugin";
            public const string InstallationFailedPluginCorrupted = "Installation failed. This Plugin is corrupted";
            public const string PluginNotCompatible = "Plugin is not compatible with this version of Connecter";
            public const string PluginAlreadyInstalled = "Plugin is already installed";
            public const string PluginNotFound = "Plugin not found";
            public const string ErrorWhileUninstallingPlugin = "Error occured while uninstalling plugin";
            public const string ErrorEnterValidPluginName = "Enter a valid plugin name";
            public const string NoActivePlugins = "There are not active plugins";
            public const string UninstallFailedPluginNotInstalled = "Uninstall failed. Plugin is not installed";
        }

        #endregion

        #region Revit

        public static class Revit
        {
            public const string PackageIsInvalid = "Package is invalid";
            public const string ThePluginIsAlreadyInstalled = "The Plugin is alrady installed";
            public const string StopRevitAndTryAgain = "Stop Revit and try again";
        }

        #endregion

        #region Unreal Engine

        public static class UnrealEngine
        {
            public const string NoInstallationsFound = "No Unreal Engine installations found";
            public const string NoPluginsAvailableForTheInstalledVersions = "No plugins available for the installed Engine versions";
            public const string ExportingAssetsFailed = "Exporting assets from Unreal Engine failed";
        }

        #endregion

        #region VersionControl

        public static class VersionControl
        {
            public const string ChangingStatusedFailed = "Changing statuses failed";
            public const string ChangingStatusesOfSomeAssetsFailed = "Changing statuses of some assets failed";
            public const string AssetNotVersioned = "The asset is not versioned";
            public const string AssetContentMissing = "The content of the asset is missing";
            public const string AssetContentNotVersioned = "The content of the asset is not versioned";
            public const string CannotAddVersionLocalContentIsMissing = "The local content is missing. You can't add it as a new version.";
            public const string CannotAddVersionLocalContentIsAlreadyVersioned = "The local content is already versioned. You can't add it as a new version.";
            public const string CannotAddVersionSomeAssetsHaveChanged = "Some of the assets have no changes in the content and no new version will be added to them.";
            /// <summary>
            /// Escaped quotes name the details view, and a line break puts that hint on its own
            /// line. The next constant repeats the same hint for the partial case.
            /// </summary>
            public const string AssetAlreadyLatestVersion = "The selected assets are already the latest version.\nUse the \"Version Control Details\" for more information.";
            public const string SomeAssetAlreadyLatestVersion = "Some of the assets are already the latest version.\nUse the \"Version Control Details\" for more information.";
        }

        #endregion

        #region WorkspaceValidation
        public static class WorkspaceValidation
        {
            public const string WorkspaceIsValid = "The workspace is valid";
            public const string WorkspaceIsCorrupted = "The workspace is corrupted.";
            public const string WorkspaceIsCorruptedAndCannotBeFixed = "The workspace is corrupted and cannot be fixed.";
            /// <summary>
            /// Paragraphs are separated by "\n\n", so the message shows as blocks with blank lines
            /// between them.
            /// </summary>
            public const string PersonalWorkspaceIsCorrupted = "The workspace is corrupted.\n\nIf the workspace is located in a folder that is synced accross devices by applications like Google Drive or Dropbox then the synchronization is probably the reason for the corruption.\n\nIt's also possible that an antivirus software has corrupted the files.\n\nIf it's located on a device such as a NAS or a Dedicated File-Server then the device or an application running on it is responsible for the corruption.\n\nRestore it from backup if it's available. If not you need to create a new workspace.";
        }
        #endregion WorkspaceValidation
    }
}
