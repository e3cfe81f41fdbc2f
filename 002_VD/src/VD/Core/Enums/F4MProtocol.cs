namespace VD.Core.Enums
{
    public enum F4MProtocol
    {
        F4M,
        HTTP,
        M3U8
    }
}
