using System;
using System.Drawing;
using Newtonsoft.Json;
using VD.Core.Common;
using VD.Core.Enums;

namespace VD.Core.Models
{
    /// <summary>
    /// What a download or a conversion makes of a video: its format, size, quality, codecs and the
    /// part of it that is kept. The settings screens edit it and save it when it changes.
    /// </summary>
    public class VideoConversionProfile : Notifier, ICloneable
    {
        /// <summary>
        /// The kind of device a profile is for; Original keeps the download as it is.
        /// </summary>
        public enum TargetDevices
        {
            Original = 0,
            Generic = 0,
            Computer = 1,
            PC = 1,
            Universal = 2,
            Video4K = 3,
            Mobiles = 5,
            Mobile = 5,
            TV = 6,
            Gif = 7
        }

        private string _name;
        private string _identity;
        private DateTime _creationDate;
        private string _fileFormat;
        private string _fileLocation;
        private TargetDevices _targetDevice;
        private int _width;
        private int _height;
        private int _preferedQuality;
        private VideoStreamTypes? _preferedStreamType;
        private bool _tryOriginal;
        private string _videoCodec;
        private string _audioCodec;
        private int _videoBitrate;
        private int _audioBitrate;
        private int _audioSampleRate;
        private bool _isMono;
        private bool _sameQuality;
        private bool _twoPassEncoding;
        private bool _deinterlace;
        private bool _useMotionEstimation;
        private bool _ignoreAspectRatio;
        private bool _normalizeAudioVolume;
        private int _volumeLevel = 256;
        private int _fps;
        private string _preset;
        private Rectangle? _cropArea;
        private string _watermarkLogo;
        private string _watermarkText;
        private ItemPosition? _watermarkPosition;
        private ItemPosition? _watermarkTextPosition;
        private bool _isPredefinedFormat;
        private bool _isPremium;
        private string _initTimeline;
        private string _durationTimeline;
        private string _feedFileNameFormat;

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                NotifyPropertyChanged("Name");
            }
        }

        public string Identity
        {
            get { return _identity; }
            set
            {
                _identity = value;
                NotifyPropertyChanged("Identity");
            }
        }

        public DateTime CreationDate
        {
            get { return _creationDate; }
            set
            {
                _creationDate = value;
                NotifyPropertyChanged("CreationDate");
            }
        }

        /// <summary>
        /// The extension of the output, e.g. "mp4"; empty to keep the download as it is.
        /// </summary>
        public string FileFormat
        {
            get { return _fileFormat; }
            set
            {
                _fileFormat = value;
                NotifyPropertyChanged("FileFormat");
            }
        }

        /// <summary>
        /// The folder of the output; empty for the folder of the download.
        /// </summary>
        public string FileLocation
        {
            get { return _fileLocation; }
            set
            {
                _fileLocation = value;
                NotifyPropertyChanged("FileLocation");
            }
        }

        public TargetDevices TargetDevice
        {
            get { return _targetDevice; }
            set
            {
                _targetDevice = value;
                NotifyPropertyChanged("TargetDevice");
            }
        }

        public int Width
        {
            get { return _width; }
            set
            {
                _width = value;
                NotifyPropertyChanged("Width");
            }
        }

        public int Height
        {
            get { return _height; }
            set
            {
                _height = value;
                NotifyPropertyChanged("Height");
            }
        }

        /// <summary>
        /// The quality level wanted (VideoQuality); 4000 and above keep the download as it is.
        /// </summary>
        public int PreferedQuality
        {
            get { return _preferedQuality; }
            set
            {
                _preferedQuality = value;
                NotifyPropertyChanged("PreferedQuality");
            }
        }

        public VideoStreamTypes? PreferedStreamType
        {
            get { return _preferedStreamType; }
            set
            {
                _preferedStreamType = value;
                NotifyPropertyChanged("PreferedStreamType");
            }
        }

        /// <summary>
        /// Whether a stream of the preferred type is downloaded as it is before any other.
        /// </summary>
        public bool TryOriginal
        {
            get { return _tryOriginal; }
            set
            {
                _tryOriginal = value;
                NotifyPropertyChanged("TryOriginal");
            }
        }

        /// <summary>
        /// The ffmpeg video codec; "noVideo" leaves the picture out.
        /// </summary>
        public string VideoCodec
        {
            get { return _videoCodec; }
            set
            {
                _videoCodec = value;
                NotifyPropertyChanged("VideoCodec");
            }
        }

        /// <summary>
        /// The ffmpeg audio codec; "noAudio" leaves the sound out.
        /// </summary>
        public string AudioCodec
        {
            get { return _audioCodec; }
            set
            {
                _audioCodec = value;
                NotifyPropertyChanged("AudioCodec");
            }
        }

        public int VideoBitrate
        {
            get { return _videoBitrate; }
            set
            {
                _videoBitrate = value;
                NotifyPropertyChanged("VideoBitrate");
            }
        }

        public int AudioBitrate
        {
            get { return _audioBitrate; }
            set
            {
                _audioBitrate = value;
                NotifyPropertyChanged("AudioBitrate");
            }
        }

        public int AudioSampleRate
        {
            get { return _audioSampleRate; }
            set
            {
                _audioSampleRate = value;
                NotifyPropertyChanged("AudioSampleRate");
            }
        }

        public bool IsMono
        {
            get { return _isMono; }
            set
            {
                _isMono = value;
                NotifyPropertyChanged("IsMono");
            }
        }

        public bool SameQuality
        {
            get { return _sameQuality; }
            set
            {
                _sameQuality = value;
                NotifyPropertyChanged("SameQuality");
            }
        }

        public bool TwoPassEncoding
        {
            get { return _twoPassEncoding; }
            set
            {
                _twoPassEncoding = value;
                NotifyPropertyChanged("TwoPassEncoding");
            }
        }

        public bool Deinterlace
        {
            get { return _deinterlace; }
            set
            {
                _deinterlace = value;
                NotifyPropertyChanged("Deinterlace");
            }
        }

        public bool UseMotionEstimation
        {
            get { return _useMotionEstimation; }
            set
            {
                _useMotionEstimation = value;
                NotifyPropertyChanged("UseMotionEstimation");
            }
        }

        public bool IgnoreAspectRatio
        {
            get { return _ignoreAspectRatio; }
            set
            {
                _ignoreAspectRatio = value;
                NotifyPropertyChanged("IgnoreAspectRatio");
            }
        }

        public bool NormalizeAudioVolume
        {
            get { return _normalizeAudioVolume; }
            set
            {
                _normalizeAudioVolume = value;
                NotifyPropertyChanged("NormalizeAudioVolume");
            }
        }

        /// <summary>
        /// The volume, 256 for unchanged.
        /// </summary>
        public int VolumeLevel
        {
            get { return _volumeLevel; }
            set
            {
                _volumeLevel = value;
                NotifyPropertyChanged("VolumeLevel");
            }
        }

        public int Fps
        {
            get { return _fps; }
            set
            {
                _fps = value;
                NotifyPropertyChanged("Fps");
            }
        }

        /// <summary>
        /// The television format of a TV profile.
        /// </summary>
        public string Preset
        {
            get { return _preset; }
            set
            {
                _preset = value;
                NotifyPropertyChanged("Preset");
            }
        }

        public Rectangle? CropArea
        {
            get { return _cropArea; }
            set
            {
                _cropArea = value;
                NotifyPropertyChanged("CropArea");
            }
        }

        public string WatermarkLogo
        {
            get { return _watermarkLogo; }
            set
            {
                _watermarkLogo = value;
                NotifyPropertyChanged("WatermarkLogo");
            }
        }

        public string WatermarkText
        {
            get { return _watermarkText; }
            set
            {
                _watermarkText = value;
                NotifyPropertyChanged("WatermarkText");
            }
        }

        public ItemPosition? WatermarkPosition
        {
            get { return _watermarkPosition; }
            set
            {
                _watermarkPosition = value;
                NotifyPropertyChanged("WatermarkPosition");
            }
        }

        public ItemPosition? WatermarkTextPosition
        {
            get { return _watermarkTextPosition; }
            set
            {
                _watermarkTextPosition = value;
                NotifyPropertyChanged("WatermarkTextPosition");
            }
        }

        /// <summary>
        /// Whether the profile is one of the program's own, not one the user made.
        /// </summary>
        public bool IsPredefinedFormat
        {
            get { return _isPredefinedFormat; }
            set
            {
                _isPredefinedFormat = value;
                NotifyPropertyChanged("IsPredefinedFormat");
            }
        }

        /// <summary>
        /// Whether the profile is one of the paid version's.
        /// </summary>
        public bool IsPremium
        {
            get { return _isPremium; }
            set
            {
                _isPremium = value;
                NotifyPropertyChanged("IsPremium");
            }
        }

        /// <summary>
        /// Where the kept part starts and how long it is ("hh:mm:ss"); empty for the whole video.
        /// </summary>
        public string InitTimeline
        {
            get { return _initTimeline; }
            set
            {
                _initTimeline = value;
                NotifyPropertyChanged("InitTimeline");
            }
        }

        public string DurationTimeline
        {
            get { return _durationTimeline; }
            set
            {
                _durationTimeline = value;
                NotifyPropertyChanged("DurationTimeline");
            }
        }

        /// <summary>
        /// The pattern of file names, e.g. "%title%", when the settings give none.
        /// </summary>
        public string FeedFileNameFormat
        {
            get { return _feedFileNameFormat; }
            set
            {
                _feedFileNameFormat = value;
                NotifyPropertyChanged("FeedFileNameFormat");
            }
        }

        /// <summary>
        /// A copy with the same values, the same Identity too.
        /// </summary>
        public object Clone()
        {
            // Made through its values, so the copy has none of the original's listeners.
            return JsonConvert.DeserializeObject<VideoConversionProfile>(JsonConvert.SerializeObject(this));
        }
    }
}
