using System;
using System.Collections.Generic;
using System.Reflection;
using VD.Core.TalviNia;
using VD.Core.Video.Resolvers;

namespace VD.Core.Video
{
    /// <summary>
    /// The resolver that takes a page address: its site name, its class and the domains its
    /// streams come from.
    /// </summary>
    public class VideoDownloadHandler
    {
        public string Name { get; set; }

        public Type Type { get; set; }

        public string[] VideoStreamDomains { get; set; }

        /// <summary>
        /// The sites the resolver takes, each with the pattern of its page addresses: the
        /// TalviNia service's list for it, else the resolver's own site and URL_PATTERN. Empty
        /// when the resolver has no pattern.
        /// </summary>
        public List<TalviNiaSiteId> supportedSites
        {
            get
            {
                if (Type == null)
                {
                    return new List<TalviNiaSiteId>();
                }
                if (Type == typeof(TalviNiaResolver))
                {
                    return TalviNiaResolver.SupportedSites;
                }
                var patternField = Type.GetField("URL_PATTERN", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                var pattern = patternField?.GetValue(null) as string;
                return string.IsNullOrEmpty(pattern)
                    ? new List<TalviNiaSiteId>()
                    : new List<TalviNiaSiteId> { new TalviNiaSiteId { SiteName = Name, UrlPattern = pattern } };
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
