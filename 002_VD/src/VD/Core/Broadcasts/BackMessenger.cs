using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using VD.Core.Common;
using VD.Core.Helpers;
using VD.Core.Models;

namespace VD.Core.Broadcasts
{
    /// <summary>
    /// Reads the broadcast feed (&lt;broadcasts&gt; holding &lt;broadcast&gt; items) from
    /// BroadcastLocation when started and every UpdateInterval after, telling the server the app's
    /// version and the user's country. At most one message is shown per MessageDisplayInterval:
    /// the first one whose id is not in DisplayedMessages, which then goes there. A shown message
    /// that leaves the feed is hidden again. A feed that can't be read shows nothing.
    /// </summary>
    public class BackMessenger
    {
        private readonly IVersionProvider _versionProvider;
        private readonly object _pollLock = new object();
        private PclTimer _timer;
        private Broadcast _shown;

        public BackMessenger(IVersionProvider versionProvider)
        {
            _versionProvider = versionProvider;
        }

        public IBackMessageBrowser MessageBrowser { get; set; }

        public Uri BroadcastLocation { get; set; }

        public TimeSpan UpdateInterval { get; set; } = TimeSpan.FromHours(6);

        public TimeSpan MessageDisplayInterval { get; set; } = TimeSpan.FromHours(24);

        /// <summary>
        /// Ids of the messages shown already; the app keeps and saves the list.
        /// </summary>
        public ICollection<string> DisplayedMessages { get; set; }

        public DateTime LastMessageDisplayTime { get; set; }

        /// <summary>
        /// The user's country code, sent with the request so the feed can fit it; may stay null.
        /// </summary>
        public string Country { get; set; }

        /// <summary>
        /// Reads the feed at once in the background, then on every UpdateInterval. A second call
        /// while running does nothing.
        /// </summary>
        public void Start()
        {
            if (_timer != null && _timer.IsRunning)
            {
                return;
            }
            _timer = new PclTimer(UpdateInterval, Poll).Start();
            Task.Run(() => Poll());
        }

        private void Poll()
        {
            lock (_pollLock)
            {
                List<Broadcast> feed = ReadFeed();
                if (feed == null)
                {
                    return;
                }
                if (_shown != null && !feed.Any(b => Key(b) == Key(_shown)))
                {
                    var withdrawn = _shown;
                    _shown = null;
                    MessageBrowser?.Hide(withdrawn);
                }
                if (DateTime.Now - LastMessageDisplayTime < MessageDisplayInterval)
                {
                    return;
                }
                var next = feed.FirstOrDefault(b => !string.IsNullOrEmpty(Key(b)) && (DisplayedMessages == null || !DisplayedMessages.Contains(Key(b))));
                if (next == null)
                {
                    return;
                }
                DisplayedMessages?.Add(Key(next));
                LastMessageDisplayTime = DateTime.Now;
                _shown = next;
                MessageBrowser?.Show(next);
            }
        }

        private List<Broadcast> ReadFeed()
        {
            if (BroadcastLocation == null)
            {
                return null;
            }
            try
            {
                string data = new HttpHelper().GetData(new ResourceLocation(RequestUrl()), 30000, USERAGENTS.Default);
                var serializer = new XmlSerializer(typeof(List<Broadcast>), new XmlRootAttribute("broadcasts"));
                using (var reader = new StringReader(data))
                {
                    return (List<Broadcast>)serializer.Deserialize(reader);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private string RequestUrl()
        {
            var query = new List<string>();
            string version = _versionProvider?.VersionNumber;
            if (!string.IsNullOrEmpty(version))
            {
                query.Add("version=" + Uri.EscapeDataString(version));
            }
            if (!string.IsNullOrEmpty(Country))
            {
                query.Add("country=" + Uri.EscapeDataString(Country));
            }
            string url = BroadcastLocation.AbsoluteUri;
            if (query.Count == 0)
            {
                return url;
            }
            return url + (string.IsNullOrEmpty(BroadcastLocation.Query) ? "?" : "&") + string.Join("&", query);
        }

        /// <summary>
        /// The id, or the title for a message that has none.
        /// </summary>
        private static string Key(Broadcast message)
        {
            return string.IsNullOrEmpty(message.Id) ? message.Title : message.Id;
        }
    }
}
