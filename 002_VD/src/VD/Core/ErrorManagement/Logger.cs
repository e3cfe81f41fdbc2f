using System;
using System.Globalization;
using System.IO;
using VD.Core.Settings;

namespace VD.Core.ErrorManagement
{
    /// <summary>
    /// The program's diagnostic log: each entry is appended to log.txt in the application-data
    /// folder, so it outlives a crash, and goes to the event log as a debugging entry, which bug
    /// reports include and the event list leaves out. Writing never throws.
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// Past this size the file is started afresh.
        /// </summary>
        private const long MaxFileLength = 5 * 1024 * 1024;

        private readonly object _writeLock = new object();

        public static Logger Instance { get; } = new Logger();

        private static string LogFileLocation => Path.Combine(ApplicationSettings.LocalAppData, "log.txt");

        public void Trace(string message)
        {
            Write("TRACE", message, null);
        }

        public void TraceException(string message, Exception exception)
        {
            Write("TRACE", message, exception);
        }

        public void DebugException(string message, Exception exception)
        {
            Write("DEBUG", message, exception);
        }

        public void ErrorException(string message, Exception exception)
        {
            Write("ERROR", message, exception);
        }

        public void FatalException(string message, Exception exception)
        {
            Write("FATAL", message, exception);
        }

        private void Write(string level, string message, Exception exception)
        {
            DateTime now = DateTime.Now;
            string line = now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + level + " " + message
                + (exception == null ? string.Empty : Environment.NewLine + exception);
            try
            {
                lock (_writeLock)
                {
                    var file = new FileInfo(LogFileLocation);
                    if (file.Exists && file.Length > MaxFileLength)
                    {
                        file.Delete();
                    }
                    File.AppendAllText(file.FullName, line + Environment.NewLine);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            LogManager.Instance.Add(new LogItem
            {
                Type = LogItemType.Debug,
                Description = level + " " + message,
                Exception = exception,
                Occured = now
            });
        }
    }
}
