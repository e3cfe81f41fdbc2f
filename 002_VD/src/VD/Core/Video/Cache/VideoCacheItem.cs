using System.Collections.Generic;
using System.Xml.Serialization;

namespace VD.Core.Video.Cache
{
    /// <summary>
    /// A downloaded file kept in the cache, with the page it came from and the quality it has. A
    /// partial one is the file of a paused download.
    /// </summary>
    public class VideoCacheItem
    {
        private readonly List<object> _users = new List<object>();

        public string PageURL { get; set; }

        public string LocalFile { get; set; }

        public string Caption { get; set; }

        public int Quality { get; set; }

        public bool IsPartial { get; set; }

        public string Thumbnail { get; set; }

        public string VideoLength { get; set; }

        public string SRTFile { get; set; }

        /// <summary>
        /// Whether a task reads the file now, so that it is not deleted under it.
        /// </summary>
        [XmlIgnore]
        public bool IsLocked
        {
            get
            {
                lock (_users)
                {
                    return _users.Count > 0;
                }
            }
        }

        public void Lock(object user)
        {
            lock (_users)
            {
                _users.Add(user);
            }
        }

        public void Release(object user)
        {
            lock (_users)
            {
                _users.Remove(user);
            }
        }
    }
}
