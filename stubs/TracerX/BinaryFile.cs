// Stand-in for TracerX.BinaryFile (the log file with its archives) and TracerX.FullFilePolicy, with
// the settings Connecter.Diagnostics.TracerXLoggerConfiguration sets. The file is
// <Directory>/<Name>[_00].tx1 and its archives <Name>_01.tx1 ... <Name>_<Archives>.tx1, newest
// first, which is what the feedback job collects ("connecter_log_*.tx1"). Entries are written as
// UTF-8 text lines, not in the vendor's binary layout.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace TracerX
{
    public enum FullFilePolicy
    {
        /// <summary>A full file is archived and a new one started.</summary>
        Roll
    }

    public class BinaryFile
    {
        public const string Extension = ".tx1";

        private readonly object mLock = new object();
        private FileStream mStream;

        public string Name { get; set; }
        public string Directory { get; set; }
        /// <summary>How many archived files are kept beside the current one.</summary>
        public int Archives { get; set; }
        /// <summary>Kept for the settings' sake: there is no list of recent files here.</summary>
        public bool AddToListOfRecentlyCreatedFiles { get; set; }
        /// <summary>When set, MaxSizeMb and AppendIfSmallerThanMb count kilobytes.</summary>
        public bool UseKbForSize { get; set; }
        public int MaxSizeMb { get; set; }
        /// <summary>An existing file smaller than this is appended to on Open, a larger one archived.</summary>
        public int AppendIfSmallerThanMb { get; set; }
        public FullFilePolicy FullFilePolicy { get; set; }
        /// <summary>When set, the current file's name ends in _00.</summary>
        public bool Use_00 { get; set; }

        public bool IsOpen { get { lock (mLock) return mStream != null; } }

        public string FullPath
        {
            get { return Path.Combine(Directory ?? AppDomain.CurrentDomain.BaseDirectory, FileName(Use_00 ? 0 : -1)); }
        }

        public void Open()
        {
            lock (mLock)
            {
                if (mStream != null)
                    return;

                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(FullPath));
                var existing = new FileInfo(FullPath);
                if (existing.Exists && existing.Length >= SizeInBytes(AppendIfSmallerThanMb))
                    Archive();
                OpenStream();
            }

            var process = Process.GetCurrentProcess();
            Logger.StandardData.Info(string.Format("Log opened: process {0} ({1}), user {2}, machine {3}, OS {4}, CLR {5}",
                process.ProcessName, process.Id, Environment.UserName, Environment.MachineName,
                Environment.OSVersion, Environment.Version));
        }

        public void Close()
        {
            lock (mLock)
            {
                if (mStream != null)
                {
                    mStream.Dispose();
                    mStream = null;
                }
            }
        }

        internal void Write(string line)
        {
            var bytes = Encoding.UTF8.GetBytes(line + Environment.NewLine);
            lock (mLock)
            {
                // Entries logged before Open (or after Close) have no file to go to.
                if (mStream == null)
                    return;

                mStream.Write(bytes, 0, bytes.Length);
                mStream.Flush();

                if (MaxSizeMb > 0 && mStream.Length >= SizeInBytes(MaxSizeMb) && FullFilePolicy == FullFilePolicy.Roll)
                {
                    mStream.Dispose();
                    mStream = null;
                    Archive();
                    OpenStream();
                }
            }
        }

        private void OpenStream()
        {
            // Shared for reading so the log can be copied (feedback) while it is being written.
            mStream = new FileStream(FullPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
        }

        /// <summary>Shifts the archives one up (dropping the oldest past Archives) and the current file to _01.</summary>
        private void Archive()
        {
            var directory = Path.GetDirectoryName(FullPath);
            if (Archives < 1)
            {
                File.Delete(FullPath);
                return;
            }

            var oldest = Path.Combine(directory, FileName(Archives));
            if (File.Exists(oldest))
                File.Delete(oldest);
            for (int i = Archives - 1; i >= 1; i--)
            {
                var from = Path.Combine(directory, FileName(i));
                if (File.Exists(from))
                    File.Move(from, Path.Combine(directory, FileName(i + 1)));
            }
            File.Move(FullPath, Path.Combine(directory, FileName(1)));
        }

        private string FileName(int number)
        {
            return (Name ?? "TracerX") + (number < 0 ? "" : "_" + number.ToString("00")) + Extension;
        }

        private long SizeInBytes(int size)
        {
            return (long)size * (UseKbForSize ? 1024 : 1024 * 1024);
        }
    }
}
