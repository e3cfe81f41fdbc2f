namespace VD.Core.ErrorManagement
{
    public enum LogItemStatus
    {
        None,
        Downloaded,
        Converted
    }
}
