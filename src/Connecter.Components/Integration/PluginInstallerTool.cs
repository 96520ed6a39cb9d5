/*
 * Launches the external installer executable at the static ToolPath to install, uninstall or
 * update plugins, encoding the package path and directory lists as command-line switches. Each
 * public method builds its argument string and passes it to RunTool, which waits for the process
 * to finish. RunTool maps exit code 0 to Successful and a cancellation error on start to Canceled;
 * every other outcome throws.
 */
using Connecter.IO;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;

namespace Connecter.Components.Integration
{
    internal static class PluginInstallerTool
    {
        /// <summary>
        /// Must be set before any method here runs; InitializePluginInstallerToolAction assigns it
        /// at startup.
        /// </summary>
        public static string ToolPath;

        private const char DirectoriesSeparator = '|';

        public static PluginInstallerToolResult Install(FilePath packagePath,
            IEnumerable<DirectoryPath> appPluginsFolderPaths)
        {
            return RunTool(BuildInstallArgs(packagePath, appPluginsFolderPaths));
        }

        public static PluginInstallerToolResult Uninstall(IEnumerable<DirectoryPath> pluginRootDirectories)
        {
            return RunTool(BuildUninstallArgs(pluginRootDirectories));
        }

        public static PluginInstallerToolResult Update(FilePath packagePath, IEnumerable<DirectoryPath> pluginRootDirectories)
        {
            return RunTool(BuildUpdateArgs(packagePath, pluginRootDirectories));
        }

        private static PluginInstallerToolResult RunTool(string args)
        {
            PluginInstallerToolResult result = PluginInstallerToolResult.Successful;

            try
            {
                int processExitCode = RunProcess(args);

                if (processExitCode == 0)
                {
                    result = PluginInstallerToolResult.Successful;
                }
                else
                {
                    // This InvalidOperationException is not caught by the Win32Exception handler
                    // below, so a non-zero exit code reaches the caller as an exception.
                    throw new InvalidOperationException("Running installer tool failed");
                }
            }
            catch (Win32Exception ex)
            {
                // Process.Start raises Win32Exception when the process cannot be started. Only
                // native code 1223, named ERROR_CANCELLED here, becomes Canceled; other codes are
                // rethrown.
                const int ERROR_CANCELLED = 1223;

                if (ex.NativeErrorCode == ERROR_CANCELLED)
                {
                    result = PluginInstallerToolResult.Canceled;
                }
                else
                {
                    throw;
                }
            }

            return result;
        }

        private static int RunProcess(string args)
        {
            var process = new Process();
            process.StartInfo = new ProcessStartInfo
            {
                FileName = ToolPath,
                WindowStyle = ProcessWindowStyle.Hidden,
                Arguments = args
            };

            process.Start();
            // Blocks the calling thread until the tool exits, so ExitCode is valid on the next
            // line.
            process.WaitForExit();

            return process.ExitCode;
        }

        private static string BuildInstallArgs(FilePath packagePath, IEnumerable<DirectoryPath> appPluginsFolderPaths)
        {
            // Each value is wrapped in three double quotes on each side, e.g.
            // /pluginzip="""C:\p.zip""".
            return
                $"/action=install /pluginzip=\"\"\"{packagePath}\"\"\" /installdirs=\"\"\"{ConvertDirectoriesToArgValue(appPluginsFolderPaths)}\"\"\"";
        }

        private static string BuildUninstallArgs(IEnumerable<DirectoryPath> pluginRootFolderPaths)
        {
            return
                $"/action=uninstall /pluginrootdirs=\"\"\"{ConvertDirectoriesToArgValue(pluginRootFolderPaths)}\"\"\"";
        }

        private static string BuildUpdateArgs(FilePath packagePath, IEnumerable<DirectoryPath> pluginRootDirectories)
        {
            return $"/action=update /pluginzip=\"\"\"{packagePath}\"\"\" /pluginrootdirs=\"\"\"{ConvertDirectoriesToArgValue(pluginRootDirectories)}\"\"\"";
        }

        private static string ConvertDirectoriesToArgValue(IEnumerable<DirectoryPath> directories)
        {
            // Trim removes separators left at either end of the combined text, e.g. |C:\A|C:\B|
            // becomes C:\A|C:\B.
            return directories.Select(d => d.FullPath).ToString(DirectoriesSeparator).Trim(DirectoriesSeparator);
        }
    }
}
