/*
 * Observable model for one playlist video, bound by key path to its view. Beside the loading-state
 * flags, it offers a duration whose display text falls back to a converted number, and a playing
 * flag that also dims or outlines the controller's view directly. It also has a MayPlay event
 * raised on demand through InvokeMayPlay and a child list of videos with exported mutators. Each
 * observable setter sends change notices for its own key and for the computed keys that read it.
 */
using System;
using AppKit;
using Foundation;
using VD.Core.Common;

namespace VD.Mac.CollectionViews.Playlists
{
    /// <summary>
    /// A key-value observable playlist entry. Its resolving and content flags are derived
    /// from MediaUrl, its error flag from MediaFailed, and every derived key is announced
    /// whenever MediaUrl changes.
    /// </summary>
    [Register("PlaylistVideoModel")]
    public class PlaylistVideoModel : NSObject
    {
        string videoTitle;
        NSImage thumbnail;
        int duration;
        string durationFormatted;
        bool isPlaying;
        string mediaUrl;
        bool mediaFailed;
        NSMutableArray videos = new NSMutableArray();

        /// <summary>
        /// VideoPageUrl, Ordinal and Controller are not exported and send no change notices.
        /// </summary>
        public string VideoPageUrl { get; set; }

        public int Ordinal { get; set; } = 0;

        public event EventHandler MayPlay;

        /// <summary>
        /// When this is set, IsPlaying writes to this controller's view.
        /// </summary>
        public PlaylistVideoController Controller { get; set; }

        public void InvokeMayPlay()
        {
            // Raises the event with empty EventArgs; nothing is raised when no handler is
            // attached.
            MayPlay?.Invoke(this, new EventArgs());
        }
        [Export("MediaUrl")]
        public string MediaUrl
        {
            get { return mediaUrl; }
            set
            {
                WillChangeValue("MediaUrl");
                WillChangeValue("MediaResolved");
                WillChangeValue("MediaResolving");
				WillChangeValue("HideProgress");
                WillChangeValue("HideError");
                WillChangeValue("HideContent");
                mediaUrl = value;
                DidChangeValue("MediaUrl");
                DidChangeValue("MediaResolved");
                DidChangeValue("MediaResolving");
                DidChangeValue("HideProgress");
                DidChangeValue("HideError");
                DidChangeValue("HideContent");
            }
        }

        /// <summary>
        /// Progress shows only while MediaUrl is empty and the lookup has not failed.
        /// </summary>
        [Export("HideProgress")]
        public bool HideProgress {
            get { return !this.MediaResolving || this.MediaFailed; }
        }

        /// <summary>
        /// The error shows only when MediaFailed is true.
        /// </summary>
        [Export("HideError")]
        public bool HideError {
            get { return !this.MediaFailed; }
        }
        /// <summary>
        /// Content shows as soon as MediaUrl is non-empty, even while MediaFailed is true, so an
        /// entry with both a URL and the failure flag shows content and error together.
        /// </summary>
        [Export("HideContent")]
        public bool HideContent {
            get { return !this.MediaResolved; }
        }

        [Export("MediaResolved")]
        public bool MediaResolved {
            // MediaResolved and MediaResolving are exact opposites; null and "" both count as
            // unresolved.
            get { return !String.IsNullOrEmpty (this.MediaUrl); }
        }

        [Export("MediaResolving")]
        public bool MediaResolving {
            get { return String.IsNullOrEmpty (this.MediaUrl); }
        }


        /// <summary>
        /// Notifies the Hide keys too, since HideProgress and HideError read it.
        /// </summary>
        [Export("MediaFailed")]
        public bool MediaFailed
        {
            get { return mediaFailed; }
            set
            {
                WillChangeValue("MediaFailed");
                WillChangeValue("HideProgress");
                WillChangeValue("HideError");
                WillChangeValue("HideContent");
                mediaFailed = value;
                DidChangeValue("MediaFailed");
                DidChangeValue("HideProgress");
                DidChangeValue("HideError");
                DidChangeValue("HideContent");
            }
        }




        [Export("VideoTitle")]
        public string VideoTitle
        {
            get { return videoTitle; }
            set
            {
                WillChangeValue("VideoTitle");
                videoTitle = value;
                DidChangeValue("VideoTitle");
            }
        }

        [Export("Thumbnail")]
        public NSImage Thumbnail
        {
            get { return thumbnail; }
            set
            {
                WillChangeValue("Thumbnail");
                thumbnail = value;
                DidChangeValue("Thumbnail");
            }
        }

        [Export("Duration")]
        public int Duration
        {
            get { return duration; }
            set
            {
                WillChangeValue("Duration");
                WillChangeValue("DurationFormatted");
                duration = value;
                DidChangeValue("Duration");
                DidChangeValue("DurationFormatted");
            }
        }

        [Export("DurationFormatted")]
        public string DurationFormatted
        {
            // Example: with Duration 125 and no explicit text, the getter returns
            // Converters.ConvertDuration(125). Once a non-empty string is set, it wins, and later
            // Duration changes no longer alter the text until the string is set back to null or
            // empty.
            get { return string.IsNullOrEmpty(durationFormatted) ? Converters.ConvertDuration(duration) : durationFormatted; }
            set
            {
                WillChangeValue("DurationFormatted");
                durationFormatted = value;
                DidChangeValue("DurationFormatted");
            }
        }

        [Export("IsPlaying")]
        public bool IsPlaying
        {
            get { return isPlaying; }
            set
            {
                WillChangeValue("IsPlaying");
                WillChangeValue("HidePlaying");
                isPlaying = value;
                DidChangeValue("IsPlaying");
                DidChangeValue("HidePlaying");
                // The view changes only when a Controller is attached: full opacity and a 1-point
                // layer border while playing, 60% opacity and no border otherwise.
                if (Controller != null)
                {
                    Controller.View.AlphaValue = this.isPlaying ? 1 : 0.6f;
                    Controller.View.Layer.BorderWidth = this.isPlaying ? 1 : 0;
                }
            }
        }

        [Export("HidePlaying")]
        public bool HidePlaying
        {
            get { return !isPlaying; }
        }

        /// <summary>
        /// Child list exposed for binding; each mutator below brackets its change with notices for
        /// this key.
        /// </summary>
        [Export("playlistVideoModelArray")]
        public NSArray PlaylistVideos => videos;

        [Export("NumberOfVideos")]
        public nint NumberOfVideos
        {
            get
            {
                return (nint)videos.Count;
            }
        }


        [Export("addObject:")]
        public void AddVideo(PlaylistVideoModel video)
        {
            WillChangeValue("playlistVideoModelArray");
            videos.Add(video);
            DidChangeValue("playlistVideoModelArray");
        }

        [Export("insertObject:inPlaylistVideoModelArrayAtIndex:")]
        public void InsertDownload(PlaylistVideoModel video, nint index)
        {
            WillChangeValue("playlistVideoModelArray");
            videos.Insert(video, index);
            DidChangeValue("playlistVideoModelArray");
        }

        [Export("removeObjectFromPlaylistVideoModelArrayAtIndex:")]
        public void RemoveDownload(nint index)
        {
            WillChangeValue("playlistVideoModelArray");
            videos.RemoveObject(index);
            DidChangeValue("playlistVideoModelArray");
        }

        [Export("setPlaylistVideoModelArray:")]
        public void SetPlaylistVideos(NSMutableArray array)
        {
            WillChangeValue("playlistVideoModelArray");
            // The given array becomes the backing store itself, so later changes made to it
            // directly send no notice.
            videos = array;
            DidChangeValue("playlistVideoModelArray");
        }
    }
}
