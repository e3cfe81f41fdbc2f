/*
 * Scrapes keyword video search results from startv.com.tr; other search types get an empty list.
 * It requests two pages, or four when count is 40 or more, assuming 10 results per page. Each page
 * is unescaped where possible and split on "visual BR4px" divs into items with a thumbnail, title,
 * description and absolute link. At most 40 items are kept, and an exception keeps those already
 * added.
 */
using System;
using System.Collections.Generic;
using VD.Core.Models;
using VD.Core.Helpers;
using System.Text.RegularExpressions;
using System.Web;

namespace VD.Core.Video.Search
{
    public class StarTVSearcher : IVideoSearcher
    {
        /// <summary>
        /// Filled as {0} = URL-encoded criterion, {1} = 1-based page number.
        /// </summary>
        private static string SEARCH_URL_TEMPLATE = "http://www.startv.com.tr/arama/videolar/{0}/{1}";

        public string Name
        {
            get
            {
                return "startv.com.tr";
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
                    // For example, count 20 requests 2 pages and count 40 requests 4.
                    int parallelCount = count < 40 ? 2 : 4;
                    // For example, a startIndex of 25 gives page 3.
                    var pageIndex = startIndex / 10 + 1;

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
                                // Only the inner loop stops here. Later pages are still fetched
                                // but add nothing.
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
            pageData = pageData.Replace("\n", string.Empty).Replace("  ", " ");
            var remainingData = pageData;

            // The page is unescaped with the regex unescape rules, where it can be, before the markers are searched.
            try
            {
                // Regex.Unescape turns escapes such as \" into plain characters. It throws
                // ArgumentException on an escape it does not recognise.
                remainingData = Regex.Unescape(remainingData);
            }
            catch (ArgumentException)
            {
                // On that failure, parsing goes ahead on the normalized page without unescaping.
                remainingData = pageData;
            }
            int lastindex = 0;

            // Each item is the markup between two "visual BR4px" divs. The last item has no closing
            // div and runs to the end of the page.
            var content = remainingData.JustAfter("<div class=\"visual BR4px\">", "<div class=\"visual BR4px\">");
            
            while (!string.IsNullOrEmpty(content))
            {
                lastindex = remainingData.IndexOf(content, lastindex) + content.Length;

                var episode = new MovieInfo();
                // The src of the first img tag in the item is taken as the thumbnail.
                var image = content.JustAfter("<img").JustAfter("src=\"", "\"");
                if (!string.IsNullOrWhiteSpace(image))
                {
                    episode.ThumnailUrl = HttpUtility.HtmlDecode(image);
                }

                // The description is the first paragraph's text and is stored only when a heading
                // exists.
                var heading = content.JustAfter("<h3>", "</h3>");
                var description = content.JustAfter("<p>", "</p>");
                if (!string.IsNullOrEmpty(heading))
                {
                    episode.VideoName = HttpUtility.HtmlDecode(heading);
                    episode.Description = HttpUtility.HtmlDecode(description);
                }

                var url = content.JustAfter("href=\"", "\"");
                if (!string.IsNullOrWhiteSpace(url))
                {
                    // The href is site-relative, so the host is prefixed.
                    episode.LinkUrl = "http://www.startv.com.tr" + url;                    
                }

                if (!string.IsNullOrWhiteSpace(episode.LinkUrl) && !string.IsNullOrWhiteSpace(episode.VideoName))
                {
                    result.Add(episode);
                }

                content = remainingData.JustAfter(lastindex, "<div class=\"visual BR4px\">", "<div class=\"visual BR4px\">");
            }
            return result;
        }
    }
}
