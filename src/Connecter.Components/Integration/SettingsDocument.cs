/*
 * Keeps integration settings in settings.xml as setting elements, each with a key attribute and a
 * text value. Initialize must run first. It creates the folder and file if needed and loads the
 * document into memory. The properties then work on that in-memory copy under mReadWriteLock. A
 * setter writes the file only when it adds a key or changes a value, and reads never touch the
 * disk again. Missing keys read as an empty string, or as -1 for the port settings.
 */
using sybelio.IO;
using Connecter.IO;
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Connecter.Components.Integration
{
    internal class SettingsDocument
    {
        private const string SettingsFileName = "settings.xml";
        /// <summary>
        /// The default document holds an empty settings root; it is used when creating the file and
        /// when replacing an unreadable one.
        /// </summary>
        private const string SettingsFileContent = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n<settings></settings>";

        private readonly IFileSystem mFileSystem;
        /// <summary>
        /// Null until Initialize runs; any property used before then fails when GetSettingsNode
        /// dereferences it.
        /// </summary>
        private XDocument mSettingsDocument;

        public FilePath FilePath { get; private set; }

        public string WorkspaceType
        {
            get
            {
                return TryGetSettingValue("WorkspaceType");
            }

            set
            {
                SetSettingValue("WorkspaceType", value);
            }
        }

        public int XmlMessagingTcpPort
        {
            get
            {
                string value = TryGetSettingValue("XmlMessagingTcpPort");

                // Example: a missing key gives "" and so -1, and "8080" gives 8080. A non-numeric
                // value such as "abc" makes int.Parse throw FormatException.
                if (value.IsNullOrEmpty())
                {
                    return -1;
                }

                return int.Parse(value);
            }

            set
            {
                SetSettingValue("XmlMessagingTcpPort", value.ToString());
            }
        }

        public int JsonMessagingTcpPort
        {
            get
            {
                string value = TryGetSettingValue("JsonMessagingTcpPort");

                if (value.IsNullOrEmpty())
                {
                    return -1;
                }

                return int.Parse(value);
            }

            set
            {
                SetSettingValue("JsonMessagingTcpPort", value.ToString());
            }
        }

        public string MaxIntegrationVersion
        {
            get
            {
                return TryGetSettingValue("MaxIntegrationVersion");
            }

            set
            {
                SetSettingValue("MaxIntegrationVersion", value);
            }
        }

        public string PreviewStudiosLibraryDirectoryPath
        {
            get
            {
                return TryGetSettingValue("PreviewStudiosLibraryDirectoryPath");
            }

            set
            {
                SetSettingValue("PreviewStudiosLibraryDirectoryPath", value);
            }
        }

        /// <summary>
        /// Ensures thread-safety for the settings document.
        /// </summary>
        private readonly object mReadWriteLock = new object();

        public SettingsDocument(IFileSystem fileSystem, Connecter.IO.DirectoryPath folderPath)
        {
            mFileSystem = fileSystem;
            FilePath = folderPath.GetFilePath(SettingsFileName);
        }

        public void Initialize()
        {
            // A missing directory implies a missing file, so both are created. Otherwise only the
            // file is created, and only if it is absent.
            if (!mFileSystem.DirectoryExists(FilePath.DirectoryPath))
            {
                mFileSystem.CreateDirectory(FilePath.DirectoryPath);
                mFileSystem.CreateFile(FilePath.FullPath, Encoding.ASCII.GetBytes(SettingsFileContent));
            }
            else if (!mFileSystem.FileExists(FilePath))
            {
                mFileSystem.CreateFile(FilePath.FullPath, Encoding.ASCII.GetBytes(SettingsFileContent));
            }

            try
            {
                mSettingsDocument = XDocument.Load(FilePath.FullPath);
            }
            catch (Exception e)
            {
                // Any load failure is handled here, not only bad XML. The file is then overwritten
                // with the default content, so every setting stored in it is lost.
                sybelio.Diagnostics.Log.Error(e, "Error while loading max plugin settings file {0}", FilePath);

                //safest choice is to overwrite the old file
                mFileSystem.WriteDataToFile(FilePath.FullPath, Encoding.ASCII.GetBytes(SettingsFileContent));
                mSettingsDocument = XDocument.Load(FilePath.FullPath);
            }
        }

        private void Save()
        {
            try
            {
                mSettingsDocument.Save(FilePath.FullPath);
            }
            catch (Exception e)
            {
                // Failures are only logged, so the in-memory value stays changed while the file
                // keeps the old one until a later save succeeds.
                sybelio.Diagnostics.Log.Error(e, "error while saving xml settings file");
            }
        }

        private XElement GetSettingsNode()
        {
            return mSettingsDocument.Root;
        }

        private string TryGetSettingValue(string settingKey)
        {
            string result = string.Empty;
            bool foundResult = false;
            lock (mReadWriteLock)
            {
                // Searches all descendants and takes the first element whose key matches. An
                // element with no key attribute casts to null and never matches a real key.
                XElement settingElement = GetSettingsNode().Descendants("setting").FirstOrDefault(n => (string)n.Attribute("key") == settingKey);

                if (settingElement != null)
                {
                    foundResult = true;
                    result = settingElement.Value;
                }
            }

            // A missing key and a key with an empty value both come back as string.Empty, so
            // callers cannot tell the two apart.
            if (foundResult == false)
            {
                return string.Empty;
            }
            else
            {
                return result;
            }
        }

        private void SetSettingValue(string settingKey, string value)
        {
            lock (mReadWriteLock)
            {
                // A new key is added as a child of the root and saved at once. An existing key is
                // saved only if its text actually changes. For example, setting WorkspaceType to
                // its current value causes no file write.
                XElement settingElement = GetSettingsNode().Descendants("setting").FirstOrDefault(n => (string)n.Attribute("key") == settingKey);

                if (settingElement == null)
                {
                    XElement settingsNode = GetSettingsNode();

                    settingsNode.Add(
                        new XElement("setting",
                            new XAttribute("key", settingKey),
                                value));

                    Save();
                }
                else
                {
                    if (string.Equals(settingElement.Value, value) == false)
                    {
                        settingElement.Value = value;
                        Save();
                    }
                }
            }
        }
    }
}
