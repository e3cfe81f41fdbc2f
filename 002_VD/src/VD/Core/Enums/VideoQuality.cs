namespace VD.Core.Enums
{
    /// <summary>
    /// The quality levels that resolvers give a stream in ResourceLocation.VideoStreamQuality and
    /// that a conversion profile prefers: from below 360 lines up to above 2160 lines.
    /// </summary>
    public enum VideoQuality
    {
        Low = -100,
        Medium = 1,
        High = 100,
        HD720 = 1000,
        HD1080 = 2000,
        UHD2160 = 4000,
        Highest = 8000
    }
}
