/*
 * Sets up TracerX's process-wide default binary log file in a given directory and exposes an Slf
 * logger factory backed by TracerX.
 */
using Slf;
using TracerX;

namespace Connecter.Diagnostics
{
    public class TracerXLoggerConfiguration
    {
        private const string ConnecterLogFileName = "connecter_log";

        private bool mIsInitialized;
        private string mLogsDirectoryFullPath;

        private readonly ILoggerFactory mLoggerFactory;

        public ILoggerFactory LoggerFactory { get { return mLoggerFactory; } }
        
        /// <summary>
        /// Creating the factory also sets TracerX's global binary-file trace level to Verbose.
        /// </summary>
        public TracerXLoggerConfiguration()
        {
            mLoggerFactory = new TracerXLoggerFactory();
        }

        public void Initialize(string logsDirectoryFullPath)
        {
            mLogsDirectoryFullPath = logsDirectoryFullPath;

            // These settings go on the static DefaultBinaryFile, which the whole process shares,
            // and they must all be in place before Open below.
            Logger.DefaultBinaryFile.Name = ConnecterLogFileName;

            Logger.DefaultBinaryFile.Archives = 99;
            Logger.DefaultBinaryFile.Directory = mLogsDirectoryFullPath;

            Logger.DefaultBinaryFile.AddToListOfRecentlyCreatedFiles = false;

            Logger.DefaultBinaryFile.UseKbForSize = true;
            Logger.DefaultBinaryFile.MaxSizeMb = 2816;
            Logger.DefaultBinaryFile.AppendIfSmallerThanMb = 1024;
            Logger.DefaultBinaryFile.FullFilePolicy = FullFilePolicy.Roll;
            Logger.DefaultBinaryFile.Use_00 = true;

            Logger.DefaultBinaryFile.Open();

            mIsInitialized = true;
        }
    }
}
