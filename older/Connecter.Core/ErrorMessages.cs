/*
 * Holds the user-facing error texts as constants, plus one method that formats the message for the
 * team workspace connection limit.
 */
namespace Connecter
{
    using sybelio.Categories;
    using sybelio.WebProducts;
    using System.Windows;

    public static class ErrorMessages
    {
        /// <summary>
        /// Starts with a newline, so each message below shows this phrase on a second line. The
        /// concatenation happens at compile time, which lets those messages stay const.
        /// </summary>
        const string SomethingWentWrongOnNewLineText = "\nSomething went very wrong ...";

        public const string SomethingWentWrong = "Sorry... something went wrong";

        public const string PasteNotAllowed = "Select folder so you can execute paste";
        public const string InsufficientPermissions = "You don't have permissions to perform this action";
        public const string CopyAllFilesFailed = "Copying files failed";

        /// <summary>
        /// Composite format where {0} is the number of failed files, so 3 gives "Copying 3 files
        /// failed".
        /// </summary>
        public const string CopySomeFilesFailedFormat = "Copying {0} files failed";

        public const string TaggingItemsFailed = 
            "Could not add items to categories." + SomethingWentWrongOnNewLineText;

        public const string UntaggingItemsFailed =
            "Could not remove items from categories." + SomethingWentWrongOnNewLineText;

        public const string DeletingRepositoriesFromFSFailed = 
            "Could not delete folders." + SomethingWentWrongOnNewLineText;

        public const string DeletingSomeRepositoriesFromFSFailed =
            "Could not delete some folders." + SomethingWentWrongOnNewLineText;

        public const string MoveRepositoryFailed =
            "Could not move folder." + SomethingWentWrongOnNewLineText;

        public const string CopyRepositoryFailed =
            "Could not copy folder." + SomethingWentWrongOnNewLineText;

        public const string DestinationRepositoryIsSubfolderOfSourceRepository = 
            "The destination folder is a subfolder of the source folder";

        /// <summary>
        /// Inserts the limit into the text: 5 yields "You've reached the limit of 5 connections to
        /// the team workspace!".
        /// </summary>
        public static string MaxWorkspaceEonnectionLimit(int maxAccounts)
        {
            return string.Format("You've reached the limit of {0} connections to the team workspace!", maxAccounts);
        }

    }
    
}
