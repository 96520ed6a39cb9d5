using System;
using System.IO;

namespace Connecter.Model.ItemsCatalogger
{
    /// <summary>Contains configuration settings for items catalogger.</summary>
    public static class ItemsCataloggerDescriptor
    {
        /// <summary>Component name.</summary>
        public const string ComponentName = "ItemsCatalogger";

        /// <summary>Version.</summary>
        public static readonly Version Version = new Version(1, 0);

        /// <summary>
        /// This shares its file name with the image items catalogger and is kept apart only by the
        /// component folder name.
        /// </summary>
        private const string OperationsFileName = "last_operation.json";

        /// <summary>Gets the full path of the operations file.</summary>
        /// <param name="settingsManager">Settings manager.</param>
        public static string GetOperationsFileFullPath(ISettingsManager settingsManager)
        {
            // ComponentName is a const, so its value is compiled into calling assemblies. Changing
            // it also moves this file to a different folder.
            return Path.Combine(settingsManager.ComponentsDataDirectory.FullPath, ComponentName, OperationsFileName);
        }
    }
}
