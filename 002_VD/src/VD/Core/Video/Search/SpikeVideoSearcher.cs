/*
 * Scrapes keyword search result pages from spike.com; other search types get an empty list. It
 * fetches count/20 pages, rounded up, one after another, starting at page startIndex/20 + 1.
 * ParsePageData turns each thumb_area block into an item with a thumbnail, a title that doubles as
 * the description, and a link. All parsed items are returned with no cap. An exception stops the
 * loop and keeps the items already added.
 */
using System;
using System.Collections.Generic;
using VD.Core.Models;
using VD.Core.Helpers;
using System.Web;

namespace VD.Core.Video.Search
{
    public class SpikeVideoSearcher : IVideoSearcher
    {
        /// <summary>
        /// Filled as {0} = URL-encoded term, {1} = 1-based page number.
        /// </summary>
        private static string SEARCH_URL_TEMPLATE = "http://www.spike.com/search?term={0}&page={1}";

        public string Name
        {
            get
            {
                return "spike.com";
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
                    // The number of pages is count / 20, rounded up, so a count under 20 fetches
                    // one page. For example, 50 fetches three pages.
                    int parallelCount = (count + 19) / 20;
                    // For example, a startIndex of 40 starts at page 3.
                    var pageIndex = startIndex / 20 + 1;

                    // A count of 0 gives no pages, so nothing is requested.
                    for (int i = 0; i < parallelCount; i++)
                    {
                        var task = new SearchResult();
                        var pageData = helper.GetData(new Models.ResourceLocation(string.Format(SEARCH_URL_TEMPLATE, System.Web.HttpUtility.UrlEncode(criterion), pageIndex))
                            , 35000
                            , USERAGENTS.Default);
                        pageIndex++;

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

            // Each item is the HTML between two thumb_area divs. The last block has no closing
            // div and runs to the end of the page.
            var content = remainingData.JustAfter("<div class=\"thumb_area", "<div class=\"thumb_area");
            
            while (!string.IsNullOrEmpty(content))
            {
                // Searching from the previous lastindex keeps an identical earlier block from
                // being matched by mistake.
                lastindex = remainingData.IndexOf(content, lastindex) + content.Length;

                var episode = new MovieInfo();
                // The first src attribute in the block is taken as the thumbnail.
                var image = content.JustAfter("src=\"", "\"");
                if (!string.IsNullOrWhiteSpace(image))
                {
                    episode.ThumnailUrl = HttpUtility.HtmlDecode(image);
                }

                // The title is the text between the next > and < after the h3 anchor opens.
                var heading = content.JustAfter("<h3><a href=\"").JustAfter(">", "<");
                if (!string.IsNullOrEmpty(heading))
                {
                    episode.VideoName = HttpUtility.HtmlDecode(heading);
                    episode.Description = HttpUtility.HtmlDecode(heading);
                }

                // This takes the first anchor's href in the block, which need not be the h3
                // anchor. Every "episodes" in it is rewritten to "video-clips".
                var url = content.JustAfter("<a href=\"", "\"");
                if (!string.IsNullOrWhiteSpace(url))
                {
                    episode.LinkUrl = url.Replace("episodes", "video-clips");                    
                }

                // Items missing a link or a title are dropped.
                if (!string.IsNullOrWhiteSpace(episode.LinkUrl) && !string.IsNullOrWhiteSpace(episode.VideoName))
                {
                    result.Add(episode);
                }

                content = remainingData.JustAfter(lastindex, "<div class=\"thumb_area", "<div class=\"thumb_area");
            }
            return result;
        }
    }
}
