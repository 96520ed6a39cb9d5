/*
 * Describes one file by its path and caches its size and three timestamps, which are filled either
 * from a file info given to the constructor or lazily from the file system on the first get. The
 * cached fields start at sentinel values meaning "not yet read", and each getter fills its field
 * once, storing a fallback when the read fails so later gets do not query again. Refresh re-reads
 * all four values from the file system and raises a change notification only for those that differ
 * from the cache.
 */
using Connecter.IO;
using sybelio;
using sybelio.ComponentModel;
using sybelio.IO;
using System;

namespace Connecter.Model
{
    /// <summary>
    /// Describes a file
    /// </summary>
    public class FileDescription : NotifyingPropertyChangeObject
    {
        /// <summary>
        /// -1 marks the size as unread; any stored size, including 0 for an empty file, stops
        /// further lookups in the Size getter.
        /// </summary>
        private long mSize = -1;
        private FilePath mFilePath;
        /// <summary>
        /// A null timestamp means unread; the getters and Refresh both treat a missing value as
        /// needing to be filled.
        /// </summary>
        private DateTime? mCreationTime;
        private DateTime? mLastAccessedTime;
        private DateTime? mLastWriteTime;

        /// <summary>
        /// Gets the file system this file belongs to
        /// </summary>
        protected IFileSystem FileSystem
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the <see cref="FilePath"/> of the file
        /// </summary>
        public FilePath FilePath
        {
            get
            {
                return mFilePath;
            }
            set
            {
                // Assigning the same path raises no notifications; a new path does not clear the
                // cached size or times, which keep describing the old path until Refresh runs.
                if (mFilePath == value)
                {
                    return;
                }
                OnPropertyChanging("FilePath");
                mFilePath = value;
                OnPropertyChanged("FilePath");
            }
        }

        /// <summary>
        /// The file size
        /// </summary>
        public long Size
        {
            get
            {
                // If TryGetLength fails, 0 is stored rather than -1, so a file whose length cannot
                // be read is not queried again on every get and reports a size of 0.
                if (mSize == -1)
                {
                    //Intialize the size
                    //Get the file info
                    long size = 0;
                    var finfo = FileSystem.GetFileInfo(FilePath.FullPath);
                    if (finfo.TryGetLength(out size))
                    {
                        mSize = size;
                    }
                    else
                    {
                        mSize = 0;
                    }
                }
                return mSize;
            }            
        }

        /// <summary>
        /// Gets the creation time of the file
        /// </summary>
        public DateTime CreationTime
        {
            get
            {
                if (mCreationTime.HasValue == false)
                {
                    //Initialize the creation time
                    DateTime time;
                    // Same lazy pattern as Size: on failure DateTime.MinValue is cached, so
                    // callers cannot tell "unreadable" from a real minimum date.
                    var finfo = FileSystem.GetFileInfo(FilePath.FullPath);
                    if (finfo.TryGetCreationTime(out time))
                    {
                        mCreationTime = time;
                    }
                    else
                    {
                        mCreationTime = DateTime.MinValue;
                    }
                }
                return mCreationTime.Value;
            }
        }

        /// <summary>
        /// Gets the date, the file has last been accessed
        /// </summary>
        public DateTime LastAccessedTime
        {
            get
            {
                if (mLastAccessedTime.HasValue == false)
                {
                    //Initialize the last access time
                    DateTime time;
                    var finfo = FileSystem.GetFileInfo(FilePath.FullPath);
                    if (finfo.TryGetLastAccessTime(out time))
                    {
                        mLastAccessedTime = time;
                    }
                    else
                    {
                        mLastAccessedTime = DateTime.MinValue;
                    }
                }
                return mLastAccessedTime.Value;
            }
        }

