namespace VD.Core.Enums
{
    /// <summary>
    /// Where a task stands, from waiting to be prepared to its end.
    /// </summary>
    public enum TaskStatus
    {
        NeedToPrepare,
        Scheduled,
        Preparing,
        Prepared,
        WaitingForReconnect,
        Downloading,
        Converting,
        Pausing,
        Paused,
        Canceling,
        Canceled,
        Ended,
        EndedWithError,

        // States of an upload of the finished file: under way, then done. They come after the
        // others so that the numbers of the saved states stay as they were.
        Uploaded,
        UploadComplete,

        // States of the Mac app's list that no task of the core takes: a task taken off the list,
        // one that waits for other tasks, and one that ended well but with warnings.
        Removed,
        WaitingOthers,
        SuccessWithWarnings,

        // Other names of the same states, as the Mac app's files call them.
        Waiting = NeedToPrepare,
        Queued = NeedToPrepare,
        Ready = Prepared,
        WaitingForConnection = WaitingForReconnect,
        Running = Downloading,
        Working = Downloading,
        Active = Downloading,
        Processing = Converting,
        Seeding = Converting,
        Verifying = Preparing,
        InProgress = Preparing,
        Cancelled = Canceled,
        Completed = Ended,
        Success = Ended,
        Error = EndedWithError,
        Failed = EndedWithError,

        // Other names of the same states, as the WPF app's files call them.
        New = NeedToPrepare,
        Pending = NeedToPrepare,
        Connecting = Preparing,
        Extracting = Preparing,
        Started = Downloading,
        Stopping = Pausing,
        Stopped = Paused,
        Aborting = Canceling,
        MediaCreationInterrupting = Canceling,
        Aborted = Canceled,
        Recorded = Ended,
        Finished = Ended,
        Finish = Ended
    }
}
