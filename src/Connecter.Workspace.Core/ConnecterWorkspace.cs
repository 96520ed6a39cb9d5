/*
 * Models a workspace as a root folder plus a fixed set of known files and folders, all created in
 * the constructor. Each item stores a path relative to the root and builds its full path from the
 * workspace's FullPath. Items are kept in a dictionary under lower-case names, and GetItemByName
 * lowers the requested name before the lookup, so callers may pass any casing. Two workspaces are
 * equal when their root paths match, ignoring case.
 */
using System;
using System.Collections.Generic;


namespace Connecter.Workspace.Core
{
    /// <summary>
    /// Represents a Connecter Workspace.
    /// </summary>
    public class ConnecterWorkspace : IConnecterWorkspace, IEquatable<IConnecterWorkspace>
    {
        #region Fields

        /// <summary>
        /// Keys are lower-case file or folder names, not subpaths: "default_cache.dccdb" maps to
        /// Media\default_cache.dccdb. Adding the same key twice throws ArgumentException.
        /// </summary>
        private readonly Dictionary<string, WorkspaceItem> mWorkspaceItems = new Dictionary<string, WorkspaceItem>();
        
        #endregion
        
        #region Properties

        /// <summary>
        /// Worspace main database.
        /// </summary>
        public WorkspaceItem UserDatabase { get; private set; }
        /// <summary>
        /// Path to workspace.
        /// </summary>
        public string FullPath { get; private set; }
        /// <summary>
        /// Workspace file system items.
        /// </summary>
        public IEnumerable<WorkspaceItem> Items
        {
            // The dictionary's own values, so Items reflects exactly what initializeItems added.
            get { return mWorkspaceItems.Values; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Creates an instance of ConnecterWorkspace.
        /// </summary>
        public ConnecterWorkspace(string fullPath)
        {
            // Null and "" are rejected; a whitespace-only path is accepted.
            if (String.IsNullOrEmpty(fullPath))
            {
                throw new ArgumentException("FullPath cannot be empty");
            }
            this.FullPath = fullPath;
                        
            //Initialize worksapce root items
            this.initializeItems();
        }

        #endregion

        #region IConnecterWorkspace implem

        /// <summary>
        /// Gets a workspace item by name.
        /// </summary>
        public WorkspaceItem GetItemByName(string fileName)
        {
            // Returns null when the name is unknown; a null fileName throws at ToLower.
            WorkspaceItem item = null;
            this.mWorkspaceItems.TryGetValue(fileName.ToLower(), out item);
            return item;
        }

        /// <summary>
        /// Only the paths are compared, ordinally and case-insensitively: "C:\WS" equals "c:\ws",
        /// but "C:\WS\" does not equal "C:\WS".
        /// </summary>
        public bool Equals(IConnecterWorkspace other)
        {
            return this.FullPath.Equals(other.FullPath, StringComparison.OrdinalIgnoreCase);
        }

        #endregion
        
        #region Private Methods

        /// <summary>
        /// Six items: the user database is the only one marked required; "media" has action None,
        /// while "previews" is copied with its subitems.
        /// </summary>
        private void initializeItems()
        {
            //request the workspace db
            this.UserDatabase = new WorkspaceItem(this, WorkspaceItemType.File, WorkspaceItemAction.CopyItemOnly, "default.dcdb", true);
            // The database is both exposed as UserDatabase and kept in the dictionary, so it also
            // appears in Items and in file checks over Items.
            this.mWorkspaceItems.Add("default.dcdb", UserDatabase);

            this.mWorkspaceItems.Add("settings.xml", new WorkspaceItem(this, WorkspaceItemType.File, WorkspaceItemAction.CopyItemOnly, @"settings.xml", false));            
            this.mWorkspaceItems.Add("previews", new WorkspaceItem(this, WorkspaceItemType.Directory, WorkspaceItemAction.CopyItemAndSubitems, @"Media\previews", false));                        
            this.mWorkspaceItems.Add("media", new WorkspaceItem(this, WorkspaceItemType.Directory, WorkspaceItemAction.None, @"Media", false));
            this.mWorkspaceItems.Add("default_cache.dccdb", new WorkspaceItem(this, WorkspaceItemType.File, WorkspaceItemAction.CopyItemOnly, @"Media\default_cache.dccdb", false));
            this.mWorkspaceItems.Add("default_cache_thumbnails.dccdb", new WorkspaceItem(this, WorkspaceItemType.File, WorkspaceItemAction.CopyItemOnly, @"Media\default_cache_thumbnails.dccdb", false));
        }

        #endregion
    }
}
