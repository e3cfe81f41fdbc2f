using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using VD.Core.Models;
using VD.Core.Settings;
using VD.Core.Video;
using VD.Core.Video.Resolvers;

namespace VD.Core.Clipboard
{
    /// <summary>
    /// The clips: copied addresses that a resolver takes as a video or lists as a playlist. The
    /// list is kept in the app-data folder between runs and read on first use; the apps add to it
    /// and call Save.
    /// </summary>
    public class ClipboardManager
    {
        private static readonly object InstanceLock = new object();
        private static ClipboardManager _instance;
        private readonly object _saveLock = new object();

        private static string Location => Path.Combine(ApplicationSettings.LocalAppData, "clipboard.xml");

        public static ClipboardManager Instance
        {
            get
            {
                lock (InstanceLock)
                {
                    return _instance ?? (_instance = Load());
                }
            }
        }

        public ObservableCollection<ClipboardItem> Items { get; } = new ObservableCollection<ClipboardItem>();

        /// <summary>
        /// Whether the copied text is an address to keep as a clip: item is the clip already
        /// listed for it, or a new one (not added) for a video a resolver reads from the page, or
        /// else for a playlist a resolver lists. An address of IgnoredClipboardUrls is no clip.
        /// Reads the page, so it is called off the UI thread.
        /// </summary>
        public bool IsClipboardUrl(string url, out ClipboardItem item)
        {
            item = null;
            url = url?.Trim();
            if (!IsWebAddress(url) || ApplicationSettings.Instance.IgnoredClipboardUrls.Contains(url))
            {
                return false;
            }
            item = Find(url, null) ?? VideoClip(url) ?? PlaylistClip(url);
            return item != null;
        }

        /// <summary>
        /// Whether a playlist resolver lists the address and its page can be read; item is the
        /// clip listed for it or a new playlist clip, else null.
        /// </summary>
        public bool IsPlaylistUrl(string url, out ClipboardItem item)
        {
            url = url?.Trim();
            item = IsWebAddress(url) ? Find(url, ClipboardItemType.Playlist) ?? PlaylistClip(url) : null;
            return item != null;
        }

        /// <summary>
        /// Whether the address is both a video and a playlist (as a YouTube video played in a
        /// list). video and playlist are the clips of each reading that works, else null.
        /// </summary>
        public bool IsAmbiguousUrl(string url, out ClipboardItem video, out ClipboardItem playlist)
        {
            url = url?.Trim();
            bool isWebAddress = IsWebAddress(url);
            video = isWebAddress ? VideoClip(url) : null;
            playlist = isWebAddress ? PlaylistClip(url) : null;
            return video != null && playlist != null;
        }

        /// <summary>
        /// Writes the clips to the app-data folder.
        /// </summary>
        public void Save()
        {
            lock (_saveLock)
            {
                try
                {
                    using (var stream = File.Create(Location))
                    {
                        new XmlSerializer(typeof(List<ClipboardItem>)).Serialize(stream, Snapshot());
                    }
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        private static ClipboardManager Load()
        {
            var manager = new ClipboardManager();
            try
            {
                if (File.Exists(Location))
                {
                    using (var stream = File.OpenRead(Location))
                    {
                        foreach (var item in (List<ClipboardItem>)new XmlSerializer(typeof(List<ClipboardItem>)).Deserialize(stream))
                        {
                            manager.Items.Add(item);
                        }
                    }
                }
            }
            catch (InvalidOperationException)
            {
            }
            catch (IOException)
            {
            }
            return manager;
        }

        private static bool IsWebAddress(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// A copy of Items; the UI thread may change the list while another thread reads it.
        /// </summary>
        private List<ClipboardItem> Snapshot()
        {
            while (true)
            {
                try
                {
                    return Items.ToList();
                }
                catch (ArgumentException)
                {
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        private ClipboardItem Find(string url, ClipboardItemType? type)
        {
            return Snapshot().FirstOrDefault(i => i.ItemURL == url && (type == null || i.ItemType == type));
        }

        private static ClipboardItem VideoClip(string url)
        {
            var handler = url.GetHandlerByURL();
            if (handler == null)
            {
                return null;
            }
            InitialResourceInfo info;
            try
            {
                info = ((BaseResolver)Activator.CreateInstance(handler.Type)).GetInitialResourceInfo(new ResourceLocation(url));
            }
            catch (Exception)
            {
                // A resolver that fails on the page makes it no video.
                return null;
            }
            if (info == null)
            {
                return null;
            }
            var site = handler.Type == typeof(TalviNiaResolver)
                ? TalviNiaResolver.SupportedSites.FirstOrDefault(s => Regex.IsMatch(url, s.UrlPattern))?.SiteName
                : null;
            return new ClipboardItem
            {
                ItemURL = url,
                ItemTitle = info.Title,
                ItemImageURL = info.Thumbnail,
                ItemType = ClipboardItemType.Video,
                TalviNiaAPISiteName = site ?? handler.Name,
                VideoLength = info.MappedUrl?.Duration > 0 ? info.MappedUrl.Duration : Seconds(info.Duration),
                ItemCopiedDate = DateTime.Now
            };
        }

        private static ClipboardItem PlaylistClip(string url)
        {
            var handler = url.GetPlaylistDownloader();
            if (handler == null)
            {
                return null;
            }
            string title;
            try
            {
                title = ((BaseResolver)Activator.CreateInstance(handler.Type)).GetVideoTitle(url);
            }
            catch (Exception)
            {
                return null;
            }
            title = WebUtility.HtmlDecode(title ?? string.Empty).Trim();
            // A page without a title is a playlist that does not exist or is private.
            if (title.Length == 0)
            {
                return null;
            }
            return new ClipboardItem
            {
                ItemURL = url,
                ItemTitle = title,
                ItemType = ClipboardItemType.Playlist,
                TalviNiaAPISiteName = handler.Name,
                ItemCopiedDate = DateTime.Now
            };
        }

        /// <summary>
        /// "h:mm:ss" or "m:ss" as seconds; 0 for other text.
        /// </summary>
        private static int Seconds(string length)
        {
            int total = 0;
            foreach (var part in (length ?? string.Empty).Split(':'))
            {
                int value;
                if (!int.TryParse(part, out value))
                {
                    return 0;
                }
                total = total * 60 + value;
            }
            return total;
        }
    }
}
