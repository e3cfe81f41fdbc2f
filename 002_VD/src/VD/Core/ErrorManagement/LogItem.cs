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
    }
}
