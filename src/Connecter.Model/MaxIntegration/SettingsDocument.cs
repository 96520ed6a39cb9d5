/*
 * Stores string settings for the max plugin in settings.xml, each as a setting element with a key
 * attribute under the root element. Initialize must run before any property access. It creates the
 * folder and a default file when missing, loads the XML, and replaces an unreadable file with the
 * default. Lookups and changes go through one lock, and each change is saved to disk at once.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Connecter.IO;
using sybelio.Diagnostics;
using sybelio.IO;
using System.IO;

namespace Connecter.Model.MaxIntegration
{
	internal class SettingsDocument
	{
		private readonly IFileSystem mFileSystem;
		private XDocument mSettingsDocument;

		private const string SettingsFileName = "settings.xml";
		private const string SettingsFileContent = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n<settings></settings>";

		private FilePath mSettingsFilePath;

		public SettingsDocument(IFileSystem fileSystem, DirectoryPath folderPath)
		{
			mFileSystem = fileSystem;
			mSettingsFilePath = folderPath.GetFilePath(SettingsFileName);
		}

		public string WorkspaceType
		{
			get { return TryGetSettingValue("WorkspaceType"); }
			set { SetSettingValue("WorkspaceType", value); }
		}

		public void Initialize()
		{
			if (!mFileSystem.DirectoryExists(mSettingsFilePath.DirectoryPath))
			{
				mFileSystem.CreateDirectory(mSettingsFilePath.DirectoryPath);
				mFileSystem.CreateFile(mSettingsFilePath.FullPath, Encoding.ASCII.GetBytes(SettingsFileContent));
			}
			else if (!mFileSystem.FileExists(mSettingsFilePath))
			{
				mFileSystem.CreateFile(mSettingsFilePath.FullPath, Encoding.ASCII.GetBytes(SettingsFileContent));
			}

			try
			{
				mSettingsDocument = XDocument.Load(mSettingsFilePath.FullPath);
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error while loading max plugin settings file {0}", mSettingsFilePath);
				// A file that fails to load is overwritten with the empty template, so every
				// stored setting is lost. The second load is not guarded.
				mFileSystem.WriteDataToFile(mSettingsFilePath.FullPath, Encoding.ASCII.GetBytes(SettingsFileContent));
				mSettingsDocument = XDocument.Load(mSettingsFilePath.FullPath);
			}
		}

		/// <summary>
		/// Guards the in-memory XDocument. Save runs inside this lock when called from
		/// SetSettingValue.
		/// </summary>
		readonly object mReadWriteLock = new object();
		/// <summary>
		/// Save errors are only logged, so the in-memory value can differ from the file until a
		/// later save succeeds.
		/// </summary>
		private void Save()
		{
			try
			{
				mSettingsDocument.Save(mSettingsFilePath.FullPath);
			}
			catch (Exception ex)
			{
				Log.Error(ex, "error while saving xml settings file");
			}
		}

		private XElement GetSettingsNode()
		{
			return mSettingsDocument.Root;
		}

		/// <summary>
		/// Returns an empty string both for a missing key and for a key stored with an empty value,
		/// so callers cannot tell the two apart.
		/// </summary>
		private string TryGetSettingValue(string settingKey)
		{
			var result = string.Empty;

			var hasSetting = false;
			lock (mReadWriteLock)
			{
				var node = GetSettingsNode().Descendants("setting").FirstOrDefault(n => (string) n.Attribute("key") == settingKey);
				if (node != null)
				{
					hasSetting = true;
					result = node.Value;
				}
			}
			if (!hasSetting)
			{
				return string.Empty;
			}
			return result;
		}

		/// <summary>
		/// Adds the element on first use. An existing node is rewritten and saved only when its
		/// value differs, which avoids needless disk writes. With duplicate keys only the first
		/// match is read or changed.
		/// </summary>
		private void SetSettingValue(string settingKey, string value)
		{
			lock (mReadWriteLock)
			{
				var node = GetSettingsNode().Descendants("setting").FirstOrDefault(n => (string)n.Attribute("key") == settingKey);
				if (node == null)
				{
					var settingsNode = GetSettingsNode();
					settingsNode.Add(new XElement("setting", new XAttribute("key", settingKey), value));
					Save();
				}
				else if (!string.Equals(node.Value, value))
				{
					node.Value = value;
					Save();
				}
			}
		}
	}
}
