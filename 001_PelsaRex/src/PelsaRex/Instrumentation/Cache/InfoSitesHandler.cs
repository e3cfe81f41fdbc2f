/*
 * Decides which proxied requests a video-site handler should watch, and remembers, for each info
 * URL it accepts, the page URL it belongs to. HandleRequestedResult screens outgoing URLs in one
 * of two ways. Page URLs that match ReferrerRegex are accepted outright. Info URLs that match
 * InfoRegex are accepted only when a page URL can be found for them, from the referer header, from
 * the URL itself or from the subclass. Accepted info URLs and their page URLs build up in
 * infoResources. ParseReceivedResult later reads the response body and passes page URLs to the
 * subclass's ParsePageData.
 */
#region usings

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using VD.Core.Cache;
using VD.Core.Common;
using VD.Core.Interfaces;
using VD.Core.Models;
using VD.Core.Video;

#endregion

namespace PelsaRex.Instrumentation.Cache
{
    /// <summary>
    /// Subclasses supply the patterns, analyzer, normalizer and comparer. Each abstract property is
    /// read at every use, so an implementation may return a new object on every call.
    /// </summary>
    public abstract class InfoSitesHandler : VideoInfoHandler
    {
        /// <summary>
        /// Read by GetMappedURL, with keys that have already been passed through
        /// UrlComparer.RemoveInvalidCharacters.
        /// </summary>
        protected Dictionary<string, string> mappedUrls;
        protected abstract Regex ReferrerRegex { get; }
        protected abstract Regex InfoRegex { get; }
        protected abstract IVideoInfoAnalyzer InfoAnalyzer { get; }
        protected abstract IURLNormalizer URLNormalizer { get; }
        protected abstract IEqualityComparer<string> URLComparer { get; }
        /// <summary>
        /// A lowercase query fragment. When it appears in the lowercased info URL, the normalized
        /// info URL itself stands in as the page URL.
        /// </summary>
        protected abstract string VideoIdentityParam { get; }
        /// <summary>
        /// When true, an info URL with neither a matching referer nor the identity parameter is
        /// rejected instead of having a page URL composed for it.
        /// </summary>
        protected abstract bool CheckRefererForInfoURL { get; }

        /// <summary>
        /// Maps an info URL to the page URL it was accepted for; entries are only ever added here.
        /// </summary>
        protected Dictionary<string, string> infoResources = new Dictionary<string, string>();

        public InfoSitesHandler(ICache cacheManager)
            : base(cacheManager)
        {
        }

        public override bool HandleRequestedResult(String requestedURL, StringDictionary headers)
        {
            if (!String.IsNullOrEmpty(requestedURL) && ReferrerRegex.IsMatch(requestedURL))
            {
                return true;
            }
            else
            {
                // StringDictionary keys are case-insensitive, so the header is found in any
                // casing; a missing header yields null.
                string referrer = headers["referer"];

                if (!String.IsNullOrEmpty(requestedURL) && InfoRegex.IsMatch(requestedURL))
                {
                    String realReferrer;
                    if (!String.IsNullOrEmpty(referrer) && ReferrerRegex.IsMatch(referrer))
                    {
                        realReferrer = referrer;
                    }
                    else
                    {
                        // Example: with VideoIdentityParam "video_id=", an info URL containing
                        // "VIDEO_ID=abc" still matches because the URL is lowercased first, and
                        // its normalized form becomes the page URL.
                        if (requestedURL.ToLower().Contains(VideoIdentityParam))
                        {
                            realReferrer = URLNormalizer.NormalizeURL(new ResourceLocation(requestedURL)).URL;
                        }
                        else if (!this.CheckRefererForInfoURL)
                        {
                            realReferrer = this.ComposeRefererFromInfoURL(requestedURL);
                        }
                        else
                        {
                            // A null page URL fails the check below, so the info URL is not
                            // handled.
                            realReferrer = null;
                        }
                    }

                    // The check and the entry are both keyed by the info URL,
                    // so a repeated info URL is not added twice.
                    if (!String.IsNullOrEmpty(realReferrer) && !this.infoResources.ContainsKey(requestedURL))
                    {
                        this.infoResources.Add(requestedURL, realReferrer);
                        return true;
                    }
                }
            }

            // Reached for an empty URL, a URL matching neither pattern, an info URL with no page
            // URL, or an info URL that was already recorded.
            return false;
        }

        /// <summary>
        /// Called only when CheckRefererForInfoURL is false; a null or empty result rejects the
        /// info URL.
        /// </summary>
        protected abstract String ComposeRefererFromInfoURL(String infoURL);

        protected override void ParseReceivedResult(String requestedURL, StringDictionary headers, Stream resStream)
        {
            Stream decodedStream = ParseReceivedStream(resStream);

            StreamReader sr = new StreamReader(decodedStream);

            String data = sr.ReadToEnd();

            // Page URLs are passed to the subclass parser together with the decoded text.
            if (ReferrerRegex.IsMatch(requestedURL))
            {
                ParsePageData(data, requestedURL);
            }
            else if (this.infoResources.ContainsKey(requestedURL))
            {
            }
        }

        public override String GetMappedURL(String requestedURL)
        {
            // The lookup key is the URL after RemoveInvalidCharacters, the same form used when
            // mirrors are stored. A URL with no entry returns null.
            String normalizedURL = UrlComparer<String>.RemoveInvalidCharacters(requestedURL);

            if (this.mappedUrls.ContainsKey(normalizedURL))
            {
                return this.mappedUrls[normalizedURL];
            }
            else
            {
                return null;
            }
        }

        protected abstract void ParsePageData(String pageData, String requestedURL);
    }
}
