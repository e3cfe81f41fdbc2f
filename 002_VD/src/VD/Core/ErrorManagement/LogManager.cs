using System.Collections.ObjectModel;

namespace VD.Core.ErrorManagement
{
    /// <summary>
    /// The event log of the running program, which the log screens list. Tasks add to it from
    /// their own threads, one at a time.
    /// </summary>
    public class LogManager : ObservableCollection<LogItem>
    {
        private readonly object _addLock = new object();

        public static LogManager Instance { get; } = new LogManager();

        protected override void InsertItem(int index, LogItem item)
        {
            lock (_addLock)
            {
                base.InsertItem(index, item);
            }
        }
    }
}
