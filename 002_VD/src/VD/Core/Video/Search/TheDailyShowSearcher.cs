/*
 * Searches The Daily Show through a JSON feed that pages by item offset; search types other than
 * Keyword get an empty list. It makes one request, or two when count is 40 or more, with offsets
 * 25 apart. ParsePageData slices the response at "airDate" keys and reads the thumbnail, title,
 * description, canonical link and duration with string searches, stripping backslash escapes. All
 * parsed items are returned with no cap. An exception keeps the items already added.
 */
using System;
using System.Collections.Generic;
using VD.Core.Models;
using VD.Core.Helpers;
using System.Web;

namespace VD.Core.Video.Search
{
    public class TheDailyShowSearcher: IVideoSearcher
    {
        /// <summary>
        /// Filled as {0} = URL-encoded keywords, {1} = 1-based starting item index.
        /// </summary>
        private static string SEARCH_URL_TEMPLATE = "http://thedailyshow.cc.com/feeds/f1030/1.0?keywords={0}&startingIndex={1}";

        public string Name
        {
            get
            {
                return "thedailyshow.com";
            }
           
        }

        public SearchResult SearchVideos(Enums.SearchType type, string criterion, int startIndex, int count)
        {
            var result = new SearchResult();
            result.Results = new List<MovieInfo>();

            if (type == Enums.SearchType.Keyword)
            {
                var helper = new HttpHelper();

                try
                {
                    int parallelCount = count < 40 ? 1 : 2;
                    // pageIndex is sent as startingIndex. For example, a startIndex of 40 sends 41,
                    // and the second request sends 66.
                    var pageIndex = startIndex + 1;

                    for (int i = 0; i < parallelCount; i++)
                    {
                        var task = new SearchResult();
                        var pageData = helper.GetData(new Models.ResourceLocation(string.Format(SEARCH_URL_TEMPLATE, System.Web.HttpUtility.UrlEncode(criterion), pageIndex))
                            , 35000
                            , USERAGENTS.Default);
                        pageIndex += 25;

                        if (!string.IsNullOrWhiteSpace(pageData))
                        {
                            task.Results = ParsePageData(pageData);
                            foreach (var item in task.Results)
                            {
                                result.Results.Add(item);
                            }
                        }
                    }
                }
                catch
                {

                }
            }
            return result;
        }

        private IList<MovieInfo> ParsePageData(string pageData)
        {
            IList<MovieInfo> result = new List<MovieInfo>();
            pageData = pageData.Replace("\n", string.Empty).Replace("  ", " ");

            var remainingData = pageData;
            int lastindex = 0;

            // Items are the spans between "airDate" keys. The last item in the feed runs to the
            // end of the data.
            var content = remainingData.JustAfter("airDate\"", "airDate\"");
            
            while (!string.IsNullOrEmpty(content))
            {
                lastindex = remainingData.IndexOf(content, lastindex) + content.Length;

                var episode = new MovieInfo();
                // The thumbnail is the first "url" after the "images" key. Backslashes are removed
                // so that JSON-escaped slashes such as \/ become /.
                var image = content.JustAfter("\"images\"").JustAfter("\"url\":\"", "\"").Replace("\\","");
                if (!string.IsNullOrWhiteSpace(image))
                {
                    episode.ThumnailUrl = HttpUtility.HtmlDecode(image);
                }

                var heading = content.JustAfter("\"shortTitle\":\"", "\"").Replace("\\", "");
                // The description ends at a quote followed by a comma rather than at the first
                // quote.
                var description = content.JustAfter("\"shortDescription\":\"", "\",").Replace("\\", "");
                if (!string.IsNullOrEmpty(heading))
                {
                    episode.VideoName = HttpUtility.HtmlDecode(heading);
                    episode.Description = HttpUtility.HtmlDecode(description);
                }

                var url = content.JustAfter("\"canonicalURL\":\"", "\"").Replace("\\", "");
                if (!string.IsNullOrWhiteSpace(url))
                {
                    episode.LinkUrl = url;                    
                }

                // The duration is a seconds string such as "123.45". Only the part before the dot
                // is used, so it becomes 123 seconds, or 2:03.
                var duration = content.JustAfter("\"duration\":\"", "\"");
                if (!string.IsNullOrEmpty(duration))
                {
                    try
                    {
                        var parts = duration.Split(Convert.ToChar("."));
                        // A non-numeric duration throws into the empty catch, which leaves the
                        // item without a duration but still keeps it.
                        episode.Duration = TimeSpan.FromSeconds(Convert.ToInt32(parts[0]));
                    }
                    catch
                    {

                    }
                }

                // Items lacking a link or a title are dropped.
                if (!string.IsNullOrWhiteSpace(episode.LinkUrl) && !string.IsNullOrWhiteSpace(episode.VideoName))
                {
                    result.Add(episode);
                }

                content = remainingData.JustAfter(lastindex, "airDate\"", "airDate\"");
            }
            return result;
        }
    }
}
