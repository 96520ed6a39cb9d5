/*
 * Keeps integration settings in a JSON file and exposes each setting as a property. Nothing is
 * cached. Every getter reads and parses the whole file, and every setter goes through
 * UpdateSettings, which reads, changes one field and writes the file back under a lock. The two
 * read paths differ on failure: getters fall back to defaults for any error, while updates fall
 * back only when the file is missing or unparsable. A setter on a missing file creates it, with
 * every other field at its default (null strings, port 0).
 */
using sybelio.IO;
using Newtonsoft.Json;
using Connecter.IO;
using System;

namespace Connecter.Components.Integration
{
    internal class JsonSettingsDocument
    {
        private const string SettingsFileName = "IntegrationSettings.json";

        private readonly IFileSystem mFileSystem;
        /// <summary>
        /// Serializes only the read-modify-write in UpdateSettings; getters read without taking it.
        /// </summary>
        private readonly object mLock = new object();

        public FilePath FilePath { get; private set; }

        public string WorkspaceType
        {
            get
            {
                return GetSettings().WorkspaceType;
            }

            set
            {
                UpdateSettings(s => s.WorkspaceType = value);
            }
        }

        public int XmlMessagingTcpPort
        {
            get
            {
                // With no file or a corrupt one, this yields 0, the int default, since GetSettings
                // substitutes a fresh JsonSettingsDTO.
                return GetSettings().XmlMessagingTcpPort;
            }

            set
            {
                UpdateSettings(s => s.XmlMessagingTcpPort = value);
            }
        }

        public int JsonMessagingTcpPort
        {
            get
            {
                return GetSettings().JsonMessagingTcpPort;
            }

            set
            {
                UpdateSettings(s => s.JsonMessagingTcpPort = value);
            }
        }

        public string MessagesDirectoryPath
        {
            get
            {
                return GetSettings().MessagesDirectoryPath;
            }

            set
            {
                UpdateSettings(s => s.MessagesDirectoryPath = value);
            }
        }

        public string ClientSessionsDirectoryPath
        {
            get
            {
                return GetSettings().ClientSessionsDirectoryPath;
            }

            set
            {
                UpdateSettings(s => s.ClientSessionsDirectoryPath = value);
            }
        }

        public string PreviewStudiosLibraryDirectoryPath
        {
            get
            {
               return GetSettings().PreviewStudiosLibraryDirectoryPath;
            }

            set
            {
                UpdateSettings(s => s.PreviewStudiosLibraryDirectoryPath = value);
            }
        }

        public JsonSettingsDocument(IFileSystem fileSystem, Connecter.IO.DirectoryPath folderPath)
        {
            mFileSystem = fileSystem;
            // The file always sits directly in the given folder under the fixed settings file
            // name.
            FilePath = folderPath.GetFilePath(SettingsFileName);
        }

        public void Initialize()
        {

        }

        private JsonSettingsDTO GetSettings()
        {
            JsonSettingsDTO result = null;
            try
            {
                var data = mFileSystem.ReadFileBytes(FilePath);
                result = JSONSerializer.Instance.DeserializeFromBytes<JsonSettingsDTO>(data);
            }
            catch(Exception)
            {
                //If the file doesn't exist or is corrupt for some reason then create a new file.
                //result should stay null and will be filled in in the code below.
            }

            // Covers both a swallowed read or parse failure and a deserializer that returns null
            // for the content.
            if (result == null)
            {
                result = new JsonSettingsDTO();
            }

            return result;
        }

        private void SaveSettings(JsonSettingsDTO settings)
        {
            // Written indented, so the file stays readable when edited by hand.
            var data = JSONSerializer.Instance.SerializeToBytes(settings, Formatting.Indented);
            mFileSystem.WriteDataToFile(FilePath, data);
        }

        /// <summary>
        /// The lock stops two setters from reading the same snapshot, where the second save would
        /// drop the first change. For example, setting both ports at once could otherwise lose one
        /// of them.
        /// </summary>
        private void UpdateSettings(Action<JsonSettingsDTO> action)
        {
            lock (mLock)
            {
                var settings = ReadSettingsForUpdate();
                action(settings);
                SaveSettings(settings);
            }
        }   

        /// <summary>
        /// Like GetSettings, but only a missing or corrupt file yields defaults; any other read
        /// failure, such as a locked file, is thrown so the stored settings are not overwritten.
        /// </summary>
        private JsonSettingsDTO ReadSettingsForUpdate()
        {
            JsonSettingsDTO result = null;
            try
            {
                var data = mFileSystem.ReadFileBytes(FilePath);
                result = JSONSerializer.Instance.DeserializeFromBytes<JsonSettingsDTO>(data);
            }
            catch (System.IO.FileNotFoundException)
            {
            }
            catch (System.IO.DirectoryNotFoundException)
            {
            }
            catch (JsonException)
            {
            }

            // A missing or unparsable file becomes an empty DTO, so the update writes a fresh file
            // holding only the changed field plus defaults.
            return result ?? new JsonSettingsDTO();
        }
    }

    internal class JsonSettingsDTO
    {
        public string WorkspaceType { get; set; }
        public int XmlMessagingTcpPort { get; set; }
        public int JsonMessagingTcpPort { get; set; }
        public string MessagesDirectoryPath { get; set; }
        public string ClientSessionsDirectoryPath { get; set; }
        public string PreviewStudiosLibraryDirectoryPath { get; set; }
    }

}
