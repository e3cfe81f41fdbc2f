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

        // Other names of the same states, as the Mac app's files call them.
        Waiting = NeedToPrepare,
        Queued = NeedToPrepare,
        Ready = Prepared,
        WaitingForConnection = WaitingForReconnect,
        Running = Downloading,
        Working = Downloading,
        Active = Downloading,
        Processing = Converting,
        Cancelled = Canceled,
        Completed = Ended,
        Success = Ended,
        Error = EndedWithError,
        Failed = EndedWithError
    }
}
