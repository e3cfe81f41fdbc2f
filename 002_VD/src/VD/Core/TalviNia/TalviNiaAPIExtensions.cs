using System.Collections.Generic;
using VD.Core.Enums;
using VD.Core.Models;

namespace VD.Core.TalviNia
{
    /// <summary>
    /// TalviNiaAPI.Search in the form the WPF app calls it, with ref instead of out.
    /// </summary>
    public static class TalviNiaAPIExtensions
    {
        /// <summary>
        /// TalviNiaAPI.Search; the ref arguments get what its out arguments get.
        /// </summary>
        public static bool Search(this TalviNiaAPI api, string site, SearchType type, string query, int startIndex, int maxResults,
            ref string feedUrl, ref string nextPageToken, ref List<MovieInfo> results, ref APIException apiException,
            string pageToken = "", string accessToken = "")
        {
            return api.Search(site, type, query, startIndex, maxResults, out feedUrl, out nextPageToken, out results, out apiException,
                pageToken, accessToken);
        }
    }
}
