/*
 * Shows the standard Win32 open-file dialog behind IFileBrowserDialog, exported as one shared MEF
 * part. ShowDialog copies the caller's options into the dialog, shows it modally, and turns the
 * outcome into a FileBrowserDialogResult holding several paths, one path, or a cancellation. The
 * constructor records itself in a static property.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.Win32;

using Connecter.Services;
using IServiceProvider = System.IServiceProvider;

namespace Connecter.Controls
{
    [PartCreationPolicy(CreationPolicy.Shared), Export(typeof(IFileBrowserDialog))]
    internal class FileBrowserDialog : DispatcherObjectBase<IFileBrowserDialog>, IFileBrowserDialog
    {
        /// <summary>
        /// Set by the constructor, so it holds the most recently constructed instance.
        /// </summary>
        internal static FileBrowserDialog Instance { get; private set; }

        [ImportingConstructor]
        public FileBrowserDialog(IDispatcherService dispatcher)
            : base(dispatcher)
        {
            Instance = this;
        }

        public FileBrowserDialogResult ShowDialog(FileBrowserDialogOptions options)
        {
            var commonFileDialog = new OpenFileDialog
            {
                Title = options.Title,
                Multiselect = options.CanSelectMultipleFiles,
                CheckFileExists = options.ShowErrorIfFileDoesntExist,
                Filter = CreateFilterText(options.Filter)
            };

            if (!options.FileName.IsNullOrEmpty())
                commonFileDialog.FileName = options.FileName.Value;

            if (!options.InitialDirectory.IsNullOrEmpty())
                commonFileDialog.InitialDirectory = options.InitialDirectory.FullPath;

            bool? dialogResult = commonFileDialog.ShowDialog();

            // ShowDialog returns a nullable bool; only true counts as a choice, and both false and
            // null produce Canceled.
            if (dialogResult.HasValue && dialogResult.Value)
            {
                // With multi-select on, FileNames is used even when just one file was picked.
                if (options.CanSelectMultipleFiles)
                    return FileBrowserDialogResult.WithFilePaths(commonFileDialog.FileNames.ToFilePaths().ToArray());
                return FileBrowserDialogResult.WithFilePath(commonFileDialog.FileName.ToFilePath());
            }
            else
            {
                return FileBrowserDialogResult.Canceled();
            }
        }

        private string CreateFilterText(DialogFilesFilter filter)
        {
            // A null filter gives an empty Filter string, leaving the dialog without a file-type
            // list.
            if (filter == null)
                return string.Empty;

            // The filter title and the extension string are joined with a single space.
            return string.Format("{0} {1}", filter.Title, filter.Extensions.ToFileBrowserFilterString());
        }
    }
}
