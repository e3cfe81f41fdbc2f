using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using VD.Core.Models;
using VD.Core.Settings;

namespace VD.Core.Helpers
{
    /// <summary>
    /// Requests a ResourceLocation over HTTP with what it carries: its headers, referer, cookies,
    /// post data and whether redirects are followed. GET unless the location has post data
    /// (PostData, else PostDataRequest).
    /// </summary>
    public class HttpHelper
    {
        private const string DefaultUserAgent =
            "Mozilla/5.0 (Windows NT 10.0; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/120.0 Safari/537.36";

        private const string FirefoxUserAgent =
            "Mozilla/5.0 (Windows NT 10.0; Win64; x64; rv:121.0) Gecko/20100101 Firefox/121.0";

        /// <summary>
        /// The page as text, asked for as the given browser within timeoutMs. Throws when the
        /// server answers with an error status, except forLoginAPI: a sign-in or licence API puts
        /// its error in the body of such an answer, so that body is given. When redirects are not
        /// followed, the Location header of the answer is kept in resource.Headers.
        /// </summary>
        public string GetData(ResourceLocation resource, int timeoutMs = 35000, USERAGENTS userAgent = USERAGENTS.Default, bool forLoginAPI = false)
        {
            using (var client = GetHttpClient(resource, timeoutMs))
            using (var request = CreateRequest(resource, userAgent))
            using (var response = client.SendAsync(request).GetAwaiter().GetResult())
            {
                if (!resource.AllowAutoRedirect && response.Headers.Location != null)
                {
                    resource.Headers["Location"] = new Uri(new Uri(resource.URL), response.Headers.Location).AbsoluteUri;
                    return string.Empty;
                }
                if (!forLoginAPI)
                {
                    response.EnsureSuccessStatusCode();
                }
                return ReadText(response);
            }
        }

        /// <summary>
        /// A client for the location: its cookies, redirect choice and the given timeout, through
        /// the proxy of the settings when they say to use one.
        /// </summary>
        public HttpClient GetHttpClient(ResourceLocation resource, int timeoutMs)
        {
            var handler = new HttpClientHandler
            {
                AllowAutoRedirect = resource.AllowAutoRedirect,
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
                CookieContainer = new CookieContainer()
            };
            var settings = ApplicationSettings.Instance;
            if (settings.HttpProxyUse && !string.IsNullOrEmpty(settings.HttpProxy))
            {
                int port;
                var proxy = int.TryParse(settings.HttpPort, out port) ? new WebProxy(settings.HttpProxy, port) : new WebProxy(settings.HttpProxy);
                if (!string.IsNullOrEmpty(settings.ProxyUser))
                {
                    proxy.Credentials = new NetworkCredential(settings.ProxyUser, settings.ProxyPassword);
                }
                handler.Proxy = proxy;
                handler.UseProxy = true;
            }
            var uri = new Uri(resource.URL);
            foreach (var cookie in resource.Cookies)
            {
                handler.CookieContainer.Add(uri, new Cookie(cookie.Name, cookie.Value));
            }
            return new HttpClient(handler) { Timeout = TimeSpan.FromMilliseconds(timeoutMs) };
        }

        /// <summary>
        /// Opens the file at the location. Returns null when the server answers with an error
        /// status. With openStream the body is handed back in stream, else stream is null.
        /// </summary>
        public RemoteFileInfo GetRemoteResource(ResourceLocation resource, out Stream stream, bool openStream)
        {
            stream = null;
            var client = GetHttpClient(resource, 35000);
            var request = CreateRequest(resource, USERAGENTS.Default);
            var response = client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).GetAwaiter().GetResult();
            if (!response.IsSuccessStatusCode)
            {
                response.Dispose();
                client.Dispose();
                return null;
            }
            var info = RemoteFileInfoOf(response);
            if (openStream)
            {
                stream = response.Content.ReadAsStreamAsync().GetAwaiter().GetResult();
            }
            else
            {
                response.Dispose();
                client.Dispose();
            }
            return info;
        }

        /// <summary>
        /// Requests the file at the location (its byte range, when it has one) and hands back what
        /// the server told of it, the body of its answer, and a new request for the same location
        /// that a download can send again. Throws when the server answers with an error status.
        /// </summary>
        public async Task<Tuple<RemoteFileInfo, Stream, HttpRequestMessage>> GetRemoteStreamAsync(ResourceLocation resource)
        {
            var client = GetHttpClient(resource, 35000);
            var response = await client.SendAsync(CreateRequest(resource, USERAGENTS.Default), HttpCompletionOption.ResponseHeadersRead);
            if (!response.IsSuccessStatusCode)
            {
                response.Dispose();
                client.Dispose();
                throw new HttpRequestException(string.Format("{0} answered {1} ({2}).", resource.URL, (int)response.StatusCode, response.ReasonPhrase));
            }
            var info = RemoteFileInfoOf(response);
            var stream = await response.Content.ReadAsStreamAsync();
            return Tuple.Create(info, stream, CreateRequest(resource, USERAGENTS.Default));
        }

