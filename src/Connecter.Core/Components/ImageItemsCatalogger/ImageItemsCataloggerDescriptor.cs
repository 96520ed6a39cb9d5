/*
 * Fixes the name and version 1.0 of the image-items cataloguing component, and finds its
 * last-operation JSON file by asking the components data directory of the settings manager for a
 * path built from that name.
 */
using Connecter.IO;
using System;

namespace Connecter.Components.ImageItemsCatalogger
{
    public static class ImageItemsCataloggerDescriptor
    {
        public const string ComponentName = "ImageItemsCatalogger";

        private const string OperationsFileName = "last_operation.json";
        public static readonly Version Version = new Version(1, 0);

        public static FilePath GetOperationsFileFullPath(ISettingsManager settingsManager)
        {
            return settingsManager.ComponentsDataDirectory.GetFilePath(ComponentName, OperationsFileName);
        }
    }
}
