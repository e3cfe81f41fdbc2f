namespace PelsaRex.Instrumentation.Search
{
    /// <summary>
    /// The order of the search results.
    /// </summary>
    public enum SearchSort
    {
        Relevance,
        Published,
        Duration,
        Views
    }
}
