/*
 * Carries file-open dialog settings. Only Title is fixed at construction; InitialDirectory starts
 * as DirectoryPath.Empty, and Filter, FileName and both flags keep their default values until set.
 */
using Connecter.IO;

namespace Connecter.Services
{
    public class FileBrowserDialogOptions
    {
        public string Title { get; private set; }
        public DialogFilesFilter Filter { get; set; }
        public DirectoryPath InitialDirectory { get; set; }
        public FileName FileName { get; set; }
        public bool CanSelectMultipleFiles { get; set; }
        public bool ShowErrorIfFileDoesntExist { get; set; }

        public FileBrowserDialogOptions(string title = "Select file")
        {
            Title = title;
            InitialDirectory = DirectoryPath.Empty;
        }
    }
}
