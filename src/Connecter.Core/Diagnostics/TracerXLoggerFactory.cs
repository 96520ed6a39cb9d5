/*
 * Hands out Slf loggers backed by TracerX, creating one per name on first request and caching it
 * under a lock; a missing name is replaced by the name of the calling type found on the stack.
 */
using Slf;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using TX = TracerX;

namespace Connecter.Diagnostics
{
    internal class TracerXLoggerFactory : ILoggerFactory
    {
        private readonly Dictionary<string, ILogger> mLoggers;

        private readonly Type mLogType = typeof(sybelio.Diagnostics.Log);
        private readonly Type mThisType = typeof(TracerXLoggerFactory);

        public TracerXLoggerFactory()
        {
            mLoggers = new Dictionary<string, ILogger>();
            TX.Logger.StandardData.BinaryFileTraceLevel = TX.TraceLevel.Verbose;
        }

        public ILogger GetLogger(string name)
        {
            if (string.IsNullOrEmpty(name))
                name = GetLoggerName();

            ILogger logger = null;

            // The lock makes look-up and insert one step, so two threads asking for the same new
            // name get the same logger instead of one of them failing on a duplicate key.
            lock (mLoggers)
            {
                mLoggers.TryGetValue(name, out logger);
                if (logger == null)
                {
                    var tracerXLogger = TX.Logger.GetLogger(name);
                    logger = new TracerXLogger(tracerXLogger);
                    mLoggers.Add(logger.Name, logger);
                }
            }

            return logger;
        }

        private string GetLoggerName()
        {
            string loggerName = "";

            // Frames start at this method; frames of this factory and of sybelio.Diagnostics.Log
            // are skipped, so the first other declaring type is the one that asked for logging.
            var stackTrace = new StackTrace();
            var stackFrames = stackTrace.GetFrames();
            foreach (var stackFrame in stackFrames)
            {
                var type = stackFrame.GetMethod().DeclaringType;
                if (type != mLogType && type != mThisType)
                {
                    loggerName = type.Name;
                    break;
                }
            }

            return loggerName;
        }
    }
}
