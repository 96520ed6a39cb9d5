// Stand-in for the SLF (Simple Logging Facade) library: the logger, factory, log item and level
// types that Connecter.Diagnostics.TracerXLogger / TracerXLoggerFactory build on.
using System;
using System.Globalization;

namespace Slf
{
    public enum LogLevel
    {
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }

    /// <summary>One entry handed to a logger.</summary>
    public class LogItem
    {
        public LogLevel LogLevel { get; set; }
        public string Message { get; set; }
        public Exception Exception { get; set; }
    }

    public interface ILogger
    {
        string Name { get; }
        void Log(LogItem item);
    }

    public interface ILoggerFactory
    {
        ILogger GetLogger(string name);
    }

    /// <summary>
    /// Base of loggers that format their message before handing one <see cref="LogItem"/> to
    /// <see cref="Log(LogItem)"/>, only when the level is enabled.
    /// </summary>
    public abstract class FormattableLoggerBase : ILogger
    {
        protected FormattableLoggerBase(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public abstract void Log(LogItem item);

        protected abstract bool IsLogLevelEnabled(LogLevel level);

        public void Log(LogLevel level, Exception exception, string format, params object[] args)
        {
            if (!IsLogLevelEnabled(level))
                return;
            var message = args == null || args.Length == 0
                ? format
                : string.Format(CultureInfo.InvariantCulture, format, args);
            Log(new LogItem { LogLevel = level, Message = message, Exception = exception });
        }
    }
}
