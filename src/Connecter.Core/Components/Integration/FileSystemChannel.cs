/*
 * Watches a message directory for files whose extension matches a known message format, and hands
 * each one to a caller-supplied async callback as an in-memory stream. Initialize makes sure the
 * directory exists, then Start enables one FileSystemWatcher per format and scans the files
 * already present, oldest first. Both the watcher events and the scan lead to
 * ProcessMessageFromFile. It copies the file into memory, retrying while the file is locked,
 * deletes it, invokes the callback, and passes failures to the error callback as text. Dispose
 * detaches and releases the watchers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using Connecter.IO;
using sybelio.IO;
using sybelio.Diagnostics;

namespace Connecter.Components.Integration
{
    /// <summary>
    /// This class monitors a messages directory and pulls/processes new messages.
    /// </summary>
    public class FileSystemChannel : IDisposable
    {
        /// <summary>
        /// Counts retries after the first attempt. With a 500 ms pause between attempts, a file
        /// that stays locked is abandoned on the 11th attempt, after about 5 seconds of waiting.
        /// </summary>
        private const int MaxReadMessageRetriesCount = 10;
        private readonly IFileSystem mFileSystem;
        private readonly Action<string> mOnError;
        private readonly Func<FileSystemChannelDataReceived, Task> mOnMessageReceivedAsync;
        private readonly DirectoryPath mMessagesDirectory;
        private readonly List<FileSystemWatcher> mWatchers;

        public FileSystemChannel(IFileSystem fileSystem, DirectoryPath messagesDirectory, Func<FileSystemChannelDataReceived, Task> onMessageReceivedAsync, Action<string> onError)
        {
            mFileSystem = fileSystem;
            mMessagesDirectory = messagesDirectory;
            mOnMessageReceivedAsync = onMessageReceivedAsync;
            mOnError = onError;
            mWatchers = new List<FileSystemWatcher>();
        }

        public void Initialize()
        {
            // Must run before Start, because a FileSystemWatcher cannot be created on a directory
            // that does not exist.
            if (!mFileSystem.CreateDirectoryIfNotExists(mMessagesDirectory))
            {
                throw new InvalidOperationException("could not create integration buffer directory");
            }
        }

        public void Start()
        {
            // Each format gets its own watcher, filtered on "*" followed by that format's
            // extension.
            foreach (Connecter.Integration.MessageFormat format in Connecter.Integration.MessageFormat.AllFormats)
            {
                var watcher = new FileSystemWatcher(mMessagesDirectory.FullPath, string.Format("*{0}", format.AssociatedExtension));
                mWatchers.Add(watcher);
                watcher.Created += OnFileCreatedEventHandler;
                watcher.EnableRaisingEvents = true;
            }

            // The scan runs after the watchers are enabled, so a file that arrives while the scan
            // is running still raises an event rather than being missed between the two.
            PullPendingMessages();
        }

        private void PullPendingMessages()
        {
            try
            {
                // Takes only top-level files whose extension equals one of the formats'
                // extensions, ordered by creation time so older messages are delivered first.
                IFileInfo[] fileInfos = (from f in mFileSystem.EnumerateFileInfos(mMessagesDirectory.FullPath, "*", SearchOption.TopDirectoryOnly)
                                         where Connecter.Integration.MessageFormat.AllFormats.Any(format => format.AssociatedExtension.Equals(f.Extension))
                                         orderby f.CreationTime
                                         select f).ToArray();
                if (fileInfos.Length > 0)
                {
                    for (int i = 0; i < fileInfos.Length; i++)
                    {
                        // ProcessMessageFromFile is async void, so the loop moves on as soon as a
                        // message's callback first yields and does not wait for it to finish.
                        ProcessMessageFromFile(fileInfos[i].FullName.ToFilePath());
                    }
                }
            }
            catch (Exception ex)
            {
                string message = "Error while reading pending messages";
                Log.Error(ex, message);
                ReportError(message);
            }
        }

        /// <summary>
        /// Read failures are reported by file name only. Errors from the format lookup or from the
        /// callback are logged with the exception and reported with the full path.
        /// </summary>
        private async void ProcessMessageFromFile(FilePath filePath)
        {
            Stream stream = null;
            if (!TryReadMessageToStream(filePath, out stream))
            {
                ReportError("Cannot read message from file {0}", filePath.FileName);
            }
            else
            {
                // The stream is disposed only after the callback's task completes, so the callback
                // must finish reading it before then.
                using (stream)
                {
                    try
                    {
                        var format = Connecter.Integration.MessageFormat.GetForExtension(filePath.FileExtension);
                        await mOnMessageReceivedAsync.Invoke(new FileSystemChannelDataReceived(stream, format)).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        string message = string.Format("Error while reading integration message {0}", filePath);
                        Log.Error(ex, message);
                        ReportError(message);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the whole file into a MemoryStream before deleting it, so the callback never
        /// holds the file open. An IOException is retried after a sleep, while any other exception
        /// fails at once with a null stream and leaves the file in place.
        /// </summary>
        private bool TryReadMessageToStream(FilePath filePath, out Stream stream)
        {
            // retry to read the file if it is currently locked (because it is being written for instance)
            int retryCount = 0;
            MemoryStream msCopy = null;
            while (true) 
            {
                retryCount++;
                try
                {
                    // make a copy of the message file and read the copy content 
                    using (var readAccessStream = mFileSystem.OpenFileStreamForReading(filePath))
                    {
                        readAccessStream.ReadByte(); // just to test if data are available a read is peformed
                        // Rewinds after the probe read so the copy starts at byte zero.
                        readAccessStream.Seek(0, System.IO.SeekOrigin.Begin);
                        var forlderContent = new byte[readAccessStream.Length];
                        readAccessStream.Read(forlderContent, 0, (int)readAccessStream.Length);
                        msCopy = new MemoryStream(forlderContent);
                        break;
                    }
                }
                catch (Exception ex)
                {
                    if (ex is IOException)
                    {
                        // retryCount is incremented before each attempt, so this becomes true on
                        // the 11th failed attempt.
                        if (retryCount > MaxReadMessageRetriesCount)
                        {
                            Log.Error(ex, "could not get read access to the file within a reasonable time"); 
                            stream = null;
                            return false;
                        }
                        else
                        {
                            Thread.Sleep(500);
                        }
                    }
                    else
                    {
                        Log.Error(ex, "error occured while reading the message file");
                        stream = null;
                        return false;
                    }
                }                
            }
            stream = msCopy;

            // delete the original message file
            if (!mFileSystem.DeleteFile(filePath, false))
            {
                Log.Warn("could not delete received message");
            }
            return true;
        }

        private void ReportError(string message)
        {
            mOnError(message);
        }

        private void ReportError(string format, params object[] args)
        {
            this.ReportError(string.Format(format, args));
        }

        private void OnFileCreatedEventHandler(object sender, FileSystemEventArgs e)
        {
            ProcessMessageFromFile(e.FullPath.ToFilePath());
        }

        public void Dispose()
        {
            foreach (var watcher in mWatchers)
            {
                watcher.Created -= OnFileCreatedEventHandler;
                watcher.Dispose();
            }
            mWatchers.Clear();
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Message received parameters.
    /// </summary>
    public class FileSystemChannelDataReceived
    {
        /// <summary>
        /// Gets the message stream.
        /// </summary>    
        public Stream Stream { get; private set; }

        /// <summary>
        /// Gets the message format.
        /// </summary>
        public Connecter.Integration.MessageFormat Format { get; private set; }

        public FileSystemChannelDataReceived(Stream stream, Connecter.Integration.MessageFormat format)
        {
            Stream = stream;
            Format = format;
        }
    }
}
