using System;

namespace VD.Core.Models
{
    /// <summary>
    /// One entry of a search result or playlist: a video, or a playlist or user (GroupID and
    /// GroupSize) whose videos a later search lists.
    /// </summary>
    public class MovieInfo
    {
        public string VideoName { get; set; }

        public string LinkUrl { get; set; }

        public string ThumnailUrl { get; set; }

        public string Description { get; set; }

        public TimeSpan Duration { get; set; }

        public DateTime Published { get; set; }

        public string Site { get; set; }

        public string SiteAPI { get; set; }

        public string SiteIconUrl { get; set; }

        public string PageToken { get; set; }

        public string GroupID { get; set; }

        public int GroupSize { get; set; }

        public bool IsUser { get; set; }
    }
}
