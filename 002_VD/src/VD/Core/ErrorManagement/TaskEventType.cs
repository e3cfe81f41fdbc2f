namespace VD.Core.ErrorManagement
{
    public enum TaskEventType
    {
        TaskCompleted,
        TaskError
    }
}
