using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using VD.Core.Interfaces;
using VD.Core.Video.Resolvers;

namespace VD.Core.Video
{
    /// <summary>
    /// Finds the resolver of a page address. Each resolver class names the addresses it takes in
    /// its URL_PATTERN (and PLAYLIST_PATTERN for playlists); TalviNiaResolver, whose own pattern
    /// is empty, takes the addresses of its SupportedSites and is asked last.
    /// </summary>
    public static class VideoDownloadExtension
    {
        private static readonly Type[] ResolverTypes = typeof(BaseResolver).Assembly.GetTypes()
            .Where(t => typeof(BaseResolver).IsAssignableFrom(t) && !t.IsAbstract)
            .OrderBy(t => t == typeof(TalviNiaResolver))
            .ThenBy(t => t.Name, StringComparer.Ordinal)
            .ToArray();

        /// <summary>
        /// The site names of the resolvers whose content is for adults.
        /// </summary>
        public static string[] AdultSites { get; } = ResolverTypes
            .Where(t => ((BaseResolver)Activator.CreateInstance(t)).IsAdultContent())
            .Select(SiteNameOf)
            .ToArray();

        /// <summary>
        /// The handler of the resolver that takes url, or null when none does.
        /// </summary>
        public static VideoDownloadHandler GetHandlerByURL(this string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            foreach (var type in ResolverTypes)
            {
                var pattern = StaticValue(type, "URL_PATTERN") as string;
                bool takes = type == typeof(TalviNiaResolver)
                    ? TalviNiaResolver.SupportedSites.Any(site => Regex.IsMatch(url, site.UrlPattern))
                    : !string.IsNullOrEmpty(pattern) && Regex.IsMatch(url, pattern);
                if (takes)
                {
                    return new VideoDownloadHandler
                    {
                        Name = SiteNameOf(type),
                        Type = type,
                        VideoStreamDomains = StaticValue(type, "VIDEO_STREAM_DOMAINS") as string[]
                    };
                }
            }
            return null;
        }

        /// <summary>
        /// The handler of the resolver that lists the playlist at url, or null when none does.
        /// </summary>
        public static PlaylistDownloadHandler GetPlaylistDownloader(this string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            foreach (var type in ResolverTypes.Where(t => typeof(IPlaylistDownloader).IsAssignableFrom(t)))
            {
                var pattern = StaticValue(type, "PLAYLIST_PATTERN") as string;
                if (!string.IsNullOrEmpty(pattern) && Regex.IsMatch(url, pattern))
                {
                    return new PlaylistDownloadHandler { Name = SiteNameOf(type), Type = type };
                }
            }
            return null;
        }

        private static string SiteNameOf(Type type)
        {
            return StaticValue(type, "SiteName") as string ?? type.Name;
        }

        private static object StaticValue(Type type, string name)
        {
            var field = type.GetField(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            if (field != null)
            {
                return field.GetValue(null);
            }
            return type.GetProperty(name, BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
        }
    }
}
