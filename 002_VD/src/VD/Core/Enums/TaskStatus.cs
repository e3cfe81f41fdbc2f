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
        EndedWithError
    }
}
