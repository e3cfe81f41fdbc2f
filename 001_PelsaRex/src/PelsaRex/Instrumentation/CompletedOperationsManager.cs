/*
 * Keeps the application-wide list of completed tasks, persists it as XML at the configured
 * location and keeps it in step with the disk. The constructor starts a background load, creates
 * the static observable collection that the loaded items go into, and puts a recursive watcher on
 * every fixed drive so that deleting a task's file removes its entry. Tasks added to the
 * collection are checked for an existing file. Those without preview images go to a second worker,
 * which builds thumbnails and media details and writes them back on the UI thread. Saves run on
 * their own threads and are serialized by a static lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Xml.Serialization;
using VD.Core.Common;
using VD.Core.Enums;
using VD.Core.Helpers;
using VD.Core.Interfaces;
using VD.Core.Models;
using VD.Core.Settings;
using VD.Core.Tasks;
using DrawingImage = System.Drawing.Image;
using Size = System.Drawing.Size;

namespace PelsaRex.Instrumentation
{
    public class CompletedOperationsManager:ICompletedOperationsManager, IDisposable
    {
        public delegate void SetTaskPropsDelegate(CompletedTask task, int audioBitrate, int audioSamplingrate, int videoBitrate, TimeSpan length, string[] thumbnails, long size);
        static CompletedOperationsManager instance;
        public event EventHandler OnLoadCompleted;

        /// <summary>
        /// Static, so every instance, including Instance, reads and changes the same collection; a
        /// newly constructed instance clears it in SetCompletedOperations.
        /// </summary>
        static ItemObservableCollection<CompletedTask> _completedOperations;
        readonly string                               _configLocation = ApplicationSettings.CompletedTasksLocation;
        readonly object                             _loadlocker     = new object();
        static readonly object                      _savelocker     = new object();

        /// <summary>
        /// Reads the XML file off the calling thread; its completion handler adds the result to the
        /// collection.
        /// </summary>
        readonly BackgroundWorker       _loadWorker    = new BackgroundWorker();
        /// <summary>
        /// Builds thumbnails; only one batch runs at a time.
        /// </summary>
        readonly BackgroundWorker       _thumbNailsWorker  = new BackgroundWorker();

        IList<FileSystemWatcher> _fileWatchers;

        #region Ctors
        public CompletedOperationsManager()
        {
            _loadWorker.RunWorkerCompleted += LoadWorker_RunWorkerCompleted;
            _loadWorker.DoWork             += LoadWorker_DoWork;
            _thumbNailsWorker.DoWork       += ThumbNailsWorker_DoWork;
            // Load only starts the worker. The collection it fills is created on the next line,
            // and it must exist before the load completes, because the completion handler adds
            // into it.
            Load();
            SetCompletedOperations();
            ConfigureFileWatcher();
        }

        /// <summary>
        /// Rebuilds the watchers. Old ones are switched off and unhooked first, so a second call
        /// does not leave duplicate Deleted handlers. Each fixed, ready drive gets one watcher that
        /// covers the whole drive recursively and reports file and folder name changes; a drive
        /// whose watcher cannot be created is skipped.
        /// </summary>
        private void ConfigureFileWatcher()
        {
            var drives = DriveInfo.GetDrives();
            if (_fileWatchers != null)
            {
                foreach (FileSystemWatcher t in _fileWatchers)
                {
                    t.EnableRaisingEvents =  false;
                    t.Deleted             -= FileWatcher_Deleted;
                }
                _fileWatchers.Clear();
            }
            _fileWatchers = new List<FileSystemWatcher>();
            foreach (var drive in drives)
            {
                if (drive.DriveType == DriveType.Fixed && drive.IsReady)
                {
                    try
                    {
                        var fw = new FileSystemWatcher()
                        {
                            Path                  = drive.RootDirectory.FullName,
                            IncludeSubdirectories = true,
                            NotifyFilter          = NotifyFilters.FileName | NotifyFilters.DirectoryName
                        };
                        fw.Deleted += FileWatcher_Deleted;
                        _fileWatchers.Add(fw);
                        fw.EnableRaisingEvents = true;
                    }
                    catch
                    {
                    }
                }
            }
        }

        private void FileWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            if (_completedOperations == null || _completedOperations.Count == 0)
            {
                return;
            }
            var name = e.FullPath;
            try
            {
                var operation = _completedOperations.FirstOrDefault(o => o.FileName == name);
                // Only a delete more than a minute after the task's completion time removes the
                // entry. A delete 30 seconds after completion gives 0.5 minutes and is ignored,
                // and only the first task with an exactly matching FileName is considered.
                if (operation != null && (DateTime.Now - operation.CompletionTime).TotalMinutes > 1)
                {
                    // Watcher events arrive on a thread-pool thread, so the removal is run
                    // synchronously on the application's dispatcher thread.
                    Application.Current.Dispatcher.Invoke(
                        new ThreadStart(() => DeleteItem(operation)), null);
                }
            }
            catch
            {
            }
        }

        private void DeleteItem(CompletedTask task)
        {
            _completedOperations.Remove(task);
        }

        /// <summary>
        /// Returns true even when the task was not in the collection; it returns false only when
        /// Remove, or a handler of the change, throws.
        /// </summary>
        public bool RemoveItem(CompletedTask task)
        {
            try
            {
                _completedOperations.Remove(task);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        #endregion Ctors

        #region Public static Properties

        public static CompletedOperationsManager Instance
        {
            get
            {
                // Created on first access. The constructor starts loading and watching, so that
                // first read has side effects.
                if (instance == null)
                {
                    instance = new CompletedOperationsManager();
                }
                return instance;
            }
        }
        #endregion Public static Properties

        #region Public methods

        public void Save()
        {
            // Each call saves on a new thread; overlapping saves write the file one after another.
            var th = new Thread(SaveThreadProc);
            th.Start(_configLocation);
        }

        /// <summary>
        /// Only the added items are checked; on a Clear or a Remove, NewItems is null and an empty
        /// list is passed on. The check works on this copy, so an added task whose file is missing
        /// stays in the collection and is only left out of thumbnail work.
        /// </summary>
        void CompletedOperations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IList<CompletedTask> newItems = new List<CompletedTask>();
            if (e.NewItems != null)
            {
                foreach (CompletedTask o in e.NewItems)
                {
                    newItems.Add(o);
                }
            }
            CheckFilesActuality(newItems);
        }

        void LoadWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = LoadThreadProc(e.Argument as string);
        }

        void LoadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A cancelled run, or a result that is not a SerializableList, leaves nothing to add,
            // but OnLoadCompleted is raised in every case.
            IList<CompletedTask> loaded = null;
            if (!e.Cancelled)
            {
                loaded = e.Result as SerializableList<CompletedTask>;
            }
            if (loaded != null && loaded.Count > 0)
            {
                Utils.Add(_completedOperations, loaded);
            }
            if (OnLoadCompleted != null)
            {
                OnLoadCompleted(this, new EventArgs());
            }
        }

        void ThumbNailsWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            UpdateThumbnailsProc(e.Argument as IList<CompletedTask>);
        }
        #endregion Public methods

        #region Private methods
        /// <summary>
        /// Removes, in place, each entry of tasks that has no FileName or whose file no longer
        /// exists, then sends the remaining tasks that lack preview images to the thumbnail worker.
        /// Looping over a ToArray copy lets the loop remove from the list it was given.
        /// </summary>
        void CheckFilesActuality(IList<CompletedTask> tasks)
        {
            if (tasks == null)
            {
                return;
            }
            IList<CompletedTask> toCreateThumb = new List<CompletedTask>();
            foreach (var t in tasks.ToArray())
            {
                if (t.FileName == null || !File.Exists(t.FileName))
                {
                    tasks.Remove(t);
                    continue;
                }
                if (t.PreviewImages == null || t.PreviewImages.Count == 0)
                {
                    toCreateThumb.Add(t);
                }
            }
            UpdateThumbnails(toCreateThumb);
        }

        /// <summary>
        /// Runs on the thumbnail worker thread and requests thumbnails at 300 by 235. If that call
        /// fails, the task gets no images and zero bitrates and length; a file size that cannot be
        /// read is recorded as 0.
        /// </summary>
        void CreateThumbnailsProc(CompletedTask task)
        {
            var converter = new VideoConverter();
            int        audioBitrate, audioSamplingrate, videoBitrate;
            TimeSpan    length;
            string[] thumbnails;
            try {
                thumbnails =
                    (converter.CreateThumbnails(task.FileName, new Size(300, 235),
                        out var resultInfo));
                audioBitrate     = resultInfo.AudioBitrate;
                audioSamplingrate = resultInfo.AudioSamplingRate;
                videoBitrate     = resultInfo.VideoBitrate;
                // The single-argument TimeSpan constructor takes ticks of 100 ns, so a
                // VideoDuration of 10,000,000 becomes one second.
                length        = new TimeSpan(resultInfo.VideoDuration);
            }
            catch
            {
                thumbnails        = new string[] { };
                audioBitrate     = 0;
                audioSamplingrate = 0;
                videoBitrate     = 0;
                length        = new TimeSpan();
            }
            long size;
            try
            {
                size = (new FileInfo(task.FileName)).Length;
            }
            catch
            {
                size = 0L;
            }

            var setTaskDelegate = new CompletedOperationsManager.SetTaskPropsDelegate(SetTaskProps);
            // The update is marshalled to the UI thread's dispatcher and runs there synchronously.
            Application.Current.Dispatcher.Invoke(setTaskDelegate, task, audioBitrate, audioSamplingrate,
                                                 videoBitrate, length, thumbnails, size);
        }

        /// <summary>
        /// Copies the gathered values into the task. Property-change tracking on the collection is
        /// switched off while the fields are written and restored to its previous value afterwards.
        /// DoNotRecreatePreviews is set after that restore, and it keeps UpdateThumbnailsProc from
        /// building previews for this task again.
        /// </summary>
        public void SetTaskProps(CompletedTask task, int audioBitrate, int audioSamplingrate, int videoBitrate, TimeSpan length, string[] thumbnails, long size)
        {
            var value = _completedOperations.TrackItemPropertyChanges;
            _completedOperations.TrackItemPropertyChanges = false;
            task.AudioBitrate     = audioBitrate;
            task.AudioSamplingrate = audioSamplingrate;
            task.VideoBitrate     = videoBitrate;
            task.Length            = length;
            // A null array leaves the existing previews alone, while an empty array clears them.
            // Each thumbnail file is read into memory and then deleted; a file that fails is
            // skipped and the rest still load.
            if (thumbnails != null)
            {
                task.PreviewImages.Clear();
                foreach (var t in thumbnails)
                {
                    try
                    {
                        task.PreviewImages.Add(File.ReadAllBytes(t));
                        File.Delete(t);
                    }
                    catch
                    {
                    }
                }
            }
            task.Size                             = size;
            _completedOperations.TrackItemPropertyChanges = value;
            task.DoNotRecreatePreviews            = true;
        }

        /// <summary>
        /// Runs on the load worker. A missing file, and any read or deserialization error, both
        /// give an empty list, so a damaged file loads as no history.
        /// </summary>
        SerializableList<CompletedTask> LoadThreadProc(String configLocation)
        {
            SerializableList<CompletedTask> loaded;
            try
            {
                if (File.Exists(configLocation))
                {
                    var fs = new FileStream(configLocation, FileMode.Open);
                    var ser = new XmlSerializer(typeof(SerializableList<CompletedTask>));
                    loaded = (SerializableList<CompletedTask>)ser.Deserialize(fs);
                    fs.Close();
                    // Drops entries whose files are gone and queues thumbnail work for loaded
                    // tasks without previews, before they reach the collection.
                    CheckFilesActuality(loaded);
                }
                else
                {
                    loaded = new SerializableList<CompletedTask>();
                }
            }
            catch
            {
                loaded = new SerializableList<CompletedTask>();
            }
            return loaded;
        }

        void SaveThreadProc(object param)
        {
            var configLocation = param as String;
            // Static, because the instance of NativeImplementation and Instance both save the same
            // file; the catch below takes every error, so the lock is always released.
            Monitor.Enter(_savelocker);
            try
            {
                // FileMode.Create creates or truncates the file, so the ToArray snapshot of the
                // whole collection replaces the earlier content.
                var fs = new FileStream(configLocation, FileMode.Create);
                var ser = new XmlSerializer(typeof(SerializableList<CompletedTask>));
                var tasks = _completedOperations.ToArray();
                var toSave = new SerializableList<CompletedTask>(tasks);
                ser.Serialize(fs, toSave);
                fs.Close();
            }
            catch
            {
            }
            Monitor.Exit(_savelocker);
        }

        /// <summary>
        /// The first call creates the collection and hooks its change handler once. Later instances
        /// clear the shared collection instead, which raises a reset that carries no new items.
        /// </summary>
        void SetCompletedOperations()
        {
            if (_completedOperations == null)
            {
                _completedOperations = new ItemObservableCollection<CompletedTask>();
                _completedOperations.CollectionChanged += CompletedOperations_CollectionChanged;
            }
            else
            {
                _completedOperations.Clear();
            }
        }

        /// <summary>
        /// A batch that arrives while the worker is busy is dropped, not queued.
        /// </summary>
        void UpdateThumbnails(IList<CompletedTask> thumbnails)
        {
            if (!_thumbNailsWorker.IsBusy)
            {
                _thumbNailsWorker.RunWorkerAsync(thumbnails);
            }
        }

        /// <summary>
        /// Tasks already marked DoNotRecreatePreviews are skipped, and a failure on one task does
        /// not stop the rest.
        /// </summary>
        void UpdateThumbnailsProc(IList<CompletedTask> thumbnails)
        {
            if (thumbnails != null)
            {
                foreach (var task in thumbnails)
                {
                    try
                    {
                        if (!task.DoNotRecreatePreviews)
                        {
                            CreateThumbnailsProc(task);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        #endregion Private methods

        #region Interface implementation
        /// <summary>
        /// Returns the shared collection itself, so callers see the live list and can change it.
        /// </summary>
        public ObservableCollection<CompletedTask> GetCompletedOperations()
        {
            return _completedOperations;
        }

        /// <summary>
        /// The new task raises the collection's change handler, which queues its thumbnails. The
        /// save goes through the singleton, and because the collection is static, it writes the
        /// same items whichever instance was called.
        /// </summary>
        public void AddCompletedTask(CompletedTask task)
        {
            lock (_completedOperations)
            {
                _completedOperations.Add(task);
            }
            Instance.Save();
        }

        /// <summary>
        /// An item with the given GroupUuid must already be in the collection. The task is attached
        /// to it through AddListItem rather than added at the top level, and nothing is saved here.
        /// </summary>
        public void AddCompletedTaskById(CompletedTask task, Guid id)
        {
            lock (_completedOperations)
            {
                var toAdd = _completedOperations.FirstOrDefault(x => x.GroupUuid == id);
                toAdd.AddListItem(task);
            }

        }

        /// <summary>
        /// The lock and the IsBusy check turn a Load that arrives during a running load into a
        /// no-op.
        /// </summary>
        public void Load()
        {
            lock (_loadlocker)
            {
                if (!_loadWorker.IsBusy)
                {
                    _loadWorker.RunWorkerAsync(_configLocation);
                }
            }
        }

        public void Dispose()
        {
            if (_loadWorker != null)
            {
                _loadWorker.Dispose();
            }
            if (_thumbNailsWorker != null)
            {
                _thumbNailsWorker.Dispose();
            }
        }
        #endregion
    }
}
