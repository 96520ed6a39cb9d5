/*
 * Marks personal workspaces as in use by holding open a sync file inside each workspace directory
 * and locking its first byte. Held locks live in a dictionary keyed by workspace path, and the
 * member methods that read or change it lock on that dictionary. A lock stays held until
 * ReleaseLock or ReleaseAllLocks unlocks and closes its stream. Because the file is created with
 * DeleteOnClose, closing the stream also removes the file. Opening the file again while a lock is
 * held fails with an IOException, which is reported as WorkspaceAlreadyInUseException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Connecter.IO;

namespace Connecter.Personal
{
    internal class PersonalWorkspaceLocker
    {
        private class WorkspaceLock
        {
            private FileStream mSyncFileStream;

            public WorkspaceLock(FileStream fileStream)
            {
                mSyncFileStream = fileStream;
            }

            public void Release()
            {
                // Each step is wrapped on its own, so a failed unlock still lets the stream be
                // closed, and neither failure leaves Release.
                try
                {
                    mSyncFileStream.Unlock(0, 1);
                }
                catch (Exception)
                {
                    //possibly file is already closed
                }
                try
                {
                    mSyncFileStream.Close();
                }
                catch (Exception)
                {
                    //already closed or issue while closing, and we don't want to anything in that case
                }
                mSyncFileStream = null;
            }
        }

        private const string WorkspaceSyncFileName = "ConnecterWorkspaceSyncFile.connsync";

        private readonly Dictionary<DirectoryPath, WorkspaceLock> mLocks;

        public bool HasLocks => mLocks.Count > 0;

        public PersonalWorkspaceLocker()
        {
            this.mLocks = new Dictionary<DirectoryPath, WorkspaceLock>();
        }

        internal bool CanAcquireLock(Model.Personal.IPersonalWorkspace personalWorkspace)
        {
            // A workspace already locked by this instance counts as acquirable, because opening a
            // second stream on its own sync file would fail.
            if (this.HasLock(personalWorkspace)) { return true; }
            try
            {
                var path = personalWorkspace.WorkspacePath;
                // Opens a probe stream and disposes it at once, which releases the file and,
                // through DeleteOnClose, deletes it. Only WorkspaceAlreadyInUseException becomes
                // false; other exceptions reach the caller.
                using (OpenLockStream(path))
                {
                    return true;
                }
            }
            catch (WorkspaceAlreadyInUseException)
            {
            }
            return false;
        }

        public bool HasLock(Model.Personal.IPersonalWorkspace workspace)
        {
            lock (this.mLocks)
            {
                return this.mLocks.ContainsKey(workspace.WorkspacePath);
            }
        }

        public void AcquireLock(Model.Personal.IPersonalWorkspace workspace)
        {
            var path = workspace.WorkspacePath;
            lock (this.mLocks)
            {
                // Acquiring a path that is already held does nothing, and if OpenLockStream
                // throws, no entry is added.
                if (this.mLocks.ContainsKey(path)) return;
                this.mLocks.Add(path, new WorkspaceLock(OpenLockStream(path)));
            }
        }

        public void ReleaseLock(Model.Personal.IPersonalWorkspace workspace)
        {
            var path = workspace.WorkspacePath;
            lock (this.mLocks)
            {
                WorkspaceLock l = null;
                if (this.mLocks.TryGetValue(path, out l))
                {
                    l.Release();
                    this.mLocks.Remove(path);
                }
            }
        }

        public ReleaseAllLocksResult ReleaseAllLocks()
        {
            var errors = new List<PersonalWorkspaceLockReleaseError>();
            lock (this.mLocks)
            {
                // Walks a snapshot copy so entries can be removed from the dictionary inside the
                // loop.
                var locks = this.mLocks.ToArray();
                foreach (var kv in locks)
                {
                    try
                    {
                        kv.Value.Release();
                        this.mLocks.Remove(kv.Key);
                    }
                    catch (Exception ex)
                    {
                        // A failure is recorded with its path and the loop continues; that entry
                        // stays in the dictionary.
                        errors.Add(new PersonalWorkspaceLockReleaseError(kv.Key, ex));
                    }
                }
            }
            return new ReleaseAllLocksResult(errors);
        }


        private FileStream OpenLockStream(DirectoryPath workspacePath)
        {
            var filePath = Path.Combine(workspacePath.FullPath, WorkspaceSyncFileName);
            FileStream fileStream = null;
            try
            {
                // File.Create opens the file without sharing, so any other open of the same path
                // fails while this stream stays open.
                fileStream = File.Create(filePath, 1, FileOptions.DeleteOnClose);
                fileStream.Lock(0, 1);
            }
            catch (IOException ex)
            {
                // Every IOException from creating or locking is rethrown as this exception, with
                // the original kept as the inner exception.
                throw new WorkspaceAlreadyInUseException("Workspace already in use " + workspacePath.FullPath, ex);
            }

            return fileStream;
        }
    }

    internal class ReleaseAllLocksResult
    {
        public IEnumerable<PersonalWorkspaceLockReleaseError> LockReleaseErrors { get; private set; }
        public ReleaseAllLocksResult(IEnumerable<PersonalWorkspaceLockReleaseError> releaseErrors)
        {
            this.LockReleaseErrors = releaseErrors;
        }
    }

    internal class PersonalWorkspaceLockReleaseError
    {
        public Exception Exception { get; private set; }
        public DirectoryPath WorkspacePath { get; private set; }

        public PersonalWorkspaceLockReleaseError(DirectoryPath workspacePath, Exception exception)
        {
            WorkspacePath = workspacePath;
            Exception = exception;
        }
    }
}
