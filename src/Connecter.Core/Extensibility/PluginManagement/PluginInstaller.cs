/*
 * Installs plugins from zip archives into a folder per plugin and records them in the plugins
 * config. InstallPlugin tracks which step it is on, so that a failure is logged with that step,
 * any half-installed folder is removed and Fail or PluginCorrupted is returned. Once the archive
 * exists it is deleted in every outcome. InstallPlugins runs this over every zip in a folder and
 * logs any exception that escapes.
 */
using System;
using System.IO;
using System.IO.Compression;

using Newtonsoft.Json;

using sybelio.Diagnostics;

using Connecter.IO;

namespace Connecter.Extensibility.PluginManagement
{
    internal static partial class PluginInstaller
    {
        public const string DependenciesDirectoryName = "dependencies";

        public static PluginInstallCommandResult InstallPlugin(PluginsConfig config, string pluginZipFileFullPath, string pluginsDirectoryPath)
        {
            if (!File.Exists(pluginZipFileFullPath))
            {
                // With no archive the method returns before the try block, so the finally block
                // below does not run.
                return PluginInstallCommandResult.PluginNotFound;
            }

			string pluginZipFileName = Path.GetFileNameWithoutExtension(pluginZipFileFullPath);
            string pluginDirectoryPath = Path.Combine(pluginsDirectoryPath, pluginZipFileName);

            InstallStep step = InstallStep.EnsuringDirectory;
            try
            {
                // An existing folder is replaced wholesale, so files from an earlier install do
                // not survive.
                if (Directory.Exists(pluginDirectoryPath))
                {
                    Directory.Delete(pluginDirectoryPath, true);
					Directory.CreateDirectory(pluginDirectoryPath);
                }
                step = InstallStep.ExtractingArchive;
                // ExtractToDirectory throws if a file it writes already exists, which the wipe
                // above prevents.
                ZipFile.ExtractToDirectory(pluginZipFileFullPath, pluginDirectoryPath);

                step = InstallStep.LoadingManifest;
                // The manifest must sit at the archive root and share the zip's name, for example
                // Foo.manifest for Foo.zip.
                string pluginManifestFullPath = PathUtil.Combine(pluginDirectoryPath, string.Format("{0}.manifest", pluginZipFileName));
                var manifest = PluginManifest.LoadFromFile(pluginManifestFullPath);

                step = InstallStep.AddingPluginToConfig;
                // A reinstalled plugin replaces its entry instead of being listed twice.
                config.Plugins.RemoveAll(e => string.Equals(e.Name, pluginZipFileName, StringComparison.OrdinalIgnoreCase));
                config.Plugins.Add(PluginEntry.FromManifest(manifest, pluginManifestFullPath, true));
                config.Save();

                return PluginInstallCommandResult.Success;

            }
            catch (Exception exc)
            {
                string message = string.Empty;
                // AddingPluginToConfig has no case here, so a failure at that step logs an empty
                // step description.
                switch (step)
                {
                    case (InstallStep.EnsuringDirectory):
                        message = "creating plugin directory";
                        break;
                    case (InstallStep.ExtractingArchive):
                        message = "extracting plugin archive";
                        break;
                    case (InstallStep.LoadingManifest):
                        message = "loading manifest file";
                        break;
                }

                Log.Error(exc, "Error occured while {0} for plugin {1}", message, pluginZipFileName);

                if (Directory.Exists(pluginDirectoryPath))
                {
                    Directory.Delete(pluginDirectoryPath, true);
                }

                // Only a failure before extraction counts as Fail; any later failure treats the
                // archive as corrupted.
                return step == InstallStep.EnsuringDirectory ?
                       PluginInstallCommandResult.Fail :
                       PluginInstallCommandResult.PluginCorrupted;
            }
            finally
            {
                // The archive is consumed on success and failure alike, so a bad zip is not
                // retried.
                File.Delete(pluginZipFileFullPath);
            }
        }

        public static void InstallPlugins(PluginsConfig config, string downloadsDirectoryPath, string pluginsDirectoryPath)
        {
            foreach (string pluginZipFileFullPath in Directory.EnumerateFiles(downloadsDirectoryPath, "*.zip"))
            {
                try
                {
                    // InstallPlugin catches most errors itself; this catch handles the rest, such
                    // as a failure of the final zip delete.
                    InstallPlugin(config, pluginZipFileFullPath, pluginsDirectoryPath);
                }
                catch (Exception exc)
                {
                    Log.Error(exc, "Error while installing plugin {0}"
                        , Path.GetFileName(pluginZipFileFullPath));
                }
            }
        }

        private enum InstallStep
        {
            EnsuringDirectory = 0,
            ExtractingArchive = 1,
            LoadingManifest = 2,
            AddingPluginToConfig = 3
		}
    }
}
