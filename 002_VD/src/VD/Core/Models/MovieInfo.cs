using System;
using System.Globalization;
using Newtonsoft.Json;
using VD.Core.Common;

namespace VD.Core.Models
{
    /// <summary>
    /// One entry of a search result or playlist: a video, or a group (a playlist, or a user when
    /// IsUser) with a GroupID and GroupSize, whose videos a later search lists.
    /// </summary>
    public class MovieInfo : Notifier
    {
        private string _durationFormatted;
        private bool _isPlaying;
        private bool _successfullyDownloaded;

        public string VideoName { get; set; }

        public string LinkUrl { get; set; }

        public string ThumnailUrl { get; set; }

        public string Description { get; set; }

        public TimeSpan Duration { get; set; }

        public DateTime Published { get; set; }

        /// <summary>
        /// When the video was published as the site words it, e.g. "3 days ago".
        /// </summary>
        public string FreeTextDate { get; set; }

        public string Site { get; set; }

        public string SiteAPI { get; set; }

        public string SiteIconUrl { get; set; }

        public string PageToken { get; set; }

        public string GroupID { get; set; }

        /// <summary>
        /// How many videos the group holds; null when not known.
        /// </summary>
        public GroupCount GroupSize { get; set; }

        public bool IsUser { get; set; }

        public bool IsHD { get; set; }

        public bool IsLive { get; set; }

        /// <summary>
        /// Whether the entry is a group (it has a GroupID) rather than a video.
        /// </summary>
        public bool IsGroup => !string.IsNullOrEmpty(GroupID);

        /// <summary>
        /// Whether the entry is a playlist: a group that is not a user.
        /// </summary>
        public bool IsPlaylist => IsGroup && !IsUser;

        /// <summary>
        /// The length as shown, e.g. "02:05" or "01:02:05"; made from Duration unless set.
        /// </summary>
        public string DurationFormatted
        {
            get
            {
                if (_durationFormatted != null)
                {
                    return _durationFormatted;
                }
                return Duration.Hours != 0 || Duration.Days != 0
                    ? string.Format(CultureInfo.InvariantCulture, "{0:d2}:{1:d2}:{2:d2}", (int)Duration.TotalHours, Duration.Minutes, Duration.Seconds)
                    : string.Format(CultureInfo.InvariantCulture, "{0:d2}:{1:d2}", Duration.Minutes, Duration.Seconds);
            }
            set
            {
                _durationFormatted = value;
            }
        }

        /// <summary>
        /// Whether the player is playing this video now.
        /// </summary>
        public bool IsPlaying
        {
            get { return _isPlaying; }
            set
            {
                _isPlaying = value;
                NotifyPropertyChanged(nameof(IsPlaying));
            }
        }

        /// <summary>
        /// Whether the download of this video was started successfully.
        /// </summary>
        public bool SuccessfullyDownloaded
        {
            get { return _successfullyDownloaded; }
            set
            {
                _successfullyDownloaded = value;
                NotifyPropertyChanged(nameof(SuccessfullyDownloaded));
            }
        }

        /// <summary>
        /// Tells the bound views that the named property, which may be one a view computes from
        /// this entry, has changed.
        /// </summary>
        public void NotifyPropertyChange(string propertyName)
        {
            NotifyPropertyChanged(propertyName);
        }

        /// <summary>
        /// A group's number of videos, which reads as text (e.g. "12", null when unknown) and is
        /// set from a number or a text. A cast to uint gives 0 for an unknown or non-numeric
        /// count.
        /// </summary>
        [JsonConverter(typeof(GroupCountConverter))]
        public struct GroupCount
        {
            private readonly string _text;

            private GroupCount(string text)
            {
                _text = text;
            }

            public static implicit operator GroupCount(int count)
            {
                return new GroupCount(count.ToString(CultureInfo.InvariantCulture));
            }

            public static implicit operator GroupCount(string text)
            {
                return new GroupCount(text);
            }

            public static implicit operator string(GroupCount count)
            {
                return count._text;
            }

            public static explicit operator uint(GroupCount count)
            {
                uint value;
                return uint.TryParse(count._text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
            }

            public override string ToString()
            {
                return _text ?? string.Empty;
            }
        }

        /// <summary>
        /// Reads a group count given as a JSON number or text, and writes it as text.
        /// </summary>
        private class GroupCountConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(GroupCount);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                return (GroupCount)(reader.Value == null ? null : Convert.ToString(reader.Value, CultureInfo.InvariantCulture));
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteValue((string)(GroupCount)value);
            }
        }
    }
}
