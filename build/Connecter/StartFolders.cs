using System;
using System.Collections.Generic;
using System.IO;

namespace Connecter
{
    /// <summary>
    /// The folders the start hands to the init helpers of <see cref="EvleVolication"/>. The
    /// modules directory is the exe's own folder (every Connecter and Sybelio assembly of the
    /// build lies there); the assemblies that EvleVolication loads from the lib folder lie in its
    /// "lib" subfolder only (the build moves them there), so each export is found once.
    /// </summary>
    public class StartFolders
    {
        public const string LibFolderName = "lib";

        public StartFolders(string baseDirectory, string applicationDataDirectory, string defaultUserDataDirectory)
        {
            ModulesDirectories = new[] { baseDirectory };
            LibDirectory = Path.Combine(baseDirectory, LibFolderName);
            ApplicationDataDirectory = applicationDataDirectory;
            PluginsDataDirectory = Path.Combine(applicationDataDirectory, "plugins_data");
            LogsDirectory = Path.Combine(applicationDataDirectory, "logs");
            DefaultUserDataDirectory = defaultUserDataDirectory;
        }

        /// <summary>
        /// The exe's folder, the user's local application data (under the same SybeLio\Connecter
        /// names as the application's registry key) and a Connecter folder in the user's documents.
        /// </summary>
        public static StartFolders ForCurrentUser()
        {
            return new StartFolders(AppDomain.CurrentDomain.BaseDirectory,
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SybeLio", "Connecter"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Connecter"));
        }

        public IEnumerable<string> ModulesDirectories { get; private set; }
        public string LibDirectory { get; private set; }
        public string ApplicationDataDirectory { get; private set; }
        public string PluginsDataDirectory { get; private set; }
        public string LogsDirectory { get; private set; }
        public string DefaultUserDataDirectory { get; private set; }
    }
}
