using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Runtime.InteropServices;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using VD.Core.Common;
using VD.Core.Conversion;
using VD.Core.ErrorManagement;
using VD.Core.Feeds;
using VD.Core.Helpers;
using VD.Core.Interfaces;
using VD.Core.Models;
using VD.Core.Settings;
using VD.Core.Video;
using VD.Core.Video.Cache;
using VD.Core.Video.Resolvers;

using VD.Core.Enums;
using SRTHelper = VD.Core.Helpers.StringHelper;
using System.Diagnostics;
using VD.Core.Localization;
using System.Xml.Serialization;

namespace VD.Core.Tasks
{
	public partial class DownloadTask : Task
	{
		/// <summary>
		/// The single HTTP helper behind every probe, client and stream request this class makes,
		/// for video and audio alike.
		/// </summary>
		private HttpHelper _defaultDownloadProvider = new HttpHelper();
		private bool _isConversionNeeded = true;
        /// <summary>
        /// Largest read buffer a segment uses, in bytes (32768, that is 32 KiB); SegmentProcAsync
        /// shrinks it to the speed limit when a lower limit is set.
        /// </summary>
        private const long BufferSize = 32768;

        /// <summary>
        /// Keeps UpdateMirrors from logging the "download added" entry more than once, because
        /// UpdateMirrors runs again on every reset and info renewal.
        /// </summary>
        private bool taskAddedNotified = false;
        /// <summary>
        /// Playlist links: a master task holds its children and each child points back through
        /// MasterTask. Completion messages look at the siblings' statuses, and progress events are
        /// raised on the master as well.
        /// </summary>
        public List<DownloadTask> Children { get; set; }
        public DownloadTask MasterTask { get; set; }
        public string PlaylistTitle { get; set; }
        public string PlaylistUrl { get; set; }
        /// <summary>
        /// True only for a task rebuilt from a saved DownloadTaskState; RestartDownload then keeps
        /// a restored merge flag even when no audio info is known.
        /// </summary>
        private bool isFromTaskState;

        /// <summary>
        /// Segments of the current run, audio ones first: every segment on a fresh start, only the
        /// unfinished ones when a resumed run reuses open streams. UpdateProcessState sums them and
        /// SegmentProcAsync scans them to find out whether it was the last worker running.
        /// RunSegmentsAsync replaces the list on each run.
        /// </summary>
        private IList<Segment> allSegments = new List<Segment>();
        // Counts the pauses, so that a segment worker can tell that its run was paused even after a resume.
        private volatile int _pauses;
        /// <summary>
        /// Saved file name of an episode part, without extension;
        /// SetVideoResourceInfoForEpisodePart picks the part whose URL file name equals it.
        /// </summary>
        private readonly string _originalFileName = null;
        /// <summary>
        /// Segments of the separate audio stream, all written into _tempAudioFilePath; the list
        /// stays empty when the chosen mirror has no related resource.
        /// </summary>
        private readonly List<Segment> _audioSegments;
        /// <summary>
        /// One task per started segment worker. Every access locks the list itself, because workers
        /// are added on the download task and removed from CompleteTask and AllWorkersStopped.
        /// </summary>
        private readonly List<System.Threading.Tasks.Task> _threads;
        private string _cachedThumbnailUrl;
        /// <summary>
        /// Cache entry found for this page and preferred quality by PrepareDownload. It is locked
        /// while the task uses it and released by ReleaseCacheItem.
        /// </summary>
        private VideoCacheItem _cacheItem;
        private IVideoConverter _converter;
        private VideoDownloadHandler _defaultDownloadHandler;
        private bool _durationVisible;
        /// <summary>
        /// The background task running the preparation or download procedure picked by
        /// StartToPrepare or StartPrepared; completion code sets it to null.
        /// </summary>
        private System.Threading.Tasks.Task _mainThread;
        /// <summary>
        /// Bytes already on disk from an earlier run. PrepareDownload treats a positive value with
        /// an existing temp file as a resume, and GetInfo zeroes it when the server's size no
        /// longer matches.
        /// </summary>
        private long _preDownloadedBytes;
        private RemoteFileInfo _remoteFileInfo;
        private RemoteFileInfo _remoteAudioFileInfo;
        private string _sourceFileExtension;
        /// <summary>
        /// File that video segments write into and that conversion or copying reads from; OnEnding
        /// clears it once the target is written.
        /// </summary>
        private string _tempFilePath;
        private string _tempAudioFilePath;
        private string _thumbnailUrl;
        /// <summary>
        /// Sum of every segment's TotalToTransfer, recomputed by UpdateProcessState;
        /// AddDownloadToCache flags the cache entry as partial while it differs from
        /// TotalTransfered.
        /// </summary>
        private long _totalTransfer;
        /// <summary>
        /// Fallback size: UpdateProcessState reports it as OriginalFileSize when the segment total
        /// is zero, and OnEnding caches the temp file when it exceeds 2048 bytes.
        /// </summary>
        private long totalFragmentsSize;
        /// <summary>
        /// Created by the first segment that starts reading; it calls UpdateProcessState every 100
        /// ms. Pause, Cancel, OnAllSegmentsFinished and the last segment to stop all halt it.
        /// </summary>
        private PclTimer statusCheckTimer;
        private string _videoLength;
        private InitialResourceInfo _videoResourceInfo;
        /// <summary>
        /// Set when the chosen mirror has a related audio resource, so the video and audio temp
        /// files are merged before conversion or copying.
        /// </summary>
        private bool _isMergeTaskNeeded = false;
        /// <summary>
        /// Subtitle flags and text captured from the download location during preparation; OnEnding
        /// writes the text to the temp paths and copies each file next to the target.
        /// </summary>
        private bool _isSRTTaskNeeded = false;
        private bool _isAutoSRTTaskNeeded = false;
        private string _SRTData = string.Empty;
        private string _AutoSRTData = string.Empty;
        private string _tempSRTPath = null;
        private string _tempAutoSRTPath = null;

        /// <summary>
        /// Raised on each progress refresh and state change; the same notifications are forwarded
        /// to the master task of a playlist.
        /// </summary>
        public event EventHandler Downloaded;
        /// <summary>
        /// Raised when the caption, the target file or the resource info changes.
        /// </summary>
        public event EventHandler InfoRenewed;

        /// <summary>
        /// Creates a task from a page URL only. The download handler is looked up from the URL and
        /// its class name becomes Type; the resource info and mirrors are resolved later, when
        /// PrepareDownload renews them.
        /// </summary>
        public DownloadTask(string pageUrl, string localFile, int segmentsCount, VideoConversionProfile conversionProfile, bool isAutomaticTask)
			: this()
		{
            IsAutomaticTask = isAutomaticTask;

            this.SpecifiedTargetFile = localFile;
            this.SegmentsCount = segmentsCount;
            this.VideoPageUrl = pageUrl;
            this.OutputProfile = conversionProfile;
            
            this.SetDownloadHandler(pageUrl);
            if (this._defaultDownloadHandler != null)
                this.Type = _defaultDownloadHandler.GetType().Name;
            
            this.Status = VD.Core.Enums.TaskStatus.NeedToPrepare;
		}

		/// <summary>
		/// Creates a task from resource info captured elsewhere. The info is marked as sniffed,
		/// which stops VideoResourceInfoRenew from resolving the page again, and no download
		/// handler is looked up.
		/// </summary>
		public DownloadTask(InitialResourceInfo resourceInfo, string localFile, int segmentsCount, VideoConversionProfile conversionProfile, bool isAutomaticTask, string duration, string caption)
			: this()
		{
            this.VideoLength = duration;
            // Caption is set before the target file because the SpecifiedTargetFile setter only
            // derives a caption from the file name when none exists yet.
            this.Caption = caption;
			this.SpecifiedTargetFile = localFile;
			this.SegmentsCount = segmentsCount;
			this.VideoPageUrl = resourceInfo.OriginalURL.URL;
			this.OutputProfile = conversionProfile;
			this.VideoResourceInfo = resourceInfo;
			this.VideoResourceInfo.WasThisInfoSniffed = true;

			this.Type = "Flash";
			this.Status = VD.Core.Enums.TaskStatus.NeedToPrepare;
		}

        /// <summary>
        /// Rebuilds a task saved by GetState. Tasks that had ended keep their final status, with
        /// full progress for a successful end; any other saved status restarts at NeedToPrepare,
        /// and the restored temp paths, segments and byte count can let PrepareDownload continue
        /// the download as a resume.
        /// </summary>
        public DownloadTask(DownloadTaskState taskState)
            : this()
        {
            this.isFromTaskState = true;
            // The thumbnail fields are restored before VideoResourceInfo, whose setter only fills
            // ThumbnailUrl while the field is empty, so the saved thumbnail is kept.
            this._cachedThumbnailUrl = taskState.CachedThumbnailUrl;
            this._thumbnailUrl = taskState.ThumbnailUrl;
            this.VideoResourceInfo = taskState.VideoResourceInfo;
            this.SpecifiedTargetFile = taskState.SpecifiedTargetFile;
            this.SegmentsCount = taskState.SegmentsCount;
            this.VideoPageUrl = taskState.VideoPageURL;
            this.OutputProfile = taskState.OutputProfile;
            this._preDownloadedBytes = taskState.DownloadedBytes;
            this.IgnoreSchedule = taskState.IgnoreSchedule;
            this.SetDownloadHandler(taskState.VideoPageURL);
            this.ExpectedFileSize = taskState.ExpectedFileSize;
            this._originalFileName = taskState.OriginalFileName;
            this.DurationFormatted = taskState.Duration;
            this._isMergeTaskNeeded = taskState.IsMergeTaskNeeded;
            this.Segments = taskState.VideoSegments;
            this._audioSegments = taskState.AudioSegments;
            // The RemoteFileInfo setter overwrites ExpectedFileSize with the remote size, or with
            // 0 when none was saved; the Ended branch below sets the saved value again.
            this.RemoteFileInfo = taskState.RemoteFileInfo;
            this.RemoteAudioFileInfo = taskState.RemoteAudioFileInfo;
            this._tempFilePath = taskState.TempFile;
            this._tempAudioFilePath = taskState.TempAudioFilePath;

            if (taskState.Status == VD.Core.Enums.TaskStatus.Ended || taskState.Status == VD.Core.Enums.TaskStatus.EndedWithError)
            {
                Status = taskState.Status;
                if (taskState.Status == VD.Core.Enums.TaskStatus.Ended)
                {
                    this.ExpectedFileSize = taskState.ExpectedFileSize;
                    this.TotalTransfered = taskState.ExpectedFileSize;
                    this.OriginalFileSize = taskState.ExpectedFileSize;
                    this.PercentOfCompletion = 100;
                }
            }
            else
                Status = VD.Core.Enums.TaskStatus.NeedToPrepare;
            
            // A handler must exist for the saved page URL, since its class name becomes Type.
            this.Type = this._defaultDownloadHandler.GetType().Name;
        }

		/// <summary>
		/// Creates a task from resolved resource info. Sniffed info is kept as given and labelled
		/// as captured; otherwise only its page URL is kept and the info is resolved afresh through
		/// the URL's handler during preparation.
		/// </summary>
		public DownloadTask(InitialResourceInfo videoResourceInfo, string localFile, int segmentsCount, VideoConversionProfile conversionProfile, bool isAutomaticTask)
			: this()
		{
            IsAutomaticTask = isAutomaticTask;

            this.SpecifiedTargetFile = localFile;
            if (videoResourceInfo.WasThisInfoSniffed)
                this.VideoResourceInfo = videoResourceInfo;

            this.SegmentsCount = segmentsCount;
            this.VideoPageUrl = videoResourceInfo.OriginalURL.URL;
            this.OutputProfile = conversionProfile;

            if (!videoResourceInfo.WasThisInfoSniffed)
                this.SetDownloadHandler(VideoPageUrl);

            if (!videoResourceInfo.WasThisInfoSniffed)
                this.Type = _defaultDownloadHandler.GetType().Name;
            else
                this.Type = "RTMP Captured";
            this.Status = VD.Core.Enums.TaskStatus.NeedToPrepare;
		}

		/// <summary>
		/// Adds the original file name of an episode part to the constructor above; that
		/// constructor already set the same status.
		/// </summary>
		public DownloadTask(InitialResourceInfo videoResourceInfo, string localFile, int segmentsCount, VideoConversionProfile conversionProfile, string originalFileName, bool isAutomaticTask)
			: this (videoResourceInfo, localFile, segmentsCount, conversionProfile, isAutomaticTask)
		{
			this._originalFileName = originalFileName;
            this.Status = VD.Core.Enums.TaskStatus.NeedToPrepare;
		}

		/// <summary>
		/// Shared setup for every constructor: empty segment and worker lists, and a subscription
		/// to the platform's video converter when one is provided.
		/// </summary>
		protected DownloadTask()
		{
            Segments = new List<Segment>();
            _threads = new List<System.Threading.Tasks.Task>();
			this._converter = NativeImplementation.VideoConverterProvider.GetVideoConverter();
			if (this._converter != null)
				this._converter.ProgressChanged += Converter_ProgressChanged;
			this._audioSegments = new List<Segment>();
			this.Status = VD.Core.Enums.TaskStatus.NeedToPrepare;
		}

        /// <summary>
        /// Every assignment raises InfoRenewed, even when the caption is unchanged.
        /// </summary>
        public override string Caption
        {
            get
            {
                return base.Caption;
            }
            set
            {
                base.Caption = value;
                if (InfoRenewed != null)
                    InfoRenewed(this, new EventArgs());
            }
        }

		/// <summary>
		/// Assigning a converter subscribes Converter_ProgressChanged to it, so the value must not
		/// be null.
		/// </summary>
		public IVideoConverter VideoConverter 
        { 
            get 
            { 
                return this._converter; 
            } 
            set 
            { 
                this._converter = value;
                this._converter.ProgressChanged += Converter_ProgressChanged;
            } 
        }
        
        public bool AutoPaused { get; set; }

		/// <summary>
		/// A canceled or failed task can be started again.
		/// </summary>
		public bool CanBeReDownloaded 
        { 
            get 
            { 
                return Status == VD.Core.Enums.TaskStatus.Canceled || Status == VD.Core.Enums.TaskStatus.EndedWithError; 
            } 
        }

        /// <summary>
        /// Finished tasks, whether ended, failed or canceled, cannot be canceled again.
        /// </summary>
        public bool CanBeCanceled 
        { 
            get 
            { 
                return Status != VD.Core.Enums.TaskStatus.Canceled && 
                    Status != VD.Core.Enums.TaskStatus.Ended && Status != VD.Core.Enums.TaskStatus.EndedWithError; 
            } 
        }

		/// <summary>
		/// For a live stream, &amp;&amp; binds tighter than ||, so the site check only applies to a
		/// recording still in progress: an ended or canceled live task is playable on any site, a
		/// running one only on the three listed sites.
		/// </summary>
		public bool CanBePlayed
		{
			get
			{
				if (!IsLive)
					return Status == VD.Core.Enums.TaskStatus.Ended;
				return Status == VD.Core.Enums.TaskStatus.Ended || Status == VD.Core.Enums.TaskStatus.Canceled || IsLiveRecording && 
                    (this.VideoPageUrl.Contains("youtube.com/") || this.VideoPageUrl.Contains("showroom-live.com/") || this.VideoPageUrl.Contains("twitch.tv/"));
			}
		}

        /// <summary>
        /// Pausing needs either no remote info yet or a non-live file served with range support,
        /// because a paused download resumes with a Range request. Example: a live stream whose
        /// info is known cannot be paused, and neither can a file without AcceptRanges.
        /// </summary>
        public override bool CanBePaused
        {
            get
            {
                return ((!IsLive && RemoteFileInfo != null 
                    && RemoteFileInfo.AcceptRanges) || RemoteFileInfo == null) && (
                    Status == VD.Core.Enums.TaskStatus.Downloading || Status == VD.Core.Enums.TaskStatus.Preparing || Status == VD.Core.Enums.TaskStatus.NeedToPrepare);
            }
        }

        /// <summary>
        /// Resuming follows the pause rule: range support, or info not yet known, and the task must
        /// be Paused.
        /// </summary>
        public override bool CanBeResumed
        {
            get
            {
                return ((RemoteFileInfo != null && RemoteFileInfo.AcceptRanges)  
                    || (this.VideoResourceInfo == null || this.RemoteFileInfo == null)) && Status == VD.Core.Enums.TaskStatus.Paused;
            }
        }

        public override bool CanDownload
        {
            get { return true; }
        }

		public bool DurationVisible
		{
			get
			{
				return this._durationVisible;
			}
			set
			{
				this._durationVisible = value;
				this.NotifyPropertyChanged("DurationVisible");
			}
		}

		/// <summary>
		/// A cached copy only counts when the profile has no InitTimeline; with a start offset the
		/// entry does not count as from cache.
		/// </summary>
		[XmlIgnore]
		public bool IsFromCache
		{
			get
			{
				if (ConversionProfile == null)
					return _cacheItem != null;
				return _cacheItem != null && string.IsNullOrEmpty(ConversionProfile.InitTimeline);
			}
		}

