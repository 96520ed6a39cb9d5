/*
 * Fixes the name and version 1.0 of the items cataloguing component, and resolves its
 * last-operation JSON file under the settings manager's components data directory, using the
 * component name.
 */
using Connecter.IO;
using System;

namespace Connecter.Components.ItemsCatalogger
{
    public static class ItemsCataloggerDescriptor
    {
        public const string ComponentName = "ItemsCatalogger";

        const string OperationsFileName = "last_operation.json";
        public static readonly Version Version = new Version(1, 0);

        public static FilePath GetOperationsFileFullPath(ISettingsManager settingsManager)
        {
            return settingsManager.ComponentsDataDirectory.GetFilePath(ComponentName,
                OperationsFileName);
        }
    }
}
