/*
 * Windows shell helpers. They open a directory, select a file in Explorer, open a file or URL
 * through Process.Start and show the Open With dialog. They also read the main window's DPI scale
 * and show or hide a window by handle. Overloads that take DirectoryPath or FilePath pass its
 * FullPath on to the string versions. Every process-launching helper catches any exception from
 * starting the process and only logs it, so callers get no error signal, and none of them waits
 * for the started process.
 */
using Connecter.IO;
using sybelio;
using sybelio.Diagnostics;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace Connecter
{
    public static class WindowsUtils
    {
        /// <summary>
        /// Win32 ShowWindow command values: 0 hides the window; 1 activates and displays it,
        /// restoring it if it is minimized or maximized.
        /// </summary>
        private const int SW_HIDE = 0;
        private const int SW_SHOW = 1;

        /// <summary>
        /// P/Invoke to user32 ShowWindow; its return value tells whether the window was visible
        /// before the call, not whether the call succeeded.
        /// </summary>
        [DllImport("User32", EntryPoint = "ShowWindow")]
        private static extern int ShowWindow(IntPtr hwnd, int nCmdShow);

        public static void OpenDirectoryInExplorer(DirectoryPath directoryPath)
        {
            OpenDirectoryInExplorer(directoryPath.FullPath);
        }

        public static void OpenDirectoryInExplorer(string directoryFullPath)
        {
            // Delegates to the shell-execute variant below.
            OpenDirectoryInExplorer_v2(directoryFullPath);
        }

        public static void OpenFileInExplorer(FilePath filePath)
        {
            OpenFileInExplorerCore(filePath.FullPath);
        }

        public static void OpenFileInExplorer(string fileFullPath)
        {
            OpenFileInExplorerCore(fileFullPath);
        }

        public static void OpenFileInExplorer(string directoryFullPath, string fileName)
        {
            OpenFileInExplorerCore(Path.Combine(directoryFullPath, fileName));
        }

        private static void OpenFileInExplorerCore(string fileFullPath)
        {
            // The path is enclosed in quotes, so a file path is passed to explorer as, for example,
            // /select, "C:\a\b.txt".
            string process_argument = "/select, \"" + fileFullPath + "\"";

            try
            {
                // Explorer opens the containing folder with the file selected.
                Process.Start("explorer.exe", process_argument);
            }
            catch (Exception x)
            {
                Log.Error(x, "exception while trying to open explorer and select file: " + fileFullPath);
            }
        }

        private static void OpenDirectoryInExplorer_v1(string directoryFullPath)
        {
            const string PROCESS_COMMAND = "explorer.exe";
            string process_argument = "/root, \"" + directoryFullPath;
            if (process_argument.Last() != '\\')
                process_argument += '\\';

            try
            {
                Process.Start(PROCESS_COMMAND, process_argument);
            }
            catch (Exception x)
            {
                Log.Error(x, "Exception while trying to open Explorer: " + directoryFullPath);
            }
        }

        /// <summary>
        /// Shell-executing a directory with the open verb lets Windows open the folder in its
        /// default handler; the path is given as FileName, not on a command line, so it needs no
        /// quoting.
        /// </summary>
        private static void OpenDirectoryInExplorer_v2(string directoryFullPath)
        {
            var start_info = new ProcessStartInfo()
            {
                FileName = directoryFullPath,
                UseShellExecute = true,
                Verb = "open"
            };

            try
            {
                Process.Start(start_info);
            }
            catch (Exception x)
            {
                Log.Error(x, "Exception while trying to open Explorer: " + directoryFullPath);
            }
        }

        public static void TryOpenFile(string fileFullPath)
        {
            try
            {
                // Passes the path straight to Process.Start; any failure, such as a missing file,
                // is logged only.
                Process.Start(fileFullPath);
            }
            catch (Exception x)
            {
                Log.Error(x, "exception while trying to open file {0}", fileFullPath);
            }
        }

        public static void TryOpenUrl(string url)
        {
            try
            {
                // Same pattern as TryOpenFile, applied to a URL.
                Process.Start(url);
            }
            catch (Exception x)
            {
                Log.Error(x, "exception while trying to open url {0}", url);
            }
        }

        public static void TryRunOpenWith(string fileFullPath)
        {
            try
            {
                string system_path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System);
                string shellParams = Path.Combine(system_path, "shell32.dll");
                // For a system folder of C:\Windows\system32 and file D:\a.txt this builds
                // "C:\Windows\system32\shell32.dll,OpenAs_RunDLL D:\a.txt", which rundll32 runs to
                // show the Open With dialog.
                shellParams = shellParams + ",OpenAs_RunDLL " + fileFullPath;
                Process.Start("rundll32.exe", shellParams);
            }
            catch (Exception x)
            {
                Log.Error(x, "exception while trying to show \"open with\" window: " + fileFullPath);
            }
        }

        public static void TryOpenFileWithDefaultProgram(FilePath filePath)
        {
            TryOpenFileWithDefaultProgram(filePath.FullPath);
        }

        public static void TryOpenFileWithDefaultProgram(string fileFullPath)
        {
            try
            {
                // The same call as TryOpenFile, differing only in its log text.
                Process.Start(fileFullPath);
            }
            catch (Exception x)
            {
                Log.Error(x, "exception while trying to open file: {0}", fileFullPath);
            }
        }

        public static void GetScaleFactors(out double dpiScaleFactorX, out double dpiScaleFactorY)
        {
            // Reads the main window's device transform, e.g. M11 = 1.5 at 150% horizontal scaling.
            // Both factors stay 1 when the window has no presentation source yet.
            // Application.Current.MainWindow is accessed here, so the call must run on the UI
            // thread.
            var mainWindowPresentationSource = PresentationSource.FromVisual(Application.Current.MainWindow);
            dpiScaleFactorX = 1;
            dpiScaleFactorY = 1;

            if (mainWindowPresentationSource != null)
            {
                dpiScaleFactorX = mainWindowPresentationSource.CompositionTarget.TransformToDevice.M11;
                dpiScaleFactorY = mainWindowPresentationSource.CompositionTarget.TransformToDevice.M22;
            }
        }

        public static void ShowWindow(IntPtr handle)
        {
            // Calls the extern with value 1 and ignores its return value.
            ShowWindow(handle, SW_SHOW);
        }

        public static void HideWindow(IntPtr handle)
        {
            // Calls the extern with value 0 and ignores its return value.
            ShowWindow(handle, SW_HIDE);
        }
    }
}
