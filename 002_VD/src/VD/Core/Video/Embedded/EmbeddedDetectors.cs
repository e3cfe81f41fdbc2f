using System.Collections.Generic;

namespace VD.Core.Video.Embedded
{
    /// <summary>
    /// The detectors a page that no resolver takes is scanned with for embedded videos.
    /// </summary>
    public static class EmbeddedDetectors
    {
        public static IList<IEmbeddedDetector> Detectors
        {
            get { return new List<IEmbeddedDetector> { new PlayerEmbeddedDetector() }; }
        }
    }
}
