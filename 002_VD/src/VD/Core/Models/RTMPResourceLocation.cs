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

        /// <summary>
        /// The page that embeds the player (rtmpdump's --pageUrl).
        /// </summary>
        public ResourceLocation PageLocation { get; set; }

        /// <summary>
        /// The Flash version the server is told (rtmpdump's --flashVer), e.g. "WIN 11,2,202,235".
        /// </summary>
        public string FlashVersion { get; set; }

        /// <summary>
        /// The protocol to use in place of the one the URL names (rtmpdump's --protocol).
        /// </summary>
        public RTMPProtocol RtmpProtocol { get; set; }

        /// <summary>
        /// The stream to play on the server (rtmpdump's --playpath).
        /// </summary>
        public string RtmpPlayPath { get; set; }

        /// <summary>
        /// The server to connect to in place of the URL's (rtmpdump's --host).
        /// </summary>
        public string RtmpHostName { get; set; }

        /// <summary>
        /// The application on the server (rtmpdump's --app).
        /// </summary>
        public string RtmpApplicationName { get; set; }
    }
}
