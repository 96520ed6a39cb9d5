/*
 * Helpers that configure a file or folder browser dialog, show it and return the chosen path. The
 * async variants run the same synchronous helpers through the dialog's IDispatcherObject at Normal
 * priority, which requires the dialog to implement that interface.
 */
namespace Connecter.Services {
    #region Directives

    using System;
    using System.Threading.Tasks;
    using System.Windows.Threading;

    #endregion

    public static class FileFolderBrowserDialogsExtensions {
        public static string BrowseForFile(this IFileBrowserDialog dialog, string message) {
            dialog.Title = message;
            // Single selection makes FileName the one chosen file.
            dialog.Multiselect = false;

            // Any result other than OK, such as a cancel, yields string.Empty rather than null, so
            // callers test for an empty string.
            return dialog.ShowDialog() == SimpleModalResult.OK
                   ? dialog.FileName
                   : string.Empty;
        }
        
        public static string BrowseForFolder(this IFolderBrowserDialog dialog, string message) {
            dialog.Title = message;
            // Browsing always starts at the My Computer root, overriding any RootFolder set
            // earlier.
            dialog.RootFolder = Environment.SpecialFolder.MyComputer;

            return dialog.ShowDialog() == SimpleModalResult.OK
                   ? dialog.SelectedPath
                   : string.Empty;
        }

        public static Task <string> BrowseForFileAsync(this IFileBrowserDialog dialog, string message) {
            return ((IDispatcherObject) dialog).SendWorkAsync(() => BrowseForFile(dialog, message), DispatcherPriority.Normal);
        }

        public static Task <string> BrowseForFolderAsync(this IFolderBrowserDialog dialog, string message) {
            return ((IDispatcherObject) dialog).SendWorkAsync(() => BrowseForFolder(dialog, message), DispatcherPriority.Normal);
        }

        public static void FitlerByExtensions(this IFileBrowserDialog dialog, string title, params string[] extensions) {
            // The filter becomes the title, a space, then whatever StringUtil builds from the
            // extensions.
            dialog.Filter = string.Format("{0} {1}", title, StringUtil.ToFileBrowserFilterString(extensions));
        }
    }
}