		/// <summary>
		/// Order of checks: an error message wins, then live status, then size and rate. The live
		/// branch also copies TotalTransfered into OriginalFileSize on each read. Example: a
		/// TotalRate of 51200 bytes per second shows as " (50.00 kb/s)" after the formatted size.
		/// </summary>
		public override string Progress
		{
			get
			{
				if (LastError != null)
					return LastError.Message;

                if (null != ResourceLocation && ResourceLocation.IsLive)
                {
                    if (TotalTransfered > 0)
                    {
                        OriginalFileSize = TotalTransfered;
                        return Resources.VideoItemStatusRecordingLive;
                    }
                    else
                        return Resources.VideoItemStatusConnectingLive;
                }
                else
                    return Utils.FormatFileSize(TotalTransfered) + " (" + (TotalRate / 1024.0d).ToString("N2") + " kb/s)";
			}
		}
        
        public long TotalTransfered { get; private set; }

        public long TotalRate { get; private set; }

		public int SegmentsCount { get; set; }

        public ResourceLocation MirrorInUse { get; private set; }

		/// <summary>
		/// The caption defaults to the file name without extension. InfoRenewed is raised before
		/// the base value is stored, so handlers still read the old path.
		/// </summary>
		public override string SpecifiedTargetFile
		{
			get
			{
				return base.SpecifiedTargetFile;
			}
			set
			{
				if (string.IsNullOrEmpty(Caption))
					Caption = Path.GetFileNameWithoutExtension(value);

                if (InfoRenewed != null)
                    InfoRenewed(this, new EventArgs());

                base.SpecifiedTargetFile = value;
			}
		}

        /// <summary>
        /// Set after the end-of-download handling ran, including runs where cancellation skipped
        /// OnEnding.
        /// </summary>
        public bool OnEndingWasRun { get; private set; }
		
        [XmlIgnore]
		public bool IsLive
		{
			get
			{   
				return ResourceLocation != null && ResourceLocation.IsLive;
			}
		}

		/// <summary>
		/// A live task counts as recording in every pre-end state, including NeedToPrepare and
		/// Prepared.
		/// </summary>
		[XmlIgnore]
		public bool IsLiveRecording
		{
			get
			{
                return IsLive && (Status == VD.Core.Enums.TaskStatus.Downloading || Status == VD.Core.Enums.TaskStatus.NeedToPrepare || Status == VD.Core.Enums.TaskStatus.Preparing || Status == VD.Core.Enums.TaskStatus.Prepared);
			}
		}

        [XmlIgnore]
        public bool RotationNeeded { get; private set; }

        [XmlIgnore]
        public bool ThumbnailSizeObtained { get; private set; }

        [XmlIgnore]
		public string ThumbnailFilePath
		{
			get
			{
				if (ThumbnailUrl != null) 
                    return ThumbnailUrl.Remove(0, "file:///".Length);
				return null;
			}
		}

        public string ThumbnailUrl
        {
            get
            {
                return this._thumbnailUrl;
            }
            set
            {
                this._thumbnailUrl = value;
                this.NotifyPropertyChanged("ThumbnailUrl");
                this.NotifyPropertyChanged("Thumbnail");
                this.NotifyPropertyChanged("ThumbnailFilePath");
            }
        }

		/// <summary>
		/// Drops a zero hour only from an eight-character value: "00:04:31" becomes "04:31", while
		/// "01:04:31" and "4:31" stay. The value must not be null.
		/// </summary>
		public string VideoLength
		{
			get
			{
				return this._videoLength;
			}
			set
			{
				this._videoLength = value;
				if (_videoLength.StartsWith("00:", StringComparison.CurrentCulture) && VideoLength.Length == 8)
				{
					_videoLength = _videoLength.Substring(3, _videoLength.Length - 3);
				}
				this.NotifyPropertyChanged("VideoLength");
			}
		}

		public string VideoPageUrl { get; set; }
        
        public bool ManuallySetMirror { get; set; }

		/// <summary>
		/// The first mirror provides thumbnail and duration, with the mapped URL as fallback for
		/// the thumbnail; a thumbnail already set is never replaced. Setting the same instance
		/// again does nothing, and the value must not be null.
		/// </summary>
		public InitialResourceInfo VideoResourceInfo
		{
			get
			{
				return this._videoResourceInfo;
			}
			set
			{
				if (this._videoResourceInfo == value)
                    return;

				this._videoResourceInfo = value;
				if (value.Mirrors != null && value.Mirrors.Count > 0)
				{
					if (string.IsNullOrEmpty(this._thumbnailUrl))
						this.ThumbnailUrl = value.Mirrors[0].ThumbnailUrl;
					if (string.IsNullOrEmpty(this.ThumbnailUrl))
						this.ThumbnailUrl = value.MappedUrl.ThumbnailUrl;
					this.DurationVisible = value.Mirrors[0].Duration != 0;
					this.DurationFormatted = this.GetDuration(value.Mirrors[0].Duration);
				}
				else if (value.MappedUrl != null)
				{
					if (string.IsNullOrEmpty(this._thumbnailUrl))
						this.ThumbnailUrl = value.MappedUrl.ThumbnailUrl;
					this.DurationVisible = value.MappedUrl.Duration != 0;
					this.DurationFormatted = this.GetDuration(value.MappedUrl.Duration);
				}

                if (InfoRenewed != null)
                    InfoRenewed(this, new EventArgs());
			}
		}
		

		private bool AlwaysUseProxy { get; set; }
		[XmlIgnore]
		private long ExpectedAudioFileSize { get; set; }
		[XmlIgnore]
		private long ExpectedFileSize { get; set; }

        /// <summary>
        /// Decided by PrepareDownload; Start uses it to choose between a fresh start and
        /// RestartDownload.
        /// </summary>
        private bool IsResumed { get; set; }
        
		/// <summary>
		/// Cancels the task and reports it once. doNotification is computed before InternalCancel
		/// changes the status, so a second Cancel does not log again; the Downloaded events are
		/// still raised each time.
		/// </summary>
		public override void Cancel()
		{
            if (null != statusCheckTimer)
            {
                if (statusCheckTimer.IsRunning)
                    statusCheckTimer.Stop();
            }

			var doNotification = Status != VD.Core.Enums.TaskStatus.Canceled && Status != VD.Core.Enums.TaskStatus.Canceling;
			this.InternalCancel();
            
			// A task still in Canceling after InternalCancel is moved to Canceled here.
			if (Status == VD.Core.Enums.TaskStatus.Canceling)
				Status = VD.Core.Enums.TaskStatus.Canceled;

			// Clamps progress into 0..100 before it is shown.
			if (PercentOfCompletion < 0)
				PercentOfCompletion = 0;
			else if (PercentOfCompletion > 100)
				PercentOfCompletion = 100;
			if (doNotification)
			{
				if (!this.IsLive)
				{
					LogManager.Instance.Add(new LogItem
						{
							Type = LogItemType.Notification,
							Description = string.Format(LocExtension.GetString("TaskCanceledNotification"), SpecifiedTargetFile),
							Occured = DateTime.Now
						});
				}
				else
				{
					// A negative byte count is reset so the saved live recording does not show a
					// negative size.
					if (TotalTransfered < 0)
					{
						TotalTransfered = 0;
						OriginalFileSize = 0;
					}
					LogManager.Instance.Add(new LogItem
						{
							Type = LogItemType.Notification,
                            Description = "Live stream, recorded so far, has been saved to " + this.SpecifiedTargetFile,
							Occured = DateTime.Now
						});
				}
			}

			if (Downloaded != null)
                Downloaded(this, new EventArgs());
            if (MasterTask != null)
            {
                if (MasterTask.Downloaded != null)
                    MasterTask.Downloaded(MasterTask, new EventArgs());
            }
		}

        /// <summary>
        /// Stops the task in two steps: completingTaskStatus is published first so that running
        /// segment loops, which check for Canceling, break out, then completeTaskStatus is set.
        /// Downloading tasks pass through AllWorkersStopped before the final status.
        /// </summary>
        public void CompleteTask(VD.Core.Enums.TaskStatus completingTaskStatus, VD.Core.Enums.TaskStatus completeTaskStatus)
        {
            if (InternalStatus == VD.Core.Enums.TaskStatus.NeedToPrepare || InternalStatus == VD.Core.Enums.TaskStatus.Preparing || InternalStatus == VD.Core.Enums.TaskStatus.WaitingForReconnect)
            {
                this.Status = completingTaskStatus;
                this.CloseSegments();
                this._mainThread = null;
                this.Status = completeTaskStatus;
            }
            else if (InternalStatus == VD.Core.Enums.TaskStatus.Downloading)
            {
                this.Status = completingTaskStatus;
                // With a positive timeout AllWorkersStopped removes each listed task from
                // _threads, so a later pass sees an empty list and returns true.
                while (!this.AllWorkersStopped(20, true))
                    System.Threading.Thread.Sleep(1);

                lock (_threads)
                {
                    _threads.Clear();
                }

                try
                {
                    this._mainThread = null;
                }
                catch { }
                finally
                {
                    this.Status = completeTaskStatus;
                }
            }
            else
            {
                try
                {
                    this._mainThread = null;
                }
                catch { }
                this.Status = completeTaskStatus;
            }

            // Without range support the server cannot restart mid-file, so the first segment is
            // rewound to byte 0 for the next run; the audio stream gets the same treatment.
            if (this.RemoteFileInfo != null && !this.RemoteFileInfo.AcceptRanges && this.Segments != null && this.Segments.Count > 0)
            {
                this.Segments[0].StartPosition = 0;
            }

            if (this.RemoteAudioFileInfo != null && !this.RemoteAudioFileInfo.AcceptRanges && this._audioSegments != null && this._audioSegments.Count > 0)
            {
                this._audioSegments[0].StartPosition = 0;
            }

            this.Status = completeTaskStatus;
            // Releases the cache entry lock taken by PrepareDownload.
            ReleaseCacheItem();
        }

        /// <summary>
        /// Downloading or paused tasks go through Pause so their temp files stay for a resume;
        /// not-started and finished tasks are left as they are; anything else is canceled.
        /// </summary>
        public override void Dispose()
        {
            switch (InternalStatus)
            {
                case VD.Core.Enums.TaskStatus.Downloading:
                case VD.Core.Enums.TaskStatus.Paused:
                    this.Pause();
                    break;
                case VD.Core.Enums.TaskStatus.Canceled:
                case VD.Core.Enums.TaskStatus.NeedToPrepare:
                case VD.Core.Enums.TaskStatus.Ended:
                case VD.Core.Enums.TaskStatus.EndedWithError:
                    break;
                default:
                    this.Cancel();
                    break;
            }

            ReleaseCacheItem();
        }

        /// <summary>
        /// Captures everything the DownloadTaskState constructor restores. TotalTransfered is saved
        /// as DownloadedBytes and comes back as _preDownloadedBytes. The segment lists are assigned
        /// by reference, so the state shares the task's live lists.
        /// </summary>
        public DownloadTaskState GetState()
        {
            DownloadTaskState taskState = new DownloadTaskState
            {
                OutputProfile = this.OutputProfile,
                SegmentsCount = this.SegmentsCount,
                SpecifiedTargetFile = this.SpecifiedTargetFile,
                Status = this.Status,
                StatusInfo = string.Empty,
                Type = this.Type,
                VideoPageURL = this.VideoPageUrl,
                VideoResourceInfo = this.VideoResourceInfo,
                TempFile = this._tempFilePath,
                DownloadedBytes = this.TotalTransfered,
                IgnoreSchedule = this.IgnoreSchedule,
                ExpectedFileSize = this.ExpectedFileSize,
                OriginalFileName = this._originalFileName,
                CachedThumbnailUrl = this._cachedThumbnailUrl,
                ThumbnailUrl = this._thumbnailUrl,
                Duration = this.DurationFormatted,
                VideoSegments = this.Segments,
                AudioSegments = this._audioSegments,
                TempAudioFilePath = this._tempAudioFilePath,
                IsMergeTaskNeeded = this._isMergeTaskNeeded,
                RemoteFileInfo = this.RemoteFileInfo,
                RemoteAudioFileInfo = this.RemoteAudioFileInfo
            };
            return taskState;
        }

		/// <summary>
		/// Runs preparation on the calling thread; the transfer itself goes on the background task
		/// that Start launches. A canceling or canceled task is left alone.
		/// </summary>
		public override void Invoke()
		{
			if (this.Status == VD.Core.Enums.TaskStatus.Canceling || Status == VD.Core.Enums.TaskStatus.Canceled)
				return;
			Status = VD.Core.Enums.TaskStatus.Preparing;

			this.LastInvokeTime = DateTime.Now;
			this.PrepareDownload();
            
			this.Start();
		}

        /// <summary>
        /// _pauses is increased before the status changes so that a worker whose read returns later
        /// sees that its run is over. The partial temp files are registered with the cache and the
        /// byte count is kept for the resume.
        /// </summary>
        public override void Pause()
        {
            if (this.CanBePaused)
            {
                if (null != statusCheckTimer)
                {
                    if (statusCheckTimer.IsRunning)
                        statusCheckTimer.Stop();
                }

                this._pauses++;
                this.Status = VD.Core.Enums.TaskStatus.Paused;
                this.AddDownloadToCache(this._tempFilePath);
                this.AddDownloadToCache(this._tempAudioFilePath);
                this._preDownloadedBytes = this.TotalTransfered;
                if (this.IsLive)
                {
                    if (this._converter != null)
                        this._converter.AbortConversion("", false);
                }
            }
        }

		/// <summary>
		/// Returns the task to a fresh start: counters, temp paths, cache entry and extension are
		/// cleared and segments disposed, then resource info and mirrors are renewed, which may
		/// resolve the page again.
		/// </summary>
		public void ResetState()
		{
			this._totalTransfer = 0;
			this.TotalTransfered = 0;
			this._preDownloadedBytes = 0;
			this.TotalRate = 0;
			this._tempFilePath = null;
			this._tempAudioFilePath = null;
			this._cacheItem = null;
			this._sourceFileExtension = null;
            if (MirrorSelector != null)
                this.MirrorSelector.Reset();
            
            this.CloseSegments();

            this._threads.Clear();

            this.VideoResourceInfoRenew();
            this.UpdateMirrors();
		}

		/// <summary>
		/// Unless a mirror was chosen by hand, the target name takes the profile's format as its
		/// extension. Path.ChangeExtension adds a dot when the format has none, while the other
		/// branch appends FileFormat as given; "a.flv" with ".mp4" gives "a.mp4" on both paths.
		/// </summary>
		public void ResetState(VideoConversionProfile videoConversionProfile)
		{
			if (!this.ManuallySetMirror)
			{
				if (SupportedFormats.CanConvert(this.SpecifiedTargetFile, videoConversionProfile))
				{
					this.SpecifiedTargetFile = string.IsNullOrEmpty(videoConversionProfile.FileLocation) ? 
                        Path.ChangeExtension(this.SpecifiedTargetFile, videoConversionProfile.FileFormat) : Path.Combine(Path.GetDirectoryName(this.SpecifiedTargetFile), Path.GetFileNameWithoutExtension(this.SpecifiedTargetFile) + videoConversionProfile.FileFormat);
				}
			}
			this.OutputProfile = videoConversionProfile;
			this.ConversionProfile = videoConversionProfile;
			this.ResetState();
		}

		/// <summary>
		/// Resolves the page when there is no info and the mirror was not set by hand, or when the
		/// info is at least 60 seconds old (600,000,000 ticks of 100 ns) or has no mirrors, unless
		/// it is hand-picked, an episode part or sniffed. Throws when no info exists afterwards,
		/// then refreshes the filtered mirror list.
		/// </summary>
		public void VideoResourceInfoRenew()
		{
			if (VideoResourceInfo == null && !this.ManuallySetMirror)
				this.SetVideoResourceInfo(this.VideoPageUrl);
			else if (DateTime.Now.Ticks - this.VideoResourceInfo.Timestamp.Ticks >= 600000000 || this.Mirrors == null)
			{
				if (!this.ManuallySetMirror && !this.VideoResourceInfo.IsThisEpisodePart && !this.VideoResourceInfo.WasThisInfoSniffed)
					this.SetVideoResourceInfo(this.VideoPageUrl);
			}
			if (this.VideoResourceInfo == null)
				throw new TelmeLinException(LocExtension.GetString("UnableToObtainInitialInfo"));
			if (this.Mirrors == null)
				this.Mirrors = this.VideoResourceInfo.Mirrors;

			this.UpdateMirrors();
            NotifyPropertyChanged("IsLive");
		}

