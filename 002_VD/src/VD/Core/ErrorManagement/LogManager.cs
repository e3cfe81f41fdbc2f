using System.Collections.ObjectModel;

namespace VD.Core.ErrorManagement
{
    /// <summary>
    /// The event log of the running program, which the log screens list.
    /// </summary>
    public class LogManager : ObservableCollection<LogItem>
    {
        public static LogManager Instance { get; } = new LogManager();
    }
}
