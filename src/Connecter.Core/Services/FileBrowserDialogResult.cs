/*
 * Reports a file dialog's outcome as the user's choice plus the chosen paths, with FilePath giving
 * the first path.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.IO;

namespace Connecter.Services
{
    public class FileBrowserDialogResult
    {
        public static FileBrowserDialogResult Canceled()
        {
            // A cancel still stores one FilePath.Empty entry, so FilePath returns that rather than
            // the type's default.
            return new FileBrowserDialogResult(DialogUserChoice.Cancel, FilePath.Empty);
        }

        public static FileBrowserDialogResult WithFilePath(FilePath filePath)
        {
            return new FileBrowserDialogResult(DialogUserChoice.OK, filePath);
        }

        public static FileBrowserDialogResult WithFilePaths(params FilePath[] filePaths)
        {
            // Called with no paths, FilePaths is empty and FilePath yields default(FilePath).
            return new FileBrowserDialogResult(DialogUserChoice.OK, filePaths);
        }

        public FilePath FilePath { get { return FilePaths.FirstOrDefault(); } }
        public IEnumerable<FilePath> FilePaths { get; private set; }
        public DialogUserChoice UserChoice { get; private set; }

        public FileBrowserDialogResult(DialogUserChoice dialogResult, params FilePath[] filePaths)
        {
            UserChoice = dialogResult;
            FilePaths = filePaths;
        }
    }
}
