using System.Collections.Generic;
using VD.Core.Models;

namespace VD.Core.Interfaces
{
    /// <summary>
    /// A resolver that lists the videos of a playlist, all at once or a page per call (paged).
    /// </summary>
    public interface IPlaylistDownloader
    {
        int PlaylistPageSize { get; set; }

        int PlaylistNextPageNumber { get; set; }

        string PlaylistNextPageToken { get; set; }

        IList<string> GetPlaylistItems(string playId, bool paged = false);

        IList<MovieInfo> GetPlaylistVideos(string playId, bool paged = false);

        /// <summary>
        /// All the videos of the playlist at url, and the playlist's title (empty when unknown).
        /// </summary>
        IList<MovieInfo> GetPlaylistVideosWithTitle(string url, out string title);
    }
}
