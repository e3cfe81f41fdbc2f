namespace VD.Core.Enums
{
    public enum SegmentState
    {
        Idle,
        Connecting,
        Downloading,
        Finished,
        Canceled,
        Error,

        // Other names of the same states: a segment that tries to connect, and one that failed
        // and waits to be tried again.
        Trying = Connecting,
        RetryPending = Error
    }
}
