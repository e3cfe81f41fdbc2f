using System;
using System.Globalization;
using System.Text;

namespace VD.Core.ErrorManagement
{
    /// <summary>
    /// One entry of the event log.
    /// </summary>
    public class LogItem
    {
        public LogItemType Type { get; set; }

        public string Description { get; set; }

        public DateTime Occured { get; set; }

        public Exception Exception { get; set; }

        public TaskEventType TaskEventType { get; set; }

        public LogItemStatus LogItemStatus { get; set; }

        /// <summary>
        /// What the entry is about for the user, such as the file a task wrote.
        /// </summary>
        public string UserInfo { get; set; }

        /// <summary>
        /// The entry as one line of a log file or bug report, for example
        /// "2024-01-01 12:00:00 [Error] Download failed (C:\Videos\cat.mp4) IOException: Disk full".
        /// </summary>
        public override string ToString()
        {
            var line = new StringBuilder();
            line.Append(Occured.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            line.Append(" [").Append(TypeName(Type)).Append("] ").Append(Description);
            if (!string.IsNullOrEmpty(UserInfo))
            {
                line.Append(" (").Append(UserInfo).Append(')');
            }
            if (Exception != null)
            {
                line.Append(' ').Append(Exception.GetType().Name).Append(": ").Append(Exception.Message);
            }
            return line.ToString().Replace(Environment.NewLine, " ").Replace('\n', ' ');
        }

        // The type's name is spelled here, because the kinds have several names for one value.
        private static string TypeName(LogItemType type)
        {
            switch (type)
            {
                case LogItemType.Critical: return "Error";
                case LogItemType.Warning: return "Warning";
                case LogItemType.Notification: return "Information";
                case LogItemType.UserOperation: return "User";
                case LogItemType.MajorChange: return "Done";
                default: return "Debug";
            }
        }
    }
}
