using Connecter.IPC;
using Connecter.IPC.Contracts;
using sybelio.IO;
using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace Connecter.Workspace.Core
{
    /// <summary>
    /// Removes WorkspaceItems from old workspace
    /// </summary>
    internal class DeleteOldWorkspaceAction : ActionBase
    {
        #region ActionBase Overrides

        public override string Name
        {
            get { return WorkspaceActions.DeleteOldWorkspace; }
        }

        public override string DisplayMessage
        {
            get { return ActionMessages.DeletingOldWorkspace; }
        }

        protected override void OnExecute(WorkspaceOperation operation, ActionContext data)
        {
            var currentWorkspace = data.CurrentWorkspace;

            // Every file item is deleted, whatever its action, including items that
            // CopyWorkspaceAction did not copy.
            var files = currentWorkspace.Items.Where(item => item.Type == WorkspaceItemType.File);
            var folders = currentWorkspace.Items.Where(item => item.Type == WorkspaceItemType.Directory);
            
            foreach (var file in files)
            {
                DeleteFile(file.FullPath);
            }

            // Files are deleted before folders, so a CopyItemOnly folder whose files were removed
            // above can be found empty and deleted.
            foreach (var folder in folders)
            {
                DeleteDirectory(folder);
            }
        }

        /// <summary>
        /// Only IOException is treated as an expected failure of this action.
        /// </summary>
        protected override bool OnIsExceptionExpected(Exception ex)
        {
            return ex is IOException;
        }

        #endregion

        #region Private Methods

        private void DeleteDirectory(WorkspaceItem directory)
        {
            var directoryFullPath = directory.FullPath;
            // A folder that is already gone is not an error.
            if (!FileSystem.DirectoryExists(directoryFullPath))
            {
                return;
            }

            // If we copied folder with all of it's files and subfolders,
            // we are going to delete everything, otherwise it is critically important not to delete
            // files in workspace folder that we didn't create
            //
            if (directory.Action == WorkspaceItemAction.CopyItemAndSubitems)
            {
                FileSystem.DeleteDirectory(directoryFullPath, false, false);
            }
            else if (!FileSystem.EnumerateFiles(directoryFullPath, "*", SearchOption.TopDirectoryOnly).Any() &&
                     !FileSystem.EnumerateDirectories(directoryFullPath, SearchOption.TopDirectoryOnly).Any())
            {
                    // It we copied just folder without subfolders, just check 
                    // that folder is empty and delete it
                FileSystem.DeleteDirectory(directoryFullPath, false, false);
            }
        }

        private void DeleteFile(string filePath)
        {
            if (FileSystem.FileExists(filePath))
            {
                FileSystem.DeleteFile(filePath, false);
            }
        }

        #endregion
    }
}
