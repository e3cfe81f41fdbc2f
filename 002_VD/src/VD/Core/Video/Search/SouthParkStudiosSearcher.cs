/*
 * Scrapes keyword search results from southpark.cc.com; other search types get an empty list. It
 * first loads the site's search page for the criterion and cuts a sessionid out of a data-url
 * attribute found after the second occurrence of a video grid marker. It then requests one or two
 * JSON carousel pages built from that sessionid and a page number, and ParsePageData slices each
 * page by "itemId" markers. At most 40 items are kept. An exception stops the search and keeps
 * whatever was already added.
 */
using System;
using System.Collections.Generic;
using VD.Core.Models;
using VD.Core.Helpers;
using System.Web;

namespace VD.Core.Video.Search
{
    public class SouthParkStudiosSearcher: IVideoSearcher
    {
        /// <summary>
        /// Filled as {0} = URL-encoded criterion, {1} = page number, {2} = sessionid. The fixed 20
        /// in the path is the page size that the paging arithmetic assumes.
        /// </summary>
        private static string SEARCH_URL_TEMPLATE = "http://southpark.cc.com/feeds/carousel/search/{2}/20/{1}/json/{0}";
        private static string SESSIONID_URL_TEMPLATE = "http://southpark.cc.com/search/{0}";
        public string Name
        {
            get
            {
                return "southpark.com";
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
                    // count only chooses between one and two pages. For example, count 20 requests
                    // one page and count 50 requests two.
                    int parallelCount = count < 40 ? 1 : 2;
                    // Pages are 1-based with 20 items each. For example, a startIndex of 0 gives
                    // page 1 and 45 gives page 3.
                    var pageIndex = startIndex / 20 + 1;

                    // The chained JustAfter calls run in order, each one narrowing the text left
                    // by the one before, down to the path segment that follows "search/" in the
                    // data-url.
                    var sessionid = helper.GetData(new Models.ResourceLocation(string.Format(SESSIONID_URL_TEMPLATE, criterion))
                        , 35000
                        , USERAGENTS.Default)
                        .JustAfter("grid videos thumbnails module filterable")
                        .JustAfter("grid videos thumbnails module filterable")
                        .JustAfter("data-url=\"", "\"")
                        .JustAfter("search/", "/");

                    for (int i = 0; i < parallelCount; i++)
                    {
                        var task = new SearchResult();
                        var pageData = helper.GetData(new Models.ResourceLocation(string.Format(SEARCH_URL_TEMPLATE, System.Web.HttpUtility.UrlEncode(criterion), pageIndex, sessionid))
                            , 35000
                            , USERAGENTS.Default);
                        // The page number advances even when this page comes back empty, so the
                        // next iteration asks for the following page.
                        pageIndex++;

                        if (!string.IsNullOrWhiteSpace(pageData))
                        {
                            task.Results = ParsePageData(pageData);
                            foreach (var item in task.Results)
                            {
                                // This break leaves only the inner loop. A second page is still
                                // requested, but nothing from it is added once 40 items are held.
                                if (result.Results.Count >= 40)
                                {
                                    break;
                                }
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
            // Newlines are removed and double spaces halved in a single pass, so the "key":
            // "value" patterns below match with exactly one space. For example, four spaces become
            // two.
            pageData = pageData.Replace("\n", string.Empty).Replace("  ", " ");

            var remainingData = pageData;
            int lastindex;

            // Each item is the text between two "itemId" markers. The final item has no closing
            // marker and runs to the end of the data.
            var content = remainingData.JustAfter("itemId", "itemId");
            
            while (!string.IsNullOrEmpty(content))
            {
                // lastindex marks the end of the current item. IndexOf searches from the start of
                // the data here.
                lastindex = remainingData.IndexOf(content) + content.Length;

                var episode = new MovieInfo();
                // Fields are read as "key": "value" pairs, taking the text up to the next quote.
                var image = content.JustAfter("images\": \"", "\"");
                if (!string.IsNullOrWhiteSpace(image))
                {
                    episode.ThumnailUrl = HttpUtility.HtmlDecode(image);
                }

                var heading = content.JustAfter("title\": \"", "\"");
                var description = content.JustAfter("description\": \"", "\"");
                if (!string.IsNullOrEmpty(heading))
                {
                    episode.VideoName = HttpUtility.HtmlDecode(heading);
                    episode.Description = HttpUtility.HtmlDecode(description);
                }

                var url = content.JustAfter("default\": \"", "\"");
                if (!string.IsNullOrWhiteSpace(url))
                {
                    episode.LinkUrl = url;                    
                }

                // An item without both a link and a title is dropped.
                if (!string.IsNullOrWhiteSpace(episode.LinkUrl) && !string.IsNullOrWhiteSpace(episode.VideoName))
                {
                    result.Add(episode);
                }

                // The next slice is searched from lastindex, so the marker that closed this item
                // opens the next one.
                content = remainingData.JustAfter(lastindex, "itemId", "itemId");
            }
            return result;
        }
    }
}
