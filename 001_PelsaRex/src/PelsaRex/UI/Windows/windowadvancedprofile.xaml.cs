/*
 * Backs the advanced conversion-profile dialog. AdvancedProfileModel exposes codec, bitrate,
 * sample-rate, frame-size, flag and volume settings as notifying properties for data binding, and
 * WindowAdvancedProfile only creates it as its DataContext. Construction runs in a fixed order:
 * the combo lists are filled and their first entries selected, the frame size is set to 1920x1080,
 * and then any usable values from the passed profile replace those defaults. The profile is only
 * read, and edited values live on the model's properties. Done and Cancel record the outcome in
 * the model's DialogResult and hide the host window rather than closing it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using VD.Core.Common;
using VD.Core.Localization;
using VD.Core.Models;
using PelsaRex.Instrumentation;
using PelsaRex.ViewModel;

namespace PelsaRex.UI.Windows
{
    public class AdvancedProfileModel: Notifier
    {
        /// <summary>
        /// Host window that the Done and Cancel commands hide.
        /// </summary>
        private readonly WindowAdvancedProfile wnd;
        /// <summary>
        /// Source profile, read once by InitProfileValues. It may be null, in which case every
        /// setting keeps the default chosen in the constructor.
        /// </summary>
        private readonly VideoConversionProfile profile;
        /// <summary>
        /// Option lists for the combo boxes. Each item's Code is the value stored in the matching
        /// string property below, and its Name is the text shown.
        /// </summary>
        private List<GenericComboItem> videoCodecs;
        private List<GenericComboItem> audioCodecs;
        private List<GenericComboItem> videoBitrates;
        private List<GenericComboItem> audioBitrates;
        private List<GenericComboItem> audioSampleRates;
        /// <summary>
        /// Selected option codes are held as strings so they compare directly with
        /// GenericComboItem.Code; numeric profile values are converted to strings when loaded.
        /// </summary>
        private string videoCodec;
        private string audioCodec;
        private string videoBitrate;
        private string audioBitrate;
        private string audioSampleRate;
        private int videoSizeWidth;
        private int videoSizeHeight;
        private bool ignoreAspectRatio;
        private bool twoPassEncoding;
        private bool deinterlace;
        private bool motionEstimation;
        private bool customVolumeLevel;
        /// <summary>
        /// Only meaningful while customVolumeLevel is set; InitProfileValues leaves it either in
        /// 1..100 or at 0.
        /// </summary>
        private int volumeLevel;
        private bool normalizeAudio;

        /// <summary>
        /// Both commands can always execute, because their predicates return true unconditionally.
        /// </summary>
        public ICommand DoneCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }

        /// <summary>
        /// Each setter raises the change notification with the property name as a literal string,
        /// so renaming a property requires changing that string too.
        /// </summary>
        public bool CustomVolumeLevel
        {
            get
            {
                return customVolumeLevel;
            }
            set
            {
                customVolumeLevel = value;
                NotifyPropertyChanged("CustomVolumeLevel");
            }
        }
        /// <summary>
        /// Set to true by Done and false by Cancel; it stays at its default of false until one of
        /// them runs.
        /// </summary>
        public bool DialogResult { get; private set; }

        public int VolumeLevel
        {
            get
            {
                return volumeLevel;
            }
            set
            {
                volumeLevel = value;
                NotifyPropertyChanged("VolumeLevel");
            }
        }

        public bool NormalizeAudio
        {
            get
            {
                return normalizeAudio;
            }
            set
            {
                normalizeAudio = value;
                NotifyPropertyChanged("NormalizeAudio");
            }
        }

        public bool IgnoreAspectRatio
        {
            get
            {
                return ignoreAspectRatio;
            }
            set
            {
                ignoreAspectRatio = value;
                NotifyPropertyChanged("IgnoreAspectRatio");
            }
        }

        public bool TwoPassEncoding
        {
            get
            {
                return twoPassEncoding;
            }
            set
            {
                twoPassEncoding = value;
                NotifyPropertyChanged("TwoPassEncoding");
            }
        }

        public bool Deinterlace
        {
            get
            {
                return deinterlace;
            }
            set
            {
                deinterlace = value;
                NotifyPropertyChanged("Deinterlace");
            }
        }

        public bool MotionEstimation
        {
            get
            {
                return motionEstimation;
            }
            set
            {
                motionEstimation = value;
                NotifyPropertyChanged("MotionEstimation");
            }
        }

        public int VideoSizeWidth
        {
            get
            {
                return videoSizeWidth;
            }
            set
            {
                videoSizeWidth = value;
                NotifyPropertyChanged("VideoSizeWidth");
            }
        }

        public int VideoSizeHeight
        {
            get
            {
                return videoSizeHeight;
            }
            set
            {
                videoSizeHeight = value;
                NotifyPropertyChanged("VideoSizeHeight");
            }
        }

        public string VideoCodec
        {
            get
            {
                return videoCodec;
            }
            set
            {
                videoCodec = value;
                NotifyPropertyChanged("VideoCodec");
            }
        }

        public string AudioCodec
        {
            get
            {
                return audioCodec;
            }
            set
            {
                audioCodec = value;
                NotifyPropertyChanged("AudioCodec");
            }
        }

        public string VideoBitrate
        {
            get
            {
                return videoBitrate;
            }
            set
            {
                videoBitrate = value;
                NotifyPropertyChanged("VideoBitrate");
            }
        }

        public string AudioBitrate
        {
            get
            {
                return audioBitrate;
            }
            set
            {
                audioBitrate = value;
                NotifyPropertyChanged("AudioBitrate");
            }
        }

        public string AudioSampleRate
        {
            get
            {
                return audioSampleRate;
            }
            set
            {
                audioSampleRate = value;
                NotifyPropertyChanged("AudioSampleRate");
            }
        }

        public List<GenericComboItem> VideoCodecs
        {
            get
            {
                return videoCodecs;
            }
            set
            {
                videoCodecs = value;
                NotifyPropertyChanged("VideoCodecs");
            }
        }

        public List<GenericComboItem> AudioCodecs
        {
            get
            {
                return audioCodecs;
            }
            set
            {
                audioCodecs = value;
                NotifyPropertyChanged("AudioCodecs");
            }
        }

        public List<GenericComboItem> VideoBitrates
        {
            get
            {
                return videoBitrates;
            }
            set
            {
                videoBitrates = value;
                NotifyPropertyChanged("VideoBitrates");
            }
        }

        public List<GenericComboItem> AudioBitrates
        {
            get
            {
                return audioBitrates;
            }
            set
            {
                audioBitrates = value;
                NotifyPropertyChanged("AudioBitrates");
            }
        }

        public List<GenericComboItem> AudioSampleRates
        {
            get
            {
                return audioSampleRates;
            }
            set
            {
                audioSampleRates = value;
                NotifyPropertyChanged("AudioSampleRates");
            }
        }

        public AdvancedProfileModel(WindowAdvancedProfile host, VideoConversionProfile customProfile)
        {
            wnd = host;
            profile = customProfile;

            DoneCommand = new RelayCommand(new Action<object>(ExecuteDoneCommand), param => true);
            CancelCommand = new RelayCommand(new Action<object>(ExecuteCancelCommand), param => true);

            // Order matters here. LoadCombos selects each list's first entry and the size is set
            // to 1920x1080 before InitProfileValues runs, so those values act as fallbacks that a
            // profile value replaces only when it is present and valid.
            LoadCombos();
            VideoSizeWidth = 1920;
            VideoSizeHeight = 1080;
            InitProfileValues();
        }

        /// <summary>
        /// Records acceptance and hides the host window. The outcome is kept on this model rather
        /// than on Window.DialogResult.
        /// </summary>
        private void ExecuteDoneCommand(object param)
        {
            DialogResult = true;
            wnd.Hide();
        }

        /// <summary>
        /// Records false, but the edited properties are not reset, so DialogResult is the only sign
        /// that the edits were rejected.
        /// </summary>
        private void ExecuteCancelCommand(object param)
        {
            DialogResult = false;
            wnd.Hide();
        }

        /// <summary>
        /// Copies profile values onto the bound properties, skipping empty codec strings and
        /// non-positive numbers so the earlier defaults survive; for example, a profile with Width
        /// 0 and Height 720 yields 1920x720.
        /// </summary>
        private void InitProfileValues()
        {
            if (profile != null)
            {
                if (!string.IsNullOrEmpty(profile.VideoCodec))
                {
                    VideoCodec = profile.VideoCodec;
                }
                if (profile.VideoBitrate > 0)
                {
                    // The int becomes its decimal string so it can match a combo Code, e.g. 2500
                    // becomes "2500". A bitrate not in the list, such as 3000, is still stored but
                    // matches no item.
                    VideoBitrate = profile.VideoBitrate.ToString();
                }
                if (profile.Width > 0)
                {
                    VideoSizeWidth = profile.Width;
                }
                if (profile.Height > 0)
                {
                    VideoSizeHeight = profile.Height;
                }
                // These four flags are copied unconditionally, so a false in the profile replaces
                // whatever the model held.
                IgnoreAspectRatio = profile.IgnoreAspectRatio;
                TwoPassEncoding = profile.TwoPassEncoding;
                Deinterlace = profile.Deinterlace;
                MotionEstimation = profile.UseMotionEstimation;

                if (!string.IsNullOrEmpty(profile.AudioCodec))
                {
                    AudioCodec = profile.AudioCodec;
                }
                if (profile.AudioBitrate > 0)
                {
                    AudioBitrate = profile.AudioBitrate.ToString();
                }
                if (profile.AudioSampleRate > 0)
                {
                    AudioSampleRate = profile.AudioSampleRate.ToString();
                }

                // Only 1..100 counts as a custom level. Zero, negatives and values above 100 turn
                // the custom level off and store 0; for example, 150 gives CustomVolumeLevel false
                // and VolumeLevel 0.
                if (profile.VolumeLevel > 0 && profile.VolumeLevel <= 100)
                {
                    CustomVolumeLevel = true;
                    VolumeLevel = profile.VolumeLevel;
                }
                else
                {
                    CustomVolumeLevel = false;
                    VolumeLevel = 0;
                }
                // Also copied unconditionally, with no range or emptiness check.
                NormalizeAudio = profile.NormalizeAudioVolume;
            }
        }

        /// <summary>
        /// Fills the five option lists from code/label tables and selects the first row of each as
        /// the default, e.g. libx264 for the video codec and 8000 for the sample rate.
        /// </summary>
        private void LoadCombos()
        {
            // The last row uses the code noVideo with a localized label from LocExtension; the
            // audio table below ends the same way with noAudio.
            string[,] data = new string[,]
            {
                { "libx264", "H.264" },
                { "mpeg4", "MPEG-4" },
                { "msmpeg4v2", "MPEG-4 Part 2" },
                { "libxvid", "Xvid" },
                { "wmv2", "Windows Media Video" },
                { "mpeg1video", "MPEG-1" },
                { "noVideo", LocExtension.GetString("NoVideoCodec") }
            };

            VideoCodecs = InitListSource(data);
            VideoCodec = data[0, 0];


            // Video bitrate codes are in kb/s (5000 is labelled 5 Mb/s), while the audio bitrate
            // codes further down are in bit/s (128000 is labelled 128 Kbit/s).
            data = new string[,]
            {
                { "5000", "5 Mb/s" },
                { "4500", "4.5 Mb/s" },
                { "2500", "2.5 Mb/s" },
                { "1200", "1.2 Mb/s" },
                { "700", "700 Kb/s" },
                { "350", "350 kb/s" }
            };

            VideoBitrates = InitListSource(data);
            VideoBitrate = data[0, 0];


            data = new string[,]
            {
                { "libmp3lame", "MP3" },
                { "libvorbis", "Vorbis" },
                { "libfaac", "AAC" },
                { "libxvid", "Xvid" },
                { "mp2", "MP2" },
                { "wmav2", "Windows Media Audio" },
                { "noAudio", LocExtension.GetString("NoAudioCodec") }
            };

            AudioCodecs = InitListSource(data);
            AudioCodec = data[0, 0];


            data = new string[,]
            {
                { "32000", "32 Kbit/s" },
                { "96000", "96 Kbit/s" },
                { "128000", "128 Kbit/s" },
                { "192000", "192 Kbit/s" },
                { "256000", "256 Kbit/s" }
            };

            AudioBitrates = InitListSource(data);
            AudioBitrate = data[0, 0];


            // Each sample-rate code and its label are the same number, in Hz.
            data = new string[,]
            {
                { "8000", "8000" },
                { "11025", "11025" },
                { "12000", "12000" },
                { "16000", "16000" },
                { "22050", "22050" },
                { "32000", "32000" },
                { "44100", "44100" },
                { "48000", "48000" }
            };

            AudioSampleRates = InitListSource(data);
            AudioSampleRate = data[0, 0];
        }

        /// <summary>
        /// Turns a two-column table into combo items, taking column 0 as Code and column 1 as Name,
        /// in table order.
        /// </summary>
        private List<GenericComboItem> InitListSource(string[,] data)
        {
            List<GenericComboItem> lsSource = new List<GenericComboItem>();

            // Length counts every element of the rectangular array, so halving it gives the row
            // count only for tables with exactly two columns; the 7x2 video-codec table has Length
            // 14 and yields 7 rows.
            int rows = data.Length / 2;
            for (int i = 0; i < rows; i++)
            {
                lsSource.Add(new GenericComboItem
                {
                    Code = data[i, 0],
                    Name = data[i, 1]
                });
            }

            return lsSource;
        }
    }

    /// <summary>
    /// Interaction logic for WindowAdvancedProfile.xaml
    /// </summary>
    public partial class WindowAdvancedProfile : Window
    {
        /// <summary>
        /// customProfile may be null, in which case the model keeps its built-in defaults. The
        /// model receives this window so that its commands can hide it.
        /// </summary>
        public WindowAdvancedProfile(VideoConversionProfile customProfile)
        {
            InitializeComponent();
            DataContext = new AdvancedProfileModel(this, customProfile);
        }
    }
}
