using System;
using System.IO;
using System.Linq;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace Zenvitor.Infrastructure.Utility
{
    /// <summary>
    /// The program's log, written through log4net. The arguments of a call are joined into one
    /// line (exceptions with their stack trace); a first argument holding "{0}" is a format for
    /// the others. Until <see cref="Configure"/> has run, log4net drops the lines.
    /// </summary>
    public static class Log
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(Log));

        /// <summary>
        /// Writes the log (all levels) into <paramref name="directory"/>/log.txt, rolled over at
        /// 2 MB with five old files kept. Called once at start.
        /// </summary>
        public static void Configure(string directory)
        {
            Directory.CreateDirectory(directory);
            var layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline");
            layout.ActivateOptions();
            var appender = new RollingFileAppender
            {
                File = Path.Combine(directory, "log.txt"),
                AppendToFile = true,
                RollingStyle = RollingFileAppender.RollingMode.Size,
                MaximumFileSize = "2MB",
                MaxSizeRollBackups = 5,
                StaticLogFileName = true,
                Layout = layout,
            };
            appender.ActivateOptions();
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(Log).Assembly), appender);
        }

        /// <summary>Logs an error.</summary>
        public static void E(params object[] args)
        {
            if (Logger.IsErrorEnabled)
            {
                Logger.Error(Join(args));
            }
        }

        /// <summary>Logs a warning.</summary>
        public static void W(params object[] args)
        {
            if (Logger.IsWarnEnabled)
            {
                Logger.Warn(Join(args));
            }
        }

        /// <summary>Logs information.</summary>
        public static void I(params object[] args)
        {
            if (Logger.IsInfoEnabled)
            {
                Logger.Info(Join(args));
            }
        }

        internal static bool IsDebugEnabled
        {
            get { return Logger.IsDebugEnabled; }
        }

        /// <summary>Logs a debug line (property changes of the bindable models).</summary>
        internal static void D(params object[] args)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(Join(args));
            }
        }

        private static string Join(object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return string.Empty;
            }
            var format = args[0] as string;
            if (format != null && args.Length > 1 && format.Contains("{0"))
            {
                try
                {
                    return string.Format(format, args.Skip(1).ToArray());
                }
                catch (FormatException)
                {
                }
            }
            return string.Join(" ", args.Select(arg => arg == null ? "null" : Convert.ToString(arg)));
        }
    }
}
