using System;
using System.IO;
using System.Linq;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using Shared.Assembly;

namespace Shared.Log
{
    /// <summary>
    /// Sets up logging (log4net): from a configuration file when there is one, else a rolling log
    /// file in the user's settings folder (Logs/log.txt), optionally also to the console. Keeps
    /// the path of the file written (read by the feedback client through reflection) and counts
    /// the errors logged.
    /// </summary>
    public static class log4netConfigurator
    {
        private static ErrorCountingAppender _errorCounter;

        /// <summary>The log file as configured.</summary>
        public static string LogFile { get; private set; }

        /// <summary>The log file actually written (full path), null while none is.</summary>
        public static string LogFilePhysical
        {
            get
            {
                FileAppender appender = FileAppenders().FirstOrDefault();
                return appender != null ? appender.File : null;
            }
        }

        /// <summary>
        /// Configures logging from the file when it exists, else with a rolling log file; with
        /// bUseConsole log lines also go to the console.
        /// </summary>
        public static void Configure(string strConfigFile, bool bUseConsole)
        {
            Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository();
            if (!string.IsNullOrEmpty(strConfigFile) && File.Exists(strConfigFile))
            {
                XmlConfigurator.Configure(new FileInfo(strConfigFile));
            }
            else
            {
                hierarchy.ResetConfiguration();
                PatternLayout layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline%exception");
                layout.ActivateOptions();
                RollingFileAppender file = new RollingFileAppender
                {
                    File = Path.Combine(Paths.UserSettingsPath, "Logs", "log.txt"),
                    AppendToFile = true,
                    RollingStyle = RollingFileAppender.RollingMode.Size,
                    MaxSizeRollBackups = 5,
                    MaximumFileSize = "5MB",
                    StaticLogFileName = true,
                    Layout = layout,
                };
                file.ActivateOptions();
                hierarchy.Root.AddAppender(file);
                hierarchy.Root.Level = Level.Info;
                hierarchy.Configured = true;
            }

            if (bUseConsole)
            {
                PatternLayout layout = new PatternLayout("%date %-5level %logger - %message%newline");
                layout.ActivateOptions();
                ConsoleAppender console = new ConsoleAppender { Layout = layout };
                console.ActivateOptions();
                hierarchy.Root.AddAppender(console);
            }

            _errorCounter = new ErrorCountingAppender();
            hierarchy.Root.AddAppender(_errorCounter);
            hierarchy.RaiseConfigurationChanged(EventArgs.Empty);

            FileAppender fileAppender = FileAppenders().FirstOrDefault();
            LogFile = fileAppender != null ? fileAppender.File : null;
        }

        /// <summary>Writes what the appenders still hold.</summary>
        public static void FlushBuffers()
        {
            foreach (IAppender appender in LogManager.GetRepository().GetAppenders())
            {
                IFlushable flushable = appender as IFlushable;
                if (flushable != null)
                    flushable.Flush(1000);
            }
        }

        /// <summary>Ends logging; returns whether errors were logged since Configure.</summary>
        public static bool Shutdown()
        {
            bool bErrors = _errorCounter != null && _errorCounter.Count > 0;
            FlushBuffers();
            LogManager.Shutdown();
            return bErrors;
        }

        /// <summary>A console window for the log (Windows); a console is always there on this platform.</summary>
        public static bool AllocConsole()
        {
            return true;
        }

        public static bool FreeConsole()
        {
            return true;
        }

        private static System.Collections.Generic.IEnumerable<FileAppender> FileAppenders()
        {
            return LogManager.GetRepository().GetAppenders().OfType<FileAppender>();
        }

        /// <summary>Counts the events of level Error and above.</summary>
        private sealed class ErrorCountingAppender : AppenderSkeleton
        {
            public int Count;

            protected override void Append(LoggingEvent loggingEvent)
            {
                if (loggingEvent.Level >= Level.Error)
                    System.Threading.Interlocked.Increment(ref Count);
            }
        }
    }
}
