using VD.Core.Enums;

namespace VD.Core.Models
{
    /// <summary>
    /// A stream that comes as a manifest (Adobe F4M, HLS M3U8) or over plain HTTP, with the
    /// manifest's own location.
    /// </summary>
    public class F4MResourceLocation : ResourceLocation
    {
        public F4MResourceLocation()
        {
        }

        public F4MResourceLocation(string url, ResourceLocation manifestLocation, F4MProtocol protocol, int videoStreamQuality = 0)
            : base(url, videoStreamQuality)
        {
            M3U8Location = manifestLocation;
            F4mProtocol = protocol;
        }

        public F4MProtocol F4mProtocol { get; set; }

        public ResourceLocation M3U8Location { get; set; }
    }
}
