using System;
using System.Collections.Generic;
using System.Web;
using Newtonsoft.Json;
using VD.Core.Enums;
using VD.Core.Helpers;
using VD.Core.Models;
using VD.Core.Video.Resolvers;

namespace VD.Core.TalviNia
{
    /// <summary>
    /// Client of the TalviNia service, which resolves video pages and searches sites for the
    /// program. It answers JSON; a failed call carries an "error" text.
    /// </summary>
    public class TalviNiaAPI
    {
        /// <summary>
        /// The service's address; TalviNiaResolver.MainPageOfServer unless set otherwise.
        /// </summary>
        public static string ServerUrl { get; set; } = TalviNiaResolver.MainPageOfServer.URL;

        private class VideoAnswer
        {
            public string title { get; set; }
            public DateTime? expires { get; set; }
            public string resolution { get; set; }
            public ResourceLocation location { get; set; }
            public ResourceLocation[] mirrors { get; set; }
            public VideoMetaData metadata { get; set; }
            public string error { get; set; }
        }

        private class SearchAnswer
        {
            public string feedUrl { get; set; }
            public string nextPageToken { get; set; }
            public List<MovieInfo> items { get; set; }
            public string error { get; set; }
        }

        /// <summary>
        /// The stream of the page at url, or null with apiException set when the service can't
        /// resolve it. expires is when the stream address stops working.
        /// </summary>
        public ResourceLocation GetVideoLocation(string url, out string videoTitle, out DateTime expires,
            out ResourceLocation[] mirrors, out VideoMetaData metaData, out APIException apiException, out string resolution)
        {
            videoTitle = string.Empty;
            expires = DateTime.Now;
            mirrors = null;
            metaData = null;
            resolution = string.Empty;
            var answer = Call<VideoAnswer>("/api/video?url=" + HttpUtility.UrlEncode(url), out apiException);
            if (answer == null)
            {
                return null;
            }
            if (!string.IsNullOrEmpty(answer.error) || answer.location == null)
            {
                apiException = new APIException { error = answer.error };
                return null;
            }
            videoTitle = answer.title;
            expires = answer.expires ?? DateTime.Now;
            mirrors = answer.mirrors;
            metaData = answer.metadata;
            resolution = answer.resolution;
            return answer.location;
        }

        /// <summary>
        /// Searches site for query; startIndex counts from 1, 0 starts a new search. Returns false
        /// with apiException set when the search fails. feedUrl is the channel feed the service
        /// found, if any.
        /// </summary>
        public bool Search(string site, SearchType type, string query, int startIndex, int maxResults,
            out string feedUrl, out string nextPageToken, out List<MovieInfo> results, out APIException apiException,
            string pageToken = "", string accessToken = "")
        {
            feedUrl = string.Empty;
            nextPageToken = string.Empty;
            results = new List<MovieInfo>();
            var answer = Call<SearchAnswer>(string.Format("/api/search?site={0}&type={1}&q={2}&start={3}&max={4}&pageToken={5}&token={6}",
                HttpUtility.UrlEncode(site), type, HttpUtility.UrlEncode(query), startIndex, maxResults,
                HttpUtility.UrlEncode(pageToken ?? string.Empty), HttpUtility.UrlEncode(accessToken ?? string.Empty)), out apiException);
            if (answer == null)
            {
                return false;
            }
            if (!string.IsNullOrEmpty(answer.error))
            {
                apiException = new APIException { error = answer.error };
                return false;
            }
            feedUrl = answer.feedUrl ?? string.Empty;
            nextPageToken = answer.nextPageToken ?? string.Empty;
            results = answer.items ?? results;
            return true;
        }

        private static T Call<T>(string pathAndQuery, out APIException apiException) where T : class
        {
            apiException = null;
            try
            {
                var json = new HttpHelper().GetData(new ResourceLocation(ServerUrl.TrimEnd('/') + pathAndQuery), 35000, USERAGENTS.Default);
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception e)
            {
                apiException = new APIException { error = e.Message };
                return null;
            }
        }
    }
}
