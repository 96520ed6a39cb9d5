/*
 * Reports a save dialog's outcome as the user's choice and one file path. The Canceled factory
 * pairs the Cancel choice with FilePath.Empty, and WithFilePath pairs OK with the given path.
 */
using Connecter.IO;

namespace Connecter.Services
{
    public class SaveFileDialogResult
    {
        public static SaveFileDialogResult Canceled()
        {
            return new SaveFileDialogResult(DialogUserChoice.Cancel, FilePath.Empty);
        }

        public static SaveFileDialogResult WithFilePath(FilePath filePath)
        {
            return new SaveFileDialogResult(DialogUserChoice.OK, filePath);
        }

        public FilePath FilePath { get; private set; }
        public DialogUserChoice UserChoice { get; private set; }

        public SaveFileDialogResult(DialogUserChoice dialogResult, FilePath filePath)
        {
            UserChoice = dialogResult;
            FilePath = filePath;
        }
    }
}
