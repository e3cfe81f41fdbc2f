using System;
using System.Linq;
using System.Xml.Linq;
using VD.Core.Enums;
using VD.Core.Helpers;
using VD.Core.Models;

namespace VD.Core.AutoUpdate
{
    /// <summary>
    /// Asks the update feed of a platform which build is the newest. The feed has the form of the
    /// Windows app's builds.xml: &lt;item&gt;&lt;version&gt;5.2.1.400&lt;/version&gt;&lt;url&gt;...&lt;/url&gt;&lt;/item&gt;,
    /// with an optional &lt;trialurl&gt; for the trial build's download.
    /// </summary>
    public static class AutoUpdateUtility
    {
        /// <summary>
        /// The feed of each platform: the Windows app's address with the platform's folder.
        /// </summary>
        private const string FeedLocation = "https://get.videoapp.example/{0}/v5/builds.xml";

        /// <summary>
        /// True when the feed names a version newer than currentVersion ("2.1.305"). The feed's
        /// version and download links are handed back whenever it answered, even with no newer
        /// build; when it can't be read or names no version, nothing is handed back and the
        /// answer is false. A current version that doesn't read as a version counts as older
        /// than any.
        /// </summary>
        public static bool UpdateAvailable(string currentVersion, Platform platform, out string newVersion, out string urlTrial, out string url)
        {
            newVersion = string.Empty;
            urlTrial = string.Empty;
            url = string.Empty;

            XElement item;
            try
            {
                string data = new HttpHelper().GetData(new ResourceLocation(FeedUrl(platform)), 30000, USERAGENTS.Default);
                var root = XDocument.Parse(data).Root;
                item = root?.DescendantsAndSelf().FirstOrDefault(e => e.Element("version") != null);
            }
            catch (Exception)
            {
                return false;
            }

            Version latest;
            if (item == null || !Version.TryParse(((string)item.Element("version") ?? string.Empty).Trim(), out latest))
            {
                return false;
            }

            newVersion = latest.ToString();
            url = ((string)item.Element("url") ?? string.Empty).Trim();
            urlTrial = ((string)item.Element("trialurl") ?? string.Empty).Trim();
            if (urlTrial.Length == 0)
            {
                urlTrial = url;
            }

            Version current;
            if (!Version.TryParse((currentVersion ?? string.Empty).Trim(), out current))
            {
                return true;
            }
            return Full(latest) > Full(current);
        }

        /// <summary>
        /// Missing parts count as 0, so "2.1.305" and "2.1.305.0" are the same build.
        /// </summary>
        private static Version Full(Version version)
        {
            return new Version(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0));
        }

        private static string FeedUrl(Platform platform)
        {
            switch (platform)
            {
                case Platform.Mac:
                    return string.Format(FeedLocation, "mac");
                default:
                    throw new ArgumentOutOfRangeException(nameof(platform));
            }
        }
    }
}
