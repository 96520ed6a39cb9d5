using System;

namespace sybelio.Diagnostics
{
    /// <summary>
    /// A named logger (see Log.GetLogger). A message with arguments is a format string; without arguments it is taken
    /// as it is.
    /// </summary>
    public interface ILog
    {
        string Name { get; }

        void Debug(string message, params object[] args);
        void Debug(Exception exception, string message, params object[] args);

        void Info(string message, params object[] args);
        void Info(Exception exception, string message, params object[] args);

        void Warn(string message, params object[] args);
        void Warn(Exception exception, string message, params object[] args);

        void Error(string message, params object[] args);
        void Error(Exception exception, string message, params object[] args);
    }
}
