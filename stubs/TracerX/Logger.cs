// Stand-in for TracerX.Logger (named loggers with per-logger trace levels), with the members that
// Connecter.Diagnostics.TracerXLogger / TracerXLoggerFactory call. Every enabled entry goes to
// Logger.DefaultBinaryFile.
using System;
using System.Collections.Generic;
using System.Threading;

namespace TracerX
{
    /// <summary>From least to most verbose: a logger writes entries at or below its level.</summary>
    public enum TraceLevel
    {
        Off,
        Fatal,
        Error,
        Warn,
        Info,
        Debug,
        Verbose
    }

    public class Logger
    {
        private static readonly Dictionary<string, Logger> sLoggers = new Dictionary<string, Logger>();

        /// <summary>The file every logger writes to; set up and opened by the application.</summary>
        public static readonly BinaryFile DefaultBinaryFile = new BinaryFile();

        /// <summary>Writes the process and machine data at the head of the file when it opens.</summary>
        public static readonly Logger StandardData = GetLogger("StandardData");

        private Logger(string name)
        {
            Name = name;
            BinaryFileTraceLevel = TraceLevel.Info;
        }

        public string Name { get; private set; }

        /// <summary>Most verbose level this logger sends to the binary file.</summary>
        public TraceLevel BinaryFileTraceLevel { get; set; }

        public bool IsFatalEnabled { get { return IsEnabled(TraceLevel.Fatal); } }
        public bool IsErrorEnabled { get { return IsEnabled(TraceLevel.Error); } }
        public bool IsWarnEnabled { get { return IsEnabled(TraceLevel.Warn); } }
        public bool IsInfoEnabled { get { return IsEnabled(TraceLevel.Info); } }
        public bool IsDebugEnabled { get { return IsEnabled(TraceLevel.Debug); } }

        /// <summary>Returns the one logger of that name, made on first request.</summary>
        public static Logger GetLogger(string name)
        {
            lock (sLoggers)
            {
                Logger logger;
                if (!sLoggers.TryGetValue(name, out logger))
                {
                    logger = new Logger(name);
                    sLoggers.Add(name, logger);
                }
                return logger;
            }
        }

        public void Fatal(string message) { Write(TraceLevel.Fatal, message, null); }
        public void Fatal(string message, Exception exception) { Write(TraceLevel.Fatal, message, exception); }
        public void Error(string message) { Write(TraceLevel.Error, message, null); }
        public void Error(string message, Exception exception) { Write(TraceLevel.Error, message, exception); }
        public void Warn(string message) { Write(TraceLevel.Warn, message, null); }
        public void Warn(string message, Exception exception) { Write(TraceLevel.Warn, message, exception); }
        public void Info(string message) { Write(TraceLevel.Info, message, null); }
        public void Info(string message, Exception exception) { Write(TraceLevel.Info, message, exception); }
        public void Debug(string message) { Write(TraceLevel.Debug, message, null); }
        public void Debug(string message, Exception exception) { Write(TraceLevel.Debug, message, exception); }

        private bool IsEnabled(TraceLevel level)
        {
            return level != TraceLevel.Off && level <= BinaryFileTraceLevel;
        }

        private void Write(TraceLevel level, string message, Exception exception)
        {
            if (!IsEnabled(level))
                return;

            var thread = Thread.CurrentThread;
            var line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}{2}] {3,-5} {4} - {5}",
                DateTime.Now, thread.ManagedThreadId, string.IsNullOrEmpty(thread.Name) ? "" : " " + thread.Name,
                level, Name, message);
            if (exception != null)
                line += Environment.NewLine + exception;
            DefaultBinaryFile.Write(line);
        }
    }
}
