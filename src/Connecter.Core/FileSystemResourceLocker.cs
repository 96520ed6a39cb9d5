/*
 * Coordinates readers and writers of a shared resource across threads and processes through three
 * hidden lock files in the resource's directory, opened with different FileShare modes and retried
 * on IOException until a timeout. A write lock first holds the reserved file exclusively, then on
 * AcquireWrite opens the write file and the read file exclusively. A read lock briefly opens the
 * write file as a gate, then keeps the read file open shared. Each returned lock owns its
 * FileStreams and, when disposed, closes them and drops itself from the weak-reference list of
 * active locks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Threading;
using TracerX;
using sybelio.Diagnostics;

namespace Connecter
{
	public class FileSystemResourceLocker
	{
		/// <summary>
		/// Sleep between failed open attempts in OpenLockStream; with the short constructor's 1000
		/// ms and 3 minute timeout that gives roughly 180 attempts before giving up.
		/// </summary>
		private readonly int mLockAcquiringRetryIntervalInMilliseconds;
		private readonly TimeSpan mLockAcquiringTimeout;
		private readonly string mResourceID;
		private readonly string mResourceDirectoryFullPath;
		private readonly string mReadLockFilePath;
		private readonly string mWriteLockFilePath;
		private readonly string mReservedLockFilePath;
		/// <summary>
		/// Set only after all three lock files exist and stays false if creation throws, so the
		/// next open tries again. It is read outside the lock as a fast path.
		/// </summary>
		private bool mAreFilesInitialized = false;

		// Object used to lock threads synchronization during lock files creation
		private readonly object mFilesInitializationLock = new object();

		// List of WeakReferences to all unreleased locks. Used to diagnose 
		// locks that haven't been properly released.
		private readonly List<WeakReference> mActiveLocks = new List<WeakReference>();

        /// <summary>
        /// Pair of exclusive streams that AcquireWriteLock hands to ResourceWriteLock.AcquireWrite,
        /// which takes ownership of both.
        /// </summary>
        sealed class WriteLockData
        {
            public readonly FileStream ReadLockSteam;
            public readonly FileStream WriteLockStream;

            public WriteLockData(FileStream readLockStream, FileStream writeLockStream)
            {
                ReadLockSteam = readLockStream;
                WriteLockStream = writeLockStream;
            }
        }

		/// <summary>
		/// Identifies a lock in log messages: ToString gives "Type:Guid", e.g. "WriteLock:"
		/// followed by the Guid. Info is the caller's text, written into the write lock file.
		/// </summary>
		sealed class LockInfo
		{
			public string Type;
			public readonly Guid Guid;
			public readonly string Info;

			public LockInfo(string type, string info)
			{
				Type = type;
				Guid = GuidGenerator.NewGuid();
				Info = info;
			}

			public override string ToString()
			{
				return string.Format("{0}:{1}", Type, Guid);
			}
		}

		/// <summary>
		/// The open FileStreams are the lock itself: it is held until they are disposed. Read locks
		/// use this class directly, and it is also the base of ResourceWriteLock.
		/// </summary>
		class ResourceLock : IReadLock, IDisposable
		{
			private bool mIsDisposed = false;
            private readonly Action<ResourceLock> mOnLockReleased;
            private readonly LockInfo mInfo;
            /// <summary>
            /// Every stream here is closed on Dispose. Each one closed without error is removed, so
            /// a later Dispose after a failure only touches the rest.
            /// </summary>
            protected List<FileStream> mFileStreams;
            /// <summary>
            /// Non-null only while this lock holds the write file; Dispose appends a release record
            /// to it before closing.
            /// </summary>
            protected FileStream mWriteLockStream;

			public FileSystemResourceLocker.LockInfo Info
			{
				get { return mInfo; }
			}

            public ResourceLock(LockInfo info, 
                                    Action<ResourceLock> onLockReleased, 
                                    FileStream readLockStream = null, 
                                    FileStream writeLockStream = null)
			{
                mInfo = info;
				mOnLockReleased = onLockReleased;
                mFileStreams = new List<FileStream>();
                if (readLockStream != null)
                    mFileStreams.Add(readLockStream);
                if(writeLockStream != null)
                {
                    mFileStreams.Add(writeLockStream);
                    mWriteLockStream = writeLockStream;
                }
			}

			public void Dispose()
			{
				// The release record is written before any stream is closed because it needs the
				// write stream open. A failure there is only logged and does not stop the streams
				// being closed.
				if (!mIsDisposed)
				{
					Log.Debug("Releasing lock {0}", Info);
                    try
                    {
                        if(mWriteLockStream != null)
                        {
                            WriteLogReleasedInfo();
                            mWriteLockStream = null;
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Error while trying to dump release info for {0}", Info);
                    }
                    // Streams are closed from a copy so the list can be changed inside the loop.
                    // Failures are collected rather than aborting the loop, so one stream that
                    // fails to close does not keep the others open.
                    var exceptions = new List<Exception>();
                    var fileStreams = mFileStreams.ToArray();
                    foreach (var stream in fileStreams)
                    {
                        try
                        {
                            stream.Dispose();
                            mFileStreams.Remove(stream);
                        }
                        catch (Exception e)
                        {
                            exceptions.Add(e);
                        }
                    }
                    
					if (exceptions.Count > 0)
					{
						var exc = new AggregateException("Unlocking resource failed", exceptions);
						Log.Debug(exc, "Error while releaing lock {0}", Info);
						// Throwing here skips setting mIsDisposed and the release callback, so a
						// later Dispose retries the streams still in the list.
						throw exc;
					}
					
					Log.Debug("lock {0} released", Info);
				}

				mIsDisposed = true;
				// Calls the owning locker's RemoveLock, which drops this lock from the active-lock
				// list.
				mOnLockReleased(this);
				// Supress finalizer
				GC.SuppressFinalize(this);
			}

            private void WriteLogReleasedInfo()
            {
                // Written in ASCII at the stream's current position, which follows the acquisition
                // record from WriteLockInfoToStream.
                string info = string.Format("Lock released at: {0}{1}{2}", DateTime.Now, Environment.NewLine, "-------------------------------------------------------");
                var infoBytes = Encoding.ASCII.GetBytes(info);
                mWriteLockStream.Write(infoBytes, 0, infoBytes.Length);
            }

			/// <summary>
			/// Runs only for a lock that was never disposed; it logs the leak, then releases the
			/// file handles.
			/// </summary>
			~ResourceLock()
			{
				Log.Debug("Lock {0} was not disposed properly and it's finalizer is been called", Info);
				Dispose();
			}
		}

		/// <summary>
		/// A write lock taken in two stages. The constructor only holds the reserved file, which
		/// keeps out other write locks but not readers; AcquireWrite then takes the write and read
		/// files through the locker callback.
		/// </summary>
		private class ResourceWriteLock : ResourceLock, IWriteLock
		{
            public bool IsWriteLockAcquired { get; private set; }
            private readonly Func<ResourceWriteLock, WriteLockData> mAcquireWriteLock;
			private readonly object mLock = new object();

            public ResourceWriteLock(LockInfo info,
                                        Action<ResourceLock> onLockReleased,
                                        Func<ResourceWriteLock, WriteLockData> writeLockAcquired,
                                        FileStream reservedLockStream)
                : base(info, onLockReleased)
            {
                mAcquireWriteLock = writeLockAcquired;
                mFileStreams.Add(reservedLockStream);
            }

			/// <summary>
			/// Under mLock a second call returns at once. The callback retries until the timeout
			/// while readers still hold the read file; if it throws, nothing is added and
			/// IsWriteLockAcquired stays false.
			/// </summary>
			public void AcquireWrite()
			{
				lock (mLock)
				{
					if (IsWriteLockAcquired)
						return;
                    var data = mAcquireWriteLock(this);
                    mWriteLockStream = data.WriteLockStream;
                    mFileStreams.Add(data.WriteLockStream);
                    mFileStreams.Add(data.ReadLockSteam);
					IsWriteLockAcquired = true;
				}
			}
		}

        /// <summary>
        /// Defaults: retry every 1000 ms and give up after 3 minutes.
        /// </summary>
        public FileSystemResourceLocker(string resourceDirectoryFullPath, string resourceID)
            :this(resourceDirectoryFullPath, resourceID, 1000, TimeSpan.FromMinutes(3))
        {
        }

        /// <param name="lockAcquiringRetryIntervalInMilliseconds">
        /// How frequently to retry lock acquiring
        /// </param>
        public FileSystemResourceLocker(string resourceDirectoryFullPath, string resourceID, int lockAcquiringRetryIntervalInMilliseconds, TimeSpan timeout)
        {
            // File names come from resourceID: for "orders" they are orders_readLock.lck,
            // orders_writeLock.lck and orders_revervedLock.lck in the given directory.
            mResourceID = resourceID;
            mResourceDirectoryFullPath = resourceDirectoryFullPath;
            mReadLockFilePath = Path.Combine(resourceDirectoryFullPath, string.Format("{0}_readLock.lck", resourceID));
            mWriteLockFilePath = Path.Combine(resourceDirectoryFullPath, string.Format("{0}_writeLock.lck", resourceID));
            mReservedLockFilePath = Path.Combine(resourceDirectoryFullPath, string.Format("{0}_revervedLock.lck", resourceID));
            mLockAcquiringRetryIntervalInMilliseconds = lockAcquiringRetryIntervalInMilliseconds;
            mLockAcquiringTimeout = timeout;
        }
        

		/// <summary>
		/// Returns once the reserved file is held exclusively, so only one write lock per resource
		/// exists at a time across processes. The caller must still call AcquireWrite before
		/// writing, and must dispose the lock to release it.
		/// </summary>
		public IWriteLock AcquireWriteLock(string info)
		{
            var lockInfo = new LockInfo("WriteLock", info);
            FileStream stream = null;
            try
            {
                Log.Debug("Acquiring reserved lock {0}", lockInfo);
                stream = OpenReservedLockStream();
            }
            catch (Exception e)
            {
                Log.Error(e, "Acquiring reserved lock failed {0}", lockInfo);
                if (stream != null)
                    stream.Dispose();
                throw;
            }
            var rlock = new ResourceWriteLock(lockInfo, RemoveLock, AcquireWriteLock, stream);
            AddLock(rlock);
            return rlock;
		}

		public IReadLock AcquireReadLock()
		{
            var lockInfo = new LockInfo("ReadLock", string.Empty);
            Log.Debug("Acquiring read lock {0}", lockInfo);
            Log.Debug("Acquiring reserved lock {0}", lockInfo);
            // Gate: this open fails while a writer holds the write file with FileShare.None, so
            // new readers wait behind a writer that is itself waiting for current readers. Two
            // readers passing at once also conflict briefly, since each asks for write access
            // while sharing only read, and the later one retries.
            using (var reservedLockStream = OpenWriteLockStream(FileShare.Read))
            {
                Log.Debug("Acquired reserved lock {0}", lockInfo);
            }
            Log.Debug("Releasing reserved lock {0}", lockInfo);

            FileStream readStream = null;
            try
            {
                Log.Debug("Acquiring read lock {0}", lockInfo);
                // FileShare.Read lets any number of readers hold the read file together, while the
                // writer's FileShare.None open fails until they have all closed it.
                readStream = OpenReadLockStream(FileShare.Read);
                Log.Debug("Read lock acquired {0}", lockInfo);
                var rlock = new ResourceLock(lockInfo, RemoveLock, readStream);
                AddLock(rlock);
                return rlock;
            }
            catch (Exception e)
            {
                Log.Error(e, "Acquiring read lock failed", lockInfo);
                if (readStream != null)
                    readStream.Dispose();
                throw;
            }
		}

        private void WriteLockInfoToStream(ResourceWriteLock lck, FileStream writeLockStream)
        {
            var sb = new StringBuilder("-------------------------------------------------------");
            sb.AppendLine();
            sb.AppendFormat("Lock acquired at: {0}", DateTime.Now);
            sb.AppendLine();
            sb.AppendLine("Locker info:");
            sb.AppendLine(lck.Info.Info);
            var bytes = Encoding.ASCII.GetBytes(sb.ToString());
            writeLockStream.Write(bytes, 0, bytes.Length);
            writeLockStream.Flush();
        }

        /// <summary>
        /// Order matters: the write file is taken first so new readers stop at the gate. The read
        /// file comes next, and its exclusive open succeeds only after every existing reader has
        /// closed it. If either open fails, any stream already opened is closed before rethrowing.
        /// </summary>
        private WriteLockData AcquireWriteLock(ResourceWriteLock lck)
        {
            var lockInfo = lck.Info;
            FileStream writeLockStream = null;
            FileStream readLockStream = null;
            try
            {
                Log.Debug("Acquiring write lock {0}", lockInfo);
                Log.Debug("Opening write lock stream {0}", lockInfo);
                writeLockStream = OpenWriteLockStream(FileShare.None);
                if (!(lck.Info.Info.IsNullOrEmpty()))
                    WriteLockInfoToStream(lck, writeLockStream);
                Log.Debug("Write lock stream opened {0}", lockInfo);
                Log.Debug("Opening read lock stream {0}", lockInfo);
                readLockStream = OpenReadLockStream(FileShare.None);
                Log.Debug("Write lock acquired {0}", lockInfo);
            }
            catch (Exception e)
            {
                Log.Error(e, "Acquiring write lock failed {0}", lck.Info);
                if (writeLockStream != null)
                    writeLockStream.Dispose();
                if (readLockStream != null)
                    readLockStream.Dispose();
                throw;
            }
            return new WriteLockData(readLockStream, writeLockStream);
        }

		private FileStream OpenReservedLockStream()
		{
            // Exclusive, so a second write lock on the resource keeps retrying until the first is
            // disposed.
            return OpenLockStream(() => new FileStream(mReservedLockFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None));
		}

        private FileStream OpenWriteLockStream(FileShare fileShare)
		{
            return OpenLockStream(() => new FileStream(mWriteLockFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, fileShare));
		}

		private FileStream OpenReadLockStream(FileShare fileShare)
		{
            // Read access is enough for the read file; the share mode alone decides whether this
            // open acts as a reader or a writer.
            return OpenLockStream(() => new FileStream(mReadLockFilePath, FileMode.OpenOrCreate, FileAccess.Read, fileShare));
		}

        /// <summary>
        /// Opens a lock file through getStream and retries after each interval while the open
        /// throws IOException, which is how a sharing violation shows up. Path, directory, drive
        /// and non-IO errors fail at once. When the timeout passes, the last exception becomes the
        /// inner exception.
        /// </summary>
        private FileStream OpenLockStream(Func<FileStream> getStream)
		{
			// Runs before the directory check, so a missing directory whose files were never
			// created shows up as the wrapped creation error.
			InitializeLockFiles();

			if (!Directory.Exists(mResourceDirectoryFullPath))
			{
				throw new FileSystemResourceLockerException(string.Format("Cannot find directory {0} to lock resource with ID {1}", mResourceDirectoryFullPath, mResourceID));
			}

            Stopwatch watch = new Stopwatch();
            watch.Start();
            Exception ex = null;
            FileStream stream = null;
            while (watch.Elapsed < mLockAcquiringTimeout)
            {
                try
                {
                    stream = getStream();
                    return stream;
                }
                catch(Exception e)
                {
                    if(stream != null)
                    {
                        Log.Error("Steam is not null, but timeout period elapsed");
                        stream.Dispose();
                    }
                    ex = e;
                    if(!(e is IOException) 
                        || e is PathTooLongException 
                        || e is DirectoryNotFoundException 
                        || e is DriveNotFoundException)
                    {
                        throw new FileSystemResourceLockerException(
                            string.Format("Acquiring lock for resource with ID {0} failed", mResourceID), e);
                    }
                    Thread.Sleep(mLockAcquiringRetryIntervalInMilliseconds);
                }
            }
            if (stream != null)
            {
                Log.Error("Steam is not null, but timeout period elapsed");
                stream.Dispose();
            }
            throw new FileSystemResourceLockerException(
                string.Format("Timeout period elapsed prior to obtainig lock for resource {0} with ID {1}", mResourceDirectoryFullPath, mResourceID), ex);
		}

		/// <summary>
		/// Double-checked: the unlocked test skips locking once the files exist, and the test under
		/// the lock stops two threads from creating the files twice. A file is created empty and
		/// marked hidden only when it is missing.
		/// </summary>
		private void InitializeLockFiles()
		{
			if (mAreFilesInitialized)
				return;

			// syncronize execution because this method will be called from many Tasks
			lock (mFilesInitializationLock)
			{
				if (mAreFilesInitialized)
					return;

				try
				{
					if (!File.Exists(mReadLockFilePath))
					{
						File.Create(mReadLockFilePath).Dispose();
						File.SetAttributes(mReadLockFilePath, FileAttributes.Hidden);
					}

					if (!File.Exists(mWriteLockFilePath))
					{
						File.Create(mWriteLockFilePath).Dispose();
						File.SetAttributes(mWriteLockFilePath, FileAttributes.Hidden);
					}

					if (!File.Exists(mReservedLockFilePath))
					{
						File.Create(mReservedLockFilePath).Dispose();
						File.SetAttributes(mReservedLockFilePath, FileAttributes.Hidden);
					}

					mAreFilesInitialized = true;
				}
				catch (Exception e)
				{
					throw new FileSystemResourceLockerException(
						string.Format("Cannot create necessary files to lock resource with ID {0}", mResourceID), e);
				}
			}
		}

		/// <summary>
		/// Held weakly so that tracking does not keep a lock alive; an undisposed lock can still be
		/// collected and its finalizer run.
		/// </summary>
		private void AddLock(ResourceLock rlock)
		{
			lock (mActiveLocks)
			{
				mActiveLocks.Add(new WeakReference(rlock));
			}
		}

		/// <summary>
		/// Matches by reference identity. A lock that is not found is only logged, never thrown.
		/// </summary>
		private void RemoveLock(ResourceLock rlock)
		{
			lock (mActiveLocks)
			{
				WeakReference wl = mActiveLocks.FirstOrDefault(r => object.ReferenceEquals(r.Target, rlock));
				if (wl != null)
				{
					mActiveLocks.Remove(wl);
				}
				else
				{
					Log.Error("Active lock was not recorded {0}", rlock.Info);
				}
			}
		}
    }
}
