/*
 * Reads and writes integration settings as values of an Integration subkey under the application's
 * registry key: the XML and JSON messaging TCP ports and the client sessions directory. Every
 * access opens the application key writable and creates the Integration subkey if it is missing,
 * so even a read can create it. The keys are disposed after the callback or write.
 */
using System;
using Connecter.IO;
using Microsoft.Win32;

namespace Connecter.Components.Integration
{
    internal static class WIndowsRegistryIntegrationService
    {
        public const string IntegrationRegKeyName = "Integration";

        public const string XmlMessagingTcpPortEntry = "XmlMessagingTcpPort";
        public const string JsonMessagingTcpPortEntry = "JsonMessagingTcpPort";

        public const string ClientSessionsRegistryKeyName = "ClientSessionsDirectoryFullPath";

        public static int GetXmlPort()
        {
            return GetPort(XmlMessagingTcpPortEntry);
        }

        public static int GetJsonPort()
        {
            return GetPort(JsonMessagingTcpPortEntry);
        }

        public static void SaveXmlPortToRegistry(int port)
        {
            SavePortToRegistry(XmlMessagingTcpPortEntry, port);
        }

        public static void SaveJsonPortToRegistry(int port)
        {
            SavePortToRegistry(JsonMessagingTcpPortEntry, port);
        }

        public static DirectoryPath GetSessionsDirectoryFullPath()
        {
            string directoryFullPath = null;
            OpenIntegrationRegistryKey(key =>
            {
                var registryValue = key.GetValue(ClientSessionsRegistryKeyName);
                if (registryValue != null)
                    directoryFullPath = registryValue.ToString();
            });

            // directoryFullPath stays null when the value is absent and is passed to
            // DirectoryPath.Create as it is.
            return DirectoryPath.Create(directoryFullPath);
        }

        public static void SetSessionsDirectoryFullPath(DirectoryPath sessionsDirectoryPath)
        {
            OpenIntegrationRegistryKey(key =>
            {
                key.SetValue(ClientSessionsRegistryKeyName, sessionsDirectoryPath.FullPath);
            });
        }

        private static int GetPort(string portEntry)
        {
            var port = 0;
            OpenIntegrationRegistryKey(integrationRegKey =>
            {
                // Convert.ToInt32 turns a missing (null) value into 0, so an unset port reads as
                // 0. A stored non-numeric string throws FormatException.
                port = Convert.ToInt32(integrationRegKey.GetValue(portEntry));
            });
            return port;
        }

        private static void OpenIntegrationRegistryKey(Action<RegistryKey> action)
        {
            using (var root = WindowsRegistryService.OpenApplicationRegistryKey(true))
            {
                // Opening writable, or creating, lets the caller's action both read and set
                // values.
                var key = root.OpenSubKey(IntegrationRegKeyName, true) ?? root.CreateSubKey(IntegrationRegKeyName);
                using (key)
                    action(key);
            }
        }

        private static void SavePortToRegistry(string portEntry, int port)
        {
            using (var root = WindowsRegistryService.OpenApplicationRegistryKey(true))
            using (var key = root.OpenSubKey(IntegrationRegKeyName, true) ?? root.CreateSubKey(IntegrationRegKeyName))
                key.SetValue(portEntry, port);
        }
    }
}
