using System;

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
    }
}
