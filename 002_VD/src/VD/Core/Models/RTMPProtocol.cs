namespace VD.Core.Models
{
    /// <summary>
    /// The protocols of an RTMP stream, numbered as rtmpdump's --protocol takes them.
    /// </summary>
    public enum RTMPProtocol
    {
        RTMP = 0,
        RTMPT = 1,
        RTMPS = 2,
        RTMPE = 3,
        RTMPTE = 4,
        RTMFP = 5
    }
}