        /// <summary>
        /// Gets the last write time 
        /// </summary>
        public DateTime LastWriteTime
        {
            get
            {
                if (mLastWriteTime.HasValue == false)
                {
                    //Initialize the last write time
                    DateTime time;
                    var finfo = FileSystem.GetFileInfo(FilePath.FullPath);
                    if (finfo.TryGetLastWriteTime(out time))
                    {
                        mLastWriteTime = time;
                    }
                    else
                    {
                        mLastWriteTime = DateTime.MinValue;
                    }
                }
                return mLastWriteTime.Value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileDescription"/> class.
        /// </summary>
        /// <param name="fileSystem">The file system the file belongs to</param>
        /// <param name="filePath">The file path</param>
        /// <param name="fileInfo">The file information, will be used to initialize the properties</param>
        public FileDescription(IFileSystem fileSystem, FilePath filePath, IFileInfo fileInfo = null)
        {
            // The file system is kept because the lazy getters and the public Refresh query it
            // later by path.
            FileSystem = fileSystem;
            mFilePath = filePath;
            // Without a file info every field stays at its sentinel, and the first get of each
            // property queries the file system.
            if (fileInfo != null)
            {
                InitializeFromFileInfo(fileInfo);
            }
        }

        /// <summary>
        /// The return values of the TryGet calls are ignored, so a failed read stores whatever the
        /// out parameter holds. Because an unread size is -1, a Refresh before the first Size get
        /// always counts the size as changed and raises its notification.
        /// </summary>
        private void Refresh(IFileInfo finfo)
        {
            //Refresh the size first
            long size = 0;
            finfo.TryGetLength(out size);
            if (mSize != size)
            {
                mSize = size;                
                OnPropertyChanged(FileDescriptionProperties.Size);
            }

            //Refresh the creation time

            DateTime time;
            finfo.TryGetCreationTime(out time);
            // A timestamp that was never read always counts as changed; once read, DateTime
            // equality decides, so an unchanged file raises no notification.
            if (mCreationTime.HasValue == false || time.Equals(mCreationTime) == false)
            {
                mCreationTime = time;
                OnPropertyChanged(FileDescriptionProperties.CreationTime);
            }

            finfo.TryGetLastAccessTime(out time);
            if (mLastAccessedTime.HasValue == false || time.Equals(mLastAccessedTime) == false)
            {
                mLastAccessedTime = time;
                OnPropertyChanged(FileDescriptionProperties.LastAccessedTime);
            }

            //Refresh the last write time

            finfo.TryGetLastWriteTime(out time);
            if (mLastWriteTime.HasValue == false || time.Equals(mLastWriteTime) == false)
            {
                mLastWriteTime = time;
                OnPropertyChanged(FileDescriptionProperties.LastWriteTime);
            }
        }

        private void InitializeFromFileInfo(IFileInfo finfo)
        {
            // The length is written straight into the field through the out parameter, so after a
            // failed read Size re-queries the file system only if that value is -1.
            finfo.TryGetLength(out mSize);
            TryGetCreationTime(finfo);
            TryGetLastAccessTime(finfo);
            TryGetLastWriteTime(finfo);
        }

        /// <summary>
        /// Reading the time from the file info can throw; the exception is logged at debug level
        /// and DateTime.MinValue is cached so construction still succeeds.
        /// </summary>
        private void TryGetCreationTime(IFileInfo fileInfo)
        {
            try
            {
                mCreationTime = fileInfo.CreationTime;
            }catch(Exception e)
            {
                sybelio.Diagnostics.Log.Debug(e, string.Format("Cannot get CreationTime for file {0}", fileInfo.FullName));
                mCreationTime = DateTime.MinValue;
            }
        }

        private void TryGetLastAccessTime(IFileInfo fileInfo)
        {
            try
            {
                mLastAccessedTime = fileInfo.LastAccessTime;
            }
            catch (Exception e)
            {
                sybelio.Diagnostics.Log.Debug(e, string.Format("Cannot get LastAccessTime for file {0}", fileInfo.FullName));
                mLastAccessedTime = DateTime.MinValue;
            }
        }

        private void TryGetLastWriteTime(IFileInfo fileInfo)
        {
            try
            {
                mLastWriteTime = fileInfo.LastWriteTime;
            }
            catch (Exception e)
            {
                sybelio.Diagnostics.Log.Debug(e, string.Format("Cannot get LastWriteTime for file {0}", fileInfo.FullName));
                mLastWriteTime = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Refreshes the <see cref="FileDescription"/>
        /// </summary>
        public void Refresh()
        {
            // A fresh file info is fetched on each call, so Refresh reflects the file's current
            // state rather than the one given to the constructor.
            var finfo = FileSystem.GetFileInfo(FilePath.FullPath);
            Refresh(finfo);
        }
    }
}
