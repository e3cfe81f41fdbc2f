/*
 * Builds the state behind a save dialog for one video or a list of videos. It resolves stream
 * information for a URL on a BackgroundWorker, then fills title, duration, thumbnails, file name,
 * size and target folder. One constructor instead takes already-known media details and skips
 * loading. ResourceInfo is the shared state that the name builder, size estimate, mirror choice
 * and option-row visibility all read. Trim bounds push seek positions to the owning window's
 * player, thumbnails arrive from a task through the window's Dispatcher, and confirmation checks
 * disk space, stores folder and template, and raises OkPressed with Result set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using VD.Core;
using VD.Core.Conversion;
using VD.Core.Enums;
using VD.Core.Helpers;
using VD.Core.Interfaces;
using VD.Core.FunctionalityManagement;
using VD.Core.Localization;
using VD.Core.Models;
using VD.Core.Settings;
using VD.Core.Video;
using VD.Core.Video.Resolvers;
using VD.Core.Video.Mp4Parser;
using VD.Core.TalviNia;
using PelsaRex.Instrumentation;
using PelsaRex.UI;
using PelsaRex.UI.Converters;
using PelsaRex.UI.Enums;
using PelsaRex.UI.Helpers;
using PelsaRex.UI.Windows;

namespace PelsaRex.ViewModel
{
    /// <summary>
    /// Implements both the OK/cancel and cancel contracts. CancelPressed is raised both for a plain
    /// cancel and for the settings shortcut, and Result tells the two apart.
    /// </summary>
    public class SaveVideoViewModel : CustomDialogViewModel, IOkCancelViewModel, ICancelViewModel
    {
        /// <summary>
        /// _originalFileName and _originalFolder are set only by the known-media constructor. For
        /// URL loading _originalFolder stays null, so UpdateThumbs falls back to SaveFolder.
        /// </summary>
        private readonly string _originalFileName;
        private readonly string _originalFolder;
        private int _duration;
        private string _fileName;
        /// <summary>
        /// Parsed remote MP4 structure. It is filled on the first remote thumbnail request and
        /// reused by later ones, so GetMp4File runs once per instance.
        /// </summary>
        private Mp4File _mp4File;
        /// <summary>
        /// Stream URL for remote frames. FilterVideoUrlForMp4 empties it for listed hosts. When it
        /// is empty or does not start with http, UpdateThumbs reads the local file instead.
        /// </summary>
        private string _mp4Url;
        private readonly SaveVideo _parent;
        private string _saveFolder;
        private string _thumbnail;
        private BitmapImage _thumbnailImage;
        private string _videoSource;
        private string _videoTitle;
        private List<MovieInfo> _videos;
        private string _selectedOutputFileFormat;
        private readonly ApplicationSettings settings;

        /// <summary>
        /// Gets one entry per successful UpdateThumbs run, naming the temporary frame images of
        /// that run; this class only appends to it.
        /// </summary>
        public List<string> TempFilesPatterns = new List<string>();
        /// <summary>
        /// Filled from outside the class. ExecuteConfirmDialog reads its count to refuse confirming
        /// a named playlist when Videos has entries and nothing is selected.
        /// </summary>
        public List<MovieInfo> SelectedVideos { get; set; } = new List<MovieInfo>();
        private VideoConversionProfile _conversionProfile = null;
        private string _customError = string.Empty;
        private SaveAsLayout _cutLayout = SaveAsLayout.NoThumbnails;
        private bool _cuttingEnabled = true;
        private bool _isAudio = false;
        /// <summary>
        /// VideoInfoText reads this flag together with _isFinalError and _customError: no error
        /// shows the waiting text, an error shows the generic message, and a final error shows
        /// _customError, which holds the first resolver exception message.
        /// </summary>
        private bool _isFetchInfoError = false;
        private bool _isFinalError = false;
        private bool _isLoadingThumbs = false;
        /// <summary>
        /// Trim range in seconds. The setters of LowValue and UpperValue enforce a gap of more than
        /// two seconds between the bounds.
        /// </summary>
        private double _lowValue = 0;
        private ObservableCollection<VideoThumbnail> _previews = new ObservableCollection<VideoThumbnail>();
        private bool _showIntegraionSettings = false;
        private bool _showThumbnails = false;
        private double _upperMaximum = 0;
        private double _upperValue = 0;
        private readonly string _url = string.Empty;
        private bool _videoInfoLoaded = false;
        /// <summary>
        /// 410 is the compact height that every no-thumbnail path restores; UpdateThumbs raises it
        /// to 575 only for the thumbnail layout on tab 1.
        /// </summary>
        private double _windowHeight = 410;
        private bool autoMirrorSelection = true;
        private string fileSize = string.Empty;
        /// <summary>
        /// True for both URL constructors. In single mode it makes IsInputValidated also wait for
        /// VideoInfoLoaded.
        /// </summary>
        private readonly bool isAsyncLoad = false;
        private bool mergeAudio = true;
        private bool videoOnlyMirrorSelected = false;
        /// <summary>
        /// Largest download size reported for ResourceInfo, filled once single-mode info loads.
        /// </summary>
        private long remoteFileSize = 0;
        private bool _embedSubtitlesIntoVideo = false;
        private SubtitleInfo _subtitleSelectedItem = null;
        private AudioTrack _audioTrackSelectedItem = null;
        public InitialResourceInfo ResourceInfo { get; private set; } = null;

        /// <summary>
        /// Multi-download constructor. _url comes from the unfiltered first entry, so videos needs
        /// at least one item, and the worker resolves only that URL. Entries whose names carry the
        /// private or deleted markers are left out of Videos. Assigning Videos switches the dialog
        /// into InMultipleDownloadsMode.
        /// </summary>
        public SaveVideoViewModel(SaveVideo wnd, VideoConversionProfile profile,
            List<MovieInfo> videos, string playlistName = "")
        {
            _url = videos[0].LinkUrl;
            this.PlaylistName = playlistName;
            List<MovieInfo> filteredVideos = videos
                .Where(v => !v.VideoName.Contains("[Private video]") 
                         && !v.VideoName.Contains("[Deleted video]"))
                .ToList();
           
            this.OutputFileFormats = InitOutputFileFormats();
            settings = ApplicationSettings.Instance;
            // An empty stored template falls back to title plus brand. The setter also raises
            // OutputFileFormatExample, whose getter builds a preview through GetFileName.
            this.SelectedOutputFileFormat = string.IsNullOrEmpty(settings.OutputFileFormat)
                ? "%title% %brand%" : settings.OutputFileFormat;
            base.NotifyPropertyChanged(nameof(OutputFileFormatExample));
            isAsyncLoad = true;
            _parent = wnd;
            _conversionProfile = profile;
            // InitTimeline and DurationTimeline are cleared on the shared profile object.
            // FindSuitableMirror branches on InitTimeline, so selection starts from its
            // empty-timeline branch.
            _conversionProfile.InitTimeline = string.Empty;
            _conversionProfile.DurationTimeline = string.Empty;
            Videos = filteredVideos;
            // SetSaveFolder reads ConversionProfile.Identity, so it must run after
            // _conversionProfile is assigned.
            SetSaveFolder();
            BufferedThumbnails = new List<VideoThumbnail>();
            InitCommands();
            // DoWork runs off the UI thread. RunWorkerCompleted runs on the synchronization
            // context captured by RunWorkerAsync, which is the UI thread when the dialog is built
            // there, and that is where properties and bindings are updated.
            var worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(VideoInfoLoader_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(VideoInfoLoader_RunWorkerCompleted);
            worker.RunWorkerAsync();
        }
        
        /// <summary>
        /// Single-URL constructor. Videos stays null, so the dialog is in single mode, and title,
        /// duration, thumbnails and name all wait for the worker to complete.
        /// </summary>
        public SaveVideoViewModel(SaveVideo wnd, VideoConversionProfile profile, string url)
        {
            this.OutputFileFormats = InitOutputFileFormats();
            settings = ApplicationSettings.Instance;
            this.SelectedOutputFileFormat = string.IsNullOrEmpty(settings.OutputFileFormat)
                ? "%title% %brand%" : settings.OutputFileFormat;
            isAsyncLoad = true;
            _parent = wnd;
            _conversionProfile = profile;
            _conversionProfile.InitTimeline = string.Empty;
            _conversionProfile.DurationTimeline = string.Empty;
            _url = url;
            SetSaveFolder();
            BufferedThumbnails = new List<VideoThumbnail>();
            InitCommands();
            var worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(VideoInfoLoader_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(VideoInfoLoader_RunWorkerCompleted);
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Constructor for media whose details are already known. No worker starts, VideoInfoLoaded
        /// is set at once and isAsyncLoad stays false, so IsInputValidated needs only a file name
        /// and a folder. _thumbnailImage is stored before Thumbnail is assigned, so a supplied
        /// bitmap survives unless the thumbnail string is empty or a no-preview marker.
        /// </summary>
        public SaveVideoViewModel(SaveVideo wnd, string videoTitle, string thumbnail, int duration, string source,
            string fileName, string filePath, VideoConversionProfile profile, BitmapImage thumbnailImage = null,
            string videoUrl = "", InitialResourceInfo resourceInfo = null)
        {
            this.OutputFileFormats = InitOutputFileFormats();
            settings = ApplicationSettings.Instance;
            this.SelectedOutputFileFormat = string.IsNullOrEmpty(settings.OutputFileFormat)
                ? "%title% %brand%" : settings.OutputFileFormat;
            VideoInfoLoaded = true;
            _conversionProfile = profile;
            _conversionProfile.InitTimeline = string.Empty;
            _conversionProfile.DurationTimeline = string.Empty;
            AutoMirrorSelection = false;
            _parent = wnd;
            _thumbnailImage = thumbnailImage;
            _mp4Url = FilterVideoUrlForMp4(videoUrl);
            // Cutting is turned off only when there is neither a usable stream URL nor a file
            // name, because UpdateThumbs takes frames from one of those two sources.
            if (string.IsNullOrEmpty(_mp4Url) && string.IsNullOrEmpty(fileName))
            {
                _cuttingEnabled = false;
            }
            BufferedThumbnails = new List<VideoThumbnail>();
            InitCommands();
            VideoTitle = videoTitle;
            Thumbnail = thumbnail;
            Duration = duration;
            base.NotifyPropertyChanged("VideoLength");
            base.NotifyPropertyChanged(nameof(CuttingEnabled));
            base.NotifyPropertyChanged(nameof(ThumbnailImage));
            VideoSource = source;
            FileName = fileName;
            _originalFileName = fileName;
            SaveFolder = filePath;
            _originalFolder = filePath;
            // UpperValue is set before LowValue because the low setter bounds itself by the
            // current upper value. With duration 120, upper becomes 120 (120 > 0 + 1 + 1) and low
            // 0 passes (0 < 119 - 1). With duration 0 both setters reject their values and the
            // range stays 0 to 0. Both setters seek the player, so _parent must already be
            // assigned.
            UpperMaximum = duration;
            UpperValue = duration;
            LowValue = 0;
            base.NotifyPropertyChanged(nameof(LowMaximum));
            base.NotifyPropertyChanged(nameof(UpperMinimum));
            base.NotifyPropertyChanged(nameof(Timeline));
            base.NotifyPropertyChanged(nameof(NewLength));
            base.NotifyPropertyChanged(nameof(NewLengthLabel));
            base.NotifyPropertyChanged(nameof(EmbedSubtitlesIntoVideo));
            VideoInfoLoaded = true;
            // Audio is detected only from the file name's extension, compared in lower case.
            // _isAudio then selects the music folder in SetSaveFolder and ResetFolder.
            if (FileName.ToLower().EndsWith(".mp2")
                || FileName.ToLower().EndsWith(".mp3")
                || FileName.ToLower().EndsWith(".acc")
                || FileName.ToLower().EndsWith(".aac")
                || FileName.ToLower().EndsWith(".wav"))
            {
                _isAudio = true;
            }
            try
            {
                // Frames cover at most the first 30 seconds: duration 95 gives offset 30, duration
                // 12 gives 12. GetThumbnails only starts a task, so this catch sees failures to
                // start it, not errors raised inside UpdateThumbs.
                var offset = (uint)(duration > 30 ? 30 : duration);
                GetThumbnails(0, offset);
            }
            catch { }
            if (duration <= 0 || _isAudio)
            {
                WindowHeight = 410;
            }
            // SetSaveFolder assigns SaveFolder on every path, so the filePath set above is
            // replaced. _originalFolder still holds filePath for UpdateThumbs and IsAutomatedPath.
            SetSaveFolder();
            try
            {
                // The preview path joins filePath with the video title. Any exception from the
                // window's LoadMedia is swallowed.
                string localpath = Path.Combine(filePath, videoTitle);
                _parent.LoadMedia(localpath);
            }
            catch { }
        }

        public string PlaylistName { get; private set; }
        /// <summary>
        /// Preview of the name the current template would give. It goes through GetFileName in UI
        /// mode, which uses SelectedOutputFileFormat and runs even while ResourceInfo is still
        /// null.
        /// </summary>
        public string OutputFileFormatExample
        {
            get
            {
                var handler = _url.GetHandlerByURL();
                string previewText = this.GetFileName(handler, true);
                return previewText;
            }
        }

        /// <summary>
        /// Control positions move down by 15 units in multi-download mode (253 versus 238, and so
        /// on). The audio rows also move up to 280 and 278 when the profile's video codec is
        /// novideo, because SubtitleComboboxVisibility hides the subtitle row for that codec.
        /// </summary>
        public double FolderTextboxLocationTop => InMultipleDownloadsMode ? 253 : 238;
        public double FolderLabelLocationTop => this.InMultipleDownloadsMode ? 255 : 240;
        public double SubtitlesLabelLocationTop => this.InMultipleDownloadsMode ? 295 : 280;
        public double SubtitlesDropdownLocationTop => this.InMultipleDownloadsMode ? 293 : 278;
        public double SubtitleEmbedInVideoTop => this.InMultipleDownloadsMode ? 330 : 315;
        public double AudioTracksLabelLocationTop => this.InMultipleDownloadsMode ? 370  
            : this.ConversionProfile.VideoCodec?.ToLower() == "novideo" ? 280 : 355;
        public double AudioTracksDropdownLocationTop => this.InMultipleDownloadsMode ? 368
            : this.ConversionProfile.VideoCodec?.ToLower() == "novideo" ? 278 : 353;
        /// <summary>
        /// While the field is false, every read reloads it from settings, so a stored true is
        /// picked up. Once true, it is returned as is. The setter writes through to settings and
        /// saves immediately, and does neither when the value is unchanged.
        /// </summary>
        public bool EmbedSubtitlesIntoVideo
        {
            get { if (_embedSubtitlesIntoVideo) return _embedSubtitlesIntoVideo;
                 _embedSubtitlesIntoVideo = settings.EnableEmbedSubtitlesIntoVideo;
                return _embedSubtitlesIntoVideo; }
            set
            {
                if (_embedSubtitlesIntoVideo == value) return;
                _embedSubtitlesIntoVideo = value;
                settings.EnableEmbedSubtitlesIntoVideo = value;
                settings.Save();
            }
        }

        public List<SubtitleInfo> GetSubtitleList => ResourceInfo?.Subtitles;
        /// <summary>
        /// An empty track list is reported as null, the same as a missing one.
        /// </summary>
        public List<AudioTrack> GetAudioTrackList => ResourceInfo?.AudioTracks?.Count > 0 ? ResourceInfo?.AudioTracks : null;
        /// <summary>
        /// Height grows with the visible option rows: 390 with neither combo box, 439 with one of
        /// them, 477 with both.
        /// </summary>
        public double GetCanvasHeight
        {
            get
            {
                if (this.SubtitleComboboxVisibility == Visibility.Visible &&
                    this.AudioTrackComboboxVisibility == Visibility.Visible)
                {
                    return 477;
                }
                else if (this.SubtitleComboboxVisibility == Visibility.Visible ||
                    this.AudioTrackComboboxVisibility == Visibility.Visible)
                {
                    return 439;
                }
                else
                {
                    return 390;
                }
            }
        }
        /// <summary>
        /// Index of the first subtitle flagged as default, or 0 when none is flagged or no info is
        /// loaded.
        /// </summary>
        public int SubtitleDefaultSelectedIndex
        {
            get
            {
                if (ResourceInfo != null)
                {
                    int index = ResourceInfo.Subtitles.FindIndex(x => x.IsDefaultSelected);
                    index = index == -1 ? 0 : index;
                    return index;
                }
                else return 0;
            }
        }
        /// <summary>
        /// Same rule as the subtitle index, using the audio track's IsDefaultTrack flag.
        /// </summary>
        public int AudioTrackDefaultSelectedIndex
        {
            get
            {
                if (ResourceInfo != null)
                {
                    int index = ResourceInfo.AudioTracks.FindIndex(x => x.IsDefaultTrack);
                    index = index == -1 ? 0 : index;
                    return index;
                }
                else return 0;
            }
        }
        /// <summary>
        /// Hidden while info is missing, when there are no subtitles, in multi-download mode, or
        /// when the profile's video codec is novideo in any case. The audio combo box below follows
        /// the same rules without the codec check.
        /// </summary>
        public Visibility SubtitleComboboxVisibility
        {
            get
            {
                return ResourceInfo == null || !(ResourceInfo.Subtitles?.Count > 0) || this.InMultipleDownloadsMode
                    || this.ConversionProfile.VideoCodec?.ToLower() == "novideo"
                    ? Visibility.Hidden
                    : Visibility.Visible;
            }
        }
        public Visibility AudioTrackComboboxVisibility
        {
            get
            {
                return ResourceInfo == null || !(ResourceInfo.AudioTracks?.Count > 0) || this.InMultipleDownloadsMode
                    ? Visibility.Hidden
                    : Visibility.Visible;
            }
        }
        public SubtitleInfo SubtitleSelectedItem
        {
            get => _subtitleSelectedItem;
            set { _subtitleSelectedItem = value; }
        }
        public AudioTrack AudioTrackSelectedItem
        {
            get => _audioTrackSelectedItem;
            set { _audioTrackSelectedItem = value; }
        }

        public string SelectedOutputFileFormat 
        { 
            get => _selectedOutputFileFormat;
            set 
            {   _selectedOutputFileFormat = value;
                base.NotifyPropertyChanged(nameof(SelectedOutputFileFormat));
                base.NotifyPropertyChanged(nameof(OutputFileFormatExample));
            }
        }
        public ObservableCollection<OutputFileFormatViewModel> OutputFileFormats { get; set; }

        /// <summary>
        /// Multi-download mode depends only on Videos being non-null, and only the playlist
        /// constructor assigns it.
        /// </summary>
        public bool InMultipleDownloadsMode => Videos != null;
        public string SaveAsTitle => Videos == null ? "SaveAs".GetString() : "FilenameFormat".GetString();

        public List<MovieInfo> Videos
        {
            get => _videos;
            set 
            {
                _videos = value;
                base.NotifyPropertyChanged(nameof(Videos));
                base.NotifyPropertyChanged(nameof(SaveAsTitle));
                base.NotifyPropertyChanged(nameof(InMultipleDownloadsMode));
            }
        }
        public event EventHandler CancelPressed;
        public event EventHandler OkPressed;
        public event EventHandler OnVideoInfoLoaded;

        /// <summary>
        /// Switching automatic selection on forces VideoOnlyMirrorSelected to read false whatever
        /// its field holds, so both properties are notified together.
        /// </summary>
        public bool AutoMirrorSelection
        {
            get { return autoMirrorSelection; }
            set 
            { 
                autoMirrorSelection = value;
                base.NotifyPropertyChanged(nameof(AutoMirrorSelection));
                base.NotifyPropertyChanged(nameof(VideoOnlyMirrorSelected));
            }
        }

        public List<VideoThumbnail> BufferedThumbnails { get; set; }
        public ICommand CancelDialogCommand { get; private set; }
        public ICommand OkDialogCommand { get; private set; }
        public ICommand OutputFileFormatCheckedCommand { get; private set; }
        
        /// <summary>
        /// Replacing the profile recomputes the size, and the FileSize setter raises the
        /// notifications that refresh the displayed value.
        /// </summary>
        public VideoConversionProfile ConversionProfile 
        { 
            get { return _conversionProfile; } 
            set { 
                _conversionProfile = value;
                FileSize = GetFileSize();
            } 
        }
        public SaveAsLayout CutLayout
        {
            get => _cutLayout;
            set
            {
                _cutLayout = value;
                base.NotifyPropertyChanged(nameof(CutLayout));
            }
        }

        /// <summary>
        /// Cutting needs a positive duration as well as the flag, which is cleared when there is
        /// neither a stream URL nor a file name.
        /// </summary>
        public bool CuttingEnabled { get { return Duration > 0 && _cuttingEnabled; } }
        public int Duration
        {
            get { return _duration; }
            set
            {
                if (_duration == value) return;
                _duration = value;
                base.NotifyPropertyChanged(nameof(Duration));
                base.NotifyPropertyChanged(nameof(FormattedDuration));
                base.NotifyPropertyChanged(nameof(DurationVisibility));
            }
        }
        /// <summary>
        /// Formats the length of the selected range, upper minus low, as hh:mm:ss: low 30 and upper
        /// 90 give 00:01:00.
        /// </summary>
        public string EndTimeline
        {
            get
            {
                double endValue = this.UpperValue - this.LowValue;
                return TimeSpan.FromSeconds(endValue).ToString(@"hh\:mm\:ss");
            }
        }
        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                base.NotifyPropertyChanged(nameof(FileName));
                base.NotifyPropertyChanged(nameof(IsInputValidated));
            }
        }
        /// <summary>
        /// The getter recomputes through GetFileSize on every read, so the value passed to the
        /// setter matters only for the FileSize and ShowFileSize notifications it raises.
        /// </summary>
        public string FileSize
        {
            get { return GetFileSize(); }
            set
            {
                fileSize = value;
                base.NotifyPropertyChanged(nameof(FileSize));
                base.NotifyPropertyChanged(nameof(ShowFileSize));
            }
        }
        public string FormattedDuration
        {
            get
            {
                // A live mapped URL shows the LIVE text whatever the duration. Otherwise a zero
                // duration yields null, which makes DurationVisibility collapse the field.
                if (ResourceInfo != null && ResourceInfo.MappedUrl != null && ResourceInfo.MappedUrl.IsLive)
                {
                    return " LIVE ";
                }
                else return Duration != 0 ? StringHelper.FormatDurationInSeconds(Duration.ToString()) : null;
            }
        }
        public Visibility DurationVisibility => string.IsNullOrWhiteSpace(FormattedDuration)
            ? Visibility.Collapsed
            : Visibility.Visible;
        public string FormattedLowValue => StringHelper.FormatDurationInSeconds(LowValue.ToString());
        public string FormattedUpperValue => StringHelper.FormatDurationInSeconds(UpperValue.ToString());
        public string InitTimeline => TimeSpan.FromSeconds(this.LowValue).ToString(@"hh\:mm\:ss");
        /// <summary>
        /// True while the chosen folder still equals the one passed to the known-media constructor.
        /// For URL loading _originalFolder is null, so this is false once any folder is set.
        /// </summary>
        public bool IsAutomatedPath => _originalFolder == SaveFolder;
        public bool IsFetchError
        {
            get { return _isFetchInfoError; }
            set
            {
                _isFetchInfoError = value;
                base.NotifyPropertyChanged(nameof(IsFetchError));
            }
        }
        public bool IsInputValidated
        {
            get
            {
                // In single mode a file name and a folder are required, and for URL loading loaded
                // info too. In multi mode an empty FileName gives false. Otherwise a non-empty
                // template and folder suffice. In both URL modes the worker fills FileName through
                // _fileName.
                if (this.Videos == null)
                {
                    return !isAsyncLoad 
                        ? !(string.IsNullOrEmpty(this.FileName) || string.IsNullOrEmpty(this.SaveFolder))
                        : !(string.IsNullOrEmpty(this.FileName) || string.IsNullOrEmpty(this.SaveFolder)) && VideoInfoLoaded;
                }
                else if (this.Videos != null && string.IsNullOrEmpty(this.FileName))
                {
                    return !(string.IsNullOrEmpty(this.FileName) || string.IsNullOrEmpty(this.SaveFolder));
                }
                else
                {
                    return !(string.IsNullOrEmpty(SelectedOutputFileFormat) || string.IsNullOrEmpty(this.SaveFolder));
                }
            }
        }
        public bool IsLoadingThumbnails
        {
            get { return _isLoadingThumbs; }
            set
            {
                _isLoadingThumbs = value;
                base.NotifyPropertyChanged(nameof(IsLoadingThumbnails));
            }
        }
        public bool IsRanged
        {
            // Needs a positive duration and a trim at either end. IsVideoCut below compares
            // against Duration alone, so with Duration 0 and the untouched 0 to 0 range both read
            // false.
            get { return Duration > 0 && (this.LowValue > 0 || this.UpperValue < Duration); }
        }
        public bool IsVideoCut
        {
            get { return this.LowValue != 0 || this.UpperValue != Duration; }
        }
        public string LengthLabel => "Length".GetString() + ":";
        /// <summary>
        /// Upper minus one, floored at zero: UpperValue 120 gives 119, and UpperValue 0 gives 0.
        /// </summary>
        public double LowMaximum => this.UpperValue - 1 < 0 ? 0 : this.UpperValue - 1;
        public double LowValue
        {
            get { return _lowValue; }
            set
            {
                // A new low is accepted only when it is more than two seconds below UpperValue:
                // with upper 120, 118 is rejected and 117 accepted. Each accepted value seeks the
                // window's player to the truncated second.
                if (value >= this.LowMaximum - 1) return;
                _lowValue = value;
                base.NotifyPropertyChanged(nameof(LowValue));
                base.NotifyPropertyChanged(nameof(Timeline));
                base.NotifyPropertyChanged(nameof(NewLength));
                base.NotifyPropertyChanged(nameof(NewLengthLabel));
                base.NotifyPropertyChanged(nameof(IsRanged));
                base.NotifyPropertyChanged(nameof(FormattedLowValue));
                uint offset = (uint)LowValue;
                _parent.SetVideoPosition(offset);
            }
        }
        public ResourceLocation ManuallySelectedMirror { get; set; }
        public bool MergeAudio
        {
            get { return mergeAudio; }
            set 
            { 
                mergeAudio = value;
                base.NotifyPropertyChanged(nameof(MergeAudio));
            }
        }
        public string NewLength
        {
            get
            {
                // Empty while the selected length, truncated to whole seconds, equals Duration.
                // Otherwise it is the converter's run-time text: low 10 and upper 70 on a
                // 120-second clip give the text for 60 seconds. NewLengthLabel uses the same test,
                // so label and value appear together.
                double value = this.UpperValue - this.LowValue;
                if ((int)value == this.Duration)
                {
                    return string.Empty;
                }
                else
                {
                    SecondsToTimeConverter converter = new SecondsToTimeConverter();
                    return converter.ConvertRunTime(value);
                }
            }
        }
        public string NewLengthLabel
        {
            get
            {
                double value = this.UpperValue - this.LowValue;
                if ((int)value == this.Duration)
                {
                    return string.Empty;
                }
                else
                    return "NewVideoLength".GetString();
            }
        }
        /// <summary>
        /// Set to ResourceInfo.Mirrors at the end of single-mode loading.
        /// </summary>
        public List<ResourceLocation> OriginalMirrors { get; set; }
        public ObservableCollection<VideoThumbnail> Previews
        {
            get => _previews;
            set
            {
                _previews = value;
                base.NotifyPropertyChanged(nameof(Previews));
            }
        }
        public string SaveFolder
        {
            get { return _saveFolder; }
            set
            {
                _saveFolder = value;
                base.NotifyPropertyChanged(nameof(SaveFolder));
                base.NotifyPropertyChanged(nameof(IsInputValidated));
            }
        }

        public int SelectedTab { get; set; }
        public bool ShowFileSize { get { return !String.IsNullOrEmpty(FileSize); } }
        
        public bool ShowIntegraionSettings
        {
            get => _showIntegraionSettings;
            set 
            {
                if (_showIntegraionSettings == value) return;
                _showIntegraionSettings = value;
                base.NotifyPropertyChanged(nameof(ShowIntegraionSettings));
            }
        }

        public ICommand ShowIntegrationSettingsCommand { get; private set; }
        public bool ShowThumbnails
        {
            get { return _showThumbnails; }
            set
            {
                _showThumbnails = value;
                base.NotifyPropertyChanged(nameof(ShowThumbnails));
            }
        }

        public string Thumbnail
        {
            get { return _thumbnail; }
            set
            {
                _thumbnail = value;
                // An empty value, or one containing a no-preview marker, replaces ThumbnailImage
                // with a packed placeholder and tells the window to show its no-preview state. Any
                // other string leaves the current bitmap in place. With no bitmap, ThumbnailImage
                // returns that string itself.
                if (!String.IsNullOrEmpty(_thumbnail))
                {
                    if (_thumbnail.Contains("nothumbnail_audio.png"))
                    {
                        ThumbnailImage = new BitmapImage(new Uri("pack://application:,,,/TelmeLin;component/images/NoAudioPreview.png", UriKind.RelativeOrAbsolute));
                        if (_parent != null)
                        {
                            _parent.SetNoPreviewVisibility(true);
                        }
                    }
                    else if (_thumbnail.Contains("nothumbnail_video.png"))
                    {
                        ThumbnailImage = new BitmapImage(new Uri("pack://application:,,,/TelmeLin;component/images/NoVideoPreview.png", UriKind.RelativeOrAbsolute));
                        if (_parent != null)
                        {
                            _parent.SetNoPreviewVisibility(true);
                        }
                    }
                }
                else
                {
                    ThumbnailImage = new BitmapImage(new Uri("pack://application:,,,/TelmeLin;component/images/NoVideoPreview.png", UriKind.RelativeOrAbsolute));
                    if (_parent != null)
                    {
                        _parent.SetNoPreviewVisibility(true);
                    }
                }
                base.NotifyPropertyChanged(nameof(Thumbnail));
                base.NotifyPropertyChanged(nameof(ThumbnailImage));
            }
        }
        
        public object ThumbnailImage
        {
            // Returns the bitmap when one exists, else the raw thumbnail string, which an image
            // binding can convert as a URI.
            get
            {
                if (_thumbnailImage == null)
                {
                    return _thumbnail;
                }
                else
                {
                    return _thumbnailImage;
                }
            }
            set
            {
                // The cast means any assigned value must be a BitmapImage or null.
                _thumbnailImage = (BitmapImage)value;
                base.NotifyPropertyChanged(nameof(ThumbnailImage));
            }
        }
        public string Timeline
        {
            get
            {
                // Joins the low and upper run-time texts with a dash. The complete-video label is
                // added only when low is 0 and upper equals Duration.
                SecondsToTimeConverter converter = new SecondsToTimeConverter();
                string timeline = converter.ConvertRunTime(this.LowValue) + " - " + converter.ConvertRunTime(this.UpperValue);
                if (this.LowValue == 0 && this.UpperValue == this.Duration)
                {
                    timeline += " (" + "CompleteVideo".GetString() + ")";
                }
                return timeline;
            }
        }
        public string TotalLengthLabel => "TotalVideoLength".GetString() + ":";
        public double UpperMaximum
        {
            get { return _upperMaximum; }
            set
            {
                _upperMaximum = value;
                base.NotifyPropertyChanged(nameof(UpperMaximum));
            }
        }
        /// <summary>
        /// Low plus one. UpperValue's setter requires a value greater than this plus one.
        /// </summary>
        public double UpperMinimum { get { return this.LowValue + 1; } }
        public double UpperValue
        {
            get { return _upperValue; }
            set
            {
                // An upper bound is accepted only when it is more than two seconds above LowValue:
                // with low 10, 12 is rejected and 13 accepted.
                if (value <= this.UpperMinimum + 1) return;
                _upperValue = value;
                base.NotifyPropertyChanged(nameof(UpperValue));
                base.NotifyPropertyChanged(nameof(Timeline));
                base.NotifyPropertyChanged(nameof(NewLength));
                base.NotifyPropertyChanged(nameof(NewLengthLabel));
                base.NotifyPropertyChanged(nameof(IsRanged));
                base.NotifyPropertyChanged(nameof(FormattedUpperValue));
                // The player seeks one second before the bound, so 120 seeks to 119. Zero is left
                // as is, because decrementing a uint 0 would wrap around.
                uint offset = (uint)_upperValue;
                if (offset != 0)
                    offset--;
                _parent.SetVideoPosition(offset);
            }
        }

        public bool VideoInfoLoaded
        {
            get { return _videoInfoLoaded; }
            // Setting it also revalidates input and recomputes FileSize, so the size appears as
            // soon as info is marked loaded.
            set
            {
                _videoInfoLoaded = value;
                base.NotifyPropertyChanged(nameof(VideoInfoLoaded));
                base.NotifyPropertyChanged(nameof(IsInputValidated));
                FileSize = this.GetFileSize();
            }
        }
        public string VideoInfoText
        {
            get
            {
                // The waiting text shows until a fetch error is flagged. After that a final error
                // shows the resolver's own message, and any other error shows the generic text.
                return _isFetchInfoError 
                    ? _isFinalError 
                        ? _customError 
                        : "UnableToObtainInitialInfo".GetString()
                    : "WaitFetchingInfo".GetString();
            }
        }
        public bool VideoOnlyMirrorSelected
        {
            // Reads true only while automatic selection is off and the field is set.
            get { return videoOnlyMirrorSelected && !autoMirrorSelection; }
            set
            {
                videoOnlyMirrorSelected = value;
                base.NotifyPropertyChanged(nameof(VideoOnlyMirrorSelected));
            }
        }
        public string VideoSource
        {
            get { return _videoSource; }
            set
            {
                // One spaced spelling of a source name is stored in its single-word form; every
                // other value is stored unchanged.
                if (value == "You Tube")
                {
                    _videoSource = "YouTube";
                }
                else
                {
                    _videoSource = value;
                }
                base.NotifyPropertyChanged(nameof(VideoSource));
            }
        }
        public string VideoTitle
        {
            get { return _videoTitle; }
            set
            {
                _videoTitle = value;
                base.NotifyPropertyChanged(nameof(VideoTitle));
            }
        }
        public double WindowHeight
        {
            get => _windowHeight;
            set
            {
                _windowHeight = value;
                base.NotifyPropertyChanged(nameof(WindowHeight));
            }
        }
      
        /// <summary>
        /// Under automatic selection the size comes from the first mirror FindSuitableMirror
        /// returns for the preferred quality. A mirror without a related resource gives its own
        /// FileSize text. Otherwise the two byte counts are summed and formatted: 300 MB of video
        /// plus 20 MB of related audio give 320 MB. A sum of zero, no mirror, or missing profile or
        /// info gives an empty string. Under manual selection the chosen mirror's text is used.
        /// </summary>
        public string GetFileSize()
        {
            if ((ConversionProfile == null || ResourceInfo == null) && AutoMirrorSelection)
            {
                return string.Empty;
            }
            else if (AutoMirrorSelection)
            {
                VideoQuality qualityIndex = (VideoQuality)ConversionProfile.PreferedQuality;
                var chosenMirrors = FindSuitableMirror(qualityIndex);
                if (chosenMirrors != null && chosenMirrors.Count > 0)
                {
                    if (chosenMirrors[0].RelatedResource == null)
                    {
                        return chosenMirrors[0].FileSize;
                    }
                    else
                    {
                        long totalSize = chosenMirrors[0].FileSizeLong + chosenMirrors[0].RelatedResource.FileSizeLong;
                        if (totalSize > 0)
                        {
                            return GetFileSizeFormatted(totalSize);
                        }
                        else
                        {
                            return string.Empty;
                        }
                    }
                }
                else
                {
                    return string.Empty;
                }
            }
            else if (ManuallySelectedMirror != null)
            {
                return ManuallySelectedMirror.FileSize;
            }
            else
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Runs UpdateThumbs on a thread-pool task and returns at once. Exceptions inside the task
        /// never reach the caller.
        /// </summary>
        public void GetThumbnails(uint startingSecond, uint offset)
        {
            Task.Factory.StartNew(() => UpdateThumbs(startingSecond, offset));
        }
        /// <summary>
        /// Resets SaveFolder to the default music or video directory, chosen by _isAudio, and
        /// ignores favorites.
        /// </summary>
        public void ResetFolder()
        {
            if (_isAudio)
            {
                SaveFolder = ApplicationSettings.Instance.DefaultMusicDirectory;
            }
            else
            {
                SaveFolder = ApplicationSettings.Instance.DefaultDirectory;
            }
        }
        /// <summary>
        /// A profile counts as audio when its Identity contains audio or wav, in any case. The
        /// newest favorite for that kind is used if its directory still exists. Otherwise the
        /// default directory is chosen from the profile under automatic selection, from the manual
        /// mirror's AudioOnly flag, or from _isAudio. Every path assigns SaveFolder.
        /// </summary>
        public void SetSaveFolder()
        {
            if (ConversionProfile.Identity.ToLower().Contains("audio")
                || ConversionProfile.Identity.ToLower().Contains("wav"))
            {
                    // Try to use recent destination folder
                    var recentFolder = ApplicationSettings.Instance.FavoriteAudioDiskLocations.Reverse().FirstOrDefault();
                    // Reverse is chained here, so it yields a reversed sequence, and
                    // FirstOrDefault returns the last stored entry. SaveLocationAsFavorite keeps
                    // that entry as the most recent.
                    if (recentFolder != null && Directory.Exists(recentFolder))
                    {
                        this.SaveFolder = recentFolder;
                        return;
                    }
            }
            else
            {
                // Try to use recent destination folder
                var recentFolder = ApplicationSettings.Instance.FavoriteDiskLocations.Reverse().FirstOrDefault();
                if (recentFolder != null && Directory.Exists(recentFolder))
                {
                    this.SaveFolder = recentFolder;
                    return;
                }
            }
            if (AutoMirrorSelection)
            {
                if (ConversionProfile.Identity.ToLower().Contains("audio")
                    || ConversionProfile.Identity.ToLower().Contains("wav"))
                {
                    this.SaveFolder = ApplicationSettings.Instance.DefaultMusicDirectory;
                }
                else
                {
                    this.SaveFolder = ApplicationSettings.Instance.DefaultDirectory;
                }
            }
            else if (this.ManuallySelectedMirror != null)
            {
                if (ManuallySelectedMirror.AudioOnly)
                {
                    this.SaveFolder = ApplicationSettings.Instance.DefaultMusicDirectory;
                }
                else
                {
                    this.SaveFolder = ApplicationSettings.Instance.DefaultDirectory;
                }
            }
            else
            {
                if (_isAudio)
                {
                    this.SaveFolder = ApplicationSettings.Instance.DefaultMusicDirectory;
                }
                else
                {
                    this.SaveFolder = ApplicationSettings.Instance.DefaultDirectory;
                }
            }
        }

        /// <summary>
        /// Closes and disposes the window's player only if media was opened, ignoring any error. It
        /// then sets Result to Negative and raises CancelPressed.
        /// </summary>
        private void CancelDialog(object param)
        {
            if (_parent.MediaOpened)
            {
                try
                {
                    _parent.mediaPlayer.Close();
                    _parent.mediaPlayer.Dispose();
                }
                catch { }
            }
            Result = DialogResult.Negative;
            CancelPressed?.Invoke(this, new EventArgs());
        }
        /// <summary>
        /// Closes the player unconditionally, ignoring errors, and asks the main window's view
        /// model to show settings at tab index 2. Raising CancelPressed with Result ThirdResult
        /// lets listeners tell this apart from a plain cancel.
        /// </summary>
        private void ExecuteShowIntegrationSettings(object param)
        {
            try
            {
                _parent.mediaPlayer.Close();
                _parent.mediaPlayer.Dispose();
            }
            catch { }
            Result = DialogResult.ThirdResult;
            ((MainWindowViewModel)((App)Application.Current).MainWindow.DataContext).SettingsShown = true;
            ((MainWindowViewModel)((App)Application.Current).MainWindow.DataContext).SettingsTabIndex = 2;
            CancelPressed?.Invoke(this, new EventArgs());
        }
        /// <summary>
        /// Inserts (1), (2) and so on before the extension until no file with that name exists. In
        /// this code, extension holds the name without its extension and newFileName holds the
        /// extension. With clip.mp4 and clip (1).mp4 present, C:\Videos\clip.mp4 becomes
        /// C:\Videos\clip (2).mp4. A path that doesn't exist comes back unchanged.
        /// </summary>
        private string GetDuplicateFileNewName(string fileName)
        {
            string folder = Path.GetDirectoryName(fileName) + "\\";
            string extension = Path.GetFileNameWithoutExtension(fileName);
            string newFileName = Path.GetExtension(fileName);
            string resultFileName = fileName;
            int nextCopyNo = 1;
            while (File.Exists(resultFileName))
            {
                resultFileName = folder + extension + " (" + nextCopyNo.ToString() + ")" + newFileName;
                nextCopyNo++;
            }
            return resultFileName;
        }
        /// <summary>
        /// Keeps, per kind, a list of at most 10 folders with the newest last, and makes SaveFolder
        /// that kind's default directory. A folder already listed is moved to the end and saved at
        /// once, which skips the trim. A new folder is appended. When that makes 11 entries, the
        /// newest 10 are kept in order, so A to K becomes B to K.
        /// </summary>
        private void SaveLocationAsFavorite()
        {
            if (ConversionProfile.Identity.ToLower().Contains("audio")
                || ConversionProfile.Identity.ToLower().Contains("wav"))
            {
                if (ApplicationSettings.Instance.FavoriteAudioDiskLocations.Contains(SaveFolder))
                {
                    ApplicationSettings.Instance.FavoriteAudioDiskLocations.Remove(SaveFolder);
                    ApplicationSettings.Instance.FavoriteAudioDiskLocations.Add(SaveFolder);
                    ApplicationSettings.Instance.DefaultMusicDirectory = SaveFolder;
                    ApplicationSettings.Instance.Save();
                    return;
                }
                ApplicationSettings.Instance.FavoriteAudioDiskLocations.Add(SaveFolder);
                ApplicationSettings.Instance.DefaultMusicDirectory = SaveFolder;
                if (ApplicationSettings.Instance.FavoriteAudioDiskLocations.Count > 10)
                {
                    // Reverse then Take(10) picks the newest ten. The in-place List.Reverse on the
                    // copy restores oldest-first order before the stored list is cleared and
                    // refilled.
                    var lastLocations = ApplicationSettings.Instance.FavoriteAudioDiskLocations
                        .Reverse().Take(10).ToList();
                    lastLocations.Reverse();
                    ApplicationSettings.Instance.FavoriteAudioDiskLocations.Clear();
                    lastLocations.ForEach(ApplicationSettings.Instance.FavoriteAudioDiskLocations.Add);
                }
            }
            else
            {
                if (ApplicationSettings.Instance.FavoriteDiskLocations.Contains(SaveFolder))
                {
                    ApplicationSettings.Instance.FavoriteDiskLocations.Remove(SaveFolder);
                    ApplicationSettings.Instance.FavoriteDiskLocations.Add(SaveFolder);
                    ApplicationSettings.Instance.DefaultDirectory = SaveFolder;
                    ApplicationSettings.Instance.Save();
                    return;
                }
                ApplicationSettings.Instance.FavoriteDiskLocations.Add(SaveFolder);
                ApplicationSettings.Instance.DefaultDirectory = SaveFolder;
                if (ApplicationSettings.Instance.FavoriteDiskLocations.Count > 10)
                {
                    var lastLocations = ApplicationSettings.Instance.FavoriteDiskLocations
                        .Reverse().Take(10).ToList();
                    lastLocations.Reverse();
                    ApplicationSettings.Instance.FavoriteDiskLocations.Clear();
                    lastLocations.ForEach(ApplicationSettings.Instance.FavoriteDiskLocations.Add);
                }
            }
            ApplicationSettings.Instance.Save();
        }
        private void ExecuteConfirmDialog(object param)
        {           
            long freeSpace = 0;
            string driveLetter = Path.GetPathRoot(SaveFolder);
            // Only a manually chosen mirror is checked here. A height above 1080 needs the
            // limited-function check, and failing it ends with Result Negative and no event. The
            // remote size is then compared with free space, and free space of 0 never blocks.
            if (!AutoMirrorSelection && ManuallySelectedMirror != null)
            {
                if (ManuallySelectedMirror.VideoHeight > 1080)
                {
                    if (!FunctionalityManagementCore.Instance.CheckAvailability(VD.Core.FunctionalityManagement.LimitedFunctions.DownloadVideosAbove1080p, true))
                    {
                        Result = DialogResult.Negative;
                        return;
                    }
                }
                var httpHelper = new HttpHelper();
                Stream stream = null;
                RemoteFileInfo rfi = httpHelper.GetRemoteResource(ManuallySelectedMirror, out stream, false);
                if (rfi != null && rfi.FileSize > 0)
                {
                    freeSpace = Utils.GetTotalFreeSpace(driveLetter);
                    if (rfi.FileSize > freeSpace && freeSpace > 0)
                    {
                        MessageBox.Show("There is no enough disk space on drive " + driveLetter + ". Free up some space and try again.",
                        "TelmeLin", MessageBoxButton.OK);
                        return;
                    }
                }
            }
            // In multi mode, a named playlist that has entries but no selection only gets a
            // message and raises no event. Otherwise the template is stored as the new default,
            // the folder is saved as a favorite, and OkPressed follows.
            if (Videos != null)
            {
                if (Videos.Count > 0 && SelectedVideos.Count == 0 && !string.IsNullOrEmpty(PlaylistName))
                {
                    MessageBox.Show("No videos are selected for download in Videos tab",
                   "TelmeLin", MessageBoxButton.OK);
                }
                else
                {
                    ApplicationSettings.Instance.OutputFileFormat = SelectedOutputFileFormat;
                    ApplicationSettings.Instance.Save();
                    SaveLocationAsFavorite();
                    Result = DialogResult.Positive;
                    OkPressed?.Invoke(this, new EventArgs());
                }
            }
            else
            {
                // Single mode compares the largest download size for ResourceInfo with free space
                // on the target drive; free space 0 does not block.
                long fileSize = new HttpHelper().GetMaxDownloadFileSize(ResourceInfo);
                freeSpace = Utils.GetTotalFreeSpace(driveLetter);
                if (fileSize > freeSpace && freeSpace > 0)
                {
                    MessageBox.Show("There is no enough disk space on drive " + driveLetter + ". Free up some space and try again.",
                        "TelmeLin", MessageBoxButton.OK);
                }
                else
                {
                    // An existing target gets a numbered name, and FileName is updated so
                    // OkPressed listeners read the final name. The window's player is closed and
                    // disposed, with errors ignored, before the folder is stored and OkPressed is
                    // raised.
                    string completeFileName = Path.Combine(SaveFolder, this.FileName);
                    if (File.Exists(completeFileName))
                    {
                        completeFileName = GetDuplicateFileNewName(completeFileName);
                        FileName = Path.GetFileName(completeFileName);
                    }
                    if (_parent.MediaOpened)
                    {
                        try
                        {
                            _parent.mediaPlayer.Close();
                            _parent.mediaPlayer.Dispose();
                        }
                        catch { }
                    }
                    SaveLocationAsFavorite();
                    Result = DialogResult.Positive;
                    OkPressed?.Invoke(this, new EventArgs());
                }
            }
        }
        /// <summary>
        /// The first entry is a disabled tip. Every later entry carries a FormatTemplate with a
        /// leading space, which ProcessOutputFileFormatSelection appends or removes. Source is
        /// wrapped in brackets and length in parentheses; GetFileName strips only percent signs, so
        /// those characters survive that step.
        /// </summary>
        private ObservableCollection<OutputFileFormatViewModel> InitOutputFileFormats()
        {
            var outputFileFormats = new ObservableCollection<OutputFileFormatViewModel>();
            var format = new OutputFileFormatViewModel
            {
                Text = "PlaceholderTip".GetString(),
                IsEnabled = false
            };
            outputFileFormats.Add(format);
            format = new OutputFileFormatViewModel
            {
                Text = "%brand% - We appreciate you sharing our brand-name if you pass any files on to friends!",
                FormatTemplate = " %brand%"
            };
            outputFileFormats.Add(format);
            format = new OutputFileFormatViewModel
            {
                Text = "%title% - Original video title",
                FormatTemplate = " %title%"
            };
            outputFileFormats.Add(format);
            format = new OutputFileFormatViewModel
            {
                Text = "%format% - Name of the selected output format",
                FormatTemplate = " %format%"
            };
            outputFileFormats.Add(format);
            format = new OutputFileFormatViewModel
            {
                Text = "%res% - Resolution of the video",
                FormatTemplate = " %res%"
            };
            outputFileFormats.Add(format);
            format = new OutputFileFormatViewModel
            {
                Text = "%source - Video website from which it has been downloaded",
                FormatTemplate = " [%source%]"
            };
            outputFileFormats.Add(format);
            format = new OutputFileFormatViewModel
            {
                Text = "%download-date% - Date the video is downloaded in YYYY-MM-DD format",
                FormatTemplate = " %download-date%"
            };
            outputFileFormats.Add(format);
            format = new OutputFileFormatViewModel
            {
                Text = "%download-time% - Time the video is downloaded in HH:mm:ss format",
                FormatTemplate = " %download-time%"
            };
            outputFileFormats.Add(format);
            format = new OutputFileFormatViewModel
            {
                Text = "%size% - Size of the resulting file in GB or MB",
                FormatTemplate = " %size%"
            };
            outputFileFormats.Add(format);
            format = new OutputFileFormatViewModel
            {
                Text = "%length% - Length of the video in (HH:)mm:ss format",
                FormatTemplate = " (%length%)"
            };
            outputFileFormats.Add(format);
            format = new OutputFileFormatViewModel
            {
                Text = "%upload-date% - Date the video was uploaded in YYYY-MM-DD format",
                FormatTemplate = " %upload-date%"
            };
            outputFileFormats.Add(format);
            format = new OutputFileFormatViewModel
            {
                Text = "%upload-time% - Time the video was uploaded in HH:mm:ss format",
                FormatTemplate = " %upload-time%"
            };
            outputFileFormats.Add(format);
            return outputFileFormats;
        }
        /// <summary>
        /// Returns an empty string for three listed hosts, matched in lower case. That sends
        /// UpdateThumbs to its local-file branch and can turn off cutting. Any other URL is
        /// returned unchanged. videoUrl must not be null, because ToLower is called on it.
        /// </summary>
        private string FilterVideoUrlForMp4(string videoUrl)
        {
            var lowerUrl = videoUrl.ToLower();
            if (lowerUrl.Contains("expotv.com/")) return string.Empty;
            else if (lowerUrl.Contains("rutube.ru/")) return string.Empty;
            else if (lowerUrl.Contains("ted.com/")) return string.Empty;
            else
                return videoUrl;
        }
        /// <summary>
        /// Toggles a token: when the trimmed template is absent it is appended, otherwise both the
        /// spaced and the trimmed forms are removed. Starting from empty, choosing brand gives "
        /// %brand%". Removing source from "%title% [%source%]" gives "%title%". The item is
        /// unchecked afterwards, so the menu acts as a button.
        /// </summary>
        private void ProcessOutputFileFormatSelection(object param)
        {
            if (param is OutputFileFormatViewModel)
            {
                var item = param as OutputFileFormatViewModel;
                if (!SelectedOutputFileFormat.Contains(item.FormatTemplate.Trim()))
                {
                    string prefix = string.IsNullOrEmpty(_selectedOutputFileFormat)
                        ? item.FormatTemplate
                        : " " + item.FormatTemplate;
                    SelectedOutputFileFormat += prefix;
                }
                else
                {
                    SelectedOutputFileFormat = SelectedOutputFileFormat
                        .Replace(item.FormatTemplate, string.Empty)
                        .Replace(item.FormatTemplate.Trim(), string.Empty);
                }
                item.IsSelected = false; // Uncheck the menu item
            }
        }
        /// <summary>
        /// Picks the mirrors used for the size estimate. Audio-only mirrors are set aside when
        /// others exist, and audio profiles take the highest-bitrate audio mirror first. With
        /// TryOriginal and a preferred stream type, non-audio profiles keep mirrors of that type
        /// below the next quality level. Otherwise they keep mirrors at or below that level.
        /// Audio-like profiles get one standalone mirror. Results are sorted best first.
        /// </summary>
        private List<ResourceLocation> FindSuitableMirror(VideoQuality qualityIndex)
        {
            if (ResourceInfo != null && ResourceInfo.Mirrors != null)
            {
                List<ResourceLocation> foundMirrors = null;
                var audioOnlyMirror = ResourceInfo.Mirrors.FirstOrDefault(m => m.AudioOnly);
                // Exclude audio-only streams in case there is at least one mixed stream in the available mirrors
                var videoOnlyMirror = ResourceInfo.Mirrors.FirstOrDefault(m => !m.AudioOnly);
                var mirrors = new List<ResourceLocation>(this.ResourceInfo.Mirrors);
                // Audio-only mirrors are dropped whenever at least one other mirror exists. A
                // source whose mirrors are all audio-only keeps them all.
                if (audioOnlyMirror != null && videoOnlyMirror != null)
                {
                    mirrors = this.ResourceInfo.Mirrors.Where(m => !m.AudioOnly).ToList();
                }
                if (mirrors.Count == 0)
                {
                    mirrors = this.ResourceInfo.Mirrors.Where(m => !m.AudioOnly).ToList();
                }
                // Audio profiles, whose Identity contains audio in any case, return just the
                // highest-bitrate audio-only mirror whenever one exists, before any other rule is
                // applied.
                if(ConversionProfile.Identity.ToLower().Contains("audio") 
                    && audioOnlyMirror != null)
                {
                    var audioMirrors = ResourceInfo.Mirrors.Where(m => m.AudioOnly)
                        .OrderByDescending(m => m.Bitrate).ToList();
                    if(audioMirrors != null && audioMirrors.Count > 0)
                    {
                        return new List<ResourceLocation>() { audioMirrors[0] };
                    }                   
                }
                // mp4Mirror starts as the highest-quality mirror with a URL. Every branch that
                // returns it first assigns it anew.
                var mp4Mirror = mirrors
                                .Where(m =>
                                m != null
                                && !string.IsNullOrEmpty(m.URL))
                                .OrderByDescending(m => m.VideoStreamQuality)
                                .FirstOrDefault();
                if (ConversionProfile.TryOriginal && ConversionProfile.PreferedStreamType != null)
                {
                    // Audio-like here means an Identity containing Audio with exactly that case,
                    // or an .mp3 file format. Such profiles prefer the highest-bitrate standalone
                    // MP4 audio mirror.
                    if(ConversionProfile.Identity.Contains("Audio") || ConversionProfile.FileFormat == ".mp3")
                    {
                        //Choose mp4 mirror
                        mp4Mirror = mirrors
                                        .Where(m =>
                                         m != null
                                         && !string.IsNullOrEmpty(m.URL)
                                         && m.RelatedResource == null
                                         && m.AudioOnly
                                         && m.RawStreamType.ToLower() == "mp4")
                                         .OrderByDescending(m => m.Bitrate)
                                        .FirstOrDefault();
                        // Without a standalone MP4 audio stream, the lowest-quality standalone
                        // stream is used. If there is none, the returned list is empty.
                        if(mp4Mirror == null)
                        {
                            mp4Mirror = mirrors
                                        .Where(m =>
                                        m != null
                                        && !string.IsNullOrEmpty(m.URL)
                                        && m.RelatedResource == null)
                                        .OrderBy(m => m.VideoStreamQuality)
                                        .FirstOrDefault();
                        }
                        return mp4Mirror != null
                            ? new List<ResourceLocation>() { mp4Mirror }
                            : new List<ResourceLocation>();
                    }

                    // A mirror qualifies when its VideoStreamQuality is strictly below the level
                    // NextQualityLevel returns for the preferred quality and its StreamType
                    // matches. An empty result from this branch is returned as is, without the
                    // fallback below.
                    int nextQualityIndex = qualityIndex.NextQualityLevel();
                    if (!string.IsNullOrEmpty(ConversionProfile.InitTimeline))
                    {
                        foundMirrors = mirrors
                                    .Where(m =>
                                    m != null
                                    && m.VideoStreamQuality < nextQualityIndex
                                    && m.StreamType == ConversionProfile.PreferedStreamType
                                    && !string.IsNullOrEmpty(m.URL))
                                    .OrderByDescending(m => m.VideoStreamQuality)
                                    .ToList();
                    }
                    else
                    {
                        foundMirrors = mirrors
                                   .Where(m =>
                                   m != null
                                   && m.VideoStreamQuality < nextQualityIndex
                                   && m.StreamType == ConversionProfile.PreferedStreamType
                                   && !string.IsNullOrEmpty(m.URL))
                                   .OrderByDescending(m => m.VideoStreamQuality)
                                   .ToList();
                    }
                }
                
                // Reached without TryOriginal or a preferred stream type. Audio-like profiles get
                // the same standalone choice as above. Other profiles keep every mirror with a URL
                // whose quality is at most the next level, ignoring stream type.
                if (foundMirrors == null)
                {
                    if (!string.IsNullOrEmpty(ConversionProfile.InitTimeline))
                    {
                        if (ConversionProfile.Identity.Contains("Audio") || ConversionProfile.FileFormat == ".mp3")
                        {
                            mp4Mirror = mirrors
                                        .Where(m =>
                                         m != null
                                         && !string.IsNullOrEmpty(m.URL)
                                         && m.RelatedResource == null
                                         && m.AudioOnly
                                         && m.RawStreamType.ToLower() == "mp4")
                                         .OrderByDescending(m => m.Bitrate)
                                        .FirstOrDefault();
                            if (mp4Mirror == null)
                            {
                                mp4Mirror = mirrors
                                            .Where(m =>
                                            m != null
                                            && !string.IsNullOrEmpty(m.URL)
                                            && m.RelatedResource == null)
                                            .OrderBy(m => m.VideoStreamQuality)
                                            .FirstOrDefault();
                            }
                            return mp4Mirror != null
                                ? new List<ResourceLocation>() { mp4Mirror }
                                : new List<ResourceLocation>();
                        }
                        else
                        {
                            foundMirrors = mirrors.Where(m =>
                                       m != null
                                       && m.VideoStreamQuality <= qualityIndex.NextQualityLevel()
                                       && !string.IsNullOrEmpty(m.URL))
                                       .OrderByDescending(m => m.VideoStreamQuality).ToList();
                        }
                        
                    }
                    else
                    {
                        if (ConversionProfile.Identity.Contains("Audio") || ConversionProfile.FileFormat == ".mp3")
                        {
                            mp4Mirror = mirrors
                                        .Where(m =>
                                         m != null
                                         && !string.IsNullOrEmpty(m.URL)
                                         && m.RelatedResource == null
                                         && m.AudioOnly
                                         && m.RawStreamType.ToLower() == "mp4")
                                         .OrderByDescending(m => m.Bitrate)
                                        .FirstOrDefault();
                            if (mp4Mirror == null)
                            {
                                mp4Mirror = mirrors
                                            .Where(m =>
                                            m != null
                                            && !string.IsNullOrEmpty(m.URL)
                                            && m.RelatedResource == null)
                                            .OrderBy(m => m.VideoStreamQuality)
                                            .FirstOrDefault();
                            }
                            return mp4Mirror != null
                                ? new List<ResourceLocation>() { mp4Mirror }
                                : new List<ResourceLocation>();
                        }
                        else
                        {
                            foundMirrors = mirrors.Where(m => 
                                    m != null
                                    && m.VideoStreamQuality <= qualityIndex.NextQualityLevel() 
                                    && !string.IsNullOrEmpty(m.URL))
                                    .OrderByDescending(m => m.VideoStreamQuality).ToList();
                        }                           
                    }
                    // Every return builds a new list, so the caller never receives null or a list
                    // shared with ResourceInfo.
                    return foundMirrors != null 
                        ? new List<ResourceLocation>(foundMirrors) 
                        : new List<ResourceLocation>();
                }
                else
                {
                    return new List<ResourceLocation>(foundMirrors);
                }
            }
            else
            {
                return new List<ResourceLocation>();
            }
        }
        /// <summary>
        /// Expands the percent tokens of a name template into a file name plus extension. When
        /// ResourceInfo is null, the name is built only in UI mode and is otherwise empty. Each
        /// token is replaced without its closing percent sign, and the leftover signs are stripped
        /// at the end.
        /// </summary>
        private string GetFileName(VideoDownloadHandler handler, bool forUI = false)
        {
            if(ResourceInfo==null && !forUI)
            {
                return string.Empty;
            }
            string fileName = string.Empty;
            // Outside UI mode the template is the profile's FeedFileNameFormat when set, else the
            // stored default. UI mode uses the template being edited.
            string fileNameFormat = _conversionProfile.FeedFileNameFormat != null
                ? _conversionProfile.FeedFileNameFormat.Trim()
                : ApplicationSettings.Instance.OutputFileFormat.Trim();
            if (forUI) fileNameFormat = SelectedOutputFileFormat;
            if (!string.IsNullOrWhiteSpace(fileNameFormat))
            {
                fileName = fileNameFormat;
                if (fileName.Contains("title"))
                {
                    // Only "%title" is replaced. The trailing '%' of each token is stripped at the
                    // end. "%title% %brand%" becomes "Clip% TelmeLin%" and then "Clip
                    // TelmeLin".
                    fileName = fileName.Replace("%title", 
                        ResourceInfo == null 
                        ? string.Empty 
                        : ResourceInfo.Title);
                }
                if (fileName.Contains("brand"))
                {
                    fileName = fileName.Replace("%brand", "TelmeLin");
                }
                if (fileName.Contains("length") && ResourceInfo != null)
                {
                    // Duration text is split on colons: 1:02:03 gives 1h02m03s, 00:04:05 gives
                    // 00h04m05s and then 04m05s after the 00h removal, and a two-part 04:05 gives
                    // 04m05s. The result contains no colons, which Windows forbids in file names.
                    if(ResourceInfo.Duration != null)
                    {
                        var parts = ResourceInfo.Duration.Split(Convert.ToChar(":"));
                        string timeAsFilePart;
                        if (parts.Length == 3) // h:mm:ss
                        {
                            timeAsFilePart = parts[0] + "h" + parts[1] + "m" + parts[2] + "s";
                        }
                        else // mm:ss
                        {
                            timeAsFilePart = parts[0] + "m" + parts[1] + "s";
                        }
                        timeAsFilePart = timeAsFilePart.Replace("00h", string.Empty);
                        fileName = fileName.Replace("%length", timeAsFilePart);
                    }                  
                }
                if (fileName.Contains("download-date"))
                {
                    // The current date is written in yyyy-MM-dd form.
                    fileName = fileName.Replace("%download-date", DateTime.Now.ToString("yyyy-MM-dd"));
                }
                if (fileName.Contains("%download-time"))
                {
                    // HH:mm:ss always gives three parts, so 09:15:30 becomes 09h15m30s. The 00h
                    // removal drops the hour only in the first hour of the day, so 00:15:30 gives
                    // 15m30s.
                    var nowTime = DateTime.Now.ToString("HH:mm:ss");
                    var parts = nowTime.Split(Convert.ToChar(":"));
                    string timeAsFilePart;
                    if (parts.Length == 3) // h:mm:ss
                    {
                        timeAsFilePart = parts[0] + "h" + parts[1] + "m" + parts[2] + "s";
                    }
                    else // mm:ss
                    {
                        timeAsFilePart = parts[0] + "m" + parts[1] + "s";
                    }
                    timeAsFilePart = timeAsFilePart.Replace("00h", string.Empty);
                    fileName = fileName.Replace("%download-time", timeAsFilePart);
                }
                if (fileName.Contains("upload-date"))
                {
                    // When info is missing or has no upload date, today's date is used in the same
                    // format.
                    fileName = fileName.Replace("%upload-date",
                        ResourceInfo != null && ResourceInfo.UploadDate.HasValue
                        ? ResourceInfo.UploadDate.Value.ToString("yyyy-MM-dd")
                        : DateTime.Now.ToString("yyyy-MM-dd"));
                }
                if (fileName.Contains("upload-time") && ResourceInfo!=null)
                {
                    // This pass runs only with loaded info. Without an upload date the current
                    // time is used, converted to the h-m-s form as above.
                    var nowTime = ResourceInfo.UploadDate.HasValue
                        ? ResourceInfo.UploadDate.Value.ToString("HH:mm:ss")
                        : DateTime.Now.ToString("HH:mm:ss");
                    var parts = nowTime.Split(Convert.ToChar(":"));
                    string timeAsFilePart;
                    if (parts.Length == 3) // h:mm:ss
                    {
                        timeAsFilePart = parts[0] + "h" + parts[1] + "m" + parts[2] + "s";
                    }
                    else // mm:ss
                    {
                        timeAsFilePart = parts[0] + "m" + parts[1] + "s";
                    }
                    timeAsFilePart = timeAsFilePart.Replace("00h", string.Empty);
                    fileName = fileName.Replace("%upload-time", timeAsFilePart);
                }
                if (fileName.Contains("source") && handler != null)
                {
                    // The token is replaced with the handler's Name only when a handler was found.
                    fileName = fileName.Replace("%source", handler.Name);
                }
                if (fileName.Contains("cat"))
                {
                    // %cat always becomes unknown, and %size below is removed without any value.
                    fileName = fileName.Replace("%cat", "unknown");
                }
                if (fileName.Contains("format"))
                {
                    // %format becomes the profile's FileFormat text as stored, with or without a
                    // leading dot.
                    fileName = fileName.Replace("%format", _conversionProfile.FileFormat);
                }
                if (fileName.Contains("res"))
                {
                    // This pass runs whenever res appears anywhere in the text, but it replaces
                    // only %res. Height 720 gives 720p, and a height of 0 gives an empty part.
                    string resolution = string.Empty;
                    if (_conversionProfile.Height > 0)
                    {
                        resolution = _conversionProfile.Height.ToString() + "p";
                    }
                    fileName = fileName.Replace("%res", resolution);
                }
                if (fileName.Contains("size"))
                {
                    fileName = fileName.Replace("%size", string.Empty);
                }

                // Stripping every remaining percent sign removes the closing sign of each token.
                // Utils.FormatFileName is then applied to the result.
                fileName = fileName.Replace("%", string.Empty);
                fileName = Utils.FormatFileName(fileName);
            }
            fileName = fileName.Replace("%", string.Empty);
            // An empty result, from an empty template or only unknown tokens, falls back to "title
            // [TelmeLin]".
            if (string.IsNullOrWhiteSpace(fileName))
            {
                fileName = Utils.FormatFileName(string.Format("{0} [TelmeLin]", ResourceInfo?.Title));
            }
            // Until info is loaded the extension is mp4 with no dot. Otherwise
            // BaseResolver.GetFileFormat derives it from the mirrors that ConversionProfileManager
            // picks, not from this class's FindSuitableMirror. A non-empty profile FileFormat
            // overrides that and gains a dot when it lacks one, so mkv becomes .mkv.
            var fileExtension = "mp4";
            if (ResourceInfo != null)
            {
                List<ResourceLocation> mirrors = ConversionProfileManager.FindSuitableMirror(ResourceInfo.Mirrors, _conversionProfile, false);
                fileExtension = BaseResolver.GetFileFormat(ResourceInfo.MappedUrl, mirrors.ToArray());
                if (!string.IsNullOrEmpty(_conversionProfile.FileFormat))
                {
                    fileExtension = _conversionProfile.FileFormat.StartsWith(".")
                        ? _conversionProfile.FileFormat
                        : "." + _conversionProfile.FileFormat;
                }
            }
            return fileName + fileExtension;
        }
        /// <summary>
        /// Uses binary units with strict comparisons: 1,572,864 bytes give 1.5 MB, 1536 give 1.5
        /// KB, and exactly 1024 gives 1024 B. Up to two decimals are shown, and a comma decimal
        /// separator from the current culture is turned into a dot.
        /// </summary>
        private string GetFileSizeFormatted(long lValue)
        {
            var fileSize = lValue > (long)Math.Pow(2, 30)
                ? String.Format("{0} GB", (lValue / Math.Pow(2, 30)).ToString("0.##"))
                : lValue > (long)Math.Pow(2, 20)
                ? String.Format("{0} MB", (lValue / Math.Pow(2, 20)).ToString("0.##"))
                : lValue > (long)Math.Pow(2, 10)
                ? String.Format("{0} KB", (lValue / Math.Pow(2, 10)).ToString("0.##"))
                : String.Format("{0} B", lValue.ToString("0.##"));
            return fileSize.Replace(",", ".");
        }
        private void InitCommands()
        {
            // OK, cancel and settings commands report that they can always execute.
            this.OkDialogCommand = new RelayCommand(ExecuteConfirmDialog, param => true);
            this.CancelDialogCommand = new RelayCommand(CancelDialog, param => true);
            this.ShowIntegrationSettingsCommand = new RelayCommand(ExecuteShowIntegrationSettings, param => true);
            this.OutputFileFormatCheckedCommand = new RelayCommand(ProcessOutputFileFormatSelection);
        }
        
        /// <summary>
        /// Runs on a thread-pool task. Frames come from the local file when there is no http stream
        /// URL, and otherwise from the remote MP4. Every failure path restores the compact working
        /// layout with no thumbnails. On success both BufferedThumbnails and Previews are replaced
        /// by the new frames.
        /// </summary>
        private void UpdateThumbs(uint startingSecond, uint offset)
        {
            var tempFilesPattern = string.Empty;
            if (string.IsNullOrEmpty(_mp4Url) || !_mp4Url.ToLower().StartsWith("http"))
            {
                // The local path joins _originalFolder, or SaveFolder when that is null, with
                // FileName using a backslash.
                string completeFileName = (_originalFolder ?? SaveFolder) + "\\" + FileName;
                if (!File.Exists(completeFileName))
                {
                    this.WindowHeight = 410;
                    this.CutLayout = SaveAsLayout.Working;
                    this.IsLoadingThumbnails = false;
                    this.ShowThumbnails = false;
                    return;
                }
                // This method is off the UI thread, so bound state, and above all the
                // ObservableCollection Previews, is changed through the window's Dispatcher. WPF
                // requires collection changes to happen on the thread that owns the bound view.
                _parent.Dispatcher.Invoke(() =>
                {
                    this.CutLayout = SaveAsLayout.Working;
                    this.IsLoadingThumbnails = true;
                    this.ShowThumbnails = false;
                    this.WindowHeight = 410;
                });
                //Extract video snapshots at a fixed rate from the video file
                VideoStreamInfo mediaInfo;
                FFmpegUtility util = new FFmpegUtility();
                // Frames are 280x170. tempFilesPattern is a file pattern recorded for later clean-up of the
                // extracted images.
                string[] localThumbs = util.GetThumbnailBitmaps(completeFileName, 
                    new System.Drawing.Size(280, 170), out mediaInfo, out tempFilesPattern, true);
                // No frames leaves the compact working layout in place with no thumbnails shown.
                if (localThumbs.Length == 0)
                {
                    this.WindowHeight = 410;
                    this.CutLayout = SaveAsLayout.Working;
                    this.IsLoadingThumbnails = false;
                    this.ShowThumbnails = false;
                }
                else
                {
                    _parent.Dispatcher.Invoke(() =>
                    {
                        // The first frame also becomes the source of both named preview Image
                        // elements, and the window's no-preview state is cleared. A missing
                        // element only skips these steps, because of the catch.
                        try
                        {
                            (_parent.FindName("imgThumb") as Image).Source =
                                            new BitmapImage(new Uri(localThumbs[0], UriKind.RelativeOrAbsolute));
                            (_parent.FindName("imgThumb1") as Image).Source =
                                new BitmapImage(new Uri(localThumbs[0], UriKind.RelativeOrAbsolute));
                            _parent.SetNoPreviewVisibility(false);
                        }
                        catch { }
                        BufferedThumbnails.Clear();
                        Previews.Clear();
                    });
                    // Each frame is tagged with startingSecond plus its index, so starting at 0
                    // the frames get seconds 0, 1, 2 and so on. Each add is dispatched on its own,
                    // so Previews grows by one item per dispatch.
                    for (int i = 0; i < localThumbs.Length; i++)
                    {
                        VideoThumbnail thumbnail = new VideoThumbnail()
                        {
                            ImageSource = localThumbs[i],
                            Second = (int)((long)startingSecond + i)
                        };
                        _parent.Dispatcher.Invoke(() =>
                        {
                            BufferedThumbnails.Add(thumbnail);
                            Previews.Add(thumbnail);
                        });
                    }
                    // The thumbnail layout and the 575 height are used only when tab 1 is
                    // selected. Otherwise thumbnails are marked available while the layout and
                    // height stay as they were.
                    _parent.Dispatcher.Invoke(() =>
                    {
                        this.IsLoadingThumbnails = false;
                        this.ShowThumbnails = true;
                        if (this.SelectedTab == 1)
                        {
                            this.CutLayout = SaveAsLayout.Thumbnails;
                            this.WindowHeight = 575;
                        }
                    });
                    TempFilesPatterns.Add(tempFilesPattern);
                }
            }
            else
            {
                // Remote branch, taken when the stream URL starts with http. The working layout is
                // shown before any network access.
                _parent.Dispatcher.Invoke(() =>
                {
                    this.CutLayout = SaveAsLayout.Working;
                    this.IsLoadingThumbnails = true;
                    this.ShowThumbnails = false;
                    this.WindowHeight = 410;
                });
                string[] remoteThumbs = null;
                try
                {
                    // The parsed file is cached in _mp4File, so later calls skip GetMp4File. Any
                    // failure in parsing or extraction leaves remoteThumbs null, and that is
                    // handled as no frames.
                    var parser = new MP4Parser();
                    if (this._mp4File == null)
                    {
                        this._mp4File = parser.GetMp4File(this._mp4Url);
                    }
                    remoteThumbs = parser.GetRemoteThumbnails(this._mp4Url,
                        startingSecond, offset, this._mp4File, ref tempFilesPattern, new FFmpegUtility());
                }
                catch { }
                if (remoteThumbs == null || remoteThumbs.Length==0)
                {
                    this.WindowHeight = 410;
                    this.CutLayout = SaveAsLayout.Working;
                    this.IsLoadingThumbnails = false;
                    this.ShowThumbnails = false;
                }
                else
                {
                    _parent.Dispatcher.Invoke(() =>
                    {
                        BufferedThumbnails.Clear();
                        Previews.Clear();
                    });
                    for (int i = 0; i < remoteThumbs.Length; i++)
                    {
                        VideoThumbnail thumbnail = new VideoThumbnail()
                        {
                            ImageSource = remoteThumbs[i],
                            Second = (int)((long)startingSecond + i)
                        };
                        _parent.Dispatcher.Invoke(() =>
                        {
                            BufferedThumbnails.Add(thumbnail);
                            Previews.Add(thumbnail);
                        });
                    }
                    _parent.Dispatcher.Invoke(() =>
                    {
                        this.IsLoadingThumbnails = false;
                        this.ShowThumbnails = true;
                        if(this.SelectedTab == 1)
                        {
                            this.CutLayout = SaveAsLayout.Thumbnails;
                            this.WindowHeight = 575;
                        }
                    });
                    TempFilesPatterns.Add(tempFilesPattern);
                }
            }
        }

        /// <summary>
        /// Resolves the URL into ResourceInfo on the worker thread and prepares the source name and
        /// file name without raising notifications. A failed first attempt is logged and retried
        /// once. The message of that first failure becomes the final error text when the manual
        /// retry still finds no mirrors.
        /// </summary>
        private void VideoInfoLoader_DoWork(object sender, DoWorkEventArgs e)
        {
            // An empty URL ends the work at once and leaves ResourceInfo null, which the
            // completion handler reports as a fetch error.
            if (string.IsNullOrEmpty(_url)) return;
            _isFinalError = false;
            _customError = string.Empty;
            ResourceLocation resourceLocation = new ResourceLocation(_url);
            VideoDownloadHandler handler = _url.GetHandlerByURL();
            if(handler==null)
            {
                // BackgroundWorker catches this exception and hands it to RunWorkerCompleted,
                // which sees ResourceInfo still null and shows the fetch error.
                throw new TelmeLinException("UnableToObtainInitialInfo".GetString());
            }
            var talviNiaAPI = new TalviNiaAPI();
            // Links served through TalviNia are labelled with the real site name.
            _videoSource = handler.Name.ToLower() == "talvinia"
                ? talviNiaAPI.GetSiteNameByUrl(_url)
                : handler.Name;
            Type type = handler.Type;
            // The resolver type comes from the handler and is created through
            // Activator.CreateInstance. It needs a public parameterless constructor and must
            // derive from BaseResolver for the cast to succeed.
            BaseResolver baseResolver = (BaseResolver)Activator.CreateInstance(type);
            try
            {
                // The first attempt passes false then true. Its failure is recorded as an
                // analytics error event before any retry.
                ResourceInfo = baseResolver.GetInitialResourceInfo(resourceLocation, false, true);
            }
            catch (Exception ex)
            {
                GameAnalyticsSDK.Net.GameAnalytics.AddErrorEvent(
                     GameAnalyticsSDK.Net.EGAErrorSeverity.Error,
                     "SaveVideoViewModel.VideoInfoLoader_DoWork: " + ex.Message, 
                     null, false);
                // For one handler name, the clip id is read from the text between clip?id= and the
                // next ampersand, a different clip URL is built, and resolution runs once more. An
                // empty id leaves ResourceInfo null. Exceptions from this retry are not caught
                // here.
                if (handler.Name == "ESPN")
                {
                    // Get identifier
                    string clipId = StringHelper.JustAfter(_url, "clip?id=", "&");
                    if (!string.IsNullOrEmpty(clipId))
                    {
                        string clipLink = string.Format("http://www.espn.com.ar/videohub/video/clipDeportes?id={0}", clipId);
                        resourceLocation.URL = clipLink;
                        ResourceInfo = baseResolver.GetInitialResourceInfo(resourceLocation, false, false);
                    }

                }
                // Call again but this time for manual case
                else
                {
                    try
                    {
                        // This retry passes true as its first argument. A failure inside it is
                        // logged with its stack trace, and ResourceInfo then stays null.
                        ResourceInfo = baseResolver.GetInitialResourceInfo(resourceLocation, true, false);
                        if (ResourceInfo == null || ResourceInfo.Mirrors == null|| ResourceInfo.Mirrors.Count == 0) 
                        {
                            if (!string.IsNullOrEmpty(ex.Message))
                            {
                                _isFinalError = true;
                                _customError = ex.Message;
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        GameAnalyticsSDK.Net.GameAnalytics.AddErrorEvent(
                            GameAnalyticsSDK.Net.EGAErrorSeverity.Error,
                            "SaveVideoViewModel.VideoInfoLoader_DoWork: " + "Error => " + exc.Message
                            + " | Stack Trace => " + exc.StackTrace,
                            null, false);
                        System.Diagnostics.Debug.WriteLine(exc.Message);
                    }
                }
            }
            // _fileName is written directly, without notifications, because this runs on the
            // worker thread. The single-mode completion path raises FileName afterwards.
            _fileName = GetFileName(handler, true);
        }
        /// <summary>
        /// Runs after DoWork on the context that started the worker. A missing result marks a fetch
        /// error. Multi mode only refreshes the thumbnail, preview and option rows. Single mode
        /// loads the player preview, fills mirror sizes, sets title, duration and trim range,
        /// starts frame extraction and finally raises OnVideoInfoLoaded.
        /// </summary>
        private void VideoInfoLoader_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Missing info, mapped URL or mirrors set the fetch-error flag and refresh the message
            // and validation, and nothing else changes. e.Error is not read, so this test also
            // covers exceptions thrown in DoWork.
            if (ResourceInfo == null || ResourceInfo.MappedUrl == null || ResourceInfo.Mirrors == null)
            {
                this.IsFetchError = true;
                base.NotifyPropertyChanged(nameof(VideoInfoText));
                base.NotifyPropertyChanged(nameof(IsInputValidated));
                return;
            }
            else if (this.Videos != null) // Multiple downloads logic
            {
                // Multi mode shows only the first video's thumbnail and refreshes the name preview
                // and option rows. It loads no player, sizes or thumbnail strip.
                this.Thumbnail = ResourceInfo.Thumbnail;
                this.VideoInfoLoaded = true;
                this.AutoMirrorSelection = true;
                base.NotifyPropertyChanged(nameof(InMultipleDownloadsMode));
                base.NotifyPropertyChanged(nameof(OutputFileFormatExample));
                base.NotifyPropertyChanged(nameof(GetSubtitleList));
                base.NotifyPropertyChanged(nameof(GetAudioTrackList));
                base.NotifyPropertyChanged(nameof(SubtitleDefaultSelectedIndex));
                base.NotifyPropertyChanged(nameof(AudioTrackDefaultSelectedIndex));
                base.NotifyPropertyChanged(nameof(SubtitleComboboxVisibility));
                base.NotifyPropertyChanged(nameof(AudioTrackComboboxVisibility));
                base.NotifyPropertyChanged(nameof(GetCanvasHeight));
            }
            else
            {
                // remoteFileSize holds the largest download size reported for the loaded info.
                this.remoteFileSize = new HttpHelper().GetMaxDownloadFileSize(ResourceInfo); 
                // The player previews the best mirror that carries both audio and video. When
                // there is none, the first mirror is used instead. Live mirrors are not loaded.
                ResourceLocation chosenMirror = ResourceInfo.Mirrors
                    .Where(m => !m.VideoOnly && !m.AudioOnly)
                    .OrderByDescending(m => m.VideoStreamQuality)
                    .FirstOrDefault();
                // In case the video has video only streams
                if(chosenMirror == null && ResourceInfo.Mirrors != null && ResourceInfo.Mirrors.Count>0)
                    chosenMirror = ResourceInfo.Mirrors[0];
                string mirrorUrl = ResourceInfo.MappedUrl.ToString();
                if (chosenMirror != null)
                {
                    mirrorUrl = chosenMirror.URL;
                }
                if (chosenMirror != null && !chosenMirror.IsLive)
                {
                    _parent.LoadMedia(mirrorUrl);
                }
                // Mirrors without a size text, except F4M and RTMP locations, get their size by
                // remote request. The related resource's size is added only when the main size is
                // positive, and a total of zero or less leaves the mirror unchanged. These
                // requests run one after another in this handler.
                foreach (var mirror in ResourceInfo.Mirrors)
                {
                    if(string.IsNullOrEmpty(mirror.FileSize) 
                        && !(mirror is F4MResourceLocation) 
                        && !(mirror is RTMPResourceLocation))
                    {
                        long fileSize = BaseResolver.GetRemoteFileSize(mirror.URL);
                        long relatedFileSize = 0;
                        if(fileSize > 0 && mirror.RelatedResource != null)
                        {
                            relatedFileSize = BaseResolver.GetRemoteFileSize(mirror.RelatedResource.URL);
                        }
                        fileSize += relatedFileSize;
                        if(fileSize>0)
                        {
                            mirror.FileSizeLong = fileSize;
                        }
                    }
                }
                // Frames come from the lowest-quality standalone mirror that is not audio-only,
                // F4M or RTMP. FilterVideoUrlForMp4 then empties its URL for the listed hosts.
                ResourceLocation mappedLocation = ResourceInfo.Mirrors
                                .Where(mirror =>
                                mirror.RelatedResource == null
                                && !(mirror is F4MResourceLocation)
                                && !(mirror is RTMPResourceLocation)
                                && !mirror.AudioOnly)
                                .OrderBy(m => m.VideoStreamQuality).FirstOrDefault();
                if (mappedLocation != null)
                {
                    _mp4Url = FilterVideoUrlForMp4(mappedLocation.URL);
                }
                // Cutting is turned off when neither a frame URL nor a built file name exists.
                if (string.IsNullOrEmpty(_mp4Url) && string.IsNullOrEmpty(_fileName))
                {
                    _cuttingEnabled = false;
                }
                VideoTitle = ResourceInfo.Title;
                Thumbnail = ResourceInfo.Thumbnail;
                Duration = ResourceInfo.DurationInSeconds;
                base.NotifyPropertyChanged("VideoLength");
                base.NotifyPropertyChanged(nameof(CuttingEnabled));
                base.NotifyPropertyChanged(nameof(VideoSource));
                base.NotifyPropertyChanged(nameof(FileName));
                base.NotifyPropertyChanged(nameof(GetSubtitleList));
                base.NotifyPropertyChanged(nameof(GetAudioTrackList));
                base.NotifyPropertyChanged(nameof(SubtitleDefaultSelectedIndex));
                base.NotifyPropertyChanged(nameof(AudioTrackDefaultSelectedIndex));
                base.NotifyPropertyChanged(nameof(SubtitleComboboxVisibility));
                base.NotifyPropertyChanged(nameof(AudioTrackComboboxVisibility));
                base.NotifyPropertyChanged(nameof(GetCanvasHeight));
                // Same order as in the known-media constructor: maximum, then upper, then low,
                // because each setter's bound depends on the values already set.
                this.UpperMaximum = ResourceInfo.DurationInSeconds;
                this.UpperValue = ResourceInfo.DurationInSeconds;
                this.LowValue = 0;
                base.NotifyPropertyChanged(nameof(LowMaximum));
                base.NotifyPropertyChanged(nameof(UpperMinimum));
                base.NotifyPropertyChanged(nameof(Timeline));
                base.NotifyPropertyChanged(nameof(NewLength));
                base.NotifyPropertyChanged(nameof(NewLengthLabel));
                base.NotifyPropertyChanged("ShowDuration");
                // The extension of the built file name decides _isAudio, and an audio extension
                // skips the thumbnail strip below.
                if (FileName.ToLower().EndsWith(".mp2")
                    || FileName.ToLower().EndsWith(".mp3")
                    || FileName.ToLower().EndsWith(".acc")
                    || FileName.ToLower().EndsWith(".aac")
                    || FileName.ToLower().EndsWith(".wav"))
                {
                    _isAudio = true;
                }
                // Don't bother to download thumbs for audio only streams
                if (ResourceInfo.DurationInSeconds > 0 && !_isAudio)
                {
                    // Download first 30 secs only
                    var offset = (uint)(ResourceInfo.DurationInSeconds > 30 ? 30 : ResourceInfo.DurationInSeconds);
                    GetThumbnails(0, offset);
                }
                else
                {
                    this.WindowHeight = 410;
                }
                // VideoInfoLoaded recomputes FileSize and completes validation. OnVideoInfoLoaded
                // is raised last, after the mirrors are stored in OriginalMirrors, so its
                // listeners see the finished state.
                VideoInfoLoaded = true;
                this.AutoMirrorSelection = true;
                this.OriginalMirrors = ResourceInfo.Mirrors;
                OnVideoInfoLoaded?.Invoke(this, new EventArgs());
            }
        }
    }
}
