using System;

namespace PelsaRex.FileWatcher
{
    /// <summary>
    /// Carries the address text read from a dropped file, with surrounding whitespace already
    /// trimmed.
    /// </summary>
    public class FileWatcherEventArgs : EventArgs
    {
        public string PageUrl { get; set; }
    }
}
