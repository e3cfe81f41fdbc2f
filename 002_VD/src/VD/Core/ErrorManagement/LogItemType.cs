namespace VD.Core.ErrorManagement
{
    public enum LogItemType
    {
        Critical
    }
}