        /// <summary>
        /// The status the server answers a request for the location with.
        /// </summary>
        public HttpStatusCode VerifyResource(ResourceLocation resource)
        {
            using (var client = GetHttpClient(resource, 35000))
            using (var request = CreateRequest(resource, USERAGENTS.Default))
            using (var response = client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).GetAwaiter().GetResult())
            {
                return response.StatusCode;
            }
        }

        /// <summary>
        /// GET, or a POST of the JSON body when one is given.
        /// </summary>
        public string GetTwitchResponseString(string url, string jsonBody)
        {
            var resource = new ResourceLocation(url);
            if (!string.IsNullOrEmpty(jsonBody))
            {
                resource.PostData = jsonBody;
                resource.Headers["Content-Type"] = "application/json";
            }
            return GetData(resource, 35000, USERAGENTS.Default);
        }

        /// <summary>
        /// The answer as text, or an empty string when the request fails.
        /// </summary>
        public string GetYouTubeResponseString(string url)
        {
            var resource = new ResourceLocation(url);
            resource.Headers["Accept-Language"] = "en-US,en;q=0.8";
            try
            {
                return GetData(resource, 35000, USERAGENTS.Default);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The size of the largest file among the mirrors of the video (the best quality, then
        /// the most frames per second), as BaseResolver.GetMaxDownloadFileSize finds it: 0 when
        /// it is not known.
        /// </summary>
        public long GetMaxDownloadFileSize(InitialResourceInfo info)
        {
            return VD.Core.Video.Resolvers.BaseResolver.GetMaxDownloadFileSize(info);
        }

        /// <summary>
        /// Whether a site answers through the given proxy, as NetworkManager.TestProxy tells.
        /// </summary>
        public bool TestProxy(ProxyParameters parameters)
        {
            return VD.Core.Common.NetworkManager.Instance.TestProxy(parameters);
        }

        private static HttpRequestMessage CreateRequest(ResourceLocation resource, USERAGENTS userAgent)
        {
            string body = string.IsNullOrEmpty(resource.PostData) ? resource.PostDataRequest : resource.PostData;
            var request = new HttpRequestMessage(string.IsNullOrEmpty(body) ? HttpMethod.Get : HttpMethod.Post, resource.URL);
            string contentType = "application/x-www-form-urlencoded";
            foreach (var header in resource.Headers.Where(h => h.Key != "Location"))
            {
                if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    contentType = header.Value.Split(';')[0];
                }
                else
                {
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            if (!request.Headers.Contains("User-Agent") && userAgent != USERAGENTS.NONE)
            {
                request.Headers.TryAddWithoutValidation("User-Agent", userAgent == USERAGENTS.FIREFOX ? FirefoxUserAgent : DefaultUserAgent);
            }
            if (!string.IsNullOrEmpty(resource.Referer))
            {
                request.Headers.TryAddWithoutValidation("Referer", resource.Referer);
            }
            if (resource.InitialPosition > 0 || resource.EndPosition > 0)
            {
                request.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(resource.InitialPosition,
                    resource.EndPosition > 0 ? resource.EndPosition : (long?)null);
            }
            if (!string.IsNullOrEmpty(body))
            {
                request.Content = new StringContent(body, Encoding.UTF8, contentType);
            }
            return request;
        }

        /// <summary>
        /// What the answer tells of the file: its address after redirects, its size and whether
        /// byte ranges are served.
        /// </summary>
        private static RemoteFileInfo RemoteFileInfoOf(HttpResponseMessage response)
        {
            return new RemoteFileInfo
            {
                FileURL = response.RequestMessage.RequestUri.AbsoluteUri,
                FileSize = response.Content.Headers.ContentLength ?? 0L,
                AcceptRanges = response.Headers.AcceptRanges.Contains("bytes")
            };
        }

        private static string ReadText(HttpResponseMessage response)
        {
            var bytes = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
            Encoding encoding = Encoding.UTF8;
            var charset = response.Content.Headers.ContentType?.CharSet;
            if (!string.IsNullOrEmpty(charset))
            {
                try
                {
                    encoding = Encoding.GetEncoding(charset.Trim('"'));
                }
                catch (ArgumentException)
                {
                }
            }
            return encoding.GetString(bytes);
        }
    }
}
