/*
 * Typed access to the "ManageExternalFiles" component's stored settings, each kept under a small
 * numeric key. Getters read through the provider with a fallback default, and setters write
 * straight back. The list of search directories is packed into one string of "path>IsLocked|"
 * entries and unpacked when read. The constructor initializes the provider with the component name
 * before any property can be used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Connecter.ViewModels.ManageExternalFiles
{
    class ExternalFilesSettingsProvider
    {
        private const string ComponentName = "ManageExternalFiles";
        private readonly IComponentSettingsProvider mSettingsProvider;

        /// <summary>
        /// These numbers are the stored keys. Renumbering one makes previously saved values
        /// unreachable under their property.
        /// </summary>
        private static class SettingsID
        {
            public const ushort DirectoriesForSearch = 1;
            public const ushort SearchInSubfolders = 2;
            public const ushort RelinkDiscoeredFiles = 3;
            public const ushort UseFirstFoundPaths = 4;
            public const ushort CopyExternalFilesOptions = 5;
            public const ushort SearchMissingFilesOnly = 6;
            public const ushort ApplyChangesToAllFileInstances = 7;
            public const ushort WindowWidth = 8;
            public const ushort WindowHeight = 9;
            public const ushort MEFWindowSettings = 10;
            public const ushort ShowDetailsPanel = 11;
        }

        /// <summary>
        /// Backed by the ShowDetailsPanel key and defaults to true when nothing is stored.
        /// </summary>
        public bool ShowPreviews
        {
            get { return mSettingsProvider.TryGetBoolValue(SettingsID.ShowDetailsPanel, true); }
            set { mSettingsProvider.SetBoolValue(SettingsID.ShowDetailsPanel, value); }
        }

        public bool SearchInSubfolders
        {
            get { return mSettingsProvider.TryGetBoolValue(SettingsID.SearchInSubfolders, false); }
            set { mSettingsProvider.SetBoolValue(SettingsID.SearchInSubfolders, value); }
        }

        public bool RelinkDiscoveredFiles
        {
            get { return mSettingsProvider.TryGetBoolValue(SettingsID.RelinkDiscoeredFiles, false); }
            set { mSettingsProvider.SetBoolValue(SettingsID.RelinkDiscoeredFiles, value); }
        }

        public bool SearchMissingFilesOnly
        {
            get { return mSettingsProvider.TryGetBoolValue(SettingsID.SearchMissingFilesOnly, false); }
            set { mSettingsProvider.SetBoolValue(SettingsID.SearchMissingFilesOnly, value); }
        }

        public bool UseFirstFoundPaths
        {
            get { return mSettingsProvider.TryGetBoolValue(SettingsID.UseFirstFoundPaths, false); }
            set { mSettingsProvider.SetBoolValue(SettingsID.UseFirstFoundPaths, value); }
        }

        public bool ApplyChangesToAllFileInstances
        {
            get { return mSettingsProvider.TryGetBoolValue(SettingsID.ApplyChangesToAllFileInstances, false); }
            set { mSettingsProvider.SetBoolValue(SettingsID.ApplyChangesToAllFileInstances, value); }
        }

        public int WindowWidth
        {
            get 
            {
                // The explicit Exists check supplies 1249 only when no width was ever saved. A
                // stored value is returned through TryGetIntValue with 0 as its fallback.
                if (mSettingsProvider.Exists(SettingsID.WindowWidth) == false)
                    return 1249;
                return mSettingsProvider.TryGetIntValue(SettingsID.WindowWidth, 0);
            }
            set { mSettingsProvider.SetIntValue(SettingsID.WindowWidth, value); }
        }

        public int WindowHeight
        {
            get 
            {
                // Same pattern as WindowWidth, with 540 as the height when nothing is stored.
                if (mSettingsProvider.Exists(SettingsID.WindowHeight) == false) 
                    return 540;
                return mSettingsProvider.TryGetIntValue(SettingsID.WindowHeight, 0);
            }
            set { mSettingsProvider.SetIntValue(SettingsID.WindowHeight, value); }
        }

        public MEFWindowSettings MEFWindowSettings
        {
            get { return mSettingsProvider.TryGetSettingValueJSON<MEFWindowSettings>(SettingsID.MEFWindowSettings); }
            set { mSettingsProvider.SetSettingValueJSON(SettingsID.MEFWindowSettings, value); }
        }

        public CopyExternalFilesOptions CopyExternalFilesOptions
        {
            // Parsed back from the stored name, with None as the default.
            get { return mSettingsProvider.TryGetEnumValue(SettingsID.CopyExternalFilesOptions, CopyExternalFilesOptions.None); }
            // Stored as the enum name, so renaming an enum member turns saved values into the
            // None default.
            set { mSettingsProvider.SetStringValue(SettingsID.CopyExternalFilesOptions, value.ToString()); }
        }

        public IEnumerable<DirectoryForSearch> DirectoriesForSearch
        {
            get
            {
                string directoriesForSearchSettingValue = mSettingsProvider.TryGetStringValue(SettingsID.DirectoriesForSearch);
                // Null and empty both mean "no directories". The setter writes an empty string for
                // an empty sequence, so the two round-trip.
                if (String.IsNullOrEmpty(directoriesForSearchSettingValue))
                    return Enumerable.Empty<DirectoryForSearch>();
                return ParseDirectoriesForSearchSettingValue(directoriesForSearchSettingValue);
            }
            set
            {
                var settingValue = String.Empty;
                if (value.Any())
                    settingValue = CreateDirectoriesForSearchSettingValue(value);
                mSettingsProvider.SetStringValue(SettingsID.DirectoriesForSearch, settingValue);
            }
        }

        public ExternalFilesSettingsProvider(IComponentSettingsProvider settingsProvider)
        {
            mSettingsProvider = settingsProvider;
            mSettingsProvider.Initialize(ComponentName);
        }

        private IEnumerable<DirectoryForSearch> ParseDirectoriesForSearchSettingValue(string directoriesForSearchSettingValue)
        {
            // Each part is expected to look like "C:\Maps>True": the path, a '>' separator, then
            // the lock flag.
            var parts = directoriesForSearchSettingValue.ToStringArray('|');
            List<DirectoryForSearch> result = new List<DirectoryForSearch>();
            foreach (var part in parts)
            {

                // Characters before the first '>' form the path. With no '>' the whole part
                // becomes the path and isLockedStartIndex stays -1.
                int isLockedStartIndex = -1;
                var pathBuilder = new StringBuilder();
                for (int i = 0; i < part.Length; i++)
                {
                    char c = part[i];
                    if (c == '>')
                    {
                        isLockedStartIndex = i + 1;
                        break;
                    }
                    else
                        pathBuilder.Append(c);
                }

                bool isLocked = false;
                // Parsing happens only when at least two characters follow '>'. For "C:\Maps>True"
                // the '>' is at index 7, so the start is 8 and 8 < 11, and "True" is parsed. A
                // missing flag, or one Boolean.TryParse rejects, leaves the directory unlocked.
                if (isLockedStartIndex > -1 && isLockedStartIndex < part.Length - 1)
                    Boolean.TryParse(part.Substring(isLockedStartIndex), out isLocked);

                DirectoryForSearch directoryForSearch = new DirectoryForSearch(pathBuilder.ToString(), isLocked);
                result.Add(directoryForSearch);
            }
            return result;
        }

        private string CreateDirectoriesForSearchSettingValue(IEnumerable<DirectoryForSearch> value)
        {
            var sb = new StringBuilder();
            foreach (var item in value)
                sb.AppendFormat("{0}>{1}|", item.FullPath, item.IsLocked);
            return sb.ToString();
        }
    }

    internal sealed class DirectoryForSearch
    {
        public readonly string FullPath;
        public readonly bool IsLocked;

        public DirectoryForSearch(string fullPath, bool isLocked)
        {
            this.FullPath = fullPath;
            this.IsLocked = isLocked;
        }
    }
}
