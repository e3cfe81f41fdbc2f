/*
 * Wraps a DirectoryInfo as a bindable tree node. Child folders and files are read from disk the
 * first time Directories or Files is read, then cached in observable collections.
 * RefreshDirectories and RefreshFiles later clear and refill those same collections, so bound
 * views see the changes. Hidden and system folders are left out of the child list. Setting Name
 * renames the folder on disk through Rename and raises a change notification only if the move
 * succeeds. Info must be set before most members are used.
 */
namespace PelsaRex.UI.Disk
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using VD.Core.Common;

    public class DirectoryRecord : Notifier, IFileSystemRecord
    {
        private ObservableCollection<FileInfo> files = null;
        private ObservableCollection<DirectoryRecord> subDirectories = null;
        private string _name;

        public ObservableCollection<DirectoryRecord> Directories
        {
            get
            {
                if (this.subDirectories == null)
                {
                    try
                    {
                        // Lists only immediate subfolders and drops any whose attributes include
                        // Hidden or System. Each one is wrapped in a new DirectoryRecord whose own
                        // children are not read until asked for. If listing throws, for example on
                        // access denied, the exception is swallowed and the field stays null, so
                        // the next read tries again.
                        this.subDirectories = new ObservableCollection<DirectoryRecord>(Info.GetDirectories("*", SearchOption.TopDirectoryOnly).Where(di => ((di.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden) && ((di.Attributes & FileAttributes.System) != FileAttributes.System)).Select(di => new DirectoryRecord() { Info = di }));
                    }
                    catch
                    {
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
                    // There is no try here, unlike in Directories, so a failure to list files
                    // reaches the caller. Once built, the collection is reused until RefreshFiles.
                    this.files = new ObservableCollection<FileInfo>(this.Info.GetFiles());
                }
                return this.files;
            }
        }

        public string FullPath
        {
            get { return Info?.FullName; }
        }

        private bool isSelected;

        public DirectoryInfo Info { get; set; }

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
                // The name is taken from Info only while nothing is cached, so a null or empty
                // name falls back to the folder name again.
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
                    // The new name is stored before Rename runs because Rename is passed the
                    // field. If the move throws, the old name is restored and no change
                    // notification is raised.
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

        private string path;

        public string Path
        {
            get
            {
                if (Info != null)
                {
                    return Info.FullName;
                }
                else
                {
                    return path;
                }
            }
            protected set { path = value; }
        }

        public IFileSystemRecord Clone()
        {
            // Shallow copy: the clone shares Info and the cached child collections with this
            // record.
            return (IFileSystemRecord)this.MemberwiseClone();
        }

        public void RefreshDirectories()
        {
            // Reading Directories creates the collection; for a folder that cannot be listed it
            // stays null and nothing is refreshed.
            if (this.Directories == null)
            {
                return;
            }
            // The existing collection is cleared and refilled rather than replaced, so views bound
            // to Directories keep the same instance. The same hidden and system filter as the
            // getter is applied.
            this.subDirectories.Clear();
            IEnumerable<DirectoryRecord> sd = Info.GetDirectories("*", SearchOption.TopDirectoryOnly).Where(di => ((di.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden) && ((di.Attributes & FileAttributes.System) != FileAttributes.System)).Select(di => new DirectoryRecord() { Info = di });
            foreach (var d in sd)
            {
                this.subDirectories.Add(d);
            }
        }

        public void RefreshFiles()
        {
            // Files must have been read first, since the field is null until then. Info.Refresh
            // updates the cached DirectoryInfo state before the files are listed again.
            this.files.Clear();
            this.Info.Refresh();
            IEnumerable<FileInfo> fl = this.Info.GetFiles();
            foreach (var fi in fl)
            {
                this.files.Add(fi);
            }
        }

        public void Rename(string newName)
        {
            // The target is the parent path plus a backslash plus the new name, so the folder
            // stays in the same parent: C:\Media\Old with newName New moves to C:\Media\New. If
            // the target already exists the move throws, and the Name setter catches that.
            this.Info.MoveTo(this.Info.Parent.FullName + @"\" + newName);
        }
    }
}
