namespace VD.Core.Enums
{
    public enum VideoStreamTypes
    {
        MP4,
        FLV,
        WebM,
        ThreeGP,
        AudioOnly,
        Local
    }
}
