using VD.Core.Enums;

namespace VD.Core.Video.Search
{
    /// <summary>
    /// One site's search. startIndex counts from 1 for the first result.
    /// </summary>
    public interface IVideoSearcher
    {
        string Name { get; }

        SearchResult SearchVideos(SearchType type, string criterion, int startIndex, int count);
    }
}
