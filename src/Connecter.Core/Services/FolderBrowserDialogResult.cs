/*
 * Reports a folder dialog's outcome as the user's choice and the selected directory; Canceled
 * carries DirectoryPath.Empty.
 */
using Connecter.IO;

namespace Connecter.Services
{
    public class FolderBrowserDialogResult
    {
        public static FolderBrowserDialogResult Canceled()
        {
            return new FolderBrowserDialogResult(DialogUserChoice.Cancel, DirectoryPath.Empty);
        }

        public static FolderBrowserDialogResult WithDirectoryPath(DirectoryPath directoryPath)
        {
            return new FolderBrowserDialogResult(DialogUserChoice.OK, directoryPath);
        }

        public bool IsCanceled
        {
            // Only the Cancel choice counts as canceled; any other DialogUserChoice value reports
            // false.
            get { return UserChoice == DialogUserChoice.Cancel; }
        }

        public DirectoryPath DirectoryPath { get; private set; }
        public DialogUserChoice UserChoice { get; private set; }

        public FolderBrowserDialogResult(DialogUserChoice dialogResult, DirectoryPath directoryPath)
        {
            UserChoice = dialogResult;
            DirectoryPath = directoryPath;
        }
    }
}
