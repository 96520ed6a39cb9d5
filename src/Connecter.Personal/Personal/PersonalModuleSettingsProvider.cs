/*
 * Persists two per-user workspace settings through an injected common settings provider: a startup
 * workspace path, and a '|'-joined list of recent workspace paths. Each is stored under its own
 * numeric key. Initialize must run before other members so the provider knows which settings file
 * to use. Reading the recent list also writes to the store: the startup path is added to the list
 * and saved whenever it is missing. Setting a startup path records it as recent, and removing a
 * path from recent clears the startup setting when the two match.
 */
using Connecter.IO;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Connecter.Personal
{
    internal class PersonalModuleSettingsProvider
    {
        private readonly ICommonSettingsProvider mSettingsProvider;

        public FilePath SettingsFilePath => mSettingsProvider.SettingsFileFullPath;
        
        public bool HasStartupWorkspace => mSettingsProvider.Exists(PersonalSettingsKeys.StartupWorkspace);

        /// <summary>
        /// Empty if not set.
        /// </summary>
        public DirectoryPath StartupWorkspacePath
        {
            get
            {
                if (!HasStartupWorkspace) return DirectoryPath.Empty;
                return mSettingsProvider.GetStringValue(PersonalSettingsKeys.StartupWorkspace).ToDirectoryPath();
            }
            set
            {
                // A null or empty value deletes the key instead of storing an empty string, so
                // HasStartupWorkspace becomes false afterwards.
                if (value.IsNullOrEmpty())
                {
                    mSettingsProvider.DeleteSetting(PersonalSettingsKeys.StartupWorkspace);
                    return;
                }
                mSettingsProvider.SetStringValue(PersonalSettingsKeys.StartupWorkspace, value.FullPath);
                // The path is stored first so the recent-list read below already sees it. For
                // example, setting C:\A adds it inside GetRecentWorkspacePathsHashset and writes
                // the list there, so the Add in AddWorkspacePathToRecent returns false and no
                // second write happens.
                AddWorkspacePathToRecent(value);
            }
        }

        private static class PersonalSettingsKeys
        {
            public const UInt16 StartupWorkspace = 1;
            public const UInt16 RecentWorkspaces = 2;
        }

        public bool HasRecentWorkspaces
        {
            get
            {
                if (!mSettingsProvider.Exists(PersonalSettingsKeys.RecentWorkspaces)) return false;
                var val = mSettingsProvider.GetStringValue(PersonalSettingsKeys.RecentWorkspaces);
                if (val.IsNullOrEmpty()) return false;
                return val.ToStringArray('|').Any();
            }
        }

        public IEnumerable<DirectoryPath> RecentWorkspacePaths
        {
            get
            {
                // Reading goes through the hash set, so duplicates are dropped and the startup
                // path is included. This read may write the list back.
                return GetRecentWorkspacePathsHashset();
            }
            set
            {
                // Replaces the whole stored list with each path's FullPath joined by '|'.
                mSettingsProvider.SetStringValue(PersonalSettingsKeys.RecentWorkspaces, value.Select(d => d.FullPath).ToString('|'));
            }
        }

        public PersonalModuleSettingsProvider(ICommonSettingsProvider settingsProvider)
        {
            mSettingsProvider = settingsProvider;
        }

        public void Initialize(DirectoryPath settingsDirectoryPath)
        {
            mSettingsProvider.Initialize(settingsDirectoryPath, "PersonalSettings");
        }

        public void AddWorkspacePathToRecent(DirectoryPath workspacePath)
        {
            var recentPaths = GetRecentWorkspacePathsHashset();
            if (recentPaths.Add(workspacePath))
            {
                RecentWorkspacePaths = recentPaths;
            }
        }

        public void RemoveWorkspacePathFromRecent(DirectoryPath workspacePath)
        {
            // Returns early when no recent list is stored, leaving the startup setting as it is.
            if (!mSettingsProvider.Exists(PersonalSettingsKeys.RecentWorkspaces)) return;

            var recentPaths = GetRecentWorkspacePathsHashset();
            if (recentPaths.Remove(workspacePath))
            {
                RecentWorkspacePaths = recentPaths;
            }

            var startupPath = this.StartupWorkspacePath;
            if (!startupPath.IsNullOrEmpty() && workspacePath == startupPath)
            {
                // Assigning null takes the setter's empty branch, which deletes the startup key.
                this.StartupWorkspacePath = null;
            }
        }

        private HashSet<DirectoryPath> GetRecentWorkspacePathsHashset()
        {
            var recentPaths = new HashSet<DirectoryPath>();

            if (mSettingsProvider.Exists(PersonalSettingsKeys.RecentWorkspaces))
            {
                var recents = mSettingsProvider.GetStringValue(PersonalSettingsKeys.RecentWorkspaces);
                recentPaths.AddRange(recents.ToStringArray('|').Select(p => p.ToDirectoryPath()));
            }
            
            //if current is not in there
            var startup = this.StartupWorkspacePath;
            // HashSet.Add returns false when the startup path is already listed, so the store is
            // written only when the list changes.
            if (!startup.IsNullOrEmpty() && recentPaths.Add(startup))
            {
                RecentWorkspacePaths = recentPaths;
            }

            return recentPaths;
        }
    }
}
