namespace VD.Core.ErrorManagement
{
    public enum LogItemType
    {
        Critical,
        Warning,
        Notification,
        UserOperation,
        Debug
    }
}
