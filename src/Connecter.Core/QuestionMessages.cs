/*
 * Supplies the question texts shown before the user confirms an action, as constants and a few
 * pure helper methods in nested static classes grouped by feature. Helpers take a flag or a count
 * and return the matching wording. moveToRecycleBin switches between recycle-bin and
 * permanent-delete phrasing, and counts are interpolated into plural sentences. One helper returns
 * a string that is itself a format with a {0} slot, to be completed later with a running position.
 * Single and multiple variants are separate constants, and callers choose between them.
 */
using Connecter.IO;
using System;

namespace Connecter
{
    public static class QuestionMessages
    {
        public const string HidePreviews = "Hide previews?";

        public const string ResetTooltips = "Reset tooltips?";

        public const string RemovePreviews = "Remove previews?";

        public const string CopyCataloguedData = "Copy workspace data (previews, description, tags)?";

        /// <summary>
        /// The single and multiple variants sit side by side and no selector method picks between
        /// them, so callers choose by item count. The same applies to the missing-file and
        /// web-product pairs below.
        /// </summary>
        public const string CopyWithReplaceCataloguedDataForMultipleItems = "Some files have workspace data (previews, description, tags) assigned.\n\nThe workspace data will also be replaced.";
        public const string CopyWithReplaceCataloguedDataForSingleItem = "This file has workspace data (previews, description, tags) assigned.\n\nThe workspace data will also be replaced.";

        public const string RemoveThisMissingFile = "Remove this missing file?";
        public const string RemoveMissingMultipleFiles = "Remove missing files?";

        public const string AskForAnalytics = "Help us improve Connecter by sending\nanonymous usage statistics?";

        public const string FileAlreadyExistsMerge = "This file is already catalogued. Merge files?";

        /// <summary>
        /// Both helpers simply interpolate the name into a fixed sentence, with no checks on it.
        /// </summary>
        public static string SelectExecutable(string name) => $"Select {name} executable";
        public static string SelectApplicationVersion(string name) => $"Select {name} Version";

        public const string SelectInstallation = "Select installation";
        public const string SelectPluginsFolder = "Select plugins folder";

        public const string AutoInstallFailedInstallManually = "Connecter was unable to install the plugin.\n\nDo you want to install is manually?";
        public static string ExecutableNotFoundBrowseManually(string name) => $"{name} executable not found. Browse manually?";

        /// <summary>
        /// This uses Environment.NewLine rather than the \n used in the other messages, so its line
        /// breaks follow the running platform (\r\n on Windows). Both file names are rendered
        /// through FileName's ToString and wrapped in double quotes.
        /// </summary>
        public static string FileAlreadyExistsRename(FileName fileName, FileName newFileName)
            => $"There is already a file with the same name in this location.{Environment.NewLine}{Environment.NewLine}Do you want to rename \"{fileName}\" to \"{newFileName}\"?";

        /// <summary>
        /// true selects the recycle-bin wording; false selects the permanent-delete text with its
        /// extra warning line. In both, the file name sits on its own line after a blank line.
        /// </summary>
        public static string GetDeleteFileMessage(bool moveToRecycleBin, FileName fileName)
        {
            return moveToRecycleBin
                ? $"Are you sure you want to move this file to the Recycle bin?\n\n{fileName}"
                : $"Are you sure you want to permanently delete this file?\n\n{fileName}\n\nThere is no turning back!";
        }


        /// <summary>
        /// The conditional is in parentheses because an unparenthesized colon inside an
        /// interpolation hole would be read as the start of a format specifier. Example: (true,
        /// a.txt) gives Cannot move to recycle bin file 'a.txt' continue?
        /// </summary>
        public static string DeleteFileFailedContinue(bool moveToRecycleBin, FileName fileName)
            => $"Cannot {(moveToRecycleBin ? "move to recycle bin" : "delete")} file '{fileName}' continue?";


        /// <summary>
        /// The doubled braces survive interpolation as a literal {0}, so the result is itself a
        /// format string: only the total is fixed now, and the current position is filled later.
        /// Example: (false, 12) gives "Deleting {0} of 12", and string.Format on that with 3 gives
        /// "Deleting 3 of 12". The recycle-bin variant ends with a trailing space.
        /// </summary>
        public static string GetDeletingFilesMessageFormat(bool moveToRecycleBin, int itemsCount)
        {
            return moveToRecycleBin
                ? $"Moving {{0}} of {itemsCount} to Recycle bin "
                : $"Deleting {{0}} of {itemsCount}";
        }

        /// <summary>
        /// itemsCount is inserted with no singular branch, so the sentence reads "these N files"
        /// for any count, including 1.
        /// </summary>
        public static string GetDeleteFilesconfirmation(bool moveToRecycleBin, int itemsCount)
        {
            return moveToRecycleBin
                ? $"Are you sure you want to move these {itemsCount} files to the Recycle bin?"
                : $"Are you sure you want to permanently delete these {itemsCount} files?\n\nThere is no turning back!";
        }

        public const string RemoveSingleFileFromWebProduct = "Remove this file from the product?";
        public const string RemoveMultipleFilesFromWebProduct = "Remove files from the product?";

        public const string RemovePreviewsThisWillDeleteAllFilesFromFS = "Remove previews?\n\nThis will delete all files from the file system";

        /// <summary>
        /// The \n\n breaks split this into three paragraphs: the situation, the consequence for
        /// network files, and the question.
        /// </summary>
        public const string ThereAreNetworkAndLocalLocationsAndCannotBeSentToRecycleBin 
            = "There are files from network and local locations.\n\nFiles from network locations cannot be sent to the recycle bin\nand will be deleted permanently.\n\nDo you wish to proceed?";

