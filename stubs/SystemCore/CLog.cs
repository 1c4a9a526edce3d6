// Stand-in for the SystemCore library's CLog (the maker's own, not to be had): writes through log4net
// to one file a day in the Log folder beside the program.
using System;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace SystemCore
{
    public static class CLog
    {
        private static readonly ILog log = CLog.Configure();

        private static ILog Configure()
        {
            PatternLayout layout = new PatternLayout("%date [%thread] %-7level %message%newline%exception");
            layout.ActivateOptions();
            RollingFileAppender appender = new RollingFileAppender
            {
                File = CFile.GetFullPath(@"\Log\"),
                AppendToFile = true,
                StaticLogFileName = false,
                RollingStyle = RollingFileAppender.RollingMode.Date,
                DatePattern = "yyyy-MM-dd'.log'",
                Layout = layout,
            };
            appender.ActivateOptions();
            Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository(typeof(CLog).Assembly);
            hierarchy.Root.AddAppender(appender);
            hierarchy.Root.Level = Level.All;
            hierarchy.Configured = true;
            return LogManager.GetLogger(typeof(CLog).Assembly, "CLog");
        }

        public static void WriteFormat(Level level, string format, params object[] args)
        {
            CLog.Write(level, format, null, args);
        }

        public static void Trace(string format, params object[] args)
        {
            CLog.Write(Level.Trace, format, null, args);
        }

        public static void Info(string format, params object[] args)
        {
            CLog.Write(Level.Info, format, null, args);
        }

        public static void Warning(string format, params object[] args)
        {
            CLog.Write(Level.Warn, format, null, args);
        }

        public static void Warning(string format, Exception e, params object[] args)
        {
            CLog.Write(Level.Warn, format, e, args);
        }

        public static void Error(string format, params object[] args)
        {
            CLog.Write(Level.Error, format, null, args);
        }

        public static void Error(string format, Exception e, params object[] args)
        {
            CLog.Write(Level.Error, format, e, args);
        }

        public static void ClearLogFiles(string folder, int keepDays, string searchPattern)
        {
            string path = CFile.GetFullPath(folder);
            if (!Directory.Exists(path))
            {
                return;
            }
            DateTime oldest = DateTime.Now.AddDays(-keepDays);
            foreach (string fileName in Directory.GetFiles(path, searchPattern))
            {
                try
                {
                    if (File.GetLastWriteTime(fileName) < oldest)
                    {
                        File.Delete(fileName);
                        CLog.Info("Deleted log file {0}.", fileName);
                    }
                }
                catch (Exception e)
                {
                    CLog.Error("Delete log file {0} failed.", e, fileName);
                }
            }
        }

        private static void Write(Level level, string format, Exception e, object[] args)
        {
            string message = args == null || args.Length == 0 ? format : string.Format(format, args);
            CLog.log.Logger.Log(typeof(CLog), level, message, e);
        }
    }
}
