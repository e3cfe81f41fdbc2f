namespace VD.Core.Models
{
    /// <summary>
    /// A stream served over RTMP; PlayerLocation is the page or player that the server expects
    /// the stream to be played from.
    /// </summary>
    public class RTMPResourceLocation : ResourceLocation
    {
        public RTMPResourceLocation()
        {
        }

        public RTMPResourceLocation(string url, string playerUrl) : base(url)
        {
            PlayerLocation = string.IsNullOrEmpty(playerUrl) ? null : new ResourceLocation(playerUrl);
        }

        public RTMPResourceLocation(string url, ResourceLocation playerLocation, int videoStreamQuality)
            : base(url, videoStreamQuality)
        {
            PlayerLocation = playerLocation;
        }

        public ResourceLocation PlayerLocation { get; set; }
    }
}
