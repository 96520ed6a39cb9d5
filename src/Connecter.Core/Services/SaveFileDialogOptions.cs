/*
 * Carries save dialog settings: a fixed Title, a plain-string FileName, an InitialDirectory that
 * starts as DirectoryPath.Empty, and an optional Filter.
 */
using Connecter.IO;

namespace Connecter.Services
{
    public class SaveFileDialogOptions
    {
        public string Title { get; private set; }
        public string FileName { get; set; }
        public DirectoryPath InitialDirectory { get; set; }
        public DialogFilesFilter Filter { get; set; }

        public SaveFileDialogOptions(string title = "Select file")
        {
            Title = title;
            InitialDirectory = DirectoryPath.Empty;
        }
    }
}
