using System;
using System.IO;

namespace Connecter.Workspace.Core
{
    /// <summary>
    /// Defined workspace items.
    /// </summary>
    public class WorkspaceItem
    {
        #region Properties

        /// <summary>
        /// The type of item.
        /// </summary>
        public WorkspaceItemType Type { get; private set; }
        /// <summary>
        /// Action defined for this item.
        /// </summary>
        public WorkspaceItemAction Action { get; private set; }
        /// <summary>
        /// The parent of this item.
        /// </summary>
        public IConnecterWorkspace Workspace { get; private set; }
        /// <summary>
        /// The path of parent directory
        /// </summary>
        public string DirectoryFullPath
        {
            get { return Path.GetDirectoryName(this.FullPath); }
        }
        /// <summary>
        /// Name of item.
        /// </summary>
        public string Name
        {
            get { return Path.GetFileName(this.FullPath); }
        }
        /// <summary>
        /// Path relative to the workspace root, for example "Media\previews".
        /// </summary>
        public string Subpath { get; private set; }
        /// <summary>
        /// The item full path.
        /// </summary>
        public string FullPath
        {
            // Worked out on every read, so it follows the owning workspace's FullPath.
            get
            { 
                return Path.Combine(this.Workspace.FullPath, this.Subpath); 
            }
        }
        /// <summary>
        /// Value true is item is required.
        /// </summary>
        public bool IsRequired { get; private set; }
        /// <summary>
        /// Value true is item should be copied.
        /// </summary>
        public bool ShouldCopy { get; private set; }

        #endregion

        #region Constructor

        public WorkspaceItem(IConnecterWorkspace workspace, WorkspaceItemType type, WorkspaceItemAction action, string subpath, bool isRequired)
        {
            Workspace = workspace;
            this.Subpath = subpath;
            Type = type;
            Action = action;
            IsRequired = isRequired;
        }

        #endregion
    }
}
