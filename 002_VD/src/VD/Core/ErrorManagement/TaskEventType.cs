namespace VD.Core.ErrorManagement
{
    /// <summary>
    /// Which task event a log entry reports; None (the default) is an entry tied to no task, for
    /// which the screens play sounds but show no balloon. The screens' other names for the same
    /// event are the same value.
    /// </summary>
    public enum TaskEventType
    {
        None,
        TaskCompleted,
        TaskError,

        /// <summary>
        /// A longer operation, such as reading a playlist, has started.
        /// </summary>
        Start,

        NoEvent = None,
        NotDefined = None,
        Unknown = None,
        General = None,
        Log = None,
        Completed = TaskCompleted,
        DownloadEvent = TaskCompleted,
        Download = TaskError,
        OperationInProgress = Start
    }
}
