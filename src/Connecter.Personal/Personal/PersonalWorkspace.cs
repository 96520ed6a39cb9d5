/*
 * Describes one personal workspace rooted at a directory and derives each file and folder location
 * from that root. The main database sits at the root, the cache databases and full-size previews
 * sit under Media, and backup data sits under WorkspaceManagement\BackupManagement. Constructing
 * an instance points the given settings provider at settings.xml in the root. Two instances are
 * equal when their WorkspacePath values are equal, and the hash code comes from the same path, so
 * equal workspaces behave consistently as set or dictionary keys.
 */
using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using Connecter.IO;

namespace Connecter.Personal
{
    internal class PersonalWorkspace : Model.Personal.IPersonalWorkspace
    {
        private const string FullSizePreviewsDirName = "previews";
        public const string MainDatabaseFileName = "default.dcdb";
        public const string CacheDatabaseFileName = "default_cache.dccdb";
        public const string CacheThumbnailsDatabaseFileName = "default_cache_thumbnails.dccdb";
        public const string CacheMaterialThumbnailsDatabaseFileName = "material_thumbnails_cache.dccdb";
        public const string CacheRevitThumbnailsDatabaseFileName = "revit_thumbnails_cache.dccdb";
        
        /// <summary>
        /// Every cache database path and the previews folder below are built from this folder.
        /// </summary>
        private DirectoryPath MediaDirectory => WorkspacePath.GetChildDirectoryPath("Media");
        
        public WorkspaceType WorkspaceType => WorkspaceType.Personal;
        public string Location => this.WorkspacePath.FullPath;
        public string DisplayName => this.Location;
        
        public DirectoryPath WorkspacePath { get; private set; }
        public FilePath MainDatabasePath => WorkspacePath.GetFilePath(MainDatabaseFileName);

        public FilePath CacheDatabasePath => MediaDirectory.GetFilePath(CacheDatabaseFileName);
        public FilePath CacheThumbnailsDatabasePath => MediaDirectory.GetFilePath(CacheThumbnailsDatabaseFileName);
        public FilePath CacheMaterialThumbnailsDatabasePath => MediaDirectory.GetFilePath(CacheMaterialThumbnailsDatabaseFileName);
        public FilePath CacheRevitThumbnailsDatabasePath => MediaDirectory.GetFilePath(CacheRevitThumbnailsDatabaseFileName);
        
        public DirectoryPath WorkspaceManagementDirectoryPath => WorkspacePath.GetChildDirectoryPath("WorkspaceManagement");
        public DirectoryPath FullSizePreviewsDirectoryPath => MediaDirectory.GetChildDirectoryPath(FullSizePreviewsDirName);

        public DirectoryPath BackupManagementDirectoryPath => WorkspaceManagementDirectoryPath.GetChildDirectoryPath("BackupManagement");
        
        public IEnumerable<WorkspaceDatabaseDetails> DatabaseDetailsList
        {
            get
            {
                // Builds a new array on each read, holding the main database and three of the
                // cache databases. The Revit thumbnails cache path is not part of this list.
                return new WorkspaceDatabaseDetails[]
                {
                    WorkspaceDatabaseDetails.ForDatabase(this.MainDatabasePath),
                    WorkspaceDatabaseDetails.ForCacheDatabase(this.CacheDatabasePath),
                    WorkspaceDatabaseDetails.ForCacheDatabase(this.CacheThumbnailsDatabasePath),
                    WorkspaceDatabaseDetails.ForCacheDatabase(this.CacheMaterialThumbnailsDatabasePath)
                };
            }
        }

        public IWorkspaceSettingsProvider SettingsProvider { get; private set; }
        /// <summary>
        /// Exposes the same provider object through the broader ISettingsProvider type.
        /// </summary>
        public ISettingsProvider SharedSettingsProvider => SettingsProvider;

        public PersonalWorkspace(IWorkspaceSettingsProvider settingsProvider, DirectoryPath workspacePath)
        {
            WorkspacePath = workspacePath;
            SettingsProvider = settingsProvider;
            SettingsProvider.Initialize(WorkspacePath.GetFilePath("settings.xml").FullPath);
        }

        public bool Equals(IWorkspace other)
        {
            // Any IWorkspace that is not a PersonalWorkspace casts to null and so compares
            // unequal.
            return this.EqualsCore(other as PersonalWorkspace);
        }

        public override bool Equals(object obj)
        {
            return this.EqualsCore(obj as PersonalWorkspace);
        }

        public override int GetHashCode()
        {
            // Hashes only the path, matching EqualsCore, so equal workspaces share a hash code.
            return this.WorkspacePath.GetHashCode();
        }

        public override string ToString()
        {
            return $"Type: {this.WorkspaceType} WorkspacePath: {WorkspacePath}";
        }

        private bool EqualsCore(PersonalWorkspace other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return this.WorkspacePath == other.WorkspacePath;
        }
    }
}
