/*
 * Wraps the file and folder browser dialogs in one-call helpers that build the options object,
 * show the dialog, and turn the result into a single path, a sequence of paths, a bool or a
 * callback. Cancellation comes back as a sentinel rather than an exception: FilePath.Empty,
 * DirectoryPath.Empty or an empty sequence whenever the user choice is anything other than OK. No
 * Async method shows a dialog itself. Each passes the matching synchronous helper to SendWorkAsync
 * at DispatcherPriority.Normal and returns that task, so the synchronous helpers hold all the
 * options setup and result mapping. Most overloads only fill in "Select file" or "Select folder"
 * and forward.
 */
using Connecter.IO;
using sybelio;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Connecter.Services
{
    public static class FileFolderBrowserDialogsExtensions
    {
        /// <summary>
        /// Shows a single-file picker and returns the chosen path, or FilePath.Empty for any choice
        /// other than OK, so callers test IsNullOrEmpty instead of the user choice. The dialog
        /// argument is not null-checked, which is the CA1062 message suppressed here.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            MessageId = "0")]
        public static FilePath BrowseForFile(
            this IFileBrowserDialog dialog,
            string message = "Select file",
            DialogFilesFilter filter = null)
        {
            var options = new FileBrowserDialogOptions(message)
            {
                CanSelectMultipleFiles = false,
                Filter = filter
            };

            var result = dialog.ShowDialog(options);

            if (result.UserChoice == DialogUserChoice.OK)
            {
                return result.FilePath;
            }
            else
            {
                return FilePath.Empty;
            }
        }

        /// <summary>
        /// Multi-select variant: returns result.FilePaths on OK and an empty sequence otherwise, so
        /// a cancelled dialog can be enumerated like a selection of zero files without a null
        /// check. Unlike the single-file overload, message has no default here.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            MessageId = "0")]
        public static IEnumerable<FilePath> BrowseForMultipleFiles(
            this IFileBrowserDialog dialog,
            string message,
            DialogFilesFilter filter = null)
        {
            var options = new FileBrowserDialogOptions(message)
            {
                CanSelectMultipleFiles = true,
                Filter = filter
            };

            var result = dialog.ShowDialog(options);

            if (result.UserChoice == DialogUserChoice.OK)
            {
                return result.FilePaths;
            }
            else
            {
                return Enumerable.Empty<FilePath>();
            }
        }

        /// <summary>
        /// Same mapping as the first BrowseForFile, but fileName is also placed in the options. The
        /// async overloads that take a fileName all end here, some passing null for it.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            MessageId = "0")]
        public static FilePath BrowseForFile(
            this IFileBrowserDialog dialog,
            string message,
            FileName fileName,
            DialogFilesFilter filter = null)
        {
            var options = new FileBrowserDialogOptions(message)
            {
                CanSelectMultipleFiles = false,
                Filter = filter,
                FileName = fileName
            };

            var result = dialog.ShowDialog(options);

            if (result.UserChoice == DialogUserChoice.OK)
            {
                return result.FilePath;
            }
            else
            {
                return FilePath.Empty;
            }
        }

        /// <summary>
        /// Shows the folder dialog with only a message set and returns the raw result, so the
        /// caller inspects UserChoice itself. No RootFolder or initial directory is set.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            MessageId = "0")]
        public static FolderBrowserDialogResult ShowDialog(
            this IFolderBrowserDialog dialog,
            string message = "Select folder")
        {
            return dialog.ShowDialog(new FolderBrowserDialogOptions(message));
        }

        /// <summary>
        /// Uses Environment.SpecialFolder.MyComputer as the root and maps a non-OK choice to
        /// DirectoryPath.Empty. The bool overload and the message-only async overload both route
        /// through here, so they share this root folder.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            MessageId = "0")]
        public static DirectoryPath BrowseForFolder(
            this IFolderBrowserDialog dialog,
            string message = "Select folder")
        {
            var options = new FolderBrowserDialogOptions(message)
            {
                RootFolder = Environment.SpecialFolder.MyComputer
            };

            var result = dialog.ShowDialog(options);

            if (result.UserChoice == DialogUserChoice.OK)
            {
                return result.DirectoryPath;
            }
            else
            {
                return DirectoryPath.Empty;
            }
        }

        /// <summary>
        /// Sets InitialDirectoryPath instead of RootFolder, so the MyComputer root used by the
        /// message-only overload does not apply here.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            MessageId = "0")]
        public static DirectoryPath BrowseForFolder(
            this IFolderBrowserDialog dialog,
            DirectoryPath initialDirectoryPath,
            string message = "Select folder")
        {
            var options = new FolderBrowserDialogOptions(message)
            {
                InitialDirectoryPath = initialDirectoryPath
            };

            var result = dialog.ShowDialog(options);

            if (result.UserChoice == DialogUserChoice.OK)
            {
                return result.DirectoryPath;
            }
            else
            {
                return DirectoryPath.Empty;
            }
        }

        /// <summary>
        /// Try-style wrapper. folderPath always receives the result of the message-only overload,
        /// and the return value is true only when that path is neither null nor empty. False
        /// therefore covers both a cancelled dialog and an OK that came back with an empty path.
        /// </summary>
        [SuppressMessage(
           "Microsoft.Design",
           "CA1062:Validate arguments of public methods",
           MessageId = "0")]
        public static bool BrowseForFolder(
            this IFolderBrowserDialog dialog,
            string message,
            out DirectoryPath folderPath)
        {
            folderPath = BrowseForFolder(dialog, message);

            return folderPath.IsNullOrEmpty() == false;
        }

        /// <summary>
        /// Callback form with the same MyComputer root as the message-only overload. The branch
        /// follows UserChoice, not the path, so onFolderSelected runs on OK even if the path is
        /// empty. onFolderSelected must be non-null once OK is chosen, while a null onCancelled is
        /// simply skipped.
        /// </summary>
        [SuppressMessage(
           "Microsoft.Design",
           "CA1062:Validate arguments of public methods",
           MessageId = "0")]
        public static void BrowseForFolder(
            this IFolderBrowserDialog dialog,
            string message,
            Action<DirectoryPath> onFolderSelected,
            Action onCancelled = null)
        {
            var options = new FolderBrowserDialogOptions(message)
            {
                RootFolder = Environment.SpecialFolder.MyComputer
            };

            var result = dialog.ShowDialog(options);

            if (result.UserChoice == DialogUserChoice.OK)
            {
                onFolderSelected(result.DirectoryPath);
            }
            else
            {
                onCancelled?.Invoke();
            }
        }

        public static Task<FilePath> BrowseForFileAsync(
            this IFileBrowserDialog dialog,
            DialogFilesFilter filter = null)
        {
            return BrowseForFileAsync(dialog, "Select file", filter);
        }

        public static Task<FilePath> BrowseForFileAsync(
            this IFileBrowserDialog dialog,
            string message,
            DialogFilesFilter filter = null)
        {
            // Runs the synchronous BrowseForFile inside SendWorkAsync at Normal priority. The task
            // yields FilePath.Empty on cancel, exactly as the synchronous call does.
            return dialog.SendWorkAsync(() => BrowseForFile(dialog, message, filter), DispatcherPriority.Normal);
        }

        public static Task<IEnumerable<FilePath>> BrowseForMultipleFilesAsync(
            this IFileBrowserDialog dialog,
            DialogFilesFilter filter = null)
        {
            return BrowseForMultipleFilesAsync(dialog, "Select file", filter);
        }

        public static Task<IEnumerable<FilePath>> BrowseForMultipleFilesAsync(
            this IFileBrowserDialog dialog,
            string message,
            DialogFilesFilter filter = null)
        {
            // Same dispatch pattern for multi-select; the task yields an empty sequence on cancel.
            return dialog.SendWorkAsync(() => BrowseForMultipleFiles(dialog, message, filter), DispatcherPriority.Normal);
        }

        /// <summary>
        /// The Action-based overloads below all funnel into the five-parameter overload, passing
        /// "Select file" and null for whichever of fileName and filter they do not take.
        /// </summary>
        public static Task BrowseForFileAsync(
            this IFileBrowserDialog dialog,
            Action<FilePath> onFileSelected)
        {
            return dialog.BrowseForFileAsync("Select file", null, null, onFileSelected);
        }

        public static Task BrowseForFileAsync(
            this IFileBrowserDialog dialog,
            DialogFilesFilter filter,
            Action<FilePath> onFileSelected)
        {
            return dialog.BrowseForFileAsync("Select file", null, filter, onFileSelected);
        }

        public static Task BrowseForFileAsync(
            this IFileBrowserDialog dialog,
            FileName fileName,
            DialogFilesFilter filter,
            Action<FilePath> onFileSelected)
        {
            return dialog.BrowseForFileAsync("Select file", fileName, filter, onFileSelected);
        }

        public static Task BrowseForFileAsync(
            this IFileBrowserDialog dialog,
            DialogFilesFilter filter,
            Action<FilePath> onFileSelected,
            Action onCanceled)
        {
            return dialog.BrowseForFileAsync("Select file", null, filter, onFileSelected, onCanceled: onCanceled);
        }

        /// <summary>
        /// The dialog and the chosen callback run together inside the single work item given to
        /// SendWorkAsync. Cancel is decided by the path, not the user choice: BrowseForFile returns
        /// FilePath.Empty for any non-OK choice, and an OK with an empty path is treated the same
        /// way, calling onCanceled only if it was given.
        /// </summary>
        public static Task BrowseForFileAsync(
            this IFileBrowserDialog dialog,
            string message,
            FileName fileName,
            DialogFilesFilter filter,
            Action<FilePath> onFileSelected,
            Action onCanceled = null)
        {
            return dialog.SendWorkAsync(() =>
            {
                var filePath = BrowseForFile(dialog, message, fileName, filter);
                if (filePath.IsNullOrEmpty())
                {
                    onCanceled?.Invoke();
                }
                else
                {
                    onFileSelected(filePath);
                }
            },
            DispatcherPriority.Normal);
        }

        /// <summary>
        /// The Func-based overloads forward to the six-parameter overload with null for fileName
        /// and onCanceledAsync, so a cancel there does nothing.
        /// </summary>
        public static Task BrowseForFileAsync(
            this IFileBrowserDialog dialog,
            Func<FilePath, Task> onFileSelectedAsync)
        {
            return dialog.BrowseForFileAsync("Select file", null, null, onFileSelectedAsync, null);
        }

        public static Task BrowseForFileAsync(
            this IFileBrowserDialog dialog,
            DialogFilesFilter filter,
            Func<FilePath, Task> onFileSelectedAsync)
        {
            return dialog.BrowseForFileAsync("Select file", null, filter, onFileSelectedAsync, null);
        }

        /// <summary>
        /// Unlike the Action form, only the dialog runs inside SendWorkAsync, and the callbacks are
        /// awaited after it returns. Because of ConfigureAwait(false), they may resume on a
        /// thread-pool thread rather than the caller's context, so a callback that touches UI state
        /// must marshal back itself.
        /// </summary>
        public static async Task BrowseForFileAsync(
            this IFileBrowserDialog dialog,
            string message,
            FileName fileName,
            DialogFilesFilter filter,
            Func<FilePath, Task> onFileSelectedAsync,
            Func<Task> onCanceledAsync)
        {
            FilePath selectedFile = await dialog
                .SendWorkAsync(() => BrowseForFile(dialog, message, fileName, filter), DispatcherPriority.Normal)
                .ConfigureAwait(false);

            // A null or empty path counts as cancel. When onCanceledAsync is null, the method just
            // completes.
            if (selectedFile.IsNullOrEmpty())
            {
                if (onCanceledAsync != null)
                {
                    await onCanceledAsync().ConfigureAwait(false);
                }
            }
            else
            {
                await onFileSelectedAsync(selectedFile).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Wraps the message-only BrowseForFolder, so the MyComputer root applies. The
        /// initial-directory overload below does not use that root.
        /// </summary>
        public static Task<DirectoryPath> BrowseForFolderAsync(
            this IFolderBrowserDialog dialog,
            string message = "Select folder")
        {
            return dialog.SendWorkAsync(() => BrowseForFolder(dialog, message), DispatcherPriority.Normal);
        }

        public static Task<DirectoryPath> BrowseForFolderAsync(
            this IFolderBrowserDialog dialog,
            DirectoryPath initialDirectoryPath,
            string message = "Select folder")
        {
            return dialog.SendWorkAsync(() => BrowseForFolder(dialog, initialDirectoryPath, message), DispatcherPriority.Normal);
        }

        public static Task BrowseForFolderAsync(
            this IFolderBrowserDialog dialog,
            string message,
            Action<DirectoryPath> onFolderSelected,
            Action onCancelled = null)
        {
            // Both callbacks run inside the work item, and the choice between them follows
            // UserChoice, as in the synchronous callback overload.
            return dialog.SendWorkAsync(() => BrowseForFolder(dialog, message, onFolderSelected, onCancelled), DispatcherPriority.Normal);
        }
    }
}
