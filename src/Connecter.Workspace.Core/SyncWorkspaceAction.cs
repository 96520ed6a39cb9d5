using System;
using Connecter.IPC;
using Connecter.IPC.Contracts;
using sybelio;
using sybelio.IO;
using System.IO;
using System.Windows;

namespace Connecter.Workspace.Core
{
    /// <summary>
    /// Synchronizes opeartions on workspace directory.
    /// </summary> 
    internal class SyncWorkspaceAction : ActionBase
    {
        #region Members

        WorkspaceType mWorkspaceType;

        FileStream mSyncFileStream = null;
        string mSyncFileFullPath = null;

        private readonly string mSyncFileName = "ConnecterWorkspaceSyncFile.connsync";

        #endregion 

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the SyncWorkspaceAction class.
        /// </summary>
        public SyncWorkspaceAction(WorkspaceType workspaceType)
        {
            mWorkspaceType = workspaceType;
        }

        #endregion

        #region ActionBase Overrides

        public override string Name
        {
            get { return WorkspaceActions.WorkspaceSync; }
        }

        public override string DisplayMessage
        {
            get { return ActionMessages.SynchronizingWorkspace; }
        }

        protected override void OnExecute(WorkspaceOperation operation, ActionContext context)
        {
            // NewWorkspace selects the destination folder; any other value selects the current
            // one.
            string notSynchronizedWorkspacePath = string.Empty;
            if (mWorkspaceType == WorkspaceType.NewWorkspace)
            {
                notSynchronizedWorkspacePath = context.NewWorkspace.FullPath;
            }
            else
            {
                notSynchronizedWorkspacePath = context.CurrentWorkspace.FullPath;
            }

            mSyncFileFullPath = System.IO.Path.Combine(notSynchronizedWorkspacePath, mSyncFileName);

            var folderExists = FileSystem.DirectoryExists(notSynchronizedWorkspacePath);
            // Only a Move may create a missing workspace folder. Every other operation requires it
            // to exist already.
            if (operation == WorkspaceOperation.Move)
            {
                // In case of moving if new folder doesn't exist locaton, we are going to create it
                if (!folderExists)
                {
                    FileSystem.CreateDirectory(notSynchronizedWorkspacePath);
                }
            }
            else
            {
                // In Copying operation doesn't support copying of workspace that
                // didn't exist before.
                if (!folderExists)
                {
                    // The exception always names NewWorkspace, even when the current workspace is
                    // the one missing.
                    throw new WorkspaceNotFoundException(WorkspaceType.NewWorkspace, "Cannot find workspace " + notSynchronizedWorkspacePath);
                }
            }

            try
            {
                // Lock the first byte of the workspace's file, as long as this file is locked workspace's stay locked
                //
                // Please notice that this file will be automatically deleted when the stream of this file is disposed, so we
                // don't need to worry about deleting that file
                mSyncFileStream = File.Create(mSyncFileFullPath, 1, FileOptions.DeleteOnClose);
                // Holding a lock on byte 0 is what marks the workspace as busy. A second run fails
                // on the create or the lock and gets SyncFileLockedException.
                mSyncFileStream.Lock(0, 1);
            }
            catch (IOException ex)
            {
                throw new SyncFileLockedException("Sync file is locked " + mSyncFileFullPath, ex);
            }
        }

        /// <summary>
        /// Releases the lock when the whole operation finishes, not when this action finishes, so
        /// the workspace stays locked across all later actions.
        /// </summary>
        protected override void OnWorkspaceOperationFinished(ActionBase action, ActionContext context)
        {
            // This is the last operation to execute, we can release the workspaces sync file
            if (mSyncFileStream != null)
            {
                try
                {
                    // Each release step is wrapped in its own try block, so a failure in one step
                    // does not stop the ones after it.
                    mSyncFileStream.Unlock(0,1);
                }
                catch (Exception)
                {
                }

                try
                {
                    mSyncFileStream.Close();
                }
                catch (Exception)
                {
                }

                try
                {
                    // DeleteOnClose should already have removed the file, so any failure here is
                    // ignored.
                    FileSystem.DeleteFile(mSyncFileFullPath, false);
                }
                catch (Exception)
                {
                }

                // Clearing the stream makes a second call do nothing.
                mSyncFileStream = null;
            }
        }


        #endregion  
    }
}
