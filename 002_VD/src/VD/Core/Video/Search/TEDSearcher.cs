/*
 * Scrapes TED talk search results; search types other than Keyword get an empty list. It requests
 * one page, or two when count is 40 or more, at 20 talks per page starting from page startIndex/20
 * + 1. ParsePageData splits each page on article tags and reads a thumbnail, title, description
 * and site-relative link. At most 40 items are kept, and an exception keeps those already added.
 */
using System;
using System.Collections.Generic;
using VD.Core.Models;
using VD.Core.Helpers;
using System.Web;

namespace VD.Core.Video.Search
{
    public class TEDSearcher: IVideoSearcher
    {
        /// <summary>
        /// Filled as {0} = URL-encoded query, {1} = page number. per_page=20 matches the /20 used
        /// to compute the page.
        /// </summary>
        private static string SEARCH_URL_TEMPLATE = "http://www.ted.com/search?cat=talks&page={1}&per_page=20&q={0}";

        public string Name
        {
            get
            {
                return "ted.com";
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
                    // For example, a startIndex of 20 gives page 2.
                    var pageIndex = startIndex / 20 + 1;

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
                                // Only the inner loop stops here. A second page is still requested
                                // once 40 items are held.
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
            int lastindex = 0;

            // Each item is the text between two <article tags. The last article runs to the end of
            // the page.
            var content = remainingData.JustAfter("<article", "<article");
            
            while (!string.IsNullOrEmpty(content))
            {
                // lastindex moves to the end of this article, and the search for the next one
                // starts there.
                lastindex = remainingData.IndexOf(content, lastindex) + content.Length;

                var episode = new MovieInfo();
                // The thumbnail is the src of the first img tag in the article.
                var image = content.JustAfter("<img ").JustAfter("src=\"", "\"");
                if (!string.IsNullOrWhiteSpace(image))
                {
                    episode.ThumnailUrl = HttpUtility.HtmlDecode(image);
                }

                // The title is the text between the next > and < after the first "a href".
                var heading = content.JustAfter("a href").JustAfter(">", "<");
                // The description is the text inside the element whose markup follows
                // "search__result__description".
                var description = content.JustAfter("search__result__description").JustAfter(">", "<");
                if (!string.IsNullOrEmpty(heading))
                {
                    episode.VideoName = HttpUtility.HtmlDecode(heading);
                    episode.Description = HttpUtility.HtmlDecode(description);
                }

                // The first anchor's href is site-relative, so the host is prefixed.
                var url = content.JustAfter("<a href=\"", "\"");
                if (!string.IsNullOrWhiteSpace(url))
                {
                    episode.LinkUrl = "http://www.ted.com" + url;                    
                }

                if (!string.IsNullOrWhiteSpace(episode.LinkUrl) && !string.IsNullOrWhiteSpace(episode.VideoName))
                {
                    result.Add(episode);
                }

                content = remainingData.JustAfter(lastindex, "<article", "<article");
            }
            return result;
        }
    }
}
