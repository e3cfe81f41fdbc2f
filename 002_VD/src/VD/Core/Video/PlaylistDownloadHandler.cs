using System;

namespace VD.Core.Video
{
    /// <summary>
    /// The resolver that lists the videos of a playlist address; Type is an IPlaylistDownloader.
    /// </summary>
    public class PlaylistDownloadHandler
    {
        public string Name { get; set; }

        public Type Type { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
