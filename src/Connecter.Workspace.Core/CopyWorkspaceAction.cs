using Connecter.IPC;
using Connecter.IPC.Contracts;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using sybelio.IO;
using System.Collections.Generic;

namespace Connecter.Workspace.Core
{
    /// <summary>
    /// Copies workspace data
    /// </summary>
    internal class CopyWorkspaceAction : ActionBase
    {
        #region ActionBase Overrides

        public override string Name
        {
            get { return WorkspaceActions.CopyWorkspace; }
        }

        public override string DisplayMessage
        {
            get { return ActionMessages.CopyingWorkspace; }
        }

        protected override void OnExecute(WorkspaceOperation operation, ActionContext context)
        {
            // Files are copied before folders, so a missing required file aborts the action before
            // any folder is copied.
            CopyWorkspaceFiles(context);
            CopyWorkspaceFolders(context);
        }

        /// <summary>
        /// Only IOException is treated as an expected failure of this action; any other exception
        /// type is not.
        /// </summary>
        protected override bool OnIsExceptionExpected(Exception ex)
        {
            return ex is IOException;
        }

        #endregion

        #region Private Methods

        private void CopyWorkspaceFiles(ActionContext context)
        {
            var currentWorkspace = context.CurrentWorkspace;
            var newWorkspace = context.NewWorkspace;

            // Only file items marked CopyItemOnly are copied here; files with any other action are
            // left where they are.
            var files = currentWorkspace.Items.Where(item => item.Type == WorkspaceItemType.File && item.Action == WorkspaceItemAction.CopyItemOnly).ToList(); ;

            foreach (var file in files)
            {
                var fileExists = FileSystem.FileExists(file.FullPath);
                // A missing optional file is skipped; a missing required file throws.
                if (!fileExists && file.IsRequired)
                {
                    throw new RequiredWorkspaceItemNotFoundException(file.FullPath);
                }
                if (!fileExists)
                {
                    continue;
                }

                // Make sure the destination folder exists, 
                // if not we are going to create it
                var newWsFile = newWorkspace.GetItemByName(file.Name);
                if (!FileSystem.DirectoryExists(newWsFile.DirectoryFullPath))
                {
                    FileSystem.CreateDirectory(newWsFile.DirectoryFullPath);
                }

                // Copy the file and make sure the copy is valid
                if (!FileSystem.CopyFile(file.FullPath, newWsFile.FullPath) || !ValidateFile(file.FullPath, newWsFile.FullPath))
                {
                    throw new WorkspaceManagementException(string.Format("Copying of file {0} failed", file.FullPath));
                }
            }
        }

        private void CopyWorkspaceFolders(ActionContext context)
        {
            var currentWorkspace = context.CurrentWorkspace;
            var newWorkspace = context.NewWorkspace;

            // Directory items with any other action are skipped here, and DeleteOldWorkspaceAction
            // only deletes their folder when it is empty.
            var folders = currentWorkspace.Items.Where(item => item.Type == WorkspaceItemType.Directory && (item.Action == WorkspaceItemAction.CopyItemOnly || item.Action == WorkspaceItemAction.CopyItemAndSubitems)).ToList();
            foreach (var folder in folders)
            {
                var folderExists = FileSystem.DirectoryExists(folder.FullPath);
                if (folderExists)
                {
                    var newWsFolder = newWorkspace.GetItemByName(folder.Name);
                    if (folder.Action == WorkspaceItemAction.CopyItemOnly)
                    {
                        // Copy the current folder
                        CopyFiles(folder.FullPath, newWsFolder.FullPath);
                    }
                    else
                    {
                        // Copy the folder and all of it subfolders
                        CopyFolderAndSubfolders(folder, newWsFolder);
                    }
                }
                else 
                {
                    // Folder doesn't exist, ignore unless it is required
                    if (folder.IsRequired)
                    {
                        throw new RequiredWorkspaceItemNotFoundException(folder.FullPath);
                    }
                }
            }
        }

        /// <summary>
        /// Walks the tree breadth first with a queue, so deep trees cannot overflow the stack.
        /// Folders that cannot be read are skipped and the rest are still copied.
        /// </summary>
        private void CopyFolderAndSubfolders(WorkspaceItem sourceFolder, WorkspaceItem destFolder)
        {
            // We are going to iterate all files and folders, starting from top level folder 
            // and moving down through it's hierarchy.
            // 
            // Instead of doing recursion, we'll use queue instead 
            // 
            var sourceFolderFullPathLength = sourceFolder.FullPath.Length;
            var foldersQueue = new Queue<string>();
            foldersQueue.Enqueue(sourceFolder.FullPath);
            while (foldersQueue.Any())
            {
                // Take the next folder for processing
                var srcFolderPath = foldersQueue.Dequeue();

                // Extract the relative path of the folder by removing the path to source(top level) folder
                // from it
                var folderRelativePath = srcFolderPath.Substring(sourceFolderFullPathLength);
                
                // Create the relative folder structure named the same way as source folder in the destination folder 
                var destFolderPath = destFolder.FullPath + folderRelativePath;

                // Copy folder contents, we could fail for separate files and directories and continue
                // because we don't want to give up after first failure
                try
                {
                    // If this throws partway through, files already copied from this folder stay
                    // copied and its subfolders are never queued.
                    CopyFiles(srcFolderPath, destFolderPath);

                    // Push found subfolders to the queue 
                    var subfolders = FileSystem.EnumerateDirectories(srcFolderPath, SearchOption.TopDirectoryOnly);
                    foreach (var subfolderPath in subfolders)
                    {
                        foldersQueue.Enqueue(subfolderPath);
                    }
                }
                catch (Exception ex)
                {
                    // Only path length and access errors are ignored; any other exception ends the
                    // whole copy.
                    if (!(ex is PathTooLongException || ex is UnauthorizedAccessException || ex is System.Security.SecurityException))
                    {
                        // Unknown exception, raise it
                        throw;
                    }
                    else 
                    {
                        // We couldn't read the folder and process some of it's 
                        // files (probably due to security reasons)
                        // Just ignore it.
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Copy all files from source folder to the detination folder
        /// </summary>
        private void CopyFiles(string srcFolderFullPath, string destFolderFullPath)
        {
            // Make sure the destination folder exists, 
            // if not we are going to create it
            if (!FileSystem.DirectoryExists(destFolderFullPath))
            {
                FileSystem.CreateDirectory(destFolderFullPath);
            }

            // Get all the files in source folder
            var fileNames = FileSystem.EnumerateFiles(srcFolderFullPath, "*", SearchOption.TopDirectoryOnly);
            foreach (var fileName in fileNames)
            {
                var destFilePath = System.IO.Path.Combine(destFolderFullPath, System.IO.Path.GetFileName(fileName));
                // The result of CopyFile is not checked here, so a failed copy of a single file
                // goes unnoticed.
                FileSystem.CopyFile(fileName, destFilePath);
            }
        }

        private bool ValidateFile(string fileFullPath, string newFileFullPath)
        {
            var oldFileInfo = FileSystem.GetFileInfo(fileFullPath);
            var newFileInfo = FileSystem.GetFileInfo(newFileFullPath);
            // Both files must exist and have the same byte length; the content is not compared.
            return oldFileInfo.Exists && newFileInfo.Exists && oldFileInfo.Length == newFileInfo.Length;
        }

        #endregion
    }
}
