/*
 * Wraps a FileInfo as a leaf of the tree: it returns null for child directories and files and does
 * nothing on refresh. Media details are read on demand. The first read of Quality or Format opens
 * the file through MediaInfoWrapper once, caches a resolution string and the upper-case extension,
 * and raises notifications so bindings re-read them. Setting Name renames the file on disk and
 * restores the cached name if the move fails.
 */
namespace PelsaRex.UI.Disk
{
    using MediaInfo;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using VD.Core.Common;

    public class FileRecord : Notifier, IFileSystemRecord
    {
        private string _name;

        public DateTime Created
        {
            // Reads Info directly, so it throws if Info is not set.
            get { return Info.CreationTime; }
        }

        public ObservableCollection<DirectoryRecord> Directories
        {
            get { return null; }
        }

        public IEnumerable<FileInfo> Files
        {
            get { return null; }
        }

        public string FullPath
        {
            get { return Info?.FullName; }
        }

        public FileInfo Info { get; set; }

        public string Name
        {
            get
            {
                if (string.IsNullOrEmpty(_name) && this.Info != null)
                {
                    _name = Info.Name;
                }
                return _name;
            }
            set
            {
                if (_name != value)
                {
                    var oldName = _name;
                    _name = value;
                    try
                    {
                        this.Rename(_name);
                        NotifyPropertyChanged("Name");
                    }
                    catch
                    {
                        _name = oldName;
                    }
                }
            }
        }

        private string _path;

        public string Path
        {
            get
            {
                if (this.Info != null)
                {
                    // Path is the containing folder; FullPath includes the file name.
                    return this.Info.Directory.FullName;

                }
                else
                {
                    return this._path;
                }
            }
            protected set
            {
                this._path = value;
            }
        }

        /// <summary>
        /// Marks that parsing has been tried. Without it, a file with no video stream, where
        /// Quality stays null, would be reopened on every read.
        /// </summary>
        private bool _infoParsed = false;
        private string _quality;
        private string _format;

        private void ParseExtendedInfo()
        {
            if (!_infoParsed)
            {
                if (Info != null)
                {
                    // The flag is set before the wrapper is created, so if opening the media
                    // throws, later reads do not try again.
                    _infoParsed = true;
                    MediaInfoWrapper video = new MediaInfoWrapper(Info.FullName);
                    if (video.BestVideoStream != null)
                    {
                        // Combines the wrapper's resolution text with the best stream's pixel size
                        // in parentheses. Format becomes the extension without its dot,
                        // upper-cased, so .mp4 gives MP4. Both are set only when a video stream
                        // exists.
                        _quality = $"{video.VideoResolution} ({video.BestVideoStream.Width}x{video.BestVideoStream.Height})";
                        _format = Info.Extension.Replace(".", string.Empty).ToUpper();
                        NotifyPropertyChanged("Quality");
                        NotifyPropertyChanged("Format");
                    }
                    // Created and FullPath are announced even when there is no video stream, so
                    // bindings refresh them after parsing.
                    NotifyPropertyChanged("Created");
                    NotifyPropertyChanged("FullPath");
                }
            }
        }

        public string Quality
        {
            get
            {
                // An empty cache triggers parsing, but ParseExtendedInfo returns at once after the
                // first attempt.
                if (string.IsNullOrEmpty(this._quality))
                {
                        this.ParseExtendedInfo();
                }
                return this._quality;
            }
        }

        public string Format
        {
            get
            {
                if (string.IsNullOrEmpty(this._format))
                {
                    this.ParseExtendedInfo();
                }
                return this._format;
            }
        }

        public IFileSystemRecord Clone()
        {
            return (IFileSystemRecord)this.MemberwiseClone();
        }

        public void RefreshDirectories()
        {
        }

        public void RefreshFiles()
        {
        }

        public void Rename(string newName)
        {
            // Keeps the file in its folder: C:\Clips\a.mp4 with newName b.mp4 moves to
            // C:\Clips\b.mp4. The caller must include the extension in newName.
            this.Info.MoveTo(this.Info.Directory.FullName + @"\" + newName);
        }
    }
}
