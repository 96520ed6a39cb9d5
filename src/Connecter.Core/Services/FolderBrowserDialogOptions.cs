/*
 * Carries folder dialog settings: a fixed Title, a RootFolder that starts at MyComputer, and an
 * InitialDirectoryPath left at its default until set.
 */
using System;
using Connecter.IO;

namespace Connecter.Services
{
    public class FolderBrowserDialogOptions
    {
        public string Title { get; private set; }
        public Environment.SpecialFolder RootFolder { get; set; }
        public DirectoryPath InitialDirectoryPath { get; set; }

        public FolderBrowserDialogOptions(string title = "Select folder")
        {
            Title = title;
            RootFolder = Environment.SpecialFolder.MyComputer;
        }
    }
}