		/// <summary>
		/// ETA is computed directly in UpdateProcessState, so this hook does nothing.
		/// </summary>
		protected override void UpdateEta(double percentOfCompletion, double value)
		{

		}

	
		/// <summary>
		/// Deletion failures, such as a missing or locked file, are ignored.
		/// </summary>
		private void DeleteFile(string fileName)
		{
			try
			{
				NativeImplementation.FileAccess.DeleteFile(fileName);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Deletes SpecifiedTargetFile, not the temp file, unless the task has Ended; failures are
		/// ignored.
		/// </summary>
		private void DeleteTempFile()
		{
			try
			{
				if (NativeImplementation.FileAccess.FileExists(this.SpecifiedTargetFile) && Status != VD.Core.Enums.TaskStatus.Ended)
					NativeImplementation.FileAccess.DeleteFile(this.SpecifiedTargetFile);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Blocks until the converter's RTMP dump returns; progress arrives through
		/// Converter_ProgressChanged.
		/// </summary>
		private void DumpRTMPStream(string targetFile, RTMPResourceLocation rtmpLocation)
		{
			this.UpdateProcessState(VD.Core.Enums.TaskStatus.Downloading);
			this._converter.DumpRTMPStream(targetFile, rtmpLocation, this);
		}

		private void DumpF4MAdobeStream(string targetFile, F4MResourceLocation f4mLocation)
		{
			this.UpdateProcessState(VD.Core.Enums.TaskStatus.Downloading);
			this._converter.DumpF4MAdobeStream(targetFile, f4mLocation, this);
		}

        /// <summary>
        /// Turns "done/total" into a percentage: "3/12" gives (100 / 12) * 3 = 25. Text without a
        /// slash or with unparsable parts gives 0; a total of zero yields infinity or NaN rather
        /// than an exception.
        /// </summary>
        private double GetProgress(string fragments)
        {
            if (fragments.Contains("/"))
            {
                try
                {
                    var split = fragments.Split('/');
                    double progressValue = double.Parse(split[0]);
                    double totalFragments = double.Parse(split[1]);
                    double percentCompleted = (100 / totalFragments) * progressValue;
                    return percentCompleted;
                }
                catch (Exception) { }
            }
            return 0;
        }

		/// <summary>
		/// The converter works into a file with a new GUID name in the folder of _tempFilePath and
		/// with the target's extension, so _tempFilePath must be set first.
		/// </summary>
		private void DumpF4MStream(string targetFile, F4MResourceLocation f4mLocation)
		{
			this.UpdateProcessState(VD.Core.Enums.TaskStatus.Downloading);
            _converter.TempFileName = Path.Combine(Path.GetDirectoryName(_tempFilePath), Guid.NewGuid().ToString() + Path.GetExtension(targetFile));
            this._converter.DumpF4MStream(targetFile, f4mLocation, this);
		}
        
		/// <summary>
		/// Formats seconds as hh:mm:ss or mm:ss. Examples: 65 gives "01:05", 3725 gives "01:02:05",
		/// and 90000 gives "1.01:00:00" because TimeSpan.ToString includes the day.
		/// </summary>
		private string GetDuration(int seconds)
		{
			TimeSpan interval = TimeSpan.FromSeconds((double)seconds);
			string result = (interval.Hours != 0) ? interval.ToString() : string.Format("{0:d2}:{1:d2}", interval.Minutes, interval.Seconds);
			if (result.StartsWith("00:", StringComparison.CurrentCulture) && result.Length == 8)
				result = result.Substring(3, result.Length - 3);
			return result;
		}

		/// <summary>
		/// Tasks that never started become Canceled at once. For live tasks the converter's
		/// recorded temp file is saved as the target, moved on Windows and copied elsewhere, and
		/// the method returns without CompleteTask. Other tasks are completed as Canceled, and a
		/// non-live task that was not paused loses its cache entries and target file.
		/// </summary>
		private void InternalCancel()
		{
            if (InternalStatus == VD.Core.Enums.TaskStatus.Scheduled || InternalStatus == VD.Core.Enums.TaskStatus.NeedToPrepare)
            {
                this.Status = VD.Core.Enums.TaskStatus.Canceled;
                return;
            }

			// Read before CompleteTask changes the status, so the cleanup below can still tell
			// that the task was paused.
			bool isPaused = InternalStatus == VD.Core.Enums.TaskStatus.Paused;

			if (this._converter != null)
			{
                string conversionName = IsLive ? SpecifiedTargetFile : string.Empty;
                try
                {
                    this._converter.AbortConversion(conversionName, IsLive);
                    if (IsLive)
                        this.PercentOfCompletion = 100;
                }
                catch { }

                if (NativeImplementation.FileAccess.FileExists(_converter.GetTempFileName()) && IsLive)
                {
                    _tempFilePath = _converter.GetTempFileName();
                    if (NativeImplementation.FileAccess.FileExists(SpecifiedTargetFile))
                    {
                        // An existing target keeps its name; the recording goes to the next free
                        // "(n)" name.
                        SpecifiedTargetFile = GetDuplicateFileNewName(SpecifiedTargetFile);
                    }
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        NativeImplementation.FileAccess.MoveFile(_tempFilePath, SpecifiedTargetFile);
                        return;
                    }
                    NativeImplementation.FileAccess.CopyFile(_tempFilePath, SpecifiedTargetFile);
                    return;
                }
			}
			CompleteTask(VD.Core.Enums.TaskStatus.Canceling, VD.Core.Enums.TaskStatus.Canceled);

            if (!isPaused)
            {
                if (ResourceLocation == null || !ResourceLocation.IsLive)
                {
                    VideoCache.Instance.DeleteCacheItem(_tempFilePath);
                    VideoCache.Instance.DeleteCacheItem(_tempAudioFilePath);
                    this.DeleteTempFile();
                }
            }
		}

		private void LockCacheItem()
		{
			if (this.IsFromCache)
			{
				this._cacheItem.Lock(this);
			}
		}

		/// <summary>
		/// Prepares storage for a run. It looks up the cache, deletes any existing target file and
		/// renews the mirrors, then picks the temp file: a new GUID path in the temp folder for a
		/// cache hit, the old temp file for a resume, or a new cache file otherwise.
		/// </summary>
		private void PrepareDownload()
		{
			// ConversionProfile must be set before preparing.
			var profileVideoQuality = (VideoQuality)ConversionProfile.PreferedQuality;
            this._cacheItem = VideoCache.Instance.GetCacheItem(VideoPageUrl, profileVideoQuality);            
			this.DeleteFile(this.SpecifiedTargetFile);
			// The mirrors are needed by every download, a cached one too.
			if (!this.ManuallySetMirror)
				this.VideoResourceInfoRenew();
			if (this.IsFromCache)
			{
				this.LockCacheItem();
				this._tempFilePath = Path.Combine(NativeImplementation.FileAccess.GetTempFolder(), Guid.NewGuid().ToString());
			}
			else
			{
				// A resume needs bytes from before, a temp file that still exists and a state that
				// allows pausing, which also requires range support when remote info is known.
				if (this._preDownloadedBytes > 0L && !string.IsNullOrEmpty(this._tempFilePath) 
                    && NativeImplementation.FileAccess.FileExists(this._tempFilePath) && this.CanBePaused)
				{
					this.IsResumed = true;
				}
				else
				{
                    this.IsResumed = false;
                    try
                    {
                        // Handlers whose class name contains one of three fixed names get a ".mp4"
                        // temp file; others use the resolver's default extension set by
                        // SetVideoResourceInfo. A missing handler makes GetType throw, and the
                        // catch then uses the default extension.
                        if (_defaultDownloadHandler.GetType().Name.ToLower().Contains("rutube") || _defaultDownloadHandler.GetType().Name.ToLower().Contains("twitch") || this._defaultDownloadHandler.GetType().Name.ToLower().Contains("vine"))
                            this._tempFilePath = VideoCache.NewCacheFile(".mp4");
                        else
                            this._tempFilePath = VideoCache.NewCacheFile(this._sourceFileExtension);
                    }
                    catch
                    { 
                        this._tempFilePath = VideoCache.NewCacheFile(this._sourceFileExtension); 
                    }
                    // The audio path drops any ".flv" from the video path and appends "_A.flv":
                    // "x.flv" becomes "x_A.flv" and "x.mp4" becomes "x.mp4_A.flv".
                    _tempAudioFilePath = _tempFilePath.Replace(".flv", "") + "_A.flv";
					VideoCache.AddCacheFile(_tempAudioFilePath);
				}
			}
		}
        
		/// <summary>
		/// Errors from releasing are ignored so that completion and disposal go on.
		/// </summary>
		private void ReleaseCacheItem()
		{
			if (this.IsFromCache)
			{
				try
				{
					this._cacheItem.Release(this);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// The handler comes from the URL through an extension method and is kept as HandlerType
		/// too, which GetSilentFileName uses for "%source".
		/// </summary>
		private void SetDownloadHandler(string url)
		{
			this._defaultDownloadHandler = url.GetHandlerByURL();
			this.HandlerType = this._defaultDownloadHandler;
		}

		/// <summary>
		/// Resolves the page with a new resolver of the handler's type, created by reflection, so
		/// that type must derive from BaseResolver and have a parameterless constructor. Resolver
		/// errors are logged; missing info or mirrors then throw inside the try, and both catches
		/// cancel the task through CompleteTask and end it with an error instead of letting the
		/// exception out.
		/// </summary>
		private void SetVideoResourceInfo(string url)
		{
			BaseResolver baseResolver = (BaseResolver)Activator.CreateInstance(url.GetHandlerByURL().Type);
			this.Status = VD.Core.Enums.TaskStatus.Preparing;
            


			try
			{
                if (VideoResourceInfo == null || !ManuallySetMirror)
                {
                    try
                    {
                        VideoResourceInfo = baseResolver.GetInitialResourceInfo(new ResourceLocation(url), false, true);
                    }
                    catch(Exception ex){
                        LogManager.Instance.Add(new LogItem
						{
							Type = LogItemType.Critical,
							Description = ex.Message,
							Occured = DateTime.Now
						});
                    }
                }

                if (VideoResourceInfo == null || VideoResourceInfo.Mirrors == null)
                {
                    UpdateProcessState(VD.Core.Enums.TaskStatus.EndedWithError);
                    throw new TelmeLinException(LocExtension.GetString("UnableToObtainInitialInfo"));
                }

				this.Mirrors = VideoResourceInfo.Mirrors;
				this.MirrorInUse = VideoResourceInfo.MappedUrl;
				// Keeps a duration already known and only fills an empty or zero length.
				if (string.IsNullOrEmpty(VideoLength) || VideoLength.Equals("00:00:00"))
				{
					if (!string.IsNullOrEmpty(VideoResourceInfo.Duration))
						this.VideoLength = VideoResourceInfo.Duration;
				}
                // A task with children keeps its own caption; a single video or a child takes the
                // resolved title when it has none.
                if (this.Children == null || this.Children.Count == 0)
                {
                    if (string.IsNullOrEmpty(this.Caption))
                        this.Caption = VideoResourceInfo.Title;
                }
				this.ThumbnailUrl = VideoResourceInfo.Thumbnail;
				this._sourceFileExtension = baseResolver.DefaultVideoExtension;

                if (InfoRenewed != null)
                    InfoRenewed(this, new EventArgs());
			}
			catch (TelmeLinException)
			{
                CompleteTask(VD.Core.Enums.TaskStatus.Canceling, VD.Core.Enums.TaskStatus.Canceled);
                UpdateProcessState(VD.Core.Enums.TaskStatus.EndedWithError);
			}
			catch (Exception lastError)
			{
                CompleteTask(VD.Core.Enums.TaskStatus.Canceling, VD.Core.Enums.TaskStatus.Canceled);
				this.LastError = new TelmeLinException(LocExtension.GetString("UnableToObtainInitialInfo"), lastError);
                UpdateProcessState(VD.Core.Enums.TaskStatus.EndedWithError);
			}
		}

		/// <summary>
		/// Resolves the whole page, then narrows the info to the one episode part whose URL file
		/// name equals _originalFileName. Single throws unless exactly one part matches. The new
		/// info is flagged as an episode part so VideoResourceInfoRenew will not resolve it again.
		/// </summary>
		private void SetVideoResourceInfoForEpisodePart(string url)
		{
            this.SetVideoResourceInfo(url);
            var episodeToPlay = this.VideoResourceInfo.EpisodeParts.Single((episode) => { return Path.GetFileNameWithoutExtension(episode.Key.URL) == this._originalFileName; });
            VideoResourceInfo = new InitialResourceInfo
			{
				Title = VideoResourceInfo.Title,
                MappedUrl = episodeToPlay.Key,
				OriginalURL = new ResourceLocation(this.VideoPageUrl),
				Timestamp = DateTime.Now,
                Mirrors = episodeToPlay.Value.ToList(),
				IsThisEpisodePart = true
			};
		}

		/// <summary>
		/// Returns the mirrors that match the profile exactly, or null, which tells UpdateMirrors
		/// to fall back to FindSuitableMirror. Hand-picked mirrors are returned as they are.
		/// </summary>
		private List<ResourceLocation> GetCompatibleMirrors()
		{
			if (this.ConversionProfile == null)
				return null;
			if (this.VideoResourceInfo == null || this.VideoResourceInfo.Mirrors == null)
				return null;
            if (this.ManuallySetMirror)
                return this.VideoResourceInfo.Mirrors;
            
            // A profile whose name contains "audio" in any case keeps only audio-only mirrors,
            // highest bitrate first.
            if (ConversionProfile.Name.ToLower().Contains("audio"))
            {
                List<ResourceLocation> compatibleAudioMirrors = this.VideoResourceInfo.Mirrors.
                    Where(m => m.AudioOnly == true).
                    OrderByDescending(m => m.Bitrate).
                    ToList();
                if (compatibleAudioMirrors == null || compatibleAudioMirrors.Count == 0)
                    return null;
                else
                    return compatibleAudioMirrors;
            }
            else
            {
                // A video profile needs a height; matches have the same height and either no raw
                // stream type or one equal to the file format ignoring case, highest frame rate
                // first.
                if (ConversionProfile.Height == 0)
                    return null;

                List<ResourceLocation> compatibleMirrors = this.VideoResourceInfo.Mirrors.
                   Where(m => (m.VideoHeight == ConversionProfile.Height) && (m.RawStreamType == null || m.RawStreamType.ToLower() == ConversionProfile.FileFormat.ToLower())).
                   OrderByDescending(m => m.Fps).ToList();

                if (compatibleMirrors == null || compatibleMirrors.Count == 0)
                    return null;
                else
                    return compatibleMirrors;
            }
		}

		/// <summary>
		/// Chooses the mirrors for this profile: exact matches first, otherwise the quality-based
		/// choice. It also fills a missing target path and sets up the mirror selector, so
		/// ConversionProfile must be set beforehand.
		/// </summary>
		private void UpdateMirrors()
		{
            VideoQuality profileVideoQuality = (VideoQuality)this.ConversionProfile.PreferedQuality;
			if (this.VideoResourceInfo == null)
				this.SetVideoResourceInfo(this.VideoPageUrl);

            Mirrors = GetCompatibleMirrors();

            if (Mirrors == null)
                Mirrors = FindSuitableMirror(profileVideoQuality);

            if (string.IsNullOrEmpty(this.SpecifiedTargetFile))
            {
                // Uses the last favourite location, or the default directory when there is none.
                var lastDir = ApplicationSettings.Instance.FavoriteDiskLocations.Reverse().ToList().FirstOrDefault();
                if (string.IsNullOrEmpty(lastDir))
                    lastDir = ApplicationSettings.Instance.DefaultDirectory;
                this.SpecifiedTargetFile = Path.Combine(lastDir, GetSilentFileName());
            }

			// For the Universal device the target becomes .mp4 unless the mirror was hand-picked
			// or the first mirror is audio-only.
			if (this.ConversionProfile.TargetDevice == VideoConversionProfile.TargetDevices.Universal && Mirrors.Count > 0 && !this.ManuallySetMirror && Mirrors[0].StreamType != VD.Core.Enums.VideoStreamTypes.AudioOnly)
				this.SpecifiedTargetFile = Path.ChangeExtension(this.SpecifiedTargetFile, ".mp4");

            // LINQ's OrderByDescending is stable, so mirrors with equal frame rates keep the order
            // chosen above. The new selector starts again from the first mirror.
            Mirrors = new List<ResourceLocation>(Mirrors.ToList<ResourceLocation>().OrderByDescending(t => t.Fps));
            MirrorSelector = new SequentialMirrorSelector(Mirrors);

			if (taskAddedNotified == false)
			{
				LogManager.Instance.Add(new LogItem
					{
						Type = LogItemType.UserOperation,
						Description = string.Format(LocExtension.GetString("DownloadAddedEvent"), this.Caption, this.SpecifiedTargetFile),
						Occured = DateTime.Now
					});
				taskAddedNotified = true;
			}
		}

		/// <summary>
		/// Picks mirrors by quality when no exact match exists. An audio profile, whose Identity
		/// contains "Audio" or whose format is ".mp3", gets a one-element list: the best "mp4"
		/// audio-only mirror without related resource by bitrate, else the lowest-quality mirror
		/// without related resource, and that element is null when neither exists. A video profile
		/// gets the mirrors whose quality is below Utils.NextQualityLevel(qualityIndex), highest
		/// first, limited to the preferred stream type when TryOriginal and a type are set.
		/// </summary>
		private List<ResourceLocation> FindSuitableMirror(VideoQuality qualityIndex)
		{
			if (this.VideoResourceInfo != null && this.VideoResourceInfo.Mirrors != null)
			{
                List<ResourceLocation> mirrorsInPreferedStreamType = null;
                if (this.ManuallySetMirror)
                    return this.VideoResourceInfo.Mirrors;

                ResourceLocation mp4Mirror = this.VideoResourceInfo.
                    Mirrors.
                    FirstOrDefault(m => m.AudioOnly);
                ResourceLocation videoMirror = this.VideoResourceInfo.
                    Mirrors.
                    FirstOrDefault(m => !m.AudioOnly);

                // Starts from all mirrors; audio profiles keep the audio-only ones when there are
                // any, video profiles drop audio-only ones when both kinds exist.
                List<ResourceLocation> missingVideoStreams = new List<ResourceLocation>(this.VideoResourceInfo.Mirrors);
                if (this.ConversionProfile.Identity.Contains("Audio") || this.ConversionProfile.FileFormat == ".mp3")
                {
                    if (mp4Mirror != null)
                        missingVideoStreams = this.VideoResourceInfo.Mirrors.Where(m => true == m.AudioOnly).ToList();
                    else
                        missingVideoStreams = new List<ResourceLocation>(this.VideoResourceInfo.Mirrors);
                }
                else
                {
                    if (mp4Mirror != null && videoMirror != null)
                        missingVideoStreams = this.VideoResourceInfo.Mirrors.Where(m => false == m.AudioOnly).ToList();


                    // If filtering left nothing, all mirrors are used again.
                    if (missingVideoStreams.Count == 0)
                        missingVideoStreams = new List<ResourceLocation>(this.VideoResourceInfo.Mirrors);
                }

                ResourceLocation firstAvailableMirror = missingVideoStreams.
                    Where(m => null != m && !string.IsNullOrEmpty(m.URL)).
                    OrderByDescending(m => m.VideoStreamQuality).
                    FirstOrDefault();


                if (this.ConversionProfile.TryOriginal)
                {
                    if (ConversionProfile.PreferedStreamType.HasValue)
                    {
                        if (ConversionProfile.Identity.Contains("Audio") || this.ConversionProfile.FileFormat == ".mp3")
                        {
                            firstAvailableMirror = missingVideoStreams.
                                Where(m => null != m && !string.IsNullOrEmpty(m.URL) && null == m.RelatedResource && m.AudioOnly && m.RawStreamType.ToLower() == "mp4").
                                OrderByDescending(m => m.Bitrate).
                                FirstOrDefault();
                            if (firstAvailableMirror == null)
                            {
                                firstAvailableMirror = missingVideoStreams.
                                    Where(m => null != m && !string.IsNullOrEmpty(m.URL) && null == m.RelatedResource).
                                    OrderBy(m => m.VideoStreamQuality).
                                    FirstOrDefault();
                            }
                            return new List<ResourceLocation>() { firstAvailableMirror };
                        }

                        int nextQualityIndex = Utils.NextQualityLevel(qualityIndex);
                        mirrorsInPreferedStreamType = missingVideoStreams.
                                                Where(m => null != m && m.VideoStreamQuality < nextQualityIndex && m.StreamType == ConversionProfile.PreferedStreamType.Value && !string.IsNullOrEmpty(m.URL)).
                                                OrderByDescending(m => m.VideoStreamQuality).ToList();
                    }
                }

                // mirrorsInPreferedStreamType is only non-null after the TryOriginal video branch;
                // an empty match there returns an empty list rather than falling back to other
                // stream types.
                if (mirrorsInPreferedStreamType == null)
                {
                    if (ConversionProfile.Identity.Contains("Audio") || this.ConversionProfile.FileFormat == ".mp3")
                    {
                        firstAvailableMirror = missingVideoStreams.
                            Where(m => null != m && !string.IsNullOrEmpty(m.URL) && null == m.RelatedResource && m.AudioOnly && m.RawStreamType.ToLower() == "mp4").
                            OrderByDescending(m => m.Bitrate).
                            FirstOrDefault();
                        if (firstAvailableMirror == null)
                        {
                            firstAvailableMirror = missingVideoStreams.
                                Where(m => null != m && !string.IsNullOrEmpty(m.URL) && null == m.RelatedResource).
                                OrderBy(m => m.VideoStreamQuality).
                                FirstOrDefault();
                        }
                        return new List<ResourceLocation>() { firstAvailableMirror };
                    }
                    var mirrorsHigherThanPrefered = missingVideoStreams.
                                                Where(m => null != m && m.VideoStreamQuality < Utils.NextQualityLevel(qualityIndex) && !string.IsNullOrEmpty(m.URL)).
                                                OrderByDescending(m => m.VideoStreamQuality).ToList();
                    if (mirrorsHigherThanPrefered == null)
                        return new List<ResourceLocation>();
                    else
                        return new List<ResourceLocation>(mirrorsHigherThanPrefered);              
                }
                else
                {
                    List<ResourceLocation> sp = new List<ResourceLocation>();
                    Utils.Add<ResourceLocation>(sp, mirrorsInPreferedStreamType);
                    return sp;
                }
			}
			return new List<ResourceLocation>();
		}



		/// <summary>
		/// Segments of the video stream, written into _tempFilePath; restored from a saved state on
		/// resume.
		/// </summary>
		public List<Segment> Segments { get; set; }

		/// <summary>
		/// Refreshes totals and status and raises the progress events. Totals are zeroed first,
		/// then rebuilt from allSegments unless the task uses the cache. Any exception is
		/// swallowed, and the finally block sets the status and raises Downloaded for this task and
		/// its master.
		/// </summary>
		public void UpdateProcessState(VD.Core.Enums.TaskStatus status)
		{
			try
			{
				this.TotalRate = 0L;
				this._totalTransfer = 0L;
				this.TotalTransfered = 0L;
                // The early return still runs the finally block, so with no segments the status is
                // set and Downloaded raised twice.
                if(allSegments == null || allSegments.Count == 0)
                {
                    this.Status = status;
                    if (this.Downloaded != null)
                        this.Downloaded(this, new EventArgs());
                    if (MasterTask != null)
                    {
                        if (MasterTask.Downloaded != null)
                            MasterTask.Downloaded(MasterTask, new EventArgs());
                    }
                    return;
                }
                if (!IsFromCache)
                {
                    this._totalTransfer = allSegments.Sum((Segment s) => s.TotalToTransfer);

                    // TotalRate is the average of the segments' rates, not their sum.
                    this.TotalRate = (long)allSegments.Average((Segment s) => s.Rate);
                    this.TotalTransfered = allSegments.Sum((Segment s) => s.Transfered);
                    if (status != VD.Core.Enums.TaskStatus.Ended)
                    {
                        if (this._totalTransfer > 0L)
                        {
                            // Example: total 10,000,000, transferred 4,000,000 and a rate of
                            // 200,000 bytes per second give 40 percent and (6,000,000 / 200,000) *
                            // 10,000,000 ticks, which is 30 seconds. The division is on integers,
                            // so less than a second left at the current rate shows as zero.
                            this.PercentOfCompletion = (double)this.TotalTransfered * 100.0 / (double)this._totalTransfer;
                            this.Eta = new TimeSpan((this.TotalRate > 0L) ? (this._totalTransfer - this.TotalTransfered) / this.TotalRate * 10000000L : 0L);
                        }
                        else
                        {
                            this.PercentOfCompletion = 0;
                            this.Eta = default(TimeSpan);
                        }
                    }
                    else
                    {
                        this.PercentOfCompletion = 100;
                        this.Eta = default(TimeSpan);
                    }
                    // Reported size is the segment total, or the fragment size when that total is
                    // zero.
                    this.OriginalFileSize = this._totalTransfer;
                    if (this._totalTransfer <= 0L && this.totalFragmentsSize > 0L)
                        OriginalFileSize = totalFragmentsSize;
                }
			}
			catch
			{
			}
            finally
            {
                this.Status = status;
                this.StatusInfo = this.StatusInfo;
                if (this.Downloaded != null)
                    this.Downloaded(this, new EventArgs());
                if (MasterTask != null)
                {
                    if (MasterTask.Downloaded != null)
                        MasterTask.Downloaded(MasterTask, new EventArgs());
                }
            }

			
		}

		public List<ResourceLocation> Mirrors { get; set; }

        [XmlIgnore]
		public SequentialMirrorSelector MirrorSelector { get; set; }

        /// <summary>
        /// The mapped URL when it has one, otherwise the original page URL; null until resource
        /// info exists.
        /// </summary>
        [XmlIgnore]
        public ResourceLocation ResourceLocation
		{
			get
			{
				if (this.VideoResourceInfo == null)
					return null;
				if (this.VideoResourceInfo.MappedUrl != null && !string.IsNullOrEmpty(this.VideoResourceInfo.MappedUrl.URL))
					return this.VideoResourceInfo.MappedUrl;
				return this.VideoResourceInfo.OriginalURL;
			}
		}
        
        /// <summary>
        /// Unlike RemoteFileInfo, a null value leaves ExpectedAudioFileSize unchanged.
        /// </summary>
        [XmlIgnore]
		private RemoteFileInfo RemoteAudioFileInfo
		{
			get
			{
				return this._remoteAudioFileInfo;
			}
			set
			{
				this._remoteAudioFileInfo = value;
                if (this._remoteAudioFileInfo != null)
                    this.ExpectedAudioFileSize = this._remoteAudioFileInfo.FileSize;
			}
		}

        /// <summary>
        /// Assigning also sets ExpectedFileSize, to 0 when the value is null.
        /// </summary>
        [XmlIgnore]
        private RemoteFileInfo RemoteFileInfo
        {
            get
            {
                return this._remoteFileInfo;
            }
            set
            {
                _remoteFileInfo = value;
                ExpectedFileSize = _remoteFileInfo != null ? _remoteFileInfo.FileSize : 0;
            }
        }

		/// <summary>
		/// A new run first re-resolves the page when the previous one failed, then dispatches on
		/// location type; a resumed run goes straight to RestartDownload on a background task.
		/// </summary>
		public void Start()
		{
			if (!this.IsResumed)
			{
				if (LastError != null)
				{
					this.VideoResourceInfoRenew();
				}
				this.StartToPrepare();
				return;
			}
			this.StartPrepared();
		}

		/// <summary>
		/// Registers a temp file with the video cache unless the task failed or has no info or
		/// profile. The partial flag is set while the segment total differs from what was
		/// transferred, and the duration falls back to VideoLength without a zero hour.
		/// </summary>
		protected void AddDownloadToCache(string filePath)
		{
			if (Status != VD.Core.Enums.TaskStatus.EndedWithError && VideoResourceInfo != null && ConversionProfile != null)
            {
                if (!string.IsNullOrEmpty(VideoLength) && string.IsNullOrEmpty(DurationFormatted))
				{
					DurationFormatted = VideoLength;
					if (DurationFormatted.StartsWith("00:", StringComparison.CurrentCulture) && DurationFormatted.Length == 8)
						DurationFormatted = DurationFormatted.Substring(3, DurationFormatted.Length - 3);
				}
                VideoCache.Instance.AddToCache(VideoPageUrl, filePath, VideoResourceInfo.Title, ConversionProfile.PreferedQuality, _totalTransfer != this.TotalTransfered, ThumbnailUrl, DurationFormatted, _tempSRTPath);
			}
		}

		/// <summary>
		/// Writes a single-stream download to the target. It converts when the mirror does not
		/// match the profile, or when the profile trims with InitTimeline, and the target format
		/// can be converted; otherwise it copies. A completion message is logged only when no other
		/// task of the same playlist is still active.
		/// </summary>
		protected void CompleteDownloadedFileOperations(string downloadLocation)
		{
			if ((this.Mirrors == null && this.MirrorInUse == null) || Status == VD.Core.Enums.TaskStatus.EndedWithError)
				return;

            // An existing target is never overwritten; the next free "(n)" name is used.
            if (NativeImplementation.FileAccess.FileExists(this.SpecifiedTargetFile))
                SpecifiedTargetFile = GetDuplicateFileNewName(SpecifiedTargetFile);

			// Mirrors must be non-empty when no mirror in use was recorded.
			var mirrorInUse = this.MirrorInUse ?? this.Mirrors[0];
			var profileStreamTypeMatchesMirror = false;

            // A match needs the profile's preferred stream type and the same height, both
            // positive; a hand-picked mirror or a missing profile counts as a match. A mirror of
            // the right type with a smaller height also matches below, so a 480p mirror for a 720p
            // profile is copied, not converted.
            if (ConversionProfile != null && !ManuallySetMirror)
				profileStreamTypeMatchesMirror = mirrorInUse.StreamType == ConversionProfile.PreferedStreamType && (mirrorInUse.VideoHeight > 0 && ConversionProfile.Height > 0 && mirrorInUse.VideoHeight == ConversionProfile.Height);
			else
                profileStreamTypeMatchesMirror = true;

            if (!profileStreamTypeMatchesMirror)
            {
                if (!profileStreamTypeMatchesMirror)
                    profileStreamTypeMatchesMirror = mirrorInUse.StreamType == ConversionProfile.PreferedStreamType && mirrorInUse.VideoHeight < ConversionProfile.Height && mirrorInUse.VideoHeight > 0 && ConversionProfile.Height > 0;
            }
			string sourcePath = downloadLocation;
            
			if (!profileStreamTypeMatchesMirror || !string.IsNullOrEmpty(ConversionProfile.InitTimeline))
			{
				if (SupportedFormats.CanConvert(this.SpecifiedTargetFile, ConversionProfile))
				{
                    
                    // Polls every 10 ms until the task manager allows another conversion, blocking
                    // the calling thread meanwhile.
                    while (!TaskManager.Instance.CanStartConversion)
                    {
                        System.Threading.Tasks.Task.Delay(10).Wait();
                    }
                    
					this.UpdateProcessState(VD.Core.Enums.TaskStatus.Converting);
					try
					{
						this.PercentOfCompletion = 0;
						this._converter.ConvertFile(sourcePath, this.SpecifiedTargetFile, ConversionProfile);

                        if(File.Exists(SpecifiedTargetFile))
                        {
                            var noOtherActiveTasks = (Children == null || Children.Count == 0) && MasterTask == null;
                            bool isPlaylist = false;
                            if (noOtherActiveTasks == false)
                            {
                                if (MasterTask != null && MasterTask.Children != null && MasterTask.Children.Count > 0)
                                {
                                    // && binds tighter than ||, so the URL test only excludes
                                    // Canceling tasks. The current child is still counted as
                                    // active, hence the + 1: with 4 children and 3 finished, 4 <=
                                    // 4 and the playlist message is logged.
                                    var finishedTasks = MasterTask.Children.Where(t => t.Status == VD.Core.Enums.TaskStatus.Ended || t.Status == VD.Core.Enums.TaskStatus.EndedWithError || t.Status == VD.Core.Enums.TaskStatus.Canceled || t.Status == VD.Core.Enums.TaskStatus.Canceling && t.VideoPageUrl != this.VideoPageUrl).ToList();
                                    noOtherActiveTasks = MasterTask.Children.Count <= finishedTasks.Count + 1;
                                    isPlaylist = true;
                                }
                                else if (Children != null && Children.Count > 0)
                                {
                                    // For the master task itself every child must be finished,
                                    // with no allowance for the current task.
                                    var finishedTasks = Children.Where(t => t.Status == VD.Core.Enums.TaskStatus.Ended || t.Status == VD.Core.Enums.TaskStatus.EndedWithError || t.Status == VD.Core.Enums.TaskStatus.Canceled || t.Status == VD.Core.Enums.TaskStatus.Canceling && t.VideoPageUrl != this.VideoPageUrl).ToList();
                                    noOtherActiveTasks = Children.Count <= finishedTasks.Count;
                                    isPlaylist = true;
                                }
                            }
                            if (noOtherActiveTasks)
                            {
                                var message = isPlaylist ? "All videos in your playlist have been converted." : string.Format(LocExtension.GetString("ConversionCompletedEvent"), Path.GetFileName(SpecifiedTargetFile));
                                LogManager.Instance.Add(new LogItem
                                    {
                                        Type = LogItemType.Notification,
                                        Description = message,
                                        Occured = DateTime.Now,
                                        TaskEventType = TaskEventType.TaskCompleted,
                                        LogItemStatus = LogItemStatus.Converted,
                                        UserInfo = Path.GetFileName(SpecifiedTargetFile) 
                                    });
                            }
                        }
                        

						this.OriginalFileSize = NativeImplementation.FileAccess.GetFileSize(this.SpecifiedTargetFile);
						this.PercentOfCompletion = 100;
						this.UpdateProcessState(VD.Core.Enums.TaskStatus.Ended);
					}
					catch (TelmeLinException privateInnerEx)
					{
						throw new TelmeLinException(string.Format(LocExtension.GetString("ConversionFailedEvent"), this.SpecifiedTargetFile), privateInnerEx);
					}

                    // SRT file?
                    try
                    {
                        // A cached video carries its subtitle file in the cache entry; it is
                        // copied next to the target under the target's base name, with a free
                        // "(n)" name if that is taken.
                        if (IsFromCache && Status != VD.Core.Enums.TaskStatus.EndedWithError)
                        {
                            try
                            {
                                if (null != this._cacheItem && null != this._cacheItem.SRTFile && _cacheItem.SRTFile.Length > 0 && NativeImplementation.FileAccess.FileExists(_cacheItem.SRTFile))
                                {
                                    string srtFile = Path.GetFileNameWithoutExtension(this.SpecifiedTargetFile) + ".srt";
                                    srtFile = Path.Combine(Path.GetDirectoryName(this.SpecifiedTargetFile), srtFile);
                                    if(NativeImplementation.FileAccess.FileExists(srtFile))
                                        srtFile = GetDuplicateFileNewName(srtFile);

                                    NativeImplementation.FileAccess.CopyFile(_cacheItem.SRTFile, srtFile);
                                }
                            }
                            catch { }
                        }
                    }
                    catch { }
                    
				}
                else
                {
                    // Without conversion the temp file is copied as is, and the same playlist rule
                    // decides whether completion is logged.
                    NativeImplementation.FileAccess.CopyFile(sourcePath, this.SpecifiedTargetFile);
                    var noOtherActiveTasks = (Children == null || Children.Count == 0) && MasterTask == null;
                    bool isPlaylist = false;
                    if (noOtherActiveTasks == false)
                    {
                        if (MasterTask != null && MasterTask.Children != null && MasterTask.Children.Count > 0)
                        {
                            var finishedTasks = MasterTask.Children.Where(t => t.Status == VD.Core.Enums.TaskStatus.Ended || t.Status == VD.Core.Enums.TaskStatus.EndedWithError || t.Status == VD.Core.Enums.TaskStatus.Canceled || t.Status == VD.Core.Enums.TaskStatus.Canceling && t.VideoPageUrl != this.VideoPageUrl).ToList();
                            noOtherActiveTasks = MasterTask.Children.Count <= (finishedTasks.Count + 1);
                            isPlaylist = true;
                        }
                        else if (Children != null && Children.Count > 0)
                        {
                            var finishedTasks = Children.Where(t => t.Status == VD.Core.Enums.TaskStatus.Ended || t.Status == VD.Core.Enums.TaskStatus.EndedWithError || t.Status == VD.Core.Enums.TaskStatus.Canceled || t.Status == VD.Core.Enums.TaskStatus.Canceling && t.VideoPageUrl != this.VideoPageUrl).ToList();
                            noOtherActiveTasks = Children.Count <= finishedTasks.Count;
                            isPlaylist = true;
                        }
                    }
                    if (noOtherActiveTasks)
                    {
                        var message = isPlaylist ? "Your playlist has been downloaded" : string.Format(LocExtension.GetString("DownloadCompletedEvent1"), Path.GetFileName(SpecifiedTargetFile));
                        LogManager.Instance.Add(new LogItem
                        {
                            Type = LogItemType.Notification,
                            Description = message,
                            Occured = DateTime.Now,
                            TaskEventType = TaskEventType.TaskCompleted,
                            LogItemStatus = LogItemStatus.Downloaded,
                            UserInfo = SpecifiedTargetFile
                        });
                    }
                }
			}
			else
			{
				NativeImplementation.FileAccess.CopyFile(sourcePath, this.SpecifiedTargetFile);
                var noOtherActiveTasks = (Children == null || Children.Count == 0) && MasterTask == null;
                bool isPlaylist = false;
                if (noOtherActiveTasks == false)
                {
                    if (MasterTask != null && MasterTask.Children != null && MasterTask.Children.Count > 0)
                    {
                        var finishedTasks = MasterTask.Children.Where(t => t.Status == VD.Core.Enums.TaskStatus.Ended || t.Status == VD.Core.Enums.TaskStatus.EndedWithError || t.Status == VD.Core.Enums.TaskStatus.Canceled || t.Status == VD.Core.Enums.TaskStatus.Canceling && t.VideoPageUrl != this.VideoPageUrl).ToList();
                        noOtherActiveTasks = MasterTask.Children.Count <= (finishedTasks.Count + 1);
                        isPlaylist = true;
                    }
                    else if (Children != null && Children.Count > 0)
                    {
                        var finishedTasks = Children.Where(t => t.Status == VD.Core.Enums.TaskStatus.Ended || t.Status == VD.Core.Enums.TaskStatus.EndedWithError || t.Status == VD.Core.Enums.TaskStatus.Canceled || t.Status == VD.Core.Enums.TaskStatus.Canceling && t.VideoPageUrl != this.VideoPageUrl).ToList();
                        noOtherActiveTasks = Children.Count <= finishedTasks.Count;
                        isPlaylist = true;
                    }
                }
                if (noOtherActiveTasks)
                {
                    var message = isPlaylist ? "Your playlist has been downloaded" : string.Format(LocExtension.GetString("DownloadCompletedEvent1"), Path.GetFileName(SpecifiedTargetFile));
                    LogManager.Instance.Add(new LogItem
                    {
                        Type = LogItemType.Notification,
                        Description = message,
                        Occured = DateTime.Now,
                        TaskEventType = TaskEventType.TaskCompleted,
                        LogItemStatus = LogItemStatus.Downloaded,
                        UserInfo = SpecifiedTargetFile
                    });
                }
			}

            // A final refresh with the current status raises the progress events once more.
            UpdateProcessState(InternalStatus);
		}

        /// <summary>
        /// Records the finished download in the completed-operations list and saves it. It runs on
        /// a background task, and a failure is only logged at debug level.
        /// </summary>
        private void AddToCompletedOperationsList()
        {
            try
            {
                CompletedTask operation = new CompletedTask
                {
                    RefererURL = this.VideoPageUrl,
                    Caption = this.Caption,
                    FileName = this.SpecifiedTargetFile,
                    ItemLocations = { this.SpecifiedTargetFile },
                    ViewsCount = 0,
                    Thumbnail = this.ThumbnailUrl,
                    VideoLength = this.DurationFormatted,
                    Size = this.ResultSize,
                    CompletionTime = DateTime.Now
                };
                NativeImplementation.CompletedOperationsManager.AddCompletedTask(operation);
                NativeImplementation.CompletedOperationsManager.Save();
            }
            catch (Exception ex)
            {
                LogManager.Instance.Add(new LogItem
                {
                    Type = LogItemType.Debug,
                    Description = "Failed to AddToCompletedOperationsList",
                    Exception = ex,
                    Occured = DateTime.Now,
                    TaskEventType = TaskEventType.TaskError,
                    LogItemStatus = LogItemStatus.None
                });
            }
        }

        protected string GetDuplicateFileNewName(string fileName)
        {
            // Names are built with the platform's directory separator. For example, if "a.mp4" and "a (1).mp4"
            // exist, the result is "a (2).mp4".
            string dirPath = Path.GetDirectoryName(fileName) + Path.DirectorySeparatorChar;
            string fileTitle = Path.GetFileNameWithoutExtension(fileName);
            string targetExtension = Path.GetExtension(fileName);
            string targetFile = fileName;
            // To not overwrite an existing file, we create a file name that is not in use
            // If files (1) .. (7) exist, we would come up with file (8).
            int duplicate = 1;
            while (File.Exists(targetFile))
            {
                System.Threading.Thread.Sleep(1);
                targetFile = dirPath + fileTitle + " (" + duplicate + ")" + targetExtension;
                duplicate++;
            }
            return targetFile;
        }

        /// <summary>
        /// Writes a download with separate video and audio files. The two are first merged into a
        /// temp file, which then takes the place of the video file under a new free name;
        /// conversion and copying follow the rules of the single-file overload, plus the
        /// PreferedQuality rule below. Afterwards the completion record is added on a background
        /// task and, if enabled in the settings, the integration post is made.
        /// </summary>
        protected void CompleteDownloadedFileOperations(string downloadLocation, string downloadAudioLocation)
        {
            if (Status == VD.Core.Enums.TaskStatus.EndedWithError)
                return;

            if (NativeImplementation.FileAccess.FileExists(this.SpecifiedTargetFile))
                SpecifiedTargetFile = GetDuplicateFileNewName(SpecifiedTargetFile);

            if (_isMergeTaskNeeded)
            {
                PercentOfCompletion = 0;
                string mergedFile = Path.Combine(NativeImplementation.FileAccess.GetTempFolder(), Guid.NewGuid().ToString());
                string mergedExtension = "mp4";
                // The merged file is WebM only for a single video-only WebM mirror whose related
                // audio is also "webm"; every other case gives MP4.
                if (Mirrors.Count == 1 && Mirrors[0].VideoOnly && Mirrors[0].StreamType == VD.Core.Enums.VideoStreamTypes.WebM)
                {
                    if (Mirrors[0].RelatedResource != null && Mirrors[0].RelatedResource.RawStreamType == "webm")
                    {
                        mergedExtension = "webm";
                    }
                }

                mergedFile += "." + mergedExtension;
                _converter.MergeVideoAndAudio(downloadLocation, downloadAudioLocation, mergedFile);

                try
                {
                    // The video temp file still exists, so the merged file gets the next free
                    // "(n)" name beside it; if the move fails the merged file is used where it is.
                    if (NativeImplementation.FileAccess.FileExists(downloadLocation))
                        downloadLocation = GetDuplicateFileNewName(downloadLocation);
                    if (NativeImplementation.FileAccess.FileExists(mergedFile))
                    {
                        try
                        {
                            NativeImplementation.FileAccess.MoveFile(mergedFile, downloadLocation);
                        }
                        catch
                        {
                            downloadLocation = mergedFile;
                        }
                    }
                    try
                    {
                        // The audio cache item is removed on a background task so completion does
                        // not wait for it.
                        System.Threading.Tasks.Task t = new System.Threading.Tasks.Task(() =>
                            {
                                VideoCache.Instance.DeleteCacheItem(downloadAudioLocation);
                            });
                        t.Start();
                    }
                    catch (Exception) { }
                }
                catch (Exception) { }
            }

            var mirrorInUse = this.MirrorInUse ?? this.Mirrors[0];
            var profileStreamTypeMatchesMirror = false;

            if (ConversionProfile != null && !ManuallySetMirror)
                profileStreamTypeMatchesMirror = mirrorInUse.StreamType == ConversionProfile.PreferedStreamType && (mirrorInUse.VideoHeight > 0 && ConversionProfile.Height > 0 && mirrorInUse.VideoHeight == ConversionProfile.Height);
            else
                profileStreamTypeMatchesMirror = true;

            // A PreferedQuality of 4000 or more counts as a match, so such downloads are only
            // converted when the profile has an InitTimeline.
            if (ConversionProfile.PreferedQuality >= 4000)
                profileStreamTypeMatchesMirror = true;
            if (!profileStreamTypeMatchesMirror)
            {
                if (!profileStreamTypeMatchesMirror)
                    profileStreamTypeMatchesMirror = mirrorInUse.StreamType == ConversionProfile.PreferedStreamType && mirrorInUse.VideoHeight < ConversionProfile.Height && mirrorInUse.VideoHeight > 0 && ConversionProfile.Height > 0;
            }

            if (!profileStreamTypeMatchesMirror || !string.IsNullOrEmpty(ConversionProfile.InitTimeline))
            {
                if (SupportedFormats.CanConvert(this.SpecifiedTargetFile, ConversionProfile))
                {
                    // Standalone tasks log the download's completion before waiting for a
                    // conversion slot, separately from the conversion message.
                    if ((Children == null || Children.Count == 0) && MasterTask == null)
                        LogManager.Instance.Add(new LogItem
						{
							Type = LogItemType.Notification,
							Description = string.Format(LocExtension.GetString("DownloadCompletedEvent0"), Path.GetFileName(SpecifiedTargetFile)),
							Occured = DateTime.Now,
							TaskEventType = TaskEventType.TaskCompleted,
							LogItemStatus = LogItemStatus.Downloaded,
							UserInfo = SpecifiedTargetFile
						});

                    while (TaskManager.Instance.CanStartConversion == false)
                    {
                        System.Threading.Tasks.Task.Delay(10).Wait();
                    }
                    this.UpdateProcessState(VD.Core.Enums.TaskStatus.Converting);
                    try
                    {
                        this.PercentOfCompletion = 0;
                        _converter.ConvertFile(downloadLocation, this.SpecifiedTargetFile, ConversionProfile);

                        if (File.Exists(SpecifiedTargetFile))
                        {
                            var noOtherActiveTasks = (Children == null || Children.Count == 0) && MasterTask == null;
                            bool isPlaylist = false;
                            if (noOtherActiveTasks == false)
                            {
                                if (MasterTask != null && MasterTask.Children != null && MasterTask.Children.Count > 0)
                                {
                                    var finishedTasks = MasterTask.Children.Where(t => t.Status == VD.Core.Enums.TaskStatus.Ended || t.Status == VD.Core.Enums.TaskStatus.EndedWithError || t.Status == VD.Core.Enums.TaskStatus.Canceled || t.Status == VD.Core.Enums.TaskStatus.Canceling && t.VideoPageUrl != this.VideoPageUrl).ToList();
                                    noOtherActiveTasks = MasterTask.Children.Count <= (finishedTasks.Count() + 1);
                                    isPlaylist = true;
                                }
                                else if (Children != null && Children.Count > 0)
                                {
                                    var finishedTasks = Children.Where(t => t.Status == VD.Core.Enums.TaskStatus.Ended || t.Status == VD.Core.Enums.TaskStatus.EndedWithError || t.Status == VD.Core.Enums.TaskStatus.Canceled || t.Status == VD.Core.Enums.TaskStatus.Canceling && t.VideoPageUrl != this.VideoPageUrl).ToList();
                                    noOtherActiveTasks = Children.Count <= finishedTasks.Count;
                                    isPlaylist = true;
                                }
                            }
                            if (noOtherActiveTasks)
                            {
                                var message = isPlaylist ? "All videos in your playlist have been converted." : string.Format(LocExtension.GetString("ConversionCompletedEvent"), Path.GetFileName(SpecifiedTargetFile));
                                LogManager.Instance.Add(new LogItem
                                    {
                                        Type = LogItemType.Notification,
                                        Description = message,
                                        Occured = DateTime.Now,
                                        TaskEventType = TaskEventType.TaskCompleted,
                                        LogItemStatus = LogItemStatus.Converted,
                                        UserInfo = Path.GetFileName(SpecifiedTargetFile) 
                                    });
                            }
                        }

                        this.OriginalFileSize = NativeImplementation.FileAccess.GetFileSize(this.SpecifiedTargetFile);
                        try
                        {
                            // The audio temp file is deleted once conversion has run; failures are
                            // ignored.
                            NativeImplementation.FileAccess.DeleteFile(downloadAudioLocation);
                        }
                        catch (Exception) { }
                        this.UpdateProcessState(VD.Core.Enums.TaskStatus.Ended);
                    }
                    catch (TelmeLinException privateInnerEx)
                    {
                        throw new TelmeLinException(string.Format(LocExtension.GetString("ConversionFailedEvent"), this.SpecifiedTargetFile), privateInnerEx);
                    }
                }
                else
                {
                    NativeImplementation.FileAccess.CopyFile(downloadLocation, this.SpecifiedTargetFile);
                    var noOtherActiveTasks = (Children == null || Children.Count == 0) && MasterTask == null;
                    bool isPlaylist = false;
                    if (noOtherActiveTasks == false)
                    {
                        if (MasterTask != null && MasterTask.Children != null && MasterTask.Children.Count > 0)
                        {
                            var finishedTasks = MasterTask.Children.Where(t => t.Status == VD.Core.Enums.TaskStatus.Ended || t.Status == VD.Core.Enums.TaskStatus.EndedWithError || t.Status == VD.Core.Enums.TaskStatus.Canceled || t.Status == VD.Core.Enums.TaskStatus.Canceling && t.VideoPageUrl != this.VideoPageUrl).ToList();
                            noOtherActiveTasks = MasterTask.Children.Count <= (finishedTasks.Count + 1);
                            isPlaylist = true;
                        }
                        else if (Children != null && Children.Count > 0)
                        {
                            var finishedTasks = Children.Where(t => t.Status == VD.Core.Enums.TaskStatus.Ended || t.Status == VD.Core.Enums.TaskStatus.EndedWithError || t.Status == VD.Core.Enums.TaskStatus.Canceled || t.Status == VD.Core.Enums.TaskStatus.Canceling && t.VideoPageUrl != this.VideoPageUrl).ToList();
                            noOtherActiveTasks = Children.Count <= finishedTasks.Count;
                            isPlaylist = true;
                        }
                    }
                    if (noOtherActiveTasks)
                    {
                        var message = isPlaylist ? "Your playlist has been downloaded." : string.Format(LocExtension.GetString("DownloadCompletedEvent1"), Path.GetFileName(SpecifiedTargetFile));
                        LogManager.Instance.Add(new LogItem
							{
								Type = LogItemType.Notification,
                                Description = message,
								Occured = DateTime.Now,
								TaskEventType = TaskEventType.TaskCompleted,
								LogItemStatus = LogItemStatus.Downloaded,
								UserInfo = SpecifiedTargetFile
							});
                    }
                }
            }
            else
            {
                NativeImplementation.FileAccess.CopyFile(downloadLocation, this.SpecifiedTargetFile);
                var noOtherActiveTasks = (Children == null || Children.Count == 0) && MasterTask == null;
                bool isPlaylist = false;
                if (noOtherActiveTasks == false)
                {
                    if (MasterTask != null && MasterTask.Children != null && MasterTask.Children.Count > 0)
                    {
                        var finishedTasks = MasterTask.Children.Where(t => t.Status == VD.Core.Enums.TaskStatus.Ended || t.Status == VD.Core.Enums.TaskStatus.EndedWithError || t.Status == VD.Core.Enums.TaskStatus.Canceled || t.Status == VD.Core.Enums.TaskStatus.Canceling && t.VideoPageUrl != this.VideoPageUrl).ToList();
                        noOtherActiveTasks = MasterTask.Children.Count <= (finishedTasks.Count + 1);
                        isPlaylist = true;
                    }
                    else if (Children != null && Children.Count > 0)
                    {
                        var finishedTasks = Children.Where(t => t.Status == VD.Core.Enums.TaskStatus.Ended || t.Status == VD.Core.Enums.TaskStatus.EndedWithError || t.Status == VD.Core.Enums.TaskStatus.Canceled || t.Status == VD.Core.Enums.TaskStatus.Canceling && t.VideoPageUrl != this.VideoPageUrl).ToList();
                        noOtherActiveTasks = Children.Count <= finishedTasks.Count;
                        isPlaylist = true;
                    }
                }
                if (noOtherActiveTasks)
                {
                    var message = isPlaylist ? "Your playlist has been downloaded." : string.Format(LocExtension.GetString("DownloadCompletedEvent1"), Path.GetFileName(SpecifiedTargetFile));
                    LogManager.Instance.Add(new LogItem
                        {
                            Type = LogItemType.Notification,
                            Description = message,
                            Occured = DateTime.Now,
                            TaskEventType = TaskEventType.TaskCompleted,
                            LogItemStatus = LogItemStatus.Downloaded,
                            UserInfo = SpecifiedTargetFile
                        });
                }
            }

            // Runs without waiting, so the completion record may be saved after this method
            // returns.
            System.Threading.Tasks.Task t1 = new System.Threading.Tasks.Task(() => this.AddToCompletedOperationsList());
            t1.Start();

            // Posting happens only when the setting is on; NotifyTwitterIntegration ignores its
            // own failures.
            if (Settings.ApplicationSettings.Instance.AutoPostToTwitter)
                NotifyTwitterIntegration();
        }
		/// <summary>
		/// Final handling after all segments or a stream dump finished. It returns for finished or
		/// paused tasks, marks matching feed items as seen, writes the target through
		/// CompleteDownloadedFileOperations, refreshes the status to Ended, then deals with the
		/// cache and subtitle files. Any failure in these steps ends the task with an error and
		/// keeps the exception as LastError.
		/// </summary>
		protected virtual void OnEnding()
		{
			if (Status == VD.Core.Enums.TaskStatus.Ended || Status == VD.Core.Enums.TaskStatus.EndedWithError || Status == VD.Core.Enums.TaskStatus.Canceled)
				return;
			if (Status == VD.Core.Enums.TaskStatus.Pausing || Status == VD.Core.Enums.TaskStatus.Paused)
				return;
            if (Status != VD.Core.Enums.TaskStatus.EndedWithError)
            {
                try
                {
                    //feeds
				    var changes = false;
				    // Every feed item with this page URL is marked as not new; the feeds are saved
				    // only when one changed, and save errors are ignored.
				    foreach (var feedDescription in FeedsManager.Instance.FeedDescriptions)
				    {
					    var feedItem = feedDescription.FeedItems.FirstOrDefault(f => f.Url == VideoPageUrl);
					    if (feedItem != null)
					    {
						    feedItem.IsNew = false;
						    changes = true;
					    }
				    }

					if (changes)
					{
						try
						{
							FeedsManager.Instance.Save();
						}
						catch { }
					}

                    if (NativeImplementation.FileAccess.FileExists(_tempFilePath))
                    {
                        // Marks the task Ended and, for segment downloads, sets progress to 100
                        // before the target is written; aligning _totalTransfer with
                        // TotalTransfered makes AddDownloadToCache register the file as complete.
                        UpdateProcessState(VD.Core.Enums.TaskStatus.Ended);
                        this._totalTransfer = this.TotalTransfered;   
                    }

                    // Live tasks without a merge are not copied here.
                    if (_isMergeTaskNeeded)
                        this.CompleteDownloadedFileOperations(this._tempFilePath, this._tempAudioFilePath);
                    else if (!IsLive)
                        this.CompleteDownloadedFileOperations(this._tempFilePath);

                    ResultFile = this.SpecifiedTargetFile;
					this.OriginalFileSize = NativeImplementation.FileAccess.GetFileSize(this.SpecifiedTargetFile);
					this.UpdateProcessState(VD.Core.Enums.TaskStatus.Ended);
					this._totalTransfer = this.TotalTransfered;
                    
                    // Only a non-merged file over 2048 bytes, by transfer or fragment size, is
                    // kept in the cache; merged temp files are dropped from it.
                    if (!_isMergeTaskNeeded)
                    {
                        if (this.TotalTransfered > 2048 || this.totalFragmentsSize > 2048)
                        {
                            AddDownloadToCache(_tempFilePath);
                        }
                    }
                    else
                    {
                        VideoCache.Instance.DeleteCacheItem(_tempFilePath);
                        VideoCache.Instance.DeleteCacheItem(_tempAudioFilePath);
                    }

                    try
                    {
                        // srt
                        if (this._isSRTTaskNeeded)
                        {
                            // Subtitles are first written to the temp path beside the temp file,
                            // then copied next to the target with the target's base name, or with
                            // the "_AutoSubtitles" suffix for automatic ones.
                            NativeImplementation.FileAccess.WriteTextFile(this._tempSRTPath, this._SRTData);
                            string srtFile = Path.GetFileNameWithoutExtension(this.SpecifiedTargetFile) + ".srt";
                            srtFile = Path.Combine(Path.GetDirectoryName(this.SpecifiedTargetFile), srtFile);

                            if (NativeImplementation.FileAccess.FileExists(srtFile))
                                srtFile = GetDuplicateFileNewName(srtFile);

                            NativeImplementation.FileAccess.CopyFile(this._tempSRTPath, srtFile);
                        }
                        if (this._isAutoSRTTaskNeeded)
                        {
                            NativeImplementation.FileAccess.WriteTextFile(this._tempAutoSRTPath, this._AutoSRTData);
                            string srtFile = Path.GetFileNameWithoutExtension(this.SpecifiedTargetFile) + "_AutoSubtitles.srt";
                            srtFile = Path.Combine(Path.GetDirectoryName(this.SpecifiedTargetFile), srtFile);

                            if (NativeImplementation.FileAccess.FileExists(srtFile))
                                srtFile = GetDuplicateFileNewName(srtFile);

                            NativeImplementation.FileAccess.CopyFile(this._tempAutoSRTPath, srtFile);
                        }
                    }
                    catch { }
                    // The temp path is cleared once the target exists, so GetState saves none for
                    // a finished task.
                    this._tempFilePath = string.Empty;
				}
                catch (Exception ex)
                {
                    UpdateProcessState(VD.Core.Enums.TaskStatus.EndedWithError);
                    this.LastError = ex;
                }
            }
			else
			{
				VideoCache.Instance.DeleteCacheItem(_tempFilePath);
				this.DeleteTempFile();
			}
			this.ReleaseCacheItem();
		}

		/// <summary>
		/// Builds the default target file name from the name pattern and the resource info, adding
		/// the extension of the chosen mirror or of the profile's format. ConversionProfile must be
		/// set.
		/// </summary>
		private string GetSilentFileName()
		{
			if (this.VideoResourceInfo == null)
				this.VideoResourceInfoRenew();

			InitialResourceInfo videoResourceInfo = this.VideoResourceInfo;
			if (videoResourceInfo == null)
				return "Video.mp4";
			string fileName = string.Empty;

            // The application setting wins over the profile's pattern, and "%title%" is used when
            // both are empty.
            string fileNameFormat = string.IsNullOrEmpty(ApplicationSettings.Instance.OutputFileFormat) ? ConversionProfile.FeedFileNameFormat : ApplicationSettings.Instance.OutputFileFormat;
			if (string.IsNullOrEmpty(fileNameFormat))
                fileNameFormat = "%title%";

			if (!string.IsNullOrWhiteSpace(fileNameFormat))
			{
                fileName = fileNameFormat;

                // Tokens are replaced with their leading % only, and every % left is removed
                // below: "%title% - %res%" with title "Clip" and height 720 becomes "Clip% -
                // 720p%", then "Clip - 720p" before FormatFileName. The Contains checks look for
                // the bare word anywhere in the current name, including text already substituted.
                if (fileName.Contains("title"))
                {
                    fileName = fileName.Replace("%title", videoResourceInfo.Title);
                }
                if (fileName.Contains("brand"))
                {
                    fileName = fileName.Replace("%brand", "TelmeLin");
                }
                if (fileName.Contains("length") && videoResourceInfo != null && videoResourceInfo.Duration != null)
                {
                    var durationArray = videoResourceInfo.Duration.Split(Convert.ToChar(":"));

                    string durationFormated;

                    // Durations become h/m/s text and a zero hour is dropped: "01:02:03" gives
                    // "01h02m03s", "00:04:31" gives "04m31s", and "04:31" gives "04m31s". The
                    // download and upload times below are formatted the same way.
                    if (durationArray.Length == 3)
                        durationFormated = durationArray[0] + "h" + durationArray[1] + "m" + durationArray[2] + "s";
                    else
                        durationFormated = durationArray[0] + "m" + durationArray[1] + "s";

                    durationFormated = durationFormated.Replace("00h", string.Empty);

                    fileName = fileName.Replace("%length", durationFormated);
                }
                if (fileName.Contains("download-date"))
                {
                    fileName = fileName.Replace("%download-date", DateTime.Now.ToString("yyyy-MM-dd"));
                }
                if (fileName.Contains("%download-time"))
                {
                    var timeArray = DateTime.Now.ToString("HH:mm:ss").Split(Convert.ToChar(":"));

                    string timeFormated;

                    if (timeArray.Length == 3)
                        timeFormated = timeArray[0] + "h" + timeArray[1] + "m" + timeArray[2] + "s";
                    else
                        timeFormated = timeArray[0] + "m" + timeArray[1] + "s";
                    timeFormated = timeFormated.Replace("00h", string.Empty);

                    fileName = fileName.Replace("%download-time", timeFormated);
                }
                if (fileName.Contains("upload-date") && videoResourceInfo != null)
                {
                    if (videoResourceInfo.UploadDate.HasValue)
                        fileName = fileName.Replace("%upload-date", videoResourceInfo.UploadDate.HasValue
                            ? videoResourceInfo.UploadDate.Value.ToString("yyyy-MM-dd") : DateTime.Now.ToString("yyyy-MM-dd"));
                }
                if (fileName.Contains("upload-time") && videoResourceInfo != null)
                {
                    if (videoResourceInfo.UploadDate.HasValue)
                    {
                        string uploadTime = (videoResourceInfo.UploadDate.HasValue
                            ? videoResourceInfo.UploadDate.Value.ToString("HH:mm:ss") : DateTime.Now.ToString("HH:mm:ss"));
                        var uploadTimeArray = uploadTime.Split(Convert.ToChar(":"));
                        string uploadTimeFormated;
                        if (uploadTimeArray.Length == 3)
                            uploadTimeFormated = uploadTimeArray[0] + "h" + uploadTimeArray[1] + "m" + uploadTimeArray[2] + "s";
                        else
                            uploadTimeFormated = uploadTimeArray[0] + "m" + uploadTimeArray[1] + "s";

                        uploadTimeFormated = uploadTimeFormated.Replace("00h", string.Empty);
                        fileName = fileName.Replace("%upload-time", uploadTimeFormated);
                    }
                }
                if (fileName.Contains("source"))
                {
                    // "%source" is the handler's name; "%cat" is always "unknown" and "%size" is
                    // removed.
                    fileName = fileName.Replace("%source", HandlerType.Name);
                }
                if (fileName.Contains("cat"))
                {
                    fileName = fileName.Replace("%cat", "unknown");
                }
                if (fileName.Contains("format"))
                {
                    fileName = fileName.Replace("%format", ConversionProfile.FileFormat);
                }
                if (fileName.Contains("res"))
                {
                    string resulution = string.Empty;
                    if (ConversionProfile.Height > 0)
                        resulution = ConversionProfile.Height.ToString() + "p";

                    fileName = fileName.Replace("%res", resulution);
                }
                if (fileName.Contains("size"))
                {
                    fileName = fileName.Replace("%size", string.Empty);
                }

				fileName = fileName.Replace("%", string.Empty);
				fileName = Utils.FormatFileName(fileName);
			}
			
			// An empty pattern result falls back to "<title> [TelmeLin]".
			if (string.IsNullOrWhiteSpace(fileName))
				fileName = Utils.FormatFileName(string.Format("{0} [TelmeLin]", videoResourceInfo.Title));

			// The extension first comes from the mapped URL and the mirrors suitable for the
			// profile; it is replaced by the profile's format, with a leading dot added if
			// missing, when the profile can convert to it.
			string extension = ".mp4";
			if (videoResourceInfo != null)
			{
				var list = ConversionProfileManager.FindSuitableMirror(
					videoResourceInfo.Mirrors, this.ConversionProfile, false);
				extension = BaseResolver.GetFileFormat(videoResourceInfo.MappedUrl, list.ToArray());
			}
			
			string filePath = fileName + extension;
            if (!string.IsNullOrEmpty(ConversionProfile.FileFormat))
                if (SupportedFormats.CanConvert(filePath, this.ConversionProfile))
                    extension = this.ConversionProfile.FileFormat.StartsWith(".", StringComparison.InvariantCulture) ? this.ConversionProfile.FileFormat : ("." + this.ConversionProfile.FileFormat);
			return fileName + extension;
		}

        /// <summary>
        /// Disposes and clears both segment lists; allSegments keeps its references until the next
        /// run replaces it.
        /// </summary>
        private void CloseSegments()
		{
			this.CloseSegmentsBase(this.Segments);
			this.CloseSegmentsBase(this._audioSegments);
		}

		private void CloseSegmentsBase(IList<Segment> segments)
		{
			if (segments != null)
			{
				lock (segments)
				{
					foreach (Segment segment in segments)
					{
						segment.Dispose();
					}
					segments.Clear();
				}
			}
		}

        /// <summary>
        /// Reports whether every listed worker task has completed, faulted or been canceled,
        /// working on a copy taken under the lock. With a positive timeout each checked task is
        /// removed from _threads in both branches, so the result covers only that snapshot and the
        /// timeout is not used as a wait. With zero or less the list is cleared only when all tasks
        /// stopped.
        /// </summary>
        private bool AllWorkersStopped(int timeOut, bool terminateThreads)
        {
            bool val = true;

            System.Threading.Tasks.Task[] threadsArray;
            lock (this._threads)
            {
                threadsArray = this._threads.ToArray();
            }

            if (timeOut > 0)
            {
                
                foreach (System.Threading.Tasks.Task t in threadsArray)
                {
                    var taskStopped = t.IsCompleted || t.IsCanceled || t.IsFaulted;
                    val &= taskStopped;

                    if (!terminateThreads && taskStopped)
                    {
                        lock (this._threads)
                        {
                            this._threads.Remove(t);
                        }
                    }
                    else
                        lock (this._threads)
                        {
                            this._threads.Remove(t);
                        }
                }
            }
            else
            {
                foreach (System.Threading.Tasks.Task t in threadsArray)
                {
                    val &= t.IsCanceled || t.IsCompleted || t.IsFaulted;
                }
                if (val)
                {
                    lock (this._threads)
                    {
                        this._threads.Clear();
                    }
                }
            }
            return val;
        }

        /// <summary>
        /// Progress from the converter. For live streams and for dumps reporting Downloading, the
        /// value is stored as TotalTransfered; otherwise it is a conversion percentage capped at
        /// 100. Downloaded is then raised for the task and its master.
        /// </summary>
        void Converter_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (null != ResourceLocation && ResourceLocation.IsLive)
            {
                TotalTransfered = e.ProgressPercentage;
                PercentOfCompletion = 0;
                Status = InternalStatus;
            }
            else
            if (e.UserState != null && e.UserState is VD.Core.Enums.TaskStatus && ((VD.Core.Enums.TaskStatus)e.UserState) == VD.Core.Enums.TaskStatus.Downloading)
            {
                TotalTransfered = e.ProgressPercentage;
                Status = InternalStatus;
            }
            else
            {
                PercentOfCompletion = e.ProgressPercentage > 100 ? 100 : e.ProgressPercentage;
            }
            
            if (null != Downloaded)
                Downloaded(this, new EventArgs());
            if (MasterTask != null)
            {
                if (MasterTask.Downloaded != null)
                    MasterTask.Downloaded(MasterTask, new EventArgs());
            }
        }

		/// <summary>
		/// Probes mirrors in the selector's order, at most Mirrors.Count times, until one reports
		/// the expected size. Without a match the resume offset is dropped and further locations
		/// are taken from the selector and probed; with a match one more location is taken and no
		/// stream is returned. Without mirrors the resource location itself is probed.
		/// </summary>
		private RemoteFileInfo GetInfo(out Stream stream, out ResourceLocation location, bool useProxy)
		{
            var remoteFileInfo = (RemoteFileInfo)null;
            if (this.Mirrors != null && this.Mirrors.Count > 0)
            {
                for (int i = 0; i < this.Mirrors.Count && (remoteFileInfo == null || remoteFileInfo.FileSize != this.ExpectedFileSize); i++)
                {
                    location = this.MirrorSelector.GetNextResourceLocation();
                    remoteFileInfo = this._defaultDownloadProvider.GetRemoteResource(location, out stream, true);
                }

                if (remoteFileInfo == null || (remoteFileInfo.FileSize != this.ExpectedFileSize))
                {
                    this._preDownloadedBytes = 0L;

                    location = this.MirrorSelector.GetNextResourceLocation();
                    remoteFileInfo = this._defaultDownloadProvider.GetRemoteResource(this.MirrorSelector.GetNextResourceLocation(), out stream, true);
                }
                else
                {
                    location = this.MirrorSelector.GetNextResourceLocation();
                    stream = null;
                }
            }
            else
            {
                location = this.ResourceLocation;
                remoteFileInfo = this._defaultDownloadProvider.GetRemoteResource(location, out stream, true);
            }
            return remoteFileInfo;
		}

        /// <summary>
        /// Pages whose handler name is on the AdultSites list are not posted; all errors are
        /// ignored.
        /// </summary>
        private void NotifyTwitterIntegration()
        {
            try
            {
                VideoDownloadHandler handler = VideoPageUrl.GetHandlerByURL();

                if (!string.IsNullOrEmpty(VideoDownloadExtension.AdultSites.FirstOrDefault(site => site == handler.Name)))
                    return;

                if (NativeImplementation.IntegrationManager != null)
                    NativeImplementation.IntegrationManager.PostToTwitter(LocExtension.GetString("FacebookEventMessage_Downloaded"), VideoPageUrl, true);
            }
            catch { }
        }

		/// <summary>
		/// Prepares a resumed download on the background task. Each attempt sets Preparing, gets
		/// the remote info or reuses the saved file URL, and builds the HTTP client and request for
		/// video and audio. The finally block sets Prepared after success or ends the task with an
		/// error, and only after success does the method go on to start the segments.
		/// </summary>
		private void RestartDownload()
		{
			var retryCount = 0;
            System.Net.Http.HttpClient http = null;
            System.Net.Http.HttpRequestMessage request = null;
            System.Net.Http.HttpClient httpAudio = null;
            System.Net.Http.HttpRequestMessage requestAudio = null;
            System.IO.Stream targetStream1 = null;
            try
            {
                while (true)
                {
                    LastError = null;
                    Status = VD.Core.Enums.TaskStatus.Preparing;
                    retryCount++;
                    try
                    {
                        Stream responseStreamIgnore;
                        ResourceLocation resourceLocation;
                        // A resume with saved remote info skips probing and uses the saved file
                        // URL.
                        if (!this.IsResumed || this.RemoteFileInfo == null)
                        {
                            this.RemoteFileInfo = this.GetInfo(out responseStreamIgnore, out resourceLocation, false);
                        }
                        else
                        {
                            resourceLocation = new ResourceLocation(this.RemoteFileInfo.FileURL);
                        }
                        this.MirrorInUse = resourceLocation;

                        http = this._defaultDownloadProvider.GetHttpClient(resourceLocation, 35000);
                        var downloadTuple = this._defaultDownloadProvider.GetRemoteStreamAsync(resourceLocation).Result;
                        request = downloadTuple.Item3;
                        // Known audio info forces a merge; a new run probes the mirror's related
                        // audio resource, while a resume reuses the saved audio URL.
                        if (this.RemoteAudioFileInfo != null)
                        {
                            this._isMergeTaskNeeded = true;
                            if (!this.IsResumed)
                            {
                                this.RemoteAudioFileInfo = this._defaultDownloadProvider.GetRemoteResource(resourceLocation.RelatedResource, out targetStream1, false);
                                var tupleLoc = this._defaultDownloadProvider.GetRemoteStreamAsync(resourceLocation.RelatedResource).Result;
                                httpAudio = this._defaultDownloadProvider.GetHttpClient(resourceLocation.RelatedResource, 35000);
                                requestAudio = tupleLoc.Item3;
                            }
                            else
                            {
                                this._defaultDownloadProvider.GetRemoteResource(new ResourceLocation(this._remoteAudioFileInfo.FileURL), out targetStream1, false);
                                var tupleLoc = this._defaultDownloadProvider.GetRemoteStreamAsync(new ResourceLocation(this._remoteAudioFileInfo.FileURL)).Result;
                                httpAudio = this._defaultDownloadProvider.GetHttpClient(new ResourceLocation(this._remoteAudioFileInfo.FileURL), 35000);
                                requestAudio = tupleLoc.Item3;
                            }
                        }
                        else
                        {
                            // Without audio info the related resource still gets a client, but no
                            // merge is forced, and a merge flag not restored from saved state is
                            // cleared.
                            if (resourceLocation.RelatedResource != null)
                            {
                                httpAudio = this._defaultDownloadProvider.GetHttpClient(resourceLocation.RelatedResource, 35000);
                                var tupleLoc = this._defaultDownloadProvider.GetRemoteStreamAsync(resourceLocation.RelatedResource).Result;
                                requestAudio = tupleLoc.Item3;
                            }

                            if (this._isMergeTaskNeeded && !this.isFromTaskState)
                                this._isMergeTaskNeeded = false;
                        }
                        break;
                    }
                    catch (Exception exLastError)
                    {
                        LastError = exLastError;

                        // After three failed attempts, the method returns without starting
                        // segments. The finally block then ends the task with an error.
                        if (retryCount >= 3)
                            return;
                        else
                        {
                            Status = VD.Core.Enums.TaskStatus.WaitingForReconnect;
                            System.Threading.Tasks.Task.Delay(5);
                        }
                    }
                }
            }
            finally
            {
                // Status is set to Prepared when the retry loop succeeds. The three-failure
                // return ends the task with an error instead.
                if (LastError != null)
                    UpdateProcessState(VD.Core.Enums.TaskStatus.EndedWithError);
                else
                    Status = VD.Core.Enums.TaskStatus.Prepared;
            }
			this.StartAsyncSegments(http, request, httpAudio, requestAudio);
		}

        /// <summary>
        /// Builds allSegments for this run and starts one worker task per segment. A stream's
        /// segments share one file stream, opened when its first segment has none; segments that
        /// already have a stream are only rerun when unfinished.
        /// </summary>
        private void RunSegmentsAsync()
        {
            // The run's workers know it by the pauses before it began.
            int run = this._pauses;
            this.Status = VD.Core.Enums.TaskStatus.Downloading;
            this.allSegments = new List<Segment>();
            if (_isMergeTaskNeeded)
            {
                // set audio-segment.outputsteam
                if (null != this._audioSegments && this._audioSegments.Count > 0 && this._audioSegments[0].OutputStream == null)
                {
                    Stream targetStream = NativeImplementation.FileAccess.GetFileStream(this._tempAudioFilePath, true);
                    foreach (Segment s in _audioSegments)
                        s.OutputStream = targetStream;
                    Utils.Add<Segment>(allSegments, _audioSegments);
                }
                else if (null != this._audioSegments && this._audioSegments.Count > 0)
                {
                    foreach (Segment s in _audioSegments)
                    {
                        if (s.Transfered < s.TotalToTransfer)
                            allSegments.Add(s);
                    }
                }
            }

            if (this.Segments != null && this.Segments.Count > 0 && this.Segments[0].OutputStream == null)
            {
                Stream targetStream = NativeImplementation.FileAccess.GetFileStream(this._tempFilePath, true);
                foreach (Segment s in Segments)
                    s.OutputStream = targetStream;
                Utils.Add<Segment>(allSegments, Segments);
            }
            else if (null != this.Segments && this.Segments.Count > 0)
            {
                foreach (Segment s in Segments)
                {
                    if (s.Transfered < s.TotalToTransfer)
                        allSegments.Add(s);
                }
            }

            if (ApplicationSettings.Instance.MonitorDiskSpace)
            {
                // The threshold setting is multiplied by 1,000,000 bytes: 500 gives 500,000,000. A
                // free-space result of -1 disables the check, and only the drive of the default
                // directory is examined.
                long thr = (long)ApplicationSettings.Instance.LowSpaceThreshold * 1000 * 1000;
                string driveName = Path.GetPathRoot(ApplicationSettings.Instance.DefaultDirectory);
                long free = Utils.GetTotalFreeSpace(driveName);
                if (free != -1 && free < thr)
                {
                    // Low space stops the run before any worker starts; the status is set directly
                    // rather than through Pause, so _pauses does not change.
                    this.Status = VD.Core.Enums.TaskStatus.Paused;

                    string n0 = "You're running LOW DISK SPACE on drive " + driveName + ". Download will be paused. You can resume it when you free up some space.";
                    LogManager.Instance.Add(new LogItem
                    {
                        Type = LogItemType.Warning,
                        Description = n0,
                        Occured = DateTime.Now
                    });
                    return;
                }
            }
            foreach (Segment segment in this.allSegments)
            {
                // A foreach variable is a new variable on each iteration, so each worker captures
                // its own segment.
                segment.SegmentStarted = DateTime.Now;
                var t = new System.Threading.Tasks.Task(() =>
                    {
                        this.StartSegmentAsync(segment, run);
                    });
                _threads.Add(t);
                t.Start();
            }
        }

        /// <summary>
        /// Runs once the last segment stopped. Any segment in Error marks the task EndedWithError,
        /// for which OnEnding returns early; streams are flushed unless the task is pausing or
        /// paused, and OnEnding is skipped for canceled and paused tasks.
        /// </summary>
        private void OnAllSegmentsFinished()
        {
            foreach (Segment segment in this.allSegments)
            {
                if (segment.State == VD.Core.Enums.SegmentState.Error)
                {
                    this.Status = VD.Core.Enums.TaskStatus.EndedWithError;
                }
                try
                {
                    if (InternalStatus != VD.Core.Enums.TaskStatus.Pausing && InternalStatus != VD.Core.Enums.TaskStatus.Paused)
                        segment.OutputStream.Flush();
                }
                catch (Exception) { }
            }

            if (null != this.statusCheckTimer)
            {
                if (this.statusCheckTimer.IsRunning)
                    this.statusCheckTimer.Stop();
            }

            if (InternalStatus != VD.Core.Enums.TaskStatus.Canceling && InternalStatus != VD.Core.Enums.TaskStatus.Canceled && InternalStatus != VD.Core.Enums.TaskStatus.Pausing
                && InternalStatus != VD.Core.Enums.TaskStatus.Paused)
            {
                OnEnding();
            }

            OnEndingWasRun = true;
            if (Downloaded != null)
                Downloaded(this, new EventArgs());
        }

        /// <summary>
        /// Downloads one segment's byte range into the shared output stream. It skips finished
        /// segments, opens a ranged request when needed, and reads in buffer-sized chunks until the
        /// range or stream ends, the task is canceled or paused, or a later run began; the last
        /// segment to stop then ends the job.
        /// </summary>
        private async System.Threading.Tasks.Task SegmentProcAsync(Segment segment, int run)
		{
            segment.LastError = null;
            bool stop;
            try
            {
                var url = segment.Request.RequestUri.ToString();
                // A segment whose end is known and has nothing left to transfer is marked Finished
                // without opening a connection, and stops as any other segment does. This lets
                // resumed jobs skip ranges that are already complete.
                if (segment.EndPosition > 0 && segment.MissingTransfer <= 0L)
                {
                    segment.State = VD.Core.Enums.SegmentState.Finished;
                    goto segmentStopped;
                }

                segment.State = VD.Core.Enums.SegmentState.Connecting;
                Stream responseStream;
                
                
                // A segment that starts past byte zero, or that is part of a forced split, needs
                // its own ranged request built from StartPosition, where a resumed segment goes
                // on, and EndPosition. A segment from offset zero reuses the shared request
                // prepared earlier.
                if (segment.InitialStartPosition > 0 || segment.ForceMultiSegments)
                {
                    var location = new ResourceLocation(segment.CurrentURL);
                    location.InitialPosition = segment.StartPosition;
                    location.EndPosition = segment.EndPosition;

                    var response = await this._defaultDownloadProvider.GetRemoteStreamAsync(location);
                    responseStream = response.Item2;
                }
                else
                {
                    // Offset-zero segments send the shared request and complete once headers are
                    // read, so the body is streamed rather than buffered.
                    var response = await segment.DownloadClient.SendAsync(segment.Request, HttpCompletionOption.ResponseHeadersRead);
                    var stream = await response.Content.ReadAsStreamAsync();
                    responseStream = stream;
                }

                using (responseStream)
                {
                    segment.State = VD.Core.Enums.SegmentState.Downloading;
                    segment.CurrentTry = 0;

                    // The speed-limit setting is multiplied by 1024 and caps the buffer size: a
                    // limit of 8 gives an 8192-byte buffer, while 0 keeps 32768.
                    long maxDownloadSpeedLimit = ApplicationSettings.Instance.MaxDownloadSpeedLimit * 1024;
                    long bufferSize = maxDownloadSpeedLimit > 0 ? Math.Min(BufferSize, maxDownloadSpeedLimit) : BufferSize;
                    var buffer = new byte[bufferSize];
                    int bytesRead;
                    if (statusCheckTimer != null)
                    {
                        if (!statusCheckTimer.IsRunning)
                            statusCheckTimer.Start();
                    }

                    // The first segment to start reading creates the shared 100 ms timer; later
                    // segments restart it when it is stopped.
                    if (null == statusCheckTimer)
                    {
                        statusCheckTimer = new PclTimer(TimeSpan.FromMilliseconds(100), () =>
                        {
                            this.UpdateProcessState(InternalStatus);
                        }, false);
                        statusCheckTimer.Start();
                    }
                    
                    long lastTransfer = 0;
                    do
                    {
                        Thread.Sleep(1);

                        bytesRead = await responseStream.ReadAsync(buffer, 0, buffer.Length);
                        // A read that returns after a pause belongs to the paused run: neither it nor
                        // the end of its stream is written, as the resumed run asks again from the
                        // bytes written so far.
                        if (run != this._pauses)
                            break;

                        // Cuts the last read at the segment's end: StartPosition 990, EndPosition
                        // 1000 and 32768 bytes read write only 10. Nothing left means the segment
                        // is complete.
                        if (segment.EndPosition > 0 && segment.StartPosition + bytesRead > segment.EndPosition)
                        {
                            bytesRead = (int)(segment.EndPosition - segment.StartPosition);
                            if (bytesRead <= 0)
                            {
                                segment.StartPosition = segment.EndPosition;
                                break;
                            }
                        }

                        if (bytesRead > 0)
                        {
                            // Segments of one file share a stream, so seeking and writing happen
                            // together under its lock; otherwise another segment could move
                            // Position between the two.
                            lock (segment.OutputStream)
                            {
                                // A pause since the read is seen here, where the chunk is written.
                                if (run != this._pauses)
                                    break;
                                segment.OutputStream.Position = segment.StartPosition;
                                segment.OutputStream.Write(buffer, 0, bytesRead);
                                segment.IncreaseStartPosition(bytesRead);
                            }

                            lastTransfer += bytesRead;
                        }

                        if (segment.EndPosition > 0 && segment.StartPosition >= segment.EndPosition)
                        {
                            segment.StartPosition = segment.EndPosition;
                            break;
                        }

                        // Cancel and pause both stop the worker and mark the segment Canceled, not
                        // Finished.
                        if (InternalStatus == VD.Core.Enums.TaskStatus.Canceling || InternalStatus == VD.Core.Enums.TaskStatus.Canceled)
                        {
                            segment.State = VD.Core.Enums.SegmentState.Canceled;
                            break;
                        }

                        if (InternalStatus == VD.Core.Enums.TaskStatus.Pausing || InternalStatus == VD.Core.Enums.TaskStatus.Paused)
                        {
                            segment.State = VD.Core.Enums.SegmentState.Canceled;
                            break;
                        }
                    } while (bytesRead > 0 && this.Status != VD.Core.Enums.TaskStatus.Paused);

                    buffer = null;
                    if (run == this._pauses)
                        segment.IncreaseStartPosition(0L);
                }
            }
            catch (Exception) when (run != this._pauses)
            {
                // A paused run's late failure is not the segment's: the resumed run may be using it.
            }
            catch (IOException ex)
            {
                // IO errors mark the segment failed without logging; other errors are also logged
                // as warnings.
                segment.State = VD.Core.Enums.SegmentState.Error;
                segment.LastError = ex;
            }
            catch (Exception ex)
            {
                segment.State = VD.Core.Enums.SegmentState.Error;
                segment.LastError = ex;
                LogManager.Instance.Add(new LogItem { Exception = null, Occured = DateTime.Now, Type = LogItemType.Warning, Description = segment.LastError.Message });
            }
            finally
            {
                // Totals are refreshed even when the segment failed, so the UI shows what was
                // actually written. A paused run leaves them to the resumed one.
                if (run == this._pauses)
                {
                    this.UpdateProcessState(InternalStatus);
                    segment.InputStream = null;
                }
            }
            segmentStopped:
            // Once resumed, the segment and the job's end belong to the new run.
            if (run != this._pauses && InternalStatus != VD.Core.Enums.TaskStatus.Paused)
                return;
            segment.IsRunning = false;

            // Last?
            stop = false;
            // The segment marks itself stopped first and then checks all others, so only a worker
            // that sees none running ends the job, stopping and dropping the timer.
            foreach (Segment seg in this.allSegments)
            {
                if (seg.IsRunning)
                {
                    stop = true;
                    break;
                }
            }
            if (false == stop)
            {
                try
                {
                    if (null != statusCheckTimer)
                    {
                        statusCheckTimer.Stop();
                        statusCheckTimer = null;
                    }
                }
                catch { }
                this.OnAllSegmentsFinished();
            }

		}

		/// <summary>
		/// Prepares a new HTTP download on the background task. Up to three attempts each take the
		/// next mirror from the selector, record it, note the trim duration, audio merge and
		/// subtitles, and get the video info, client and request. After three failures one last
		/// attempt uses ResourceLocation directly; if that fails too the task ends with an error.
		/// Segments start only after preparation succeeds.
		/// </summary>
		private async void StartAsyncDownloadThreadProc()
		{
			this.Status = VD.Core.Enums.TaskStatus.Preparing;
			int currentTry = 0;
            var prepared = false;
            System.Net.Http.HttpClient http = null;
            System.Net.Http.HttpClient httpAudio = null;
            System.Net.Http.HttpRequestMessage request = null;
            System.Net.Http.HttpRequestMessage requestAudio = null;
            
            while (true)
            {
                LastError = null;
                // A cancel during preparation returns the task to NeedToPrepare.
                if (InternalStatus == VD.Core.Enums.TaskStatus.Canceling)
                {
                    Status = VD.Core.Enums.TaskStatus.NeedToPrepare;
                    return;
                }
                Status = VD.Core.Enums.TaskStatus.Preparing;
                currentTry++;

                try
                {
                    // The selector is only created once, so each retry moves on to the next mirror
                    // in frame-rate order.
                    Mirrors = new List<ResourceLocation>((Mirrors.ToList().OrderByDescending(m => m.Fps)));

                    if (this.MirrorSelector == null)
                        this.MirrorSelector = new SequentialMirrorSelector(Mirrors);
                    var downloadLocation = Mirrors != null && Mirrors.Count > 0 ? this.MirrorSelector.GetNextResourceLocation() : this.ResourceLocation;
                    MirrorInUse = downloadLocation;
                    var ext = BaseResolver.GetFileFormat(downloadLocation, Mirrors.ToArray());

                    if (!string.IsNullOrEmpty(ConversionProfile.InitTimeline))
                    {
                        try
                        {
                            TimeSpan result = TimeSpan.Zero;
                            TimeSpan duration = TimeSpan.Zero;
                            // Unparsable timeline values leave zero; the length shown becomes the
                            // trim duration, with a zero hour dropped.
                            TimeSpan.TryParse(ConversionProfile.InitTimeline, out result);
                            TimeSpan.TryParse(ConversionProfile.DurationTimeline, out duration);
                            VideoLength = StringHelper.GetTimeFromSeconds(duration.TotalSeconds.ToString(), SRTHelper.FromTime.Seconds);
                            if (VideoLength.StartsWith("00:", StringComparison.CurrentCulture) && VideoLength.Length == 8)
                            {
                                VideoLength = VideoLength.Substring(3, VideoLength.Length - 3);
                            }
                            DurationFormatted = VideoLength;
                        }
                        catch { }
                    }

                    if (downloadLocation.RelatedResource != null)
                    {
                        _isMergeTaskNeeded = true;
                        var response = await this._defaultDownloadProvider.GetRemoteStreamAsync(downloadLocation.RelatedResource);
                        this.RemoteAudioFileInfo = response.Item1;
                        httpAudio = this._defaultDownloadProvider.GetHttpClient(downloadLocation.RelatedResource, 35000);
                        requestAudio = response.Item3;
                    }

                    try
                    {
                        var hasSRT = !string.IsNullOrEmpty(downloadLocation.SRTData);
                        var hasAutoSRT = !string.IsNullOrEmpty(downloadLocation.AutoSRTData);

                        // SRT FILE?
                        if (hasSRT)
                        {
                            _isSRTTaskNeeded = true;
                            _SRTData = downloadLocation.SRTData;
                            // Subtitle temp files sit beside the video temp file, named after it
                            // with ".srt" or "_AutoSubtitles.srt".
                            string srtFile = Path.GetFileNameWithoutExtension(this._tempFilePath) + ".srt";
                            _tempSRTPath = Path.Combine(Path.GetDirectoryName(this._tempFilePath), srtFile);

                        }
                        if (hasAutoSRT)
                        {
                            _isAutoSRTTaskNeeded = true;
                            _AutoSRTData = downloadLocation.AutoSRTData;
                            string srtFile = Path.GetFileNameWithoutExtension(this._tempFilePath) + "_AutoSubtitles.srt";
                            _tempAutoSRTPath = Path.Combine(Path.GetDirectoryName(this._tempFilePath), srtFile);
                        }
                    }
                    catch { }
                    var downloadTupple = await this._defaultDownloadProvider.GetRemoteStreamAsync(downloadLocation);
                    this.RemoteFileInfo = downloadTupple.Item1;


                    http = this._defaultDownloadProvider.GetHttpClient(downloadLocation, 35000);
                    request = downloadTupple.Item3;

                    prepared = true;
                    break;
                }
                catch (Exception lastError)
                {
                    this.LastError = lastError;
                    if (currentTry >= 3)
                        break;
                    else
                        Status = VD.Core.Enums.TaskStatus.WaitingForReconnect;
                }
            }
            
            if (!prepared)
            {
			    // Three failures end the loop with currentTry at 3, which leads to this last
			    // attempt on the resource location itself.
			    if (currentTry == 3)
			    {
				    try
				    {
					    this.Status = VD.Core.Enums.TaskStatus.Preparing;
					    currentTry++;
                        if (_isMergeTaskNeeded && this.ResourceLocation.RelatedResource != null)
                        {
                            var responseRelated = await this._defaultDownloadProvider.GetRemoteStreamAsync(this.ResourceLocation.RelatedResource);
                            this.RemoteAudioFileInfo = responseRelated.Item1;
                            httpAudio = this._defaultDownloadProvider.GetHttpClient(this.ResourceLocation.RelatedResource, 35000);
                            requestAudio = responseRelated.Item3;
                        }
					    var downloadTuple = await this._defaultDownloadProvider.GetRemoteStreamAsync(this.ResourceLocation);
					    this.RemoteFileInfo = downloadTuple.Item1;
					    http = this._defaultDownloadProvider.GetHttpClient(this.ResourceLocation, 35000);
					    request = downloadTuple.Item3;
				    }
				    catch
				    {
                        this.UpdateProcessState(VD.Core.Enums.TaskStatus.EndedWithError);
					    return;
				    }
			    }
			    else
			    {
                    this.UpdateProcessState(VD.Core.Enums.TaskStatus.EndedWithError);
				    return;
			    }
            }

            try
            {
                LastError = null;
                this.StartAsyncSegments(http, request, httpAudio, requestAudio);
            }
            catch (Exception ex)
            {
                LastError = ex;
                Status = VD.Core.Enums.TaskStatus.EndedWithError;
            }
		}

		/// <summary>
		/// Resumes on a background task through RestartDownload.
		/// </summary>
		private void StartPrepared()
		{
			this._mainThread = new System.Threading.Tasks.Task(RestartDownload);
			this._mainThread.Start(); 
		}

		/// <summary>
		/// Dumps an RTMP stream into the temp file through the converter on the background task.
		/// OnEnding runs unless the task is being canceled; OnEndingWasRun and Downloaded follow in
		/// every case.
		/// </summary>
		private void StartRtmpDownloadThreadProc()
		{
			Status = VD.Core.Enums.TaskStatus.Preparing;

			try
			{
				if (this.ResourceLocation.ChunksUrl != null && this.ResourceLocation.ChunksUrl.Count > 0)
					this.DumpRTMPStream(this._tempFilePath, (RTMPResourceLocation)this.ResourceLocation);
				else
                    this.DumpRTMPStream(this._tempFilePath, (VD.Core.Models.RTMPResourceLocation)this.ResourceLocation);
			}
			catch (Exception lastError)
			{
				this.LastError = lastError;
				Status = VD.Core.Enums.TaskStatus.EndedWithError; 
			}

			if (InternalStatus != VD.Core.Enums.TaskStatus.Canceling)
			{
				OnEnding();
			}

            OnEndingWasRun = true;
            if (Downloaded != null)
                Downloaded(this, new EventArgs());
		}

		/// <summary>
		/// Dumps an F4M stream to the path passed as task state. HTTP-protocol manifests use the
		/// converter's Adobe dumper, others the generic one. A live stream still reaches OnEnding
		/// while canceling, so what was recorded is processed.
		/// </summary>
		private void StartF4MDownloadThreadProc(object targetPath)
		{
			Status = VD.Core.Enums.TaskStatus.Preparing;

			try
			{
				if (((F4MResourceLocation)ResourceLocation).F4mProtocol == F4MProtocol.HTTP)
                    this.DumpF4MAdobeStream((string)targetPath, (VD.Core.Models.F4MResourceLocation)this.ResourceLocation);
				else
                    this.DumpF4MStream((string)targetPath, (VD.Core.Models.F4MResourceLocation)this.ResourceLocation);
			}
			catch (Exception lastError)
			{
				this.LastError = lastError;
                Status = VD.Core.Enums.TaskStatus.EndedWithError;
			}

			if (InternalStatus != VD.Core.Enums.TaskStatus.Canceling || this.IsLive)
            {
				OnEnding();
            }

            OnEndingWasRun = true;
            if (Downloaded != null)
                Downloaded(this, new EventArgs());
		}

        /// <summary>
        /// Marks the segment running and, on resume, asks for the rest of the file from the bytes
        /// already transferred when that stream's server accepts ranges. SegmentProcAsync is
        /// started without being awaited; the segment's own end handling decides when the job ends.
        /// </summary>
        private void StartSegmentAsync(Segment segment, int run)
        {
            segment.IsRunning = true;
            if (this.IsResumed && segment.Transfered > 0L)
            {
                if (!segment.IsAudio)
                {
                    if (this.RemoteFileInfo != null && this.RemoteFileInfo.AcceptRanges)
                    {
                        // An open-ended range: 4096 bytes already transferred sends "bytes=4096-".
                        segment.Request.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(segment.Transfered, null);
                    }
                }
                else
                {
                    if (this.RemoteAudioFileInfo != null && this.RemoteAudioFileInfo.AcceptRanges)
                    {
                        segment.Request.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(segment.Transfered, null);
                    }
                }
            }
            SegmentProcAsync(segment, run);
        }

		/// <summary>
		/// Video segments must be built first, since StartVideoSegments closes both segment lists
		/// before StartAudioSegments rebuilds the audio one.
		/// </summary>
		private void StartAsyncSegments(System.Net.Http.HttpClient http, System.Net.Http.HttpRequestMessage request, System.Net.Http.HttpClient httpAudio, System.Net.Http.HttpRequestMessage requestAudio)
		{
            StartVideoSegments(http, request);
            StartAudioSegments(httpAudio, requestAudio);
            
            this.RunSegmentsAsync();
		}

        /// <summary>
        /// Resumed segments keep their ranges and only get the new client and request. A new
        /// download gets one segment over the whole file, or the segments MinSizeSegmentCalculator
        /// returns when asked for 5 on a handler named "youtube"; old workers and segments are
        /// dropped first.
        /// </summary>
        private void StartVideoSegments(System.Net.Http.HttpClient http, System.Net.Http.HttpRequestMessage request)
        {
            if (IsResumed && Segments != null && Segments.Count > 0)
            {
                foreach (Segment segment in Segments)
                {
                    if (!segment.IsAudio)
                    {
                        segment.DownloadClient = http;
                        segment.Request = request;
                    }
                }
                return;
            }

            // By default the whole file is one segment. The end is not included, as SegmentProcAsync
            // reads it, so it is FileSize, for example 0 to 1000 for 1000 bytes.
            CalculatedSegment[] videoSegments = new CalculatedSegment[]
                {
                    new CalculatedSegment(0, this.RemoteFileInfo.FileSize),
                };

            var forceMultiSegments = _defaultDownloadHandler.Name.ToLower() == "youtube";
            if (forceMultiSegments)
            {
                MinSizeSegmentCalculator segCalc = new MinSizeSegmentCalculator();
                videoSegments = segCalc.GetSegments(5, RemoteFileInfo);
            }
            
            lock (this._threads)
                this._threads.Clear();

            this.CloseSegments();
            
            for (var i = 0; i < videoSegments.Length; i++)
            {
                // Every segment starts with the shared request; forced splits build their own
                // ranged requests from CurrentURL in SegmentProcAsync.
                var segment = new Segment { Request = request, DownloadClient = http, IsWaiting = true };

                if (forceMultiSegments)
                    segment.ForceMultiSegments = true;
                segment.CurrentURL = this.RemoteFileInfo.FileURL;

                segment.Index = i;
                segment.InitialStartPosition = videoSegments[i].StartPosition;
                segment.StartPosition = videoSegments[i].StartPosition;
                segment.EndPosition = videoSegments[i].EndPosition;

                this.Segments.Add(segment);
            }
        }

		/// <summary>
		/// Picks the download procedure by location type: F4M gets the target file as task state,
		/// RTMP goes through the converter, and anything else is a segmented HTTP download. Each
		/// starts on a new background task stored in _mainThread.
		/// </summary>
		private void StartToPrepare()
		{
			this._preDownloadedBytes = 0L;
			if (ResourceLocation is F4MResourceLocation)
			{
				this._mainThread = new System.Threading.Tasks.Task((object targetPath)=>{
                        this.StartF4MDownloadThreadProc(targetPath);
                }, SpecifiedTargetFile);
				this._mainThread.Start();
				return;
			}
			if (ResourceLocation is RTMPResourceLocation)
			{
				this._mainThread = new System.Threading.Tasks.Task(StartRtmpDownloadThreadProc);
				this._mainThread.Start();
				return;
			}
			this._mainThread = new System.Threading.Tasks.Task(StartAsyncDownloadThreadProc);
			this._mainThread.Start();
		}

        /// <summary>
        /// Builds audio segments only when an audio client exists, asking the calculator for 3
        /// segments on a "youtube" handler. It relies on StartVideoSegments having already closed
        /// the old audio segments, and RemoteAudioFileInfo must be set.
        /// </summary>
        private void StartAudioSegments(System.Net.Http.HttpClient httpAudio, System.Net.Http.HttpRequestMessage requestAudio)
        {
            if (httpAudio == null)
                return;

            if (this.IsResumed && null != this._audioSegments && this._audioSegments.Count > 0)
            {
                foreach (Segment segment in this._audioSegments)
                {
                    segment.DownloadClient = httpAudio;
                    segment.Request = requestAudio;
                }
                return;
            }

            CalculatedSegment[] audioSegments = new CalculatedSegment[]
                {
                    new CalculatedSegment(0, this.RemoteAudioFileInfo.FileSize),
                };

            var forceMultiSegments = _defaultDownloadHandler.Name.ToLower() == "youtube";
            if (forceMultiSegments)
            {
                MinSizeSegmentCalculator segCalc = new MinSizeSegmentCalculator();
                audioSegments = segCalc.GetSegments(3, RemoteAudioFileInfo);
            }
            
            lock (this._threads)
                this._threads.Clear();

            for (var i = 0; i < audioSegments.Length; i++)
            {
                var segment = new Segment { Request = requestAudio, DownloadClient = httpAudio, IsAudio = true, IsWaiting = true };
                if (forceMultiSegments)
                    segment.ForceMultiSegments = true;
                segment.CurrentURL = this.RemoteAudioFileInfo.FileURL;

                segment.Index = i;
                segment.InitialStartPosition = audioSegments[i].StartPosition;
                segment.StartPosition = audioSegments[i].StartPosition;
                segment.EndPosition = audioSegments[i].EndPosition;
                this._audioSegments.Add(segment);
            }
        }

        /// <summary>
        /// Compares the extension case-sensitively: "a.mp3" gives true, "a.MP3" false.
        /// </summary>
        private bool Mp3File(string specifiedTargetFile)
        {
            if (Path.GetExtension(specifiedTargetFile).Equals(".mp3"))
                return true;
            return false;
        }
	}
}
