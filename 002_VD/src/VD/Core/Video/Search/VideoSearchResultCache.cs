using System;
using System.Collections.Generic;
using System.Linq;
using VD.Core.Enums;

namespace VD.Core.Video.Search
{
    /// <summary>
    /// Keeps search results in memory for a while (Lifetime), so that the same search (type,
    /// keywords, page, page size and site, compared exactly) is answered without asking the
    /// service again.
    /// </summary>
    public class VideoSearchResultCache
    {
        /// <summary>
        /// How long a result is kept.
        /// </summary>
        public static readonly TimeSpan Lifetime = TimeSpan.FromMinutes(30);

        private readonly Dictionary<string, Entry> _entries = new Dictionary<string, Entry>(StringComparer.Ordinal);

        private class Entry
        {
            public DateTime Added;
            public SearchResult Result;
        }

        private VideoSearchResultCache()
        {
        }

        public static VideoSearchResultCache Instance { get; } = new VideoSearchResultCache();

        /// <summary>
        /// The kept result of the search, or null when there is none or it is older than
        /// Lifetime. The result is a copy: changing its lists leaves the kept one as it was.
        /// </summary>
        public SearchResult Get(SearchType type, string keywords, int startIndex, int max, string siteApi)
        {
            lock (_entries)
            {
                RemoveOld();
                Entry entry;
                if (!_entries.TryGetValue(Key(type, keywords, startIndex, max, siteApi), out entry))
                {
                    return null;
                }
                return Copy(entry.Result);
            }
        }

        /// <summary>
        /// Keeps the result of the search, in place of an earlier one for the same search.
        /// </summary>
        public void Add(SearchType type, string keywords, int startIndex, int max, SearchResult result, string siteApi)
        {
            if (result == null)
            {
                return;
            }
            lock (_entries)
            {
                RemoveOld();
                _entries[Key(type, keywords, startIndex, max, siteApi)] = new Entry { Added = DateTime.UtcNow, Result = Copy(result) };
            }
        }

        private void RemoveOld()
        {
            var limit = DateTime.UtcNow - Lifetime;
            foreach (var key in _entries.Where(e => e.Value.Added < limit).Select(e => e.Key).ToList())
            {
                _entries.Remove(key);
            }
        }

        private static string Key(SearchType type, string keywords, int startIndex, int max, string siteApi)
        {
            return string.Join("\n", type, keywords, startIndex, max, siteApi);
        }

        private static SearchResult Copy(SearchResult result)
        {
            return new SearchResult
            {
                Results = result.Results?.ToList(),
                Feeds = result.Feeds?.ToList()
            };
        }
    }
}