        public const string CreateTagFromFolder = "Create tag from folder?";

        public const string AssetExportedAddFolderQuestion = "Asset exported to Connecter. Add folder?";

        public const string NotValidPluginsFolderInstallAnyway = "This doesn’t appear to be a valid plugins folder.\n\nInstall anyway?";

        public const string ConfirmDeleteItemsCollectionText = "Are you sure you want to delete this collection?\nThere is no undo!";

        public const string ConfirmDeleteDynamicSubsetText = "Are you sure you want to delete this dynamic subset?\nThere is no undo!";

        public static class Materials
        {
            public const string EnterMaterialName = "Please enter new material name";
            public const string AreYouSureYouWantToDeleteThisMaterial = "Are you sure you want to permanently delete this material?\n\nThere is no turning back!";
            /// <summary>
            /// The count is interpolated directly; for example 4 gives "...delete these 4 files?"
            /// followed by the warning after a blank line.
            /// </summary>
            public static string AreYouSureYouWantToDeleteMaterials(int materialsCount)
                => $"Are you sure you want to permanently delete these {materialsCount} files?\n\nThere is no turning back!";
        }

        public static class Feedback
        {
            public const string RemoveContext = "Are you sure you want to remove this context?\n\nAll comments associated with it will be removed!";
        }

        public static class GenerateCustomPreviews
        {
            public const string RemovePreviewStudioConfirmation = "Are you sure you want to remove this preview studio and its content?\n\nStudio files and metadata will be deleted. There’s no undo!";
        }

        public static class MEF
        {
            public const string DirectoryDoesntExistCreateIt = "The directory doesn't exit, do you want to create it?";
        }

        public static class Repositories
        {
            public const string RemoveSingleFolder = "Are you sure you want to remove this folder?";
            public const string RemoveMultipleFolders = "Are you sure you want to remove these folders?";

            /// <summary>
            /// The \n after the first clause forces a line break inside the sentence, ahead of the
            /// blank line before the question.
            /// </summary>
            public const string RemoveSingleFolderWithCataloguedItems = "There are cataloged assets contained in this folder, \nif you remove it, the assets will be removed too.\n\nRemove anyway?";
            public const string RemoveMultipleFoldersWithCataloguedItems = "There are cataloged assets contained in these folders, \nif you remove them, the assets will be removed too.\n\nRemove anyway?";

            public const string FoldersWithSubfoldersWithAssignedColorExistOverrideQuestion = "One or more folders have subfolders with assigned color.\n\nWould you like to override using the current color?";
            public const string SubfoldersWithAssignedColorExistOverrideQuestion = "One or more subfolders already have assigned color.\n\nWould you like to override using the current color?";

            public const string AreYouSureYouWantToDeleteFolder = "Are you sure you want to permanently delete this folder\nand its content from the hard drive?\n\nThere's NO undo!";
            public const string AreYouSureYouWantToSentFolderToRecycleBin = "Are you sure you want to send this folder to the recycle bin?";
            /// <summary>
            /// This and the permanent-delete format below each carry a {0} slot for the folder
            /// count and have no helper, so callers fill them with string.Format.
            /// </summary>
            public const string AreYouSureYouWantToSendMultipleFolderToRecycleBinFormat = "Are you sure you want to send these {0} folders to the recycle bin?";

            public const string AreYouSureYouWantToPermenantlyDeleteMultipleFoldersFormat = "Are you sure you want to permanently delete these {0} folders and their content from the hard drive? There's NO undo!";
        }

        public static class Tags
        {
            public const string TagWithTheSameNameAlreadyExists = "A tag with the same name already exists.\nAre you sure you want to create\na tag with a duplicate name?";

            public const string DeleteTagWithoutItems = "Delete tag?";
            public const string DeleteTagWithItems = "There are some files associated with this tag, \nif you delete it, they will be removed from it.\n\nDelete anyway?";

            public const string DeleteTags = "Delete tags?";
            public const string ThereAreFilesAssociatedWithTheTagsDeleteAnyway = "There are files associated with some of the tags\n\nDelete anyway?";
        }

        public static class UnrealEngine
        {
            public const string NotProjectFolderExtractAnyway = "This doesn’t appear to be an Unreal Engine project folder.\n\nExtract anyway?";
        }

        public static class VersionControl
        {
            /// <summary>
            /// The 100 in the text is fixed wording; nothing in this class ties it to a numeric
            /// threshold.
            /// </summary>
            public const string TooManyAssetsContinueAction = "You're about to execute a Version Control operation on over 100 assets,\n\nwhich could take a while! Click the \"Proceed\" button if you understand the risks,\n\nor click \"Cancel\" if you'd like to take a second look.";

            public const string RemoveFromVersionControl = "This will permanently remove all versioned content and its metadata.\nThere’s no undo!";
            public const string RemoveVariant = "This will permanently remove all content of this variant.\nThere’s no undo!";

            /// <summary>
            /// This pairs with UpdateToVersionMultipleAssets, which differs only in "asset" and
            /// "assets". Callers choose the constant by how many assets are selected.
            /// </summary>
            public const string UpdateToVersion = "This will replace the file content of the asset.\nThere’s no undo!";
            public const string UpdateToVersionMultipleAssets = "This will replace the file content of the assets.\nThere’s no undo!";

            public const string RollbackToVersion = "Rolling back to a previous version will add its content as a new (the newest) version.\nThis won’t undo or remove any existing versions.";
        }

        public static class Workspaces
        {
            public const string ExportPersonalToSharedWorkspace = "Do you want the data from the Personal workspace to be\n\ncopied to the Shared Workspace?";
            public const string AreYouSureYouWantToDeleteThisConnection = "Are you sure you want to delete this connection?";
        }
    }
}
