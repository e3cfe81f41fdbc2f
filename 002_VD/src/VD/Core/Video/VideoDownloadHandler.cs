using System;

namespace VD.Core.Video
{
    /// <summary>
    /// The resolver that takes a page address: its site name, its class and the domains its
    /// streams come from.
    /// </summary>
    public class VideoDownloadHandler
    {
        public string Name { get; set; }

        public Type Type { get; set; }

        public string[] VideoStreamDomains { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
