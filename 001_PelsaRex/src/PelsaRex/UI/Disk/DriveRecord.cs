/*
 * Presents a DriveInfo as the top node of the folder tree. The root directory's subfolders become
 * DirectoryRecord children, and its files are exposed as well. Both are loaded on first read and
 * cached in observable collections, which the Refresh methods clear and refill in place. Change
 * notification is implemented here through PropertyChanged. A drive that is not ready gets no
 * directory list, its display text omits the volume label, and renaming is refused.
 */
namespace PelsaRex.UI.Disk
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Linq;

    internal class DriveRecord : INotifyPropertyChanged, IFileSystemRecord
    {
        private string _name;

        public event PropertyChangedEventHandler PropertyChanged;

        private ObservableCollection<FileInfo> files = null;
        private ObservableCollection<DirectoryRecord> subDirectories = null;

        public ObservableCollection<DirectoryRecord> Directories
        {
            get
            {
                if (this.subDirectories == null)
                {
                    // Drives that are not ready, such as one with no media, leave the field null,
                    // and readiness is checked again on the next read. There is no try here,
                    // unlike in DirectoryRecord, so a listing error on a ready drive reaches the
                    // caller.
                    if (this.Info.IsReady)
                    {
                        this.subDirectories = new ObservableCollection<DirectoryRecord>(Info.RootDirectory.GetDirectories("*", SearchOption.TopDirectoryOnly).Where(di => ((di.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden) && ((di.Attributes & FileAttributes.System) != FileAttributes.System)).Select(di => new DirectoryRecord() { Info = di }));
                    }
                }
                return this.subDirectories;
            }
        }

        public IEnumerable<FileInfo> Files
        {
            get
            {
                if (this.files == null)
                {
                    try
                    {
                        // If listing fails, an empty collection is cached instead, so later reads
                        // do not retry. RefreshFiles can fill it afterwards.
                        this.files = new ObservableCollection<FileInfo>(Info.RootDirectory.GetFiles());
                    }
                    catch
                    {
                        this.files = new ObservableCollection<FileInfo>();
                    }
                }
                return this.files;
            }
        }

        public string FullPath
        {
            // A drive's Name is its root path, for example C:\, so FullPath and Path give the same
            // text when Info is set.
            get { return Info?.Name; }
        }

        public DriveInfo Info { get; set; }

        private bool isSelected;

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }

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
                // A drive cannot be renamed through this record; any assignment throws, even of
                // the current name.
                throw new Exception("This operation is not supported for DriveRecord");
            }
        }

        private string path;

        public string Path
        {
            get
            {
                if (Info != null)
                {
                    return Info.RootDirectory.FullName;
                }
                else
                {
                    return path;
                }
            }
            protected set { path = value; }
        }

        public string VolumeName
        {
            get
            {
                if (Info == null)
                {
                    return string.Empty;
                }
                else
                {
                    // A ready drive labelled Data at C:\ shows Data (C:\). A drive that is not
                    // ready shows only its name, because reading the label would fail.
                    return Info.IsReady ? Info.VolumeLabel + " (" + Info.Name + ")" : Info.Name;
                }
            }
        }

        public IFileSystemRecord Clone()
        {
            // Shallow copy that shares Info and any cached collections with this record.
            return (IFileSystemRecord)this.MemberwiseClone();
        }

        public void RefreshDirectories()
        {
            // Reading Directories creates the collection; for a drive that is not ready it stays null
            // and nothing is refreshed.
            if (this.Directories == null)
            {
                return;
            }
            // Cleared and refilled in place so bound views keep the same collection, using the
            // same filter as the Directories getter.
            this.subDirectories.Clear();
            IEnumerable<DirectoryRecord> sd = Info.RootDirectory.GetDirectories("*", SearchOption.TopDirectoryOnly).Where(di => ((di.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden) && ((di.Attributes & FileAttributes.System) != FileAttributes.System)).Select(di => new DirectoryRecord() { Info = di });
            foreach (var d in sd)
            {
                this.subDirectories.Add(d);
            }
        }

        public void RefreshFiles()
        {
            // Files must have been read first so that the field exists. The root directory's
            // cached state is refreshed before listing.
            this.files.Clear();
            this.Info.RootDirectory.Refresh();
            IEnumerable<FileInfo> fl = this.Info.RootDirectory.GetFiles();
            foreach (var fi in fl)
            {
                this.files.Add(fi);
            }
        }

        protected void NotifyPropertyChanged(String info)
        {
            // The null-conditional call raises nothing when there are no subscribers.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }
    }
}
