namespace VD.Core.ErrorManagement
{
    /// <summary>
    /// The kind of a log entry. The screens name some kinds in more than one way; those names are
    /// the same value, so an error added as Error is the Critical entry the error sound and
    /// notification handlers look for.
    /// </summary>
    public enum LogItemType
    {
        Critical,
        Warning,
        Notification,
        UserOperation,
        Debug,

        /// <summary>
        /// A piece of work finished well, such as a playlist read to the end.
        /// </summary>
        MajorChange,

        Error = Critical,
        ERROR = Critical,
        MinorChange = Warning,
        LowDiskSpace = Warning,
        Information = Notification,
        Info = Notification,
        INFO = Notification,
        FYI = Notification,
        Message = Notification,
        Log = Notification,
        Loading = Notification,
        ApplicationStarted = Notification,
        Done = MajorChange,
        Success = MajorChange,
        Ok = MajorChange,
        Debugging = Debug
    }
}
