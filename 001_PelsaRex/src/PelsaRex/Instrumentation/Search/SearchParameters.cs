using System.Collections.Generic;
using PelsaRex.UI.Enums;

namespace PelsaRex.Instrumentation.Search
{
    /// <summary>
    /// What a search asks for: the words, the kind of result, the sites (Sites and SitesAPI are
    /// parallel lists: a site's name and the API name the TalviNia service knows it by) and the
    /// page of results.
    /// </summary>
    public class SearchParameters
    {
        public SearchParameters()
        {
            Sites = new List<string>();
            SitesAPI = new List<string>();
            SearchStartIndex = 0;
            MaxResultsAmount = 20;
        }

        public string Keywords { get; set; }

        public SearchTargets Type { get; set; }

        public IList<string> Sites { get; set; }

        public IList<string> SitesAPI { get; set; }

        public int SearchStartIndex { get; set; }

        public int MaxResultsAmount { get; set; }

        /// <summary>
        /// The page token of the next page (YouTube).
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// A copy with its own site lists, so a copy can be narrowed without touching the original.
        /// </summary>
        public SearchParameters Clone()
        {
            return new SearchParameters
            {
                Keywords = Keywords,
                Type = Type,
                Sites = Sites != null ? new List<string>(Sites) : new List<string>(),
                SitesAPI = SitesAPI != null ? new List<string>(SitesAPI) : new List<string>(),
                SearchStartIndex = SearchStartIndex,
                MaxResultsAmount = MaxResultsAmount,
                Token = Token
            };
        }
    }
}
