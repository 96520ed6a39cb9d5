using System;
using Slf;

namespace sybelio.Diagnostics
{
    /// <summary>
    /// The static log the whole program writes to. The application plugs its SLF logger factory in
    /// once at start with <see cref="SetLoggerFactory"/>; until then messages go to
    /// <see cref="System.Diagnostics.Trace"/>. Each call asks the factory for a logger without a
    /// name, directly from this class, so the factory can name it after the calling type.
    /// </summary>
    public static class Log
    {
        private static volatile ILoggerFactory sFactory = new TraceLoggerFactory();

        public static ILoggerFactory LoggerFactory
        {
            get { return sFactory; }
        }

        public static void SetLoggerFactory(ILoggerFactory factory)
        {
            if (factory == null)
                throw new ArgumentNullException(nameof(factory));

            sFactory = factory;
        }

        /// <summary>
        /// The logger of the calling type, named by the factory.
        /// </summary>
        public static ILog GetLogger()
        {
            return new SlfLog(sFactory.GetLogger(null));
        }

        public static ILog GetLogger(string name)
        {
            return new SlfLog(sFactory.GetLogger(name));
        }

        public static void Debug(string message, params object[] args)
        {
            Write(sFactory.GetLogger(null), LogLevel.Debug, null, message, args);
        }

        public static void Debug(Exception exception, string message, params object[] args)
        {
            Write(sFactory.GetLogger(null), LogLevel.Debug, exception, message, args);
        }

        public static void Info(string message, params object[] args)
        {
            Write(sFactory.GetLogger(null), LogLevel.Info, null, message, args);
        }

        public static void Info(Exception exception, string message, params object[] args)
        {
            Write(sFactory.GetLogger(null), LogLevel.Info, exception, message, args);
        }

        public static void Warn(string message, params object[] args)
        {
            Write(sFactory.GetLogger(null), LogLevel.Warn, null, message, args);
        }

        public static void Warn(Exception exception, string message, params object[] args)
        {
            Write(sFactory.GetLogger(null), LogLevel.Warn, exception, message, args);
        }

        public static void Error(string message, params object[] args)
        {
            Write(sFactory.GetLogger(null), LogLevel.Error, null, message, args);
        }

        public static void Error(Exception exception, string message, params object[] args)
        {
            Write(sFactory.GetLogger(null), LogLevel.Error, exception, message, args);
        }

        public static void Error(Exception exception)
        {
            Write(sFactory.GetLogger(null), LogLevel.Error, exception, exception.Message, null);
        }

        /// <summary>
        /// A message with arguments is a format string; without arguments it is taken as it is. A
        /// formatting logger formats only when its level is enabled.
        /// </summary>
        private static void Write(ILogger logger, LogLevel level, Exception exception, string message, object[] args)
        {
            var formattable = logger as FormattableLoggerBase;
            if (formattable != null)
            {
                formattable.Log(level, exception, message, args);
                return;
            }

            string text = args == null || args.Length == 0 ? message : string.Format(message, args);
            logger.Log(new LogItem { LogLevel = level, Exception = exception, Message = text });
        }

        /// <summary>
        /// A named logger handed out by <see cref="GetLogger()"/>.
        /// </summary>
        private class SlfLog : ILog
        {
            private readonly ILogger mLogger;

            public SlfLog(ILogger logger)
            {
                mLogger = logger;
            }

            public string Name { get { return mLogger.Name; } }

            public void Debug(string message, params object[] args) { Write(mLogger, LogLevel.Debug, null, message, args); }
            public void Debug(Exception exception, string message, params object[] args) { Write(mLogger, LogLevel.Debug, exception, message, args); }
            public void Info(string message, params object[] args) { Write(mLogger, LogLevel.Info, null, message, args); }
            public void Info(Exception exception, string message, params object[] args) { Write(mLogger, LogLevel.Info, exception, message, args); }
            public void Warn(string message, params object[] args) { Write(mLogger, LogLevel.Warn, null, message, args); }
            public void Warn(Exception exception, string message, params object[] args) { Write(mLogger, LogLevel.Warn, exception, message, args); }
            public void Error(string message, params object[] args) { Write(mLogger, LogLevel.Error, null, message, args); }
            public void Error(Exception exception, string message, params object[] args) { Write(mLogger, LogLevel.Error, exception, message, args); }
        }

        /// <summary>
        /// The sink used before the application sets its own: one line per message on Trace.
        /// </summary>
        private class TraceLoggerFactory : ILoggerFactory
        {
            public ILogger GetLogger(string name)
            {
                return new TraceLogger(name ?? string.Empty);
            }
        }

        private class TraceLogger : ILogger
        {
            public TraceLogger(string name)
            {
                Name = name;
            }

            public string Name { get; private set; }

            public void Log(LogItem item)
            {
                string text = item.Exception == null ? item.Message : item.Message + Environment.NewLine + item.Exception;
                System.Diagnostics.Trace.WriteLine(text, item.LogLevel.ToString().ToUpperInvariant());
            }
        }
    }
}
