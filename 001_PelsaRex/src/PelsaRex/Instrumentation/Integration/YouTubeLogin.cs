/*
 * Fetches video pages that need a signed-in account and keeps the session cookies on disk between
 * runs. GetPrivateVideoHTML signs in with the credentials from ApplicationSettings, using one
 * shared CookieContainer throughout. It loads the sign-in form for its GALX token, posts the form,
 * answers a verification challenge with the given PIN when one appears, follows the resulting
 * sign-in URL and finally loads the video page. On success it caches that page in VideoURL and
 * VideoHTML and writes the cookies to the ytsession file. GetVideoHTMLWithCookies later reloads
 * those cookies to fetch a page without signing in again.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using VD.Core.Helpers;
using VD.Core.Settings;

namespace PelsaRex.Instrumentation.Integration
{
    public static class YouTubeLogin
    {
        public static bool Called = false;
        /// <summary>
        /// VideoURL and VideoHTML form a one-entry cache: when VideoURL equals the requested URL,
        /// GetPrivateVideoHTML returns VideoHTML without sending any request.
        /// </summary>
        public static string VideoURL = String.Empty;
        public static string VideoHTML = String.Empty;

        /// <summary>
        /// Only cookies that apply to these three origins are gathered when saving.
        /// </summary>
        private static readonly string[] CookieHosts =
        {
            "https://www.youtube.com/",
            "https://accounts.google.com/",
            "https://www.google.com/"
        };

        private static void WriteCookiesToDisk(CookieContainer cookieJar)
        {
            // File.Create replaces an existing file; it sits outside the try, so a failure to
            // create the file reaches the caller.
            string file = Path.Combine(ApplicationSettings.LocalAppData, "ytsession");

            using (Stream stream = File.Create(file))
            {
                // Any failure while gathering or writing cookies is swallowed, which can leave the
                // file empty or partial.
                try
                {
                    CookieCollection cookies = new CookieCollection();

                    foreach (string host in CookieHosts)
                    {
                        cookies.Add(cookieJar.GetCookies(new Uri(host)));
                    }

                    using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
                    {
                        foreach (Cookie cookie in cookies)
                        {
                            // Writes one line per cookie with seven fields in this order: name,
                            // value, domain, path, expiry ticks, Secure and HttpOnly.
                            // ReadCookiesFromDisk depends on these positions.
                            string[] fields =
                            {
                                cookie.Name,
                                cookie.Value,
                                cookie.Domain,
                                cookie.Path,
                                cookie.Expires.Ticks.ToString(),
                                cookie.Secure.ToString(),
                                cookie.HttpOnly.ToString()
                            };

                            // Each field is percent-escaped so that tabs or line breaks inside a
                            // value cannot break the tab-separated line, and null fields become
                            // empty. Example: the value "a<TAB>b" is written as "a%09b".
                            writer.WriteLine(string.Join("\t", fields.Select(field => Uri.EscapeDataString(field ?? string.Empty))));
                        }
                    }
                }

                catch { }
            }
        }

        private static CookieContainer ReadCookiesFromDisk()
        {
            string file = Path.Combine(ApplicationSettings.LocalAppData, "ytsession");

            // A missing file or a malformed field makes the whole read return null, never a
            // partial container.
            try
            {
                CookieContainer cookieJar = new CookieContainer();

                foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
                {
                    // Unescaping reverses the writer's EscapeDataString. Lines with fewer than
                    // seven fields, such as blank lines, are skipped.
                    string[] fields = line.Split('\t').Select(field => Uri.UnescapeDataString(field)).ToArray();

                    if (fields.Length < 7)
                    {
                        continue;
                    }

                    // The Cookie constructor takes name, value, path and domain, so path and
                    // domain are read from the file in swapped positions.
                    Cookie cookie = new Cookie(fields[0], fields[1], fields[3], fields[2]);
                    cookie.Secure = bool.Parse(fields[5]);
                    cookie.HttpOnly = bool.Parse(fields[6]);

                    // Zero ticks, written for a cookie whose Expires was never set, leave Expires
                    // unset, so the cookie stays a session cookie.
                    long ticks = long.Parse(fields[4]);
                    if (ticks > 0)
                    {
                        cookie.Expires = new DateTime(ticks);
                    }

                    cookieJar.Add(cookie);
                }

                return cookieJar;
            }

            catch { return null; }
        }

        /// <summary>
        /// Returns an empty string when no cookie file can be read or the request fails. On success
        /// it clears VideoURL, so GetPrivateVideoHTML's one-entry cache cannot match this page.
        /// </summary>
        public static string GetVideoHTMLWithCookies(string url)
        {
            CookieContainer cc = ReadCookiesFromDisk();

            if (cc != null)
            {
                try
                {
                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                    req.CookieContainer = cc;
                    req.Method = "GET";

                    HttpWebResponse res = (HttpWebResponse)req.GetResponse();
                    Stream stream = res.GetResponseStream();
                    res.Cookies = req.CookieContainer.GetCookies(req.RequestUri);
                    // Byte-order-mark detection is on, so a BOM in the response overrides UTF-8.
                    StreamReader reader = new StreamReader(res.GetResponseStream(), Encoding.UTF8, true);
                    string videoHTML = reader.ReadToEnd();

                    YouTubeLogin.VideoURL = String.Empty;
                    YouTubeLogin.VideoHTML = videoHTML;
                    return videoHTML;
                }

                catch
                {
                    return string.Empty;
                }
            }

            else return String.Empty;
        }

        /// <summary>
        /// Signs in and returns the page HTML. The URL is recorded only once the page has loaded,
        /// so a failure never leaves it paired with stale empty HTML.
        /// </summary>
        public static string GetPrivateVideoHTML(string url, string pinCode)
        {
            if (url == YouTubeLogin.VideoURL)
            {
                return YouTubeLogin.VideoHTML;
            }

            string email = ApplicationSettings.Instance.YouTubeEmail;
            string password = ApplicationSettings.Instance.YouTubePassword;
            CookieContainer cc = new CookieContainer();

            // This request sits outside the try, so its failure reaches the caller. It gathers the
            // starting cookies and the form that holds the GALX value.
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create("https://www.google.com/accounts/ServiceLogin?uilel=3&service=youtube&passive=true&" +
              " continue=http%3A%2F%2Fwww.youtube.com%2Fsignin%3Fa" +
              " ction_handle_signin%3Dtrue%26nomobiletemp%3D1%26hl" +
              " %3Den_US%26next%3D%252F&hl=en_US&ltmpl=sso");

            req.CookieContainer = cc;
            req.AllowAutoRedirect = true;

            HttpWebResponse res = (HttpWebResponse)req.GetResponse();
            Stream stream = res.GetResponseStream();
            res.Cookies = req.CookieContainer.GetCookies(req.RequestUri);
            StreamReader reader = new StreamReader(res.GetResponseStream(), Encoding.UTF8, true);

            string responseData = reader.ReadToEnd();
            // If the field is absent, the match fails and Groups[1] yields an empty string, so the
            // post is sent with an empty GALX.
            string galx = @"name=""GALX""[\s]*value=""([a-zA-Z0-9-_\.]*)""";
            Match m = Regex.Match(responseData, galx);
            string gxf = m.Groups[1].ToString();

            HttpWebRequest req1 = (HttpWebRequest)WebRequest.Create(
                "https://www.google.com/accounts/ServiceLoginAuth?service=youtube&ltmpl=sso&"
              + "continue=http%3A%2F%2Fwww.youtube.com%2Fsignin%3Faction_handle_signin%3"
              + "Dtrue%26nomobiletemp%3D1%26hl%3Den_US%26next%3D%252F&"
              + "service=youtube&uilel=3&ltmpl=sso&hl=en_US&ltmpl=sso");
            // The form, credentials included, is the POST body, so the password stays out of the
            // URL that logs and proxies record.
            byte[] form = Encoding.UTF8.GetBytes("GALX=" + gxf
              + "&Email=" + HttpUtility.UrlEncode(email) + "&Passwd=" + HttpUtility.UrlEncode(password) + "&rmShown=1&signIn=Sign+in&asts=");

            // Reusing the same container sends the cookies from the first request with the post.
            req1.CookieContainer = cc;
            req1.Method = "POST";
            req1.Referer = "https://www.google.com/accounts/ServiceLogin?uilel=3&service=youtube&passive=true&continue=http%3A%2F%2Fwww.youtube.com%2Fsignin%3Faction_handle_signin%3Dtrue%26nomobiletemp%3D1%26hl%3Den_US%26next%3D%252F&hl=en_US&ltmpl=sso";
            req1.MaximumAutomaticRedirections = 50;
            req1.AllowAutoRedirect = true;
            req1.KeepAlive = true;
            req1.Accept = "text/html, application/xhtml+xml, */*";
            req1.Headers.Add("Accept-Language: ru-RU,ru;q=0.8,en-US;q=0.5,en;q=0.3");
            req1.UserAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.0; Trident/4.0; SLCC1; .NET CLR 2.0.50727; Media Center PC 5.0; .NET CLR 3.5.21022; Tablet PC 2.0; .NET CLR 1.1.4322; .NET CLR 3.5.30729; .NET CLR 3.0.30729; .NET4.0C; .NET4.0E)";
            req1.CookieContainer = cc;
            req1.ServicePoint.Expect100Continue = false;
            req1.ContentType = "application/x-www-form-urlencoded";
            req1.Host = "accounts.google.com";
            // ContentLength must equal the exact byte count written to the body before the
            // response is read.
            req1.ContentLength = form.Length;

            try
            {
                using (Stream body = req1.GetRequestStream())
                    body.Write(form, 0, form.Length);
                HttpWebResponse res1 = (HttpWebResponse)req1.GetResponse();
                Stream stream1 = res1.GetResponseStream();
                res1.Cookies = req1.CookieContainer.GetCookies(req1.RequestUri);
                StreamReader reader1 = new StreamReader(res1.GetResponseStream(), Encoding.UTF8, true);

                string responseData1 = reader1.ReadToEnd();
                string redirectURL = string.Empty;

                // A challenge form in the response means another step is needed. Its id, type and
                // gxf values go into the challenge URL, and the PIN goes into the body.
                if (responseData1.Contains("id=\"challengeId\""))
                {
                    string id_challenge = StringHelper.JustAfter(responseData1, "id=\"challengeId\" value=\"", "\"");
                    string id_challengetype = StringHelper.JustAfter(responseData1, "id=\"challengeType\" value=\"", "\"");
                    string id_gxf = StringHelper.JustAfter(responseData1, "id=\"gxf\" value=\"", "\"");
                    string checkReq = "https://accounts.google.com/signin/challenge?challengeId=" + id_challenge + "&challengeType=" + id_challengetype
                                + "&continue=https%3A%2F%2Fwww.youtube.com%2Fsignin%3Ffeature%3Dsign_in_button%26hl%3Dru%26action_handle_signin%3Dtrue%26next%3D%252F%26app%3Ddesktop&service=youtube&hl=en&checkedDomains=youtube&checkConnection=youtube%3A813%3A1&pstMsg=1"
                                + "&gxf=" + HttpUtility.UrlEncode(id_gxf);
                    // The code goes in the POST body too, out of the recorded URL.
                    byte[] pinForm = Encoding.UTF8.GetBytes("Pin=" + pinCode + "&TrustDevice=on");

                    HttpWebRequest req2 = (HttpWebRequest)WebRequest.Create(checkReq);

                    req2.CookieContainer = cc;
                    req2.Method = "POST";
                    req2.Referer = "https://www.google.com/accounts/ServiceLogin?uilel=3&service=youtube&passive=true&continue=http%3A%2F%2Fwww.youtube.com%2Fsignin%3Faction_handle_signin%3Dtrue%26nomobiletemp%3D1%26hl%3Den_US%26next%3D%252F&hl=en_US&ltmpl=sso";
                    req2.MaximumAutomaticRedirections = 50;
                    req2.AllowAutoRedirect = true;
                    req2.KeepAlive = true;
                    req2.Accept = "text/html, application/xhtml+xml, */*";
                    req2.Headers.Add("Accept-Language: ru-RU,ru;q=0.8,en-US;q=0.5,en;q=0.3");
                    req2.UserAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.0; Trident/4.0; SLCC1; .NET CLR 2.0.50727; Media Center PC 5.0; .NET CLR 3.5.21022; Tablet PC 2.0; .NET CLR 1.1.4322; .NET CLR 3.5.30729; .NET CLR 3.0.30729; .NET4.0C; .NET4.0E)";
                    req2.CookieContainer = cc;
                    req2.ServicePoint.Expect100Continue = false;
                    req2.ContentType = "application/x-www-form-urlencoded";
                    req2.Host = "accounts.google.com";
                    req2.ContentLength = pinForm.Length;
                    using (Stream body = req2.GetRequestStream())
                        body.Write(pinForm, 0, pinForm.Length);

                    HttpWebResponse res2 = (HttpWebResponse)req2.GetResponse();
                    Stream stream2 = res2.GetResponseStream();
                    res2.Cookies = req2.CookieContainer.GetCookies(req2.RequestUri);
                    StreamReader reader2 = new StreamReader(res2.GetResponseStream(), Encoding.UTF8, true);
                    string responseData2 = reader2.ReadToEnd();

                    // The next URL comes from the FALLBACK_URL script value, with the \x2F and
                    // \x26 escapes turned back into a slash and an ampersand.
                    redirectURL = StringHelper.JustAfter(responseData2, "FALLBACK_URL = '", "'").Replace("\\x2F", "/").Replace("\\x26", "&");
                }

                // Used when there was no challenge or the challenge page had no fallback URL: the
                // URL comes from a location.replace call in the post's response, with \x3d and
                // \x26 restored. If that is missing too, redirectURL stays empty,
                // WebRequest.Create throws, and the catch returns an empty string.
                if (string.IsNullOrEmpty(redirectURL))
                {
                    string reURL = @"location\.replace\(""(http:\/\/www\.youtube\.com\/signin[a-zA-Z0-9\\\?\%_-]*)""\)";
                    Match m1 = Regex.Match(responseData1, reURL);
                    redirectURL = m1.Groups[1].ToString();
                    string tmp = redirectURL.Replace("\\x3d", "=");
                    string tmp1 = tmp.Replace("\\x26", "&");

                    redirectURL = tmp1;
                }

                // Loading the sign-in URL only sets session cookies in cc; its body is not used.
                HttpWebRequest req3 = (HttpWebRequest)WebRequest.Create(redirectURL);

                req3.CookieContainer = cc;
                req3.Method = "GET";

                HttpWebResponse res3 = (HttpWebResponse)req3.GetResponse();
                Stream stream3 = res3.GetResponseStream();
                res3.Cookies = req3.CookieContainer.GetCookies(req3.RequestUri);
                StreamReader reader3 = new StreamReader(res3.GetResponseStream(), Encoding.UTF8, true);
                string responseData3 = reader3.ReadToEnd();

                // Requests the video page with the cookies gathered by the sign-in steps.
                HttpWebRequest req4 = (HttpWebRequest)WebRequest.Create(url);

                req4.CookieContainer = cc;
                req4.Method = "GET";

                HttpWebResponse res4 = (HttpWebResponse)req4.GetResponse();
                Stream stream4 = res4.GetResponseStream();
                res4.Cookies = req4.CookieContainer.GetCookies(req4.RequestUri);
                StreamReader reader4 = new StreamReader(res4.GetResponseStream(), Encoding.UTF8, true);
                string videoHTML = reader4.ReadToEnd();
                YouTubeLogin.VideoURL = url;
                YouTubeLogin.VideoHTML = videoHTML;

                // Cookies are saved only after the page has loaded and the cache fields are set.
                // If the file cannot be created, the catch below clears the cache again and
                // returns empty.
                WriteCookiesToDisk(cc);

                return videoHTML;
            }
            catch
            {
                // Clearing both fields makes the next call for any non-empty URL sign in again
                // instead of returning cached HTML.
                YouTubeLogin.VideoURL = string.Empty;
                YouTubeLogin.VideoHTML = string.Empty;
                return string.Empty;
            }
        }
    }
}
