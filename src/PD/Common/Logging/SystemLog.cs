using System;
using System.IO;
using PD.Core.Logging;
using PD.Core.PDSettings;

namespace PD.Common.Logging
{
    /// <summary>
    /// Appends lines to the log file in the work folder. Logging never throws: a line that can't be
    /// written is dropped.
    /// </summary>
    public class SystemLog
    {
        private static readonly SystemLog _instance = new SystemLog();
        private readonly object _sync = new object();

        public static SystemLog Instance
        {
            get { return _instance; }
        }

        private static string LogFilePath
        {
            get { return Path.Combine(AppSettings.General.WorkFolder, "StepsToReproduce.log"); }
        }

        public void Warn(string message)
        {
            Write(LogLevel.Warn, message);
        }

        public void WarnFormat(string format, params object[] args)
        {
            Write(LogLevel.Warn, SafeFormat(format, args));
        }

        public void Error(Exception ex)
        {
            Write(LogLevel.Error, Convert.ToString(ex));
        }

        public void ErrorFormat(string format, params object[] args)
        {
            Write(LogLevel.Error, SafeFormat(format, args));
        }

        public void Fatal(Exception ex)
        {
            Write(LogLevel.Fatal, Convert.ToString(ex));
        }

        private static string SafeFormat(string format, object[] args)
        {
            try
            {
                return string.Format(format, args);
            }
            catch (FormatException)
            {
                return format;
            }
        }

        private void Write(LogLevel level, string message)
        {
            try
            {
                lock (_sync)
                {
                    Directory.CreateDirectory(AppSettings.General.WorkFolder);
                    File.AppendAllText(LogFilePath, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}{3}", DateTime.Now, level.ToString().ToUpperInvariant(), message, Environment.NewLine));
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
