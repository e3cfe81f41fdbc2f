using System;
using System.IO;

namespace PelsaRex.FileWatcher
{
    /// <summary>
    /// Watches the local-low TelmeLin folder for written .txt files and raises the trimmed file
    /// text as a page address, deleting each file after reading it.
    /// </summary>
    public class FileWatch
    {
        public event EventHandler<FileWatcherEventArgs> FileWatchUrlEventsArgs;

        public FileWatch()
        {
            RunWatcher();
        }

        [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
        public void RunWatcher()
        {
            FileSystemWatcher watcher = new FileSystemWatcher();

            try
            {
                string rec = NativeHelperClass.GetLocalLowVDFolderPath();

                watcher.Path = rec;
                // Only last-write changes are reported, so a single save may raise Changed more
                // than once; the File.Exists check lets later events for a deleted file pass
                // silently.
                watcher.NotifyFilter = NotifyFilters.LastWrite;

                watcher.Filter = "*.txt";

                watcher.Changed += new FileSystemEventHandler(OnChanged);
                
                // Setting the path throws if the folder is missing; any such failure is swallowed
                // and leaves the watcher off with no event ever raised.
                watcher.EnableRaisingEvents = true;
            }
            catch
            {
                
            }
        }

        private void OnChanged(object source, FileSystemEventArgs e)
        {
            if(File.Exists(e.FullPath))
            {
                // Runs on a thread-pool thread; if the writer still holds the file open, the
                // reader throws and the exception is not caught here.
                StreamReader reader = new StreamReader(e.FullPath);

                string pageUrl = reader.ReadToEnd();

                reader.Close();
                // The file is deleted before subscribers run, so each dropped file is passed on at
                // most once.
                File.Delete(e.FullPath);

                FileWatchUrlEventsArgs?.Invoke(this, new FileWatcherEventArgs() {PageUrl = pageUrl.Trim()});
            }
        }
    }
}
