using System;

namespace sybelio.Diagnostics
{
    /// <summary>
    /// The static log the whole program writes to. The application plugs its log sink in once at
    /// start with <see cref="SetLoggerFactory"/>; until then messages go to
    /// <see cref="System.Diagnostics.Trace"/>.
    /// </summary>
    public static class Log
    {
        private static volatile ILogFactory sFactory = new TraceLogFactory();

        public static ILogFactory LoggerFactory
        {
            get { return sFactory; }
        }

        public static void SetLoggerFactory(ILogFactory factory)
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
            return sFactory.GetLogger(null);
        }

        public static ILog GetLogger(string name)
        {
            return sFactory.GetLogger(name);
        }

        public static void Debug(string message, params object[] args)
        {
            sFactory.GetLogger(null).Debug(message, args);
        }

        public static void Debug(Exception exception, string message, params object[] args)
        {
            sFactory.GetLogger(null).Debug(exception, message, args);
        }

        public static void Info(string message, params object[] args)
        {
            sFactory.GetLogger(null).Info(message, args);
        }

        public static void Info(Exception exception, string message, params object[] args)
        {
            sFactory.GetLogger(null).Info(exception, message, args);
        }

        public static void Warn(string message, params object[] args)
        {
            sFactory.GetLogger(null).Warn(message, args);
        }

        public static void Warn(Exception exception, string message, params object[] args)
        {
            sFactory.GetLogger(null).Warn(exception, message, args);
        }

        public static void Error(string message, params object[] args)
        {
            sFactory.GetLogger(null).Error(message, args);
        }

        public static void Error(Exception exception, string message, params object[] args)
        {
            sFactory.GetLogger(null).Error(exception, message, args);
        }

        public static void Error(Exception exception)
        {
            sFactory.GetLogger(null).Error(exception, exception.Message);
        }

        /// <summary>
        /// The sink used before the application sets its own: one line per message on Trace.
        /// </summary>
        private class TraceLogFactory : ILogFactory
        {
            public ILog GetLogger(string name)
            {
                return new TraceLog(name ?? string.Empty);
            }
        }

        private class TraceLog : ILog
        {
            public TraceLog(string name)
            {
                Name = name;
            }

            public string Name { get; private set; }

            public void Debug(string message, params object[] args) { Write("DEBUG", null, message, args); }
            public void Debug(Exception exception, string message, params object[] args) { Write("DEBUG", exception, message, args); }
            public void Info(string message, params object[] args) { Write("INFO", null, message, args); }
            public void Info(Exception exception, string message, params object[] args) { Write("INFO", exception, message, args); }
            public void Warn(string message, params object[] args) { Write("WARN", null, message, args); }
            public void Warn(Exception exception, string message, params object[] args) { Write("WARN", exception, message, args); }
            public void Error(string message, params object[] args) { Write("ERROR", null, message, args); }
            public void Error(Exception exception, string message, params object[] args) { Write("ERROR", exception, message, args); }

            private void Write(string level, Exception exception, string message, object[] args)
            {
                string text = args == null || args.Length == 0 ? message : string.Format(message, args);
                if (exception != null)
                    text += Environment.NewLine + exception;

                System.Diagnostics.Trace.WriteLine(text, level);
            }
        }
    }
}
