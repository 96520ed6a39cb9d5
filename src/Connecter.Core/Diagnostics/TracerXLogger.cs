/*
 * Adapts a TracerX logger to the Slf logging facade: each Slf log item goes to the TracerX method
 * of the same level, and level checks read TracerX's own enabled flags, so TracerX configuration
 * decides what is recorded.
 */
using Slf;
using System;
using TX = TracerX;

namespace Connecter.Diagnostics
{
    internal class TracerXLogger : FormattableLoggerBase
    {
        /// <summary>
        /// The wrapped logger is fixed at construction, and all output goes through it.
        /// </summary>
        private readonly TX.Logger mTracerX;

        /// <summary>
        /// The Slf name is taken from the TracerX logger, so Name matches the key that
        /// TracerXLoggerFactory caches it under.
        /// </summary>
        public TracerXLogger(TX.Logger logger) : base(logger.Name)
        {
            mTracerX = logger;
        }

        /// <summary>
        /// The exception is passed only when present, and TracerX's message-only overload is used
        /// otherwise; a level outside the five cases is dropped without logging.
        /// </summary>
        public override void Log(LogItem item)
        {
            switch (item.LogLevel)
            {
                case Slf.LogLevel.Debug:
                    if (item.Exception == null)
                        mTracerX.Debug(item.Message);
                    else
                        mTracerX.Debug(item.Message, item.Exception);
                    break;
                case Slf.LogLevel.Info:
                    if (item.Exception == null)
                        mTracerX.Info(item.Message);
                    else
                        mTracerX.Info(item.Message, item.Exception);
                    break;
                case Slf.LogLevel.Warn:
                    if (item.Exception == null)
                        mTracerX.Warn(item.Message);
                    else
                        mTracerX.Warn(item.Message, item.Exception);
                    break;
                case Slf.LogLevel.Error:
                    if (item.Exception == null)
                        mTracerX.Error(item.Message);
                    else
                        mTracerX.Error(item.Message, item.Exception);
                    break;
                case Slf.LogLevel.Fatal:
                    if (item.Exception == null)
                        mTracerX.Fatal(item.Message);
                    else
                        mTracerX.Fatal(item.Message, item.Exception);
                    break;
            }
        }

        /// <summary>
        /// Maps each Slf level to the matching TracerX enabled flag.
        /// </summary>
        protected override bool IsLogLevelEnabled(LogLevel level)
        {
            switch (level)
            {
                case Slf.LogLevel.Debug:
                    return mTracerX.IsDebugEnabled;
                case Slf.LogLevel.Info:
                    return mTracerX.IsInfoEnabled;
                case Slf.LogLevel.Warn:
                    return mTracerX.IsWarnEnabled;
                case Slf.LogLevel.Error:
                    return mTracerX.IsErrorEnabled;
                case Slf.LogLevel.Fatal:
                    return mTracerX.IsFatalEnabled;
                // Any level not mapped to TracerX reports as disabled.
                default:
                    return false;
            }
        }
    }
}
