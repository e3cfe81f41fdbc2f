using System;
using System.Collections.Generic;
using System.Linq;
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

        private static readonly object SitesLock = new object();
        private static string _sitesServer;
        private static List<APISite> _sites;

        private class SitesAnswer
        {
            public List<APISite> sites { get; set; }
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

        /// <summary>
        /// The sites the service supports, or an empty list when it can't be asked. The list is asked for
        /// once per server address and kept for the run; a failed call is asked again next time.
        /// </summary>
        public List<APISite> GetSupportedSites()
        {
            lock (SitesLock)
            {
                if (_sites != null && _sitesServer == ServerUrl)
                {
                    return _sites;
                }
            }
            APIException apiException;
            var answer = Call<SitesAnswer>("/api/sites", out apiException);
            if (answer == null || !string.IsNullOrEmpty(answer.error) || answer.sites == null)
            {
                return new List<APISite>();
            }
            lock (SitesLock)
            {
                _sitesServer = ServerUrl;
                _sites = answer.sites;
                return _sites;
            }
        }

        /// <summary>
        /// The address of the logo of the site of the page at url, in the given size; empty when
        /// the service lists no such site or logo.
        /// </summary>
        public string GetWebsiteIconUrl(string url, LogoSize size = LogoSize.Small)
        {
            var logos = FindSite(url)?.logos;
            if (logos == null)
            {
                return string.Empty;
            }
            return (size == LogoSize.Size256 ? logos.logo_256x256 : logos.logo_16x16) ?? string.Empty;
        }

        /// <summary>
        /// The title of the site of the page at url, e.g. "Vimeo"; empty when the service lists
        /// no such site.
        /// </summary>
        public string GetSiteNameByUrl(string url)
        {
            return FindSite(url)?.title ?? string.Empty;
        }

        /// <summary>
        /// The listed site one of whose domains the address is on: the address (without scheme
        /// and "www.") starts with the domain, or its host is a subdomain of it.
        /// </summary>
        private APISite FindSite(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            var sites = GetSupportedSites();
            if (sites == null)
            {
                return null;
            }
            string address = Bare(url);
            int slash = address.IndexOf('/');
            string host = slash < 0 ? address : address.Substring(0, slash);
            return sites.FirstOrDefault(site => site.domains != null && site.domains.Any(domain =>
            {
                if (string.IsNullOrEmpty(domain))
                {
                    return false;
                }
                string bare = Bare(domain);
                return address.StartsWith(bare, StringComparison.Ordinal) || host.EndsWith("." + bare.TrimEnd('/'), StringComparison.Ordinal);
            }));
        }

        private static string Bare(string address)
        {
            string bare = address.Trim().ToLowerInvariant();
            int scheme = bare.IndexOf("://", StringComparison.Ordinal);
            if (scheme >= 0)
            {
                bare = bare.Substring(scheme + 3);
            }
            return bare.StartsWith("www.", StringComparison.Ordinal) ? bare.Substring(4) : bare;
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
