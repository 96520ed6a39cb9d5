using System;
using System.IO;

namespace Connecter.Model.ImageItemsCatalogger
{
    /// <summary>Contains configuration settings for the image items catalogger.</summary>
    public static class ImageItemsCataloggerDescriptor
    {
        /// <summary>Component name.</summary>
        public static readonly string ComponentName = "ImageItemsCatalogger";

        /// <summary>Version.</summary>
        public static readonly Version Version = new Version(1, 0);

        /// <summary>
        /// The items catalogger uses the same file name. The two files stay separate only because
        /// each component's name forms its own folder.
        /// </summary>
        private const string OperationsFileName = "last_operation.json";

        /// <summary>Gets the full path of the operations file.</summary>
        /// <param name="settingsManager">Settings manager.</param>
        public static string GetOperationsFileFullPath(ISettingsManager settingsManager)
        {
            // The result looks like <components data
            // directory>\ImageItemsCatalogger\last_operation.json. Path.Combine only builds the
            // string and does not create the folder or the file.
            return Path.Combine(settingsManager.ComponentsDataDirectory.FullPath, ComponentName, OperationsFileName);
        }
    }
}
