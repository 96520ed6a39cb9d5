/*
 * Starts the ConnecterFeedback executable that sits in the entry assembly's folder and passes it
 * the logs directory, adding a crash flag in bug-report mode. If the executable is missing or
 * cannot start, the problem is logged and nothing is thrown to the caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Connecter
{
    public static class Feedbacker
    {
        public static void Open(string logsDirectory)
        {
            // Each escaped triple quote puts three quote characters around the directory, giving
            // for example /logsdir="""C:\Logs""".
            OpenFeedbacker(String.Format("/logsdir=\"\"\"{0}\"\"\"", logsDirectory));
        }

        public static void OpenForBugReport(string logsDirectory)
        {
            OpenFeedbacker(String.Format("/crashmode /logsdir=\"\"\"{0}\"\"\"", logsDirectory));
        }

        private static void OpenFeedbacker(string args)
        {
            var path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            var bugReporterPath = Path.Combine(path, "ConnecterFeedback.exe");

            // Checking for the file first turns a missing executable into a logged error instead
            // of a Process.Start exception.
            if (!File.Exists(bugReporterPath))
            {
                sybelio.Diagnostics.Log.Error("could not find bug reporter!");
                return;
            }

            try
            {
                Process.Start(bugReporterPath, args);
            }
            catch (Exception e)
            {
                sybelio.Diagnostics.Log.Error(e, "could not start bug reporter!");
            }
        }
    }
}
