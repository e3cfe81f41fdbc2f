/*
 * Code-behind for a WPF dialog that saves or converts a single video or a playlist. The user picks
 * an output profile or a specific source mirror, sets a trim range with a preview player, and
 * chooses which playlist entries to keep. Each of the three constructors builds a
 * SaveVideoViewModel and fills the profile picker from ConversionProfileManager groups. The URL
 * constructor fills the mirror combo only when the view model raises OnVideoInfoLoaded. Both the
 * profile handler and the mirror handler rewrite the file name extension, recompute FileSize,
 * re-pick the save folder while it is still a default one, and refresh the best-quality label
 * through ShowQualityInfo. Once media opens, a one-second timer wraps playback to the trim start,
 * and closing deletes temporary preview files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Threading;
using VD.Core.Common;
using VD.Core.Conversion;
using VD.Core.Enums;
using VD.Core.Helpers;
using VD.Core.Localization;
using VD.Core.Models;
using VD.Core.Settings;
using PelsaRex.Instrumentation;
using PelsaRex.UI.Controls;
using PelsaRex.ViewModel;
using Timer = System.Timers.Timer;
using Unosquare.FFME;



namespace PelsaRex.UI.Windows
{
    /// <summary>
    /// Interaction logic for SaveVideo.xaml
    /// </summary>
    public partial class SaveVideo : BaseCustomDialog
    {
        /// <summary>
        /// Set only by the two constructors with an isOffline flag; btnOK_Click runs the OK command
        /// only when this is true.
        /// </summary>
        private readonly bool _isConversion = false;
        /// <summary>
        /// Becomes true in MediaPlayer_MediaOpened and is never reset here; SetVideoPosition and
        /// CheckLoop do nothing until it is set.
        /// </summary>
        private bool _mediaOpened = false;
        /// <summary>
        /// Created and started on each MediaOpened event; each tick runs CheckLoop.
        /// </summary>
        private PclTimer loopTimer;

        /// <summary>
        /// Backing value for ShowQualityInfo; the getter can still report false while this is true,
        /// when a playlist is loaded.
        /// </summary>
        bool _showQualityInfo;
        /// <summary>
        /// Set only by the constructor that receives prefetched metadata; the other constructors
        /// leave it at 0.
        /// </summary>
        public int VideoDuration { get; set; } = 0;
        /// <summary>
        /// When false, SaveVideo_OnVideoInfoLoaded hides the mirrors tab however many mirrors it
        /// found.
        /// </summary>
        private readonly bool _showMirrors = true;

        /// <summary>
        /// Playlist mode: there is one profile for all videos, with no trim and no mirror choice,
        /// so those tabs and manual mirror selection are turned off.
        /// </summary>
        public SaveVideo(List<MovieInfo> playlistVideos, VideoConversionProfile profile, string playlistName = "")
        {
            // Must run first, because every control used below, including imgWaitProgress in
            // InitProgressbar, is created here.
            InitializeComponent();
            _showMirrors = false;
            InitProgressbar();
            _isConversion = false;
            txtFileName.Visibility = Visibility.Collapsed;
            ViewModel = new SaveVideoViewModel(this, profile, playlistVideos, playlistName);
            tabTrim.Visibility = Visibility.Collapsed;
            tabMirrors.Visibility = Visibility.Collapsed;
            // The video list tab shows when a non-empty playlist name comes with a non-null list,
            // or when the list holds more than one video. For example, an empty name with three
            // videos still shows it.
            if (!(string.IsNullOrEmpty(playlistName) || playlistVideos == null) || playlistVideos.Count > 1)
            {
                tabVideos.Visibility = Visibility.Visible;
                ((System.Collections.Specialized.INotifyCollectionChanged)boxVideoList.Items).CollectionChanged += SaveVideo_CollectionChanged;
            }

            rbManual.IsEnabled = false;
            cmbMirrors.IsEnabled = false;
            outputProfilesControl.ItemsSource = ConversionProfileManager.Instance.Groups;
            // Preselects the entry whose Identity matches the passed profile and binds the
            // picker's details to that entry.
            outputProfilesControl.SelectedItem = outputProfilesControl.Search(profile.Identity);
            outputProfilesControl.DataContext = outputProfilesControl.SelectedItem;
        }

        void SaveVideo_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Runs on every change to the list's items, so any later change also reselects
            // everything, including entries the user had cleared.
            boxVideoList.SelectAll();
        }

        /// <summary>
        /// Single-URL mode: mirror details are unknown yet, so the mirror combo is filled later by
        /// SaveVideo_OnVideoInfoLoaded, which this constructor subscribes to.
        /// </summary>
        public SaveVideo(string url, VideoConversionProfile profile, bool isOffline = false, bool showMirrors = true)
        {
            InitializeComponent();
            _showMirrors = showMirrors;

            InitProgressbar();
            _isConversion = isOffline;
            ViewModel = new SaveVideoViewModel(this, profile, url);
            ((SaveVideoViewModel)ViewModel).OnVideoInfoLoaded += SaveVideo_OnVideoInfoLoaded;
            if (isOffline)
            {
                // An offline conversion has no download mirrors to choose from.
                tabMirrors.Visibility = Visibility.Collapsed;
            }

            outputProfilesControl.ItemsSource = ConversionProfileManager.Instance.Groups;
            outputProfilesControl.SelectedItem = outputProfilesControl.Search(profile.Identity);
            outputProfilesControl.DataContext = outputProfilesControl.SelectedItem;
        }

        /// <summary>
        /// Mode for a video whose metadata and resource info are already known, so the quality
        /// label can be set before the view model exists.
        /// </summary>
        public SaveVideo(string videoTitle, string thumbnail, int duration, string source, string fileName, string filePath,
                         VideoConversionProfile profile, bool isOffline = false, BitmapImage thumbnailImage = null,
                         string videoUrl = "", InitialResourceInfo resInfo = null)
        {
            InitializeComponent();

            VideoDuration = duration;
            _isConversion = isOffline;
            
            // The quality label is shown only when the mapped URL reports a resolution and
            // GetQualityDescription returns a non-empty text.
            if (resInfo is not null && !string.IsNullOrEmpty(resInfo.MappedUrl.Resolution))
            {
                var info = GetQualityDescription(resInfo);

                if (!string.IsNullOrEmpty(info))
                {
                    lblBestQuality.Text = info;
                    ShowQualityInfo = true;
                }
            }
            InitProgressbar();


            // For these URLs the preview URL is replaced by a standalone MP4 mirror
            // (RelatedResource null) with the lowest VideoStreamQuality. If no such mirror exists,
            // the URL is kept.
            if (videoUrl.Contains("googlevideo.com") && resInfo is not null)
            {
                var res = resInfo.Mirrors
                                    .Where(m => m.RelatedResource is null)
                                    .Where(m => m.StreamType == VideoStreamTypes.MP4)
                                    .OrderBy(m => m.VideoStreamQuality)
                                    .FirstOrDefault();
                
                if (res is not null)
                {
                    videoUrl = res.URL;
                }
            }

            outputProfilesControl.ItemsSource = ConversionProfileManager.Instance.Groups;
            // No item is preselected in this constructor, so the picker's DataContext takes
            // whatever SelectedItem currently is.
            outputProfilesControl.DataContext = outputProfilesControl.SelectedItem;

            ViewModel = new SaveVideoViewModel(this, videoTitle, thumbnail, duration, source, fileName, filePath, profile, thumbnailImage,
                                               videoUrl, resInfo);
             
            if (isOffline)
            {
                tabMirrors.Visibility = Visibility.Collapsed;
            }
        }


        public bool MediaOpened => _mediaOpened;

        public TextBlock QualityLabel => lblBestQuality;
        /// <summary>
        /// Drives both the icon and the label together. The getter reports false whenever the view
        /// model holds any playlist videos, whatever was last set.
        /// </summary>
        public bool ShowQualityInfo
        {
            get
            {
                var model = ViewModel as SaveVideoViewModel;
                if (model is not null && model.Videos is not null && model.Videos.Count > 0)
                    return false;
                return _showQualityInfo;
            }
            set
            {
                _showQualityInfo = value;
                imgBestQuality.Visibility = _showQualityInfo ? Visibility.Visible : Visibility.Collapsed;
                lblBestQuality.Visibility = _showQualityInfo ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Temp previews are deleted before the player is stopped and the base class closes the
        /// dialog.
        /// </summary>
        protected override void OnClose()
        {
            SaveVideoViewModel viewModel = (SaveVideoViewModel)ViewModel;
            RemoveTempPreviews(viewModel.TempFilesPatterns);
            mediaPlayer.Stop();
            base.OnClose();
        }

        /// <summary>
        /// For non-conversion dialogs this handler returns without doing anything.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (!_isConversion)
                return;

            var viewModel = ViewModel as SaveVideoViewModel;
            if (viewModel is not null)
            {
                viewModel.OkDialogCommand.Execute(null);
            }
        }

        /// <summary>
        /// Applies the chosen mirror: the combo item's Tag carries the ResourceLocation set in
        /// SaveVideo_OnVideoInfoLoaded. Any exception, including a missing view model, is
        /// swallowed, so a failed selection leaves the previous state in place.
        /// </summary>
        private void cmbMirrors_SelectionMade(object sender, EventArgs e)
        {
            try
            {
                var cmb = cmbMirrors.SelectedItem as ProfileGroup;
                if (cmb is null || cmb.Tag is null)
                {
                    return;
                }
                var resource = cmb.Tag as ResourceLocation;
                var model = ViewModel as SaveVideoViewModel;
                
                model.VideoOnlyMirrorSelected = resource.VideoOnly;
                model.ManuallySelectedMirror = resource;
                // A video-only mirror needs a separate audio stream, so MergeAudio follows
                // VideoOnly.
                model.MergeAudio = resource.VideoOnly;
                // Renames in manual mode, or when automatic selection is off in the view model.
                if (!model.AutoMirrorSelection ||
                    (rbManual.IsChecked.HasValue && rbManual.IsChecked.Value))
                {
                    // The extension defaults to the caption's first word, so "WebM 720p" gives
                    // "webm". A profile found by the item's Identity overrides it with its
                    // FileFormat.
                    var ext = StringHelper.JustBefore(cmb.Caption, " ").ToLower();
                    var profile = ConversionProfileManager.Instance.FindById(cmb.Identity);
                    if (profile is not null)
                    {
                        ext = profile.FileFormat;
                    }
                    if (!string.IsNullOrEmpty(model.FileName))
                    {
                        // Only the extension changes: "clip.mp4" becomes "clip.webm". An empty
                        // file name is left empty.
                        model.FileName = Path.GetFileNameWithoutExtension(model.FileName) + "." + ext;
                    }
                }

                model.FileSize = model.GetFileSize();

                // Only a folder still equal to one of the two defaults is re-picked, so a folder
                // the user chose is kept.
                if (model.SaveFolder == ApplicationSettings.Instance.DefaultDirectory ||
                    model.SaveFolder == ApplicationSettings.Instance.DefaultMusicDirectory)
                {
                    model.SetSaveFolder();
                }
            }
            catch { }
        }

        private void folderChooser_ValueChanged(object sender, EventArgs e)
        {
            // Clearing the folder box restores the view model's folder; a non-empty value is left
            // to the binding.
            SaveVideoViewModel vm = this.DataContext as SaveVideoViewModel;
            if (string.IsNullOrEmpty(folderChooser.Value))
            {
                vm.ResetFolder();
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree for the first element whose exact runtime type
        /// equals type; subclasses do not match. Returns null when none is found or element is
        /// null.
        /// </summary>
        private System.Windows.Media.Visual GetDescendantByType(System.Windows.Media.Visual element, Type type)
        {
            if (element == null)
            {
                return null;
            }
            if (element.GetType() == type)
            {
                return element;
            }
            Visual foundElement = null;

            if (element is System.Windows.FrameworkElement)
            {
                (element as System.Windows.FrameworkElement).ApplyTemplate();
            }

            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(element as DependencyObject); i++)
            {
                Visual visual = System.Windows.Media.VisualTreeHelper.GetChild(element as DependencyObject, i) as Visual;
                foundElement = GetDescendantByType(visual, type);
                if (foundElement != null)
                {
                    break;
                }
            }

            return foundElement;
        }

        /// <summary>
        /// Builds the localized "best quality" text from the mirror with the greatest VideoHeight;
        /// on ties, the first of them in list order is used. Returns an empty string when there are
        /// no mirrors.
        /// </summary>
        private string GetQualityDescription(InitialResourceInfo resInfo)
        {
            var mostHQ = resInfo.Mirrors.OrderByDescending(m => m.VideoHeight).FirstOrDefault();
            if (mostHQ is null)
            {
                return string.Empty;
            }
            else
            {
                if (mostHQ.VideoHeight > 0)
                {
                    // A known height wins: a best mirror 720 pixels high yields the format filled
                    // with "720p".
                    return string.Format(LocExtension.GetString("BestQualityLabel"), mostHQ.VideoHeight.ToString() + "p");
                }
                else
                {
                    // Without a height, the text falls back to VideoStreamQuality thresholds
                    // checked from the top down. For example, 2500 gives FHD and 150 gives SD480,
                    // a negative value gives QVGA, and 0 to 99 keeps "Normal".
                    var str = "Normal";
                    if (mostHQ.VideoStreamQuality >= 8000)
                    {
                        str = ProfilesQuality.UHD8K;
                    }
                    else if (mostHQ.VideoStreamQuality >= 4000)
                    {
                        str = ProfilesQuality.UHD;
                    }
                    else if (mostHQ.VideoStreamQuality >= 2000)
                    {
                        str = ProfilesQuality.FHD;
                    }
                    else if (mostHQ.VideoStreamQuality >= 1000)
                    {
                        str = ProfilesQuality.HD;
                    }
                    else if (mostHQ.VideoStreamQuality >= 100)
                    {
                        str = ProfilesQuality.SD480;
                    }
                    else if (mostHQ.VideoStreamQuality < 0)
                    {
                        str = ProfilesQuality.QVGA;
                    }
                    return string.Format(LocExtension.GetString("BestQualityLabel"), str);
                }
            }

        }
        /// <summary>
        /// Loads the animated wait image from the application's resource pack and hands it to
        /// WpfAnimatedGif, which animates it in imgWaitProgress.
        /// </summary>
        private void InitProgressbar()
        {
            var img = new BitmapImage();
            img.BeginInit();
            img.UriSource = new Uri("pack://application:,,,/TelmeLin;component/images/gui/progress.gif");
            img.EndInit();
            WpfAnimatedGif.ImageBehavior.SetAnimatedSource(imgWaitProgress, img);
        }
        /// <summary>
        /// Loads a player button icon by file name from the same resource folder; each call creates
        /// a new BitmapImage.
        /// </summary>
        private ImageSource GetPlayerButtonImage(string imgName)
        {
            var url = "pack://application:,,,/TelmeLin;component/images/gui/media/" + imgName;
            var img = new BitmapImage();
            img.BeginInit();
            img.UriSource = new Uri(url);
            img.EndInit();
            return img;
        }

        /// <summary>
        /// Applies the chosen output profile to the view model. In automatic mode it also rewrites
        /// the file extension, defaulting to "mp4" when the profile has no FileFormat. It then
        /// refreshes the quality hint, FileSize and the save folder.
        /// </summary>
        private void outputProfilesControl_SelectionMade(object sender, EventArgs e)
        {
            var viewModel = ViewModel as SaveVideoViewModel;
            viewModel.ConversionProfile = ConversionProfileManager.Instance.FromProfileGroup((ProfileGroup)outputProfilesControl.SelectedItem);
            if (viewModel.AutoMirrorSelection ||
                (rbAuto.IsChecked.HasValue && rbAuto.IsChecked.Value))
            {
                var ext = string.IsNullOrEmpty(viewModel.ConversionProfile.FileFormat) ? "mp4" : viewModel.ConversionProfile.FileFormat.ToLower();
                if (!string.IsNullOrEmpty(viewModel.FileName))
                {
                    viewModel.FileName = Path.GetFileNameWithoutExtension(viewModel.FileName) + "." + ext;
                }
            }
            // Without resource info there is nothing to compare against, so the quality hint, file
            // size and folder refresh are skipped.
            if (viewModel.ResourceInfo is null || viewModel.ResourceInfo.Mirrors is null)
                return;

            // Ranks mirrors by the plain sum of width, height and bitrate, so a large bitrate can
            // outweigh resolution in this ordering.
            var mostHQResource = viewModel.ResourceInfo.Mirrors.OrderByDescending(m => m.VideoWidth + m.VideoHeight + m.Bitrate).FirstOrDefault();

            // Warns when the profile asks for more height than the best source offers in the same
            // stream type. For example, a 1080-pixel profile against a best mirror 720 pixels high
            // fills ConversionNotSuggested with "720p" and "1080p".
            if (viewModel.ConversionProfile is not null &&
                viewModel.ConversionProfile.Height > 0 &&
                mostHQResource is not null &&
                mostHQResource.VideoHeight > 0 &&
                viewModel.ConversionProfile.Height > mostHQResource.VideoHeight &&
                mostHQResource.StreamType == viewModel.ConversionProfile.PreferedStreamType)
            {
                lblBestQuality.Text = GetQualityDescription(viewModel.ResourceInfo);
                
                lblBestQuality.ToolTip = imgBestQuality.ToolTip = 
                    string.Format(LocExtension.GetString("ConversionNotSuggested"), 
                    mostHQResource.VideoHeight.ToString() + "p", viewModel.ConversionProfile.Height.ToString() + "p");

                ShowQualityInfo = true;
            }
            else
            {
                // Otherwise plain best-quality text is shown when the ranked mirror has a
                // resolution string. If that text comes back empty, the visibility is left as it
                // was.
                if (mostHQResource is not null && !string.IsNullOrEmpty(mostHQResource.Resolution))
                {
                    var info = GetQualityDescription(viewModel.ResourceInfo);

                    if (!string.IsNullOrEmpty(info))
                    {
                        lblBestQuality.Text = info;
                        ShowQualityInfo = true;
                    }
                }
                else
                {
                    ShowQualityInfo = false;
                }
            }

            viewModel.FileSize = viewModel.GetFileSize();

            if (viewModel.SaveFolder == ApplicationSettings.Instance.DefaultDirectory ||
                viewModel.SaveFolder == ApplicationSettings.Instance.DefaultMusicDirectory)
            {
                viewModel.SetSaveFolder();
            }
        }

        /// <summary>
        /// Switches to automatic mode: the profile picker is enabled, the mirror combo is disabled,
        /// and the current profile is re-applied through its handler.
        /// </summary>
        private void rbAuto_Checked(object sender, RoutedEventArgs e)
        {
            // The XAML checks this button while InitializeComponent builds the dialog, before the
            // profile picker and the view model exist: there is nothing to re-apply yet.
            if (ViewModel == null)
                return;
            ((SaveVideoViewModel)ViewModel).AutoMirrorSelection = true;
            outputProfilesControl.IsEnabled = true;
            cmbMirrors.IsEnabled = false;
            outputProfilesControl_SelectionMade(outputProfilesControl, new EventArgs());

        }

        /// <summary>
        /// Switches to manual mode and re-applies the selected mirror. The quality hint is hidden
        /// afterwards, so whatever the mirror handler set is overridden.
        /// </summary>
        private void rbManual_Checked(object sender, RoutedEventArgs e)
        {
            ((SaveVideoViewModel)ViewModel).AutoMirrorSelection = false;
            cmbMirrors.IsEnabled = true;
            outputProfilesControl.IsEnabled = false;
            cmbMirrors_SelectionMade(cmbMirrors, new EventArgs());
            ShowQualityInfo = false;
        }

        /// <summary>
        /// Each pattern is matched against files directly in LocalAppData. A file that cannot be
        /// deleted is skipped, and the remaining files are still tried.
        /// </summary>
        private void RemoveTempPreviews(List<string> tempFilesPatterns)
        {
            foreach (var tempPattern in tempFilesPatterns)
            {
                var tempFiles = Directory.GetFiles(ApplicationSettings.LocalAppData, tempPattern);

                foreach (var file in tempFiles)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception ex)
                    {
                        string message = ex.Message;
                    }
                }
            }
        }

        /// <summary>
        /// Two labels, one per preview area, always share the same visibility.
        /// </summary>
        public void SetNoPreviewVisibility(bool isVisible)
        {
            lblNoPreview.Visibility = lblNoPreview1.Visibility
                                         = isVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Removes previews whose second lies outside the inclusive range. After each removal it
        /// restarts the scan, because removing during a foreach would break the enumeration. For
        /// example, seconds 1, 5 and 40 with range 2 to 30 leave only 5.
        /// </summary>
        private void RemoveThumbsNotInRange(uint startingSecond, uint lastSecond)
        {
            var viewModel = ViewModel as SaveVideoViewModel;
            foreach (var item in viewModel.Previews)
            {
                if (item.Second < startingSecond || item.Second > lastSecond)
                {
                    viewModel.Previews.Remove(item);
                    RemoveThumbsNotInRange(startingSecond, lastSecond);
                    return;
                }
            }
        }

        /// <summary>
        /// Builds the mirror combo once the view model has loaded resource info. It sorts mirrors,
        /// skips unusable ones, gives each a caption and icon, drops duplicates, and then selects
        /// and applies the first entry.
        /// </summary>
        private void SaveVideo_OnVideoInfoLoaded(object sender, EventArgs e)
        {
            var resourceInfo = ((SaveVideoViewModel)ViewModel).ResourceInfo;
            var groups = new List<ProfileGroup>();
            var m3u8Groups = new List<ProfileGroup>();
            //the order will be such as to display the "best" formats at the top as that's what users will expect.
            var resources = resourceInfo.Mirrors.Where(m => !m.AudioOnly)
                                                .OrderByDescending(m => m.VideoHeight)
                                                .ToList();

            // Audio-only mirrors come after all video mirrors, ordered by highest bitrate.
            var audioResources = resourceInfo.Mirrors.Where(m => m.AudioOnly)
                                 .OrderByDescending(m => m.Bitrate)
                                 .ToList();

            resources.AddRange(audioResources);

            foreach (var res in resources)
            {
                if (res is RTMPResourceLocation)
                {
                    continue;
                }
                // Skips video with neither a height nor a resolution string, audio with no raw
                // stream type, and any mirror whose raw type is "unknown".
                if ((res.VideoHeight == 0 && string.IsNullOrEmpty(res.Resolution) && !res.AudioOnly)
                    || (res.AudioOnly && string.IsNullOrEmpty(res.RawStreamType)))
                {
                    continue;
                }
                if (res.RawStreamType == "unknown")
                {
                    continue;
                }
                var resolution = string.Empty;
                if (res.VideoHeight > 0)
                {
                    resolution = res.VideoHeight.ToString() + "p";
                }
                else
                {
                    // Without a height, the text after "x" in Resolution is used, so "1280x720"
                    // gives "720p".
                    resolution = StringHelper.JustAfter(res.Resolution, "x") + "p";
                }

                var caption = string.Empty;
                // This stream type is labelled by raw type and bitrate rather than resolution: raw
                // type "m4a" with bitrate 128000 gives "M4A 128 Kbps". Other stream types not in
                // the switch keep an empty caption unless the raw type overrides it below.
                if (res.StreamType == VideoStreamTypes.Youtube)
                {
                    if (res.Bitrate > 0)
                    {
                        caption = res.RawStreamType.ToUpper() + " " + (res.Bitrate / 1000).ToString() + " Kbps";
                    }
                    else
                    {
                        caption = res.RawStreamType.ToUpper() + " Unknown Kbps";
                    }
                }
                else
                {
                    switch (res.StreamType)
                    {
                        case VideoStreamTypes.FLV:
                            caption = "FLV " + resolution;
                            break;
                        case VideoStreamTypes.MP4:
                            caption = "MP4 " + resolution;
                            break;
                        case VideoStreamTypes.ThreeGP:
                            caption = "3GP " + resolution;
                            break;
                        case VideoStreamTypes.WebM:
                            caption = "WebM " + resolution;
                            break;
                    }
                }

                // The raw type overrides the caption for mov and wmv. The first test ignores case,
                // but the wmv test is exact.
                if ((!string.IsNullOrEmpty(res.RawStreamType) && res.RawStreamType.ToLower() == "mov") ||
                    res.RawStreamType == "wmv")
                {
                    caption = res.RawStreamType.ToUpper() + " " + resolution;
                }
                var m3u8 = false;
                // Playlist-style streams are captioned as MP4 and kept in a separate list, so they
                // only appear when no regular mirror survives.
                if (!string.IsNullOrEmpty(res.RawStreamType) && (res.RawStreamType == "x-mpegURL" || res.RawStreamType == "f4m"))
                {
                    caption = "MP4 " + resolution;
                    m3u8 = true;
                }
                
                var group = new ProfileGroup
                {
                    Tag = res,
                    Icon = res.AudioOnly ? ProfileGroupIcons.AudioOnly : ProfileGroupIcons.VideoOnly,
                    Caption = caption,
                    CaptionId = caption,
                    IsSelectable = true
                };

                if (!res.AudioOnly)
                {
                    // Video icons follow StreamType first, and a mov, wmv or playlist raw type
                    // then replaces that choice.
                    if (res.StreamType == VideoStreamTypes.WebM)
                    {
                        group.Icon = ProfileGroupIcons.YoutubeMirror;
                    }
                    else if (res.StreamType == VideoStreamTypes.MP4)
                    {
                        group.Icon = ProfileGroupIcons.MP4Mirror;
                    }
                    else if (res.StreamType == VideoStreamTypes.ThreeGP)
                    {
                        group.Icon = ProfileGroupIcons.ThreeGPMirror;
                    }
                    else if (res.StreamType == VideoStreamTypes.FLV)
                    {
                        group.Icon = ProfileGroupIcons.FLVMirror;
                    }
                    if (!string.IsNullOrEmpty(res.RawStreamType) && res.RawStreamType == "mov")
                    {
                        group.Icon = ProfileGroupIcons.MOVMirror;
                    }
                    else if (!string.IsNullOrEmpty(res.RawStreamType) && res.RawStreamType == "wmv")
                    {
                        group.Icon = ProfileGroupIcons.WMVMirror;
                    }
                    else if (!string.IsNullOrEmpty(res.RawStreamType) && (res.RawStreamType == "x-mpegURL" || res.RawStreamType == "f4m"))
                    {
                        group.Icon = ProfileGroupIcons.ExtractedMirror;
                    }
                }

                if (res.VideoOnly)
                {
                    group.Caption += " (video only)";
                }
                else if (res.AudioOnly)
                {
                    group.Caption += " (audio only)";
                }

                // Two mirrors with the same final caption and icon count as one, and the first
                // one, the better by the sort above, is kept. Duplicates are checked only within
                // their own list.
                ProfileGroup existingGroup = m3u8 ? m3u8Groups.FirstOrDefault(m => m.Caption == group.Caption && m.Icon == group.Icon)
                                            : groups.FirstOrDefault(m => m.Caption == group.Caption && m.Icon == group.Icon);
                if (existingGroup is not null)
                {
                    //identical mirror... skip it.
                    continue;
                }

                if (m3u8)
                {
                    m3u8Groups.Add(group);
                }
                else
                {
                    groups.Add(group);
                }
            }

            if (resourceInfo.MappedUrl.IsLive)
            {
                imgLive.Visibility = Visibility.Visible;
            }
            // The tab hides when neither list has two entries to choose between. When it shows and
            // the regular list is empty, the playlist-style list must hold at least two, so
            // groups[0] below always exists.
            if ((groups.Count < 2 && m3u8Groups.Count < 2) || !_showMirrors)
            {
                tabMirrors.Visibility = Visibility.Collapsed;
            }
            else
            {          
                // A single regular mirror still wins over several playlist-style ones; they are
                // used only when no regular mirror remains.
                if (groups.Count == 0)
                {
                    groups = m3u8Groups;
                }

                cmbMirrors.ItemsSource = groups;
                cmbMirrors.SelectedItem = groups[0];
                cmbMirrors.DataContext = cmbMirrors.SelectedItem;
                // Applies the first, best-ranked entry at once, so the file name, size and folder
                // match it before the user picks anything.
                cmbMirrors_SelectionMade(cmbMirrors, new EventArgs());
                // Same warning rule as the profile handler, evaluated against the profile in
                // effect when the info loaded.
                var mostHQResource = resourceInfo.Mirrors.OrderByDescending(m => m.VideoWidth + m.VideoHeight + m.Bitrate).FirstOrDefault();
                var viewModel = ViewModel as SaveVideoViewModel;
                if (viewModel.ConversionProfile is not null &&
                    viewModel.ConversionProfile.Height > 0 &&
                    mostHQResource is not null &&
                    mostHQResource.VideoHeight > 0 &&
                    viewModel.ConversionProfile.Height > mostHQResource.VideoHeight &&
                    viewModel.ConversionProfile.PreferedStreamType == mostHQResource.StreamType)
                {
                    lblBestQuality.Text = GetQualityDescription(viewModel.ResourceInfo);
                    lblBestQuality.ToolTip = imgBestQuality.ToolTip =
                        string.Format(LocExtension.GetString("ConversionNotSuggested"),
                        mostHQResource.VideoHeight.ToString() + "p", viewModel.ConversionProfile.Height.ToString() + "p");

                    ShowQualityInfo = true;
                }
                else
                {
                    if (mostHQResource is not null && !string.IsNullOrEmpty(mostHQResource.Resolution))
                    {
                        var info = GetQualityDescription(viewModel.ResourceInfo);

                        if (!string.IsNullOrEmpty(info))
                        {
                            lblBestQuality.Text = info;
                            ShowQualityInfo = true;
                        }
                    }
                    else
                    {
                        ShowQualityInfo = false;
                    }
                }
            }
        }

        /// <summary>
        /// Starts loading the preview. Opening and failing are reported through the events
        /// subscribed here, and a URL that cannot form a Uri falls back to the static thumbnail.
        /// </summary>
        public void LoadMedia(string url)
        {
            try
            {
                Uri source = new Uri(url, UriKind.RelativeOrAbsolute);
                mediaPlayer.Source = source;
                mediaPlayer.MediaOpened += MediaPlayer_MediaOpened;
                mediaPlayer.MediaFailed += MediaPlayer_MediaFailed;
            }
            catch
            {
                gridPlayer.Visibility = Visibility.Collapsed;
                mediaPlayer.Visibility = Visibility.Collapsed;
                imgThumb1.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Playback failure falls back to the thumbnail view, as a bad URL does.
        /// </summary>
        private void MediaPlayer_MediaFailed(object sender, Unosquare.FFME.Common.MediaFailedEventArgs e)
        {
            gridPlayer.Visibility = Visibility.Collapsed;
            mediaPlayer.Visibility = Visibility.Collapsed;
            imgThumb1.Visibility = Visibility.Visible;
        }

        private void MediaPlayer_MediaOpened(object sender, Unosquare.FFME.Common.MediaOpenedEventArgs e)
        {
            _mediaOpened = true;
            gridPlayer.Visibility = Visibility.Visible;
            mediaPlayer.Visibility = Visibility.Visible;
            imgThumb1.Visibility = Visibility.Hidden;
            // The loop check runs once a second, so playback can pass the trim end by up to about
            // a second before it wraps.
            loopTimer = new PclTimer(TimeSpan.FromSeconds(1), () => { CheckLoop(); }, false);
            loopTimer.Start();

        }

        /// <summary>
        /// Shows the slider's popup label for 500 ms. Each call makes its own one-shot
        /// DispatcherTimer, which stops itself and hides the label carried in its Tag.
        /// </summary>
        private void ShowPopupSliderLabel(Slider slider)
        {
            var label = slider.GetChildOfType<PopupSliderLabel>();
            if (label != null)
            {
                label.Show();

                var timer = new System.Windows.Threading.DispatcherTimer(TimeSpan.FromMilliseconds(500), System.Windows.Threading.DispatcherPriority.Normal,
                    delegate (object o, EventArgs args)
                    {
                        var t = (DispatcherTimer)o;
                        t.Stop();
                        ((PopupSliderLabel)t.Tag).Hide();
                    },
                this.Dispatcher);
                timer.Tag = label;
                timer.Start();
            }
        }

        /// <summary>
        /// Ignored until media has opened. Otherwise it seeks to the given whole second.
        /// </summary>
        public void SetVideoPosition(uint second)
        {
            if (!_mediaOpened)
            {
                return;
            }

            TimeSpan mediaLength = TimeSpan.FromSeconds((double)second);
            mediaPlayer.Position = mediaLength;
        }

        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var tabControl = sender as TabControl;
            var model = (SaveVideoViewModel)ViewModel;
            // Mirrors the selected tab index into the view model.
            model.SelectedTab = tabControl.SelectedIndex;

        }

        /// <summary>
        /// Selection-changed overload that forwards to the EventArgs overload; passing a plain
        /// EventArgs selects that overload, not this one.
        /// </summary>
        private void cmbMirrors_SelectionMade(object sender, SelectionChangedEventArgs e)
        {
            cmbMirrors_SelectionMade(this, new EventArgs());
        }

        private void ButtonVolume_Click(object sender, RoutedEventArgs e)
        {
            // The icon is chosen before toggling, so unmuting shows sound_on2.png and muting shows
            // sound_off2.png.
            var imgName = mediaPlayer.IsMuted ? "sound_on2.png" : "sound_off2.png";
            try
            {
                mediaPlayer.IsMuted = !mediaPlayer.IsMuted;
                playerVolume.Source = GetPlayerButtonImage(imgName);
            }
            catch { }

        }

        private void ButtonStop_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mediaPlayer.Stop();
                // After stopping, the button offers play again. Player errors are ignored, and the
                // icon is then not updated.
                playerPlayPause.Source = GetPlayerButtonImage("play.png");
            }
            catch { }
        }

        /// <summary>
        /// Keeps playback inside the trim range: while playing, reaching UpperValue jumps back to
        /// LowValue. For example, with a range of 10 to 30, a position of 30.4 s seeks to 10. Both
        /// bounds are truncated to whole seconds.
        /// </summary>
        private void CheckLoop()
        {
            if (!_mediaOpened)
                return;
            if (mediaPlayer.MediaState != Unosquare.FFME.Common.MediaPlaybackState.Play)
                return;
            try
            {
                double currentPos = mediaPlayer.Position.TotalSeconds;
                uint start = (uint)((SaveVideoViewModel)DataContext).LowValue;
                uint end = (uint)((SaveVideoViewModel)DataContext).UpperValue;
                if (currentPos >= end)
                {
                    SetVideoPosition(start);
                }
                return;
            }
            catch
            {
            }
        }

        /// <summary>
        /// The icon is picked from the state before toggling, so pausing shows play.png and
        /// resuming shows pause.png.
        /// </summary>
        private void ButtonPlayPause_Click(object sender, RoutedEventArgs e)
        {
            //Select image to use for play/pause button
            var imgName = mediaPlayer.MediaState == Unosquare.FFME.Common.MediaPlaybackState.Play ? "play.png" : "pause.png";
            try
            {
                //If playback is not stopped, just pause it
                if (mediaPlayer.MediaState == Unosquare.FFME.Common.MediaPlaybackState.Play)
                {
                    mediaPlayer.Pause();
                }
                else
                {
                    //Otherwise, pick up from where we paused
                    mediaPlayer.Play();
                }

                //Set the image
                playerPlayPause.Source = GetPlayerButtonImage(imgName);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Mirrors the list selection into the view model and the tri-state select-all box: all
        /// selected gives checked, none gives unchecked, and some gives indeterminate.
        /// </summary>
        private void boxVideoList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var vm = this.DataContext as SaveVideoViewModel;

            // Cleared first, so an empty selection leaves SelectedVideos empty even though the
            // code below then returns early.
            vm.SelectedVideos.Clear();

            if (boxVideoList.Items.Count == boxVideoList.SelectedItems.Count)
                chkSelectAll.IsChecked = true;
            else if (boxVideoList.SelectedItems.Count == 0)
                chkSelectAll.IsChecked = false;
            else
                chkSelectAll.IsChecked = null;

            if (boxVideoList.SelectedItems.Count == 0)
                return;

            //prefer using 'Cast<MovieInfo>()' rather than 'Select(m => (MovieInfo)m)', which always performs typecast
            var selectedVideos = boxVideoList.SelectedItems.Cast<MovieInfo>().ToList();

            // A new list is stored, so later changes to the list's SelectedItems do not alter it.
            vm.SelectedVideos = new List<MovieInfo>(selectedVideos);
            // Reuses the quality label as a counter, for example "3 of 5 videos selected". Both
            // controls are shown directly, without ShowQualityInfo.
            lblBestQuality.Text = $"{vm.SelectedVideos.Count} of {vm.Videos.Count} videos selected";
            lblBestQuality.Visibility = Visibility.Visible;
            imgBestQuality.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// A null IsChecked, the indeterminate state, leaves the selection unchanged. Otherwise it
        /// selects or clears all, and the list's SelectionChanged handler refreshes SelectedVideos.
        /// </summary>
        private void chkSelectAll_Click(object sender, RoutedEventArgs e)
        {
            if (chkSelectAll.IsChecked.HasValue)
            {
                if (chkSelectAll.IsChecked.Value)
                    boxVideoList.SelectAll();
                else
                    boxVideoList.UnselectAll();
            }

            var vm = this.DataContext as SaveVideoViewModel;

            // Rewrites the counter with the view model's current selection count, as
            // boxVideoList_SelectionChanged does.
            lblBestQuality.Text = $"{vm.SelectedVideos.Count} of {vm.Videos.Count} videos selected";
            lblBestQuality.Visibility = Visibility.Visible;
            imgBestQuality.Visibility = Visibility.Visible;
        }
    }
}
