using System.Collections.Generic;

namespace VD.Core.Video.Embedded
{
    /// <summary>
    /// Finds the videos a page embeds from other sites.
    /// </summary>
    public interface IEmbeddedDetector
    {
        /// <summary>
        /// The addresses found by the last ProcessUrl.
        /// </summary>
        List<string> Links { get; }

        /// <summary>
        /// Reads the page at url and fills Links with the embedded videos a resolver takes.
        /// </summary>
        void ProcessUrl(string url);
    }
}
