using System.Collections.ObjectModel;
using System.Threading;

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

        /// <summary>
        /// The screen's thread. Once set, an entry added on another thread is handed to it, so that
        /// the list and its change events only ever change on that thread.
        /// </summary>
        public SynchronizationContext Context { get; set; }

        /// <summary>
        /// Whether an entry belongs in the event list and the exported log file: everything except
        /// the debugging entries.
        /// </summary>
        public static bool LogEventsFilter(object item)
        {
            return item is LogItem logItem && logItem.Type != LogItemType.Debug;
        }

        protected override void InsertItem(int index, LogItem item)
        {
            SynchronizationContext context = Context;
            if (context != null && SynchronizationContext.Current != context)
            {
                // Posted rather than sent, so a worker never waits for a busy screen thread. Entries
                // are only ever added at the end, so it goes at the end when it arrives.
                context.Post(_ => InsertLocked(-1, item), null);
                return;
            }
            InsertLocked(index, item);
        }

        private void InsertLocked(int index, LogItem item)
        {
            lock (_addLock)
            {
                base.InsertItem(index < 0 ? Count : index, item);
            }
        }
    }
}
