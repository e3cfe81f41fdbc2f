using System.Collections.Generic;
using System.IO;

namespace VD.Core.Video.Cache
{
    /// <summary>
    /// The files of downloads kept for reuse.
    /// </summary>
    public class VideoCache
    {
        public static VideoCache Instance { get; } = new VideoCache();

        private readonly List<string> _files = new List<string>();

        /// <summary>
        /// Deletes every cached file and forgets it.
        /// </summary>
        public void ClearCache()
        {
            lock (_files)
            {
                foreach (var file in _files)
                {
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                    }
                }
                _files.Clear();
            }
        }
    }
}
