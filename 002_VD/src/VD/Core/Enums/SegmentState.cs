namespace VD.Core.Enums
{
    public enum SegmentState
    {
        Idle,
        Connecting,
        Downloading,
        Finished,
        Canceled,
        Error
    }
}
