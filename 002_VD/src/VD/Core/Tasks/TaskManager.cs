using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using VD.Core.ErrorManagement;
using VD.Core.Interfaces;
using VD.Core.Models;
using VD.Core.Settings;
using VD.Core.Video;

namespace VD.Core.Tasks
{
    /// <summary>
    /// The queue of the program's tasks. Tasks are started in their order, as many downloads at
    /// once as the settings allow (MaxConcurentDownloads); a task that ends, pauses or is removed
    /// lets the next one start. While the queue is suspended no task is started. Unfinished
    /// downloads are kept in the application-data folder and come back when the program starts
    /// again.
    /// </summary>
    public class TaskManager : IDisposable
    {
        public enum TaskPriorityChange
        {
            Top,
            Up,
            Down,
            Bottom
        }

        private static readonly object InstanceLock = new object();
        private static TaskManager _instance;

        private static readonly JsonSerializerSettings StateSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto
        };

        private int _suspendCount;
        private bool _isActive;

        public static TaskManager Instance
        {
            get
            {
                lock (InstanceLock)
                {
                    if (_instance == null)
                    {
                        _instance = new TaskManager();
                        _instance.LoadTasks();
                    }
                    return _instance;
                }
            }
        }

        private TaskManager()
        {
            Tasks = new ObservableCollection<Task>();
            Tasks.CollectionChanged += (sender, e) => TaskListChanged?.Invoke(this, e);
            // Starts the tasks that wait for a schedule plan once it opens.
            _scheduleTimer = new Common.PclTimer(TimeSpan.FromMinutes(1), ProcessQueue).Start();
        }

        private readonly Common.PclTimer _scheduleTimer;

        public event EventHandler ActiveStateChanged;

        public event EventHandler ProgressStateChanged;

        public event NotifyCollectionChangedEventHandler TaskListChanged;

        /// <summary>
        /// The tasks in the order they run, the first first.
        /// </summary>
        public ObservableCollection<Task> Tasks { get; }

        /// <summary>
        /// Whether finished downloads are kept in the saved list as well.
        /// </summary>
        public bool PersisCompletedTasks { get; set; }

        /// <summary>
        /// Whether a task is working now.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            private set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    ActiveStateChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Whether a converting task may start now: as many conversions run at once as the
        /// settings allow (MaxConcurentConversions).
        /// </summary>
        public bool CanStartConversion
        {
            get
            {
                lock (Tasks)
                {
                    return Tasks.Count(t => t.Status == Enums.TaskStatus.Converting) < Math.Max(1, ApplicationSettings.Instance.MaxConcurentConversions);
                }
            }
        }

        /// <summary>
        /// The part done of all working tasks together, 0 to 100.
        /// </summary>
        public static double CalculateCumulativeProgress()
        {
            var manager = Instance;
            lock (manager.Tasks)
            {
                var working = manager.Tasks.Where(t => t.IsWorking).ToList();
                return working.Count == 0 ? 0 : working.Average(t => Math.Max(0, Math.Min(100, t.PercentOfCompletion)));
            }
        }

        /// <summary>
        /// Stops starting tasks until as many Resume calls have come.
        /// </summary>
        public void Suspend()
        {
            lock (Tasks)
            {
                _suspendCount++;
            }
        }

        /// <summary>
        /// Starts the waiting tasks again after Suspend.
        /// </summary>
        public void Resume()
        {
            lock (Tasks)
            {
                _suspendCount = Math.Max(0, _suspendCount - 1);
            }
            ProcessQueue();
        }

        /// <summary>
        /// Queues the download of the video at url into targetFile; an empty targetFile is named
        /// from the video when it is resolved. Returns the task's Guid. The optional parts: the
        /// subtitles and audio track chosen, the page's info when it is already known (e.g.
        /// sniffed by the browser: the task then downloads from it and does not resolve the page),
        /// the converter, whether the schedule is ignored, the tags for the file, the master task
        /// of a playlist's group that the task joins as a child, the thumbnail and, for a
        /// playlist's master task, the playlist's title.
        /// </summary>
        public Guid AddDownloadTask(string url, string targetFile, int segmentsCount, VideoConversionProfile profile,
            bool isAutomaticTask, string duration, VideoDownloadHandler handler, string title,
            SubtitleInfo subtitle = null, AudioTrack audioTrack = null, InitialResourceInfo resourceInfo = null,
            IVideoConverter converter = null, bool ignoreSchedule = false, List<string> fileTags = null,
            DownloadTask masterTask = null, string thumbnailUrl = null, string playlistName = null)
        {
            DownloadTask task;
            if (resourceInfo != null)
            {
                if (resourceInfo.OriginalURL == null)
                {
                    resourceInfo.OriginalURL = new ResourceLocation(url);
                }
                if (audioTrack != null && audioTrack.Location != null && resourceInfo.Mirrors != null)
                {
                    // The chosen language's audio goes with each picture-only stream.
                    foreach (var mirror in resourceInfo.Mirrors.Where(m => m.VideoOnly))
                    {
                        mirror.RelatedResource = audioTrack.Location;
                    }
                }
                task = new DownloadTask(resourceInfo, targetFile, segmentsCount, profile, isAutomaticTask, duration, title);
            }
            else
            {
                task = new DownloadTask(url, targetFile, segmentsCount, profile, isAutomaticTask);
                if (!string.IsNullOrEmpty(title))
                {
                    task.Caption = title;
                }
                if (!string.IsNullOrEmpty(duration))
                {
                    task.VideoLength = duration;
                }
            }
            task.SelectedSubtitle = subtitle;
            task.SelectedAudioTrack = audioTrack;
            if (converter != null)
            {
                task.VideoConverter = converter;
            }
            task.IgnoreSchedule = ignoreSchedule;
            task.FileTags = fileTags;
            if (!string.IsNullOrEmpty(thumbnailUrl))
            {
                task.ThumbnailUrl = thumbnailUrl;
            }
            if (!string.IsNullOrEmpty(playlistName))
            {
                task.PlaylistTitle = playlistName;
            }
            if (masterTask != null)
            {
                // The child joins its master's group before it is queued, so the lists that show
                // the master alone already know it as a child.
                task.MasterTask = masterTask;
                if (masterTask.Children == null)
                {
                    masterTask.Children = new List<DownloadTask>();
                }
                lock (masterTask.Children)
                {
                    masterTask.Children.Add(task);
                }
                task.GroupUuid = masterTask.GroupUuid;
                task.PlaylistTitle = masterTask.PlaylistTitle;
                task.PlaylistUrl = masterTask.PlaylistUrl;
                if (string.IsNullOrEmpty(targetFile) && !string.IsNullOrEmpty(masterTask.GroupFolderPath))
                {
                    KeepInFolder(task, masterTask.GroupFolderPath);
                }
            }
            AddTask(task);
            return task.Guid;
        }

        /// <summary>
        /// The Mac's form: the kind of download in place of the number of segments, which is then
        /// the usual one; the rest as in the other form, without subtitles and audio track.
        /// </summary>
        public Guid AddDownloadTask(string url, string targetFile, DownloadTaskType type, VideoConversionProfile profile,
            bool isAutomaticTask, string duration, VideoDownloadHandler handler, string title,
            InitialResourceInfo resourceInfo, IVideoConverter converter, bool ignoreSchedule, List<string> fileTags,
            DownloadTask masterTask, string thumbnailUrl, string playlistName)
        {
            return AddDownloadTask(url, targetFile, DefaultSegmentsCount, profile, isAutomaticTask, duration, handler, title,
                null, null, resourceInfo, converter, ignoreSchedule, fileTags, masterTask, thumbnailUrl, playlistName);
        }

        /// <summary>
        /// Queues the download of the video at url into targetFolder, as a batch does: the file
        /// is named from the video when it is resolved, under a name not yet taken there.
        /// </summary>
        public Guid AddDownloadTask(string url, string targetFolder, VideoConversionProfile profile)
        {
            var task = new DownloadTask(url, string.Empty, DefaultSegmentsCount, profile, false);
            if (!string.IsNullOrEmpty(targetFolder))
            {
                KeepInFolder(task, targetFolder);
            }
            AddTask(task);
            return task.Guid;
        }

        /// <summary>
        /// The number of connections a download uses unless its caller says otherwise.
        /// </summary>
        public const int DefaultSegmentsCount = 2;

        /// <summary>
        /// Moves the file that the task names for itself once the video is resolved into the
        /// folder, under a name not yet taken there, e.g. "clip (1).mp4".
        /// </summary>
        private static void KeepInFolder(DownloadTask task, string folder)
        {
            string directory = folder.TrimEnd('\\', '/');
            task.PropertyChanged += (sender, e) =>
            {
                string file = task.SpecifiedTargetFile;
                if (e.PropertyName != "SpecifiedTargetFile" || string.IsNullOrEmpty(file)
                    || string.Equals(Path.GetDirectoryName(file)?.TrimEnd('\\', '/'), directory, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                string name = Path.GetFileNameWithoutExtension(file);
                string extension = Path.GetExtension(file);
                string target = Path.Combine(directory, name + extension);
                for (int i = 1; File.Exists(target); i++)
                {
                    target = Path.Combine(directory, name + " (" + i + ")" + extension);
                }
                task.SpecifiedTargetFile = target;
            };
        }

        /// <summary>
        /// Queues the download of a stream that the browser caught on pageUrl, e.g. an RTMP one.
        /// </summary>
        public Guid AddDownloadTask(string url, string title, string pageUrl, string targetFile, int segmentsCount,
            VideoConversionProfile profile, bool isAutomaticTask)
        {
            var location = url.StartsWith("rtmp", StringComparison.OrdinalIgnoreCase) ? new RTMPResourceLocation { URL = url } : new ResourceLocation(url);
            var info = new InitialResourceInfo
            {
                Title = title,
                OriginalURL = new ResourceLocation(pageUrl),
                MappedUrl = location,
                Mirrors = new List<ResourceLocation> { location },
                Timestamp = DateTime.Now
            };
            var task = new DownloadTask(info, targetFile, segmentsCount, profile, isAutomaticTask, string.Empty, title);
            AddTask(task);
            return task.Guid;
        }

        /// <summary>
        /// Queues the conversion of each file with the profile, each written next to its file.
        /// </summary>
        public void AddConversionTasks(string[] files, VideoConversionProfile profile, IVideoConverter converter)
        {
            AddConversionTasksWithTarget(files, null, profile, converter);
        }

        /// <summary>
        /// Queues the conversion of each file with the profile into targetPath: the file to
        /// write when it names one for a single file, else the folder (null for each file's own).
        /// </summary>
        public void AddConversionTasksWithTarget(string[] files, string targetPath, VideoConversionProfile profile, IVideoConverter converter)
        {
            foreach (var file in files)
            {
                string target = files.Length == 1 && !string.IsNullOrEmpty(Path.GetExtension(targetPath)) && !Directory.Exists(targetPath)
                    ? targetPath
                    : ConversionTarget(file, targetPath, profile);
                AddTask(new ConversionTask(file, target, profile, converter, false));
            }
        }

        /// <summary>
        /// Queues the conversion of a file with the profile into targetFile, or next to the file
        /// when it is null.
        /// </summary>
        public void AddConversionTask(string originalFile, string targetFile, VideoConversionProfile profile, IVideoConverter converter,
            bool isAutomaticTask)
        {
            AddTask(new ConversionTask(originalFile, targetFile ?? ConversionTarget(originalFile, null, profile), profile, converter, isAutomaticTask));
        }

        /// <summary>
        /// Queues the download of the pages' videos and their joining into targetFile in targetDir.
        /// </summary>
        public void AddMergeTask(IList<string> urls, string targetFile, string targetDir, VideoConversionProfile profile,
            IVideoConverter converter, TaskProcessingSignaller signaller)
        {
            AddTask(new DownloadsMergeTask(urls, targetFile, targetDir, profile, converter, signaller));
        }

        public void PauseTask(Task task)
        {
            if (task.CanBePaused)
            {
                task.Pause();
            }
            SaveTasks();
            ProcessQueue();
        }

        /// <summary>
        /// Queues a paused task again; it goes on from where it was paused.
        /// </summary>
        public void ResumeTask(Task task)
        {
            if (task.CanBeResumed)
            {
                task.Status = Enums.TaskStatus.NeedToPrepare;
            }
            ProcessQueue();
        }

        /// <summary>
        /// Downloads a canceled or failed task again from its start, with the given profile.
        /// </summary>
        public void RestartTask(DownloadTask task, VideoConversionProfile profile)
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    task.LastError = null;
                    task.ResetState(profile);
                    task.Status = Enums.TaskStatus.NeedToPrepare;
                }
                catch (Exception ex)
                {
                    Fail(task, ex);
                }
                ProcessQueue();
            });
        }

        public void CancelTask(Task task)
        {
            task.Cancel();
            ProcessQueue();
        }

        /// <summary>
        /// Cancels the task when it still works, and takes it off the list.
        /// </summary>
        public void DeleteTask(Task task)
        {
            if (task.IsWorking || task.Status == Enums.TaskStatus.NeedToPrepare || task.Status == Enums.TaskStatus.Paused)
            {
                task.Cancel();
            }
            task.StatusChanged -= Task_StatusChanged;
            lock (Tasks)
            {
                Tasks.Remove(task);
                UpdatePriorities();
            }
            task.Dispose();
            SaveTasks();
            ProcessQueue();
        }

        public void ChangeTaskPriority(Task task, TaskPriorityChange change)
        {
            lock (Tasks)
            {
                int index = Tasks.IndexOf(task);
                if (index < 0)
                {
                    return;
                }
                int target = change == TaskPriorityChange.Top ? 0
                    : change == TaskPriorityChange.Up ? Math.Max(0, index - 1)
                    : change == TaskPriorityChange.Down ? Math.Min(Tasks.Count - 1, index + 1)
                    : Tasks.Count - 1;
                if (target != index)
                {
                    Tasks.Move(index, target);
                    UpdatePriorities();
                }
            }
            ProcessQueue();
        }

        /// <summary>
        /// Pauses every working task that can pause and cancels the others; with autoPause the
        /// paused downloads are marked to be resumed by the program itself later.
        /// </summary>
        public void StopAllActiveTasks(bool autoPause)
        {
            List<Task> working;
            lock (Tasks)
            {
                working = Tasks.Where(t => t.IsWorking).ToList();
            }
            foreach (var task in working)
            {
                if (task.CanBePaused)
                {
                    task.Pause();
                    if (task is DownloadTask)
                    {
                        ((DownloadTask)task).AutoPaused = autoPause;
                    }
                }
                else
                {
                    task.Cancel();
                }
            }
            SaveTasks();
        }

        /// <summary>
        /// Whether the task waits for a schedule plan: there are enabled plans of its kind
        /// (downloads for a download, conversions for the others) and none of them is open now.
        /// since is when the first of them opens next, as "ddd HH:mm"; empty when it isn't
        /// scheduled.
        /// </summary>
        public bool IsTaskScheduled(Task task, out string since)
        {
            since = string.Empty;
            var kind = task is DownloadTask ? Enums.ShedulerType.Download : Enums.ShedulerType.Conversion;
            var plans = (ApplicationSettings.Instance.SchedulePlans ?? new SerializableList<SchedulePlan>())
                .Where(p => p != null && p.Enabled && p.Type == kind && p.ActiveDays != null && p.ActiveDays.Any(d => d))
                .ToList();
            if (plans.Count == 0)
            {
                return false;
            }
            DateTime now = DateTime.Now;
            DateTime? first = null;
            foreach (var plan in plans)
            {
                DateTime? next;
                if (plan.IsOpenAt(now, out next))
                {
                    return false;
                }
                if (next != null && (first == null || next < first))
                {
                    first = next;
                }
            }
            since = first?.ToString("ddd HH:mm", System.Globalization.CultureInfo.CurrentCulture) ?? string.Empty;
            return true;
        }

        public void Dispose()
        {
            SaveTasks();
            List<Task> tasks;
            lock (Tasks)
            {
                tasks = Tasks.ToList();
            }
            foreach (var task in tasks)
            {
                task.Dispose();
            }
        }

        private void AddTask(Task task)
        {
            task.StatusChanged += Task_StatusChanged;
            task.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "PercentOfCompletion")
                {
                    ProgressStateChanged?.Invoke(this, EventArgs.Empty);
                }
            };
            lock (Tasks)
            {
                Tasks.Add(task);
                UpdatePriorities();
            }
            SaveTasks();
            ProcessQueue();
        }

        private void Task_StatusChanged(object sender, EventArgs e)
        {
            var task = (Task)sender;
            if (!task.IsWorking && task.Status != Enums.TaskStatus.Canceling && task.Status != Enums.TaskStatus.Pausing)
            {
                SaveTasks();
                ProcessQueue();
            }
            UpdateActiveState();
        }

        /// <summary>
        /// Starts the first waiting tasks, up to the number of downloads that may run at once.
        /// </summary>
        private void ProcessQueue()
        {
            var toStart = new List<Task>();
            lock (Tasks)
            {
                if (_suspendCount == 0)
                {
                    int free = Math.Max(1, ApplicationSettings.Instance.MaxConcurentDownloads) - Tasks.Count(t => t.IsWorking);
                    // A task waits while the schedule plans of its kind are closed, unless it ignores them.
                    string since;
                    var waiting = Tasks.Where(t => (t.Status == Enums.TaskStatus.NeedToPrepare || t.Status == Enums.TaskStatus.Scheduled)
                        && (t.IgnoreSchedule || !IsTaskScheduled(t, out since)));
                    foreach (var task in waiting.Take(Math.Max(0, free)))
                    {
                        // Marked as preparing at once, so that the next pass does not start it again.
                        task.Status = Enums.TaskStatus.Preparing;
                        toStart.Add(task);
                    }
                }
            }
            foreach (var task in toStart)
            {
                System.Threading.Tasks.Task.Run(() =>
                {
                    try
                    {
                        task.Invoke();
                    }
                    catch (Exception ex)
                    {
                        Fail(task, ex);
                    }
                });
            }
            UpdateActiveState();
        }

        /// <summary>
        /// The file of the profile's format beside the file, or in the folder when one is given,
        /// under a name not yet taken, e.g. "clip (1).mp4".
        /// </summary>
        private static string ConversionTarget(string file, string folder, VideoConversionProfile profile)
        {
            string extension = string.IsNullOrEmpty(profile.FileFormat) ? Path.GetExtension(file) : "." + profile.FileFormat.TrimStart('.');
            string name = Path.GetFileNameWithoutExtension(file);
            string directory = string.IsNullOrEmpty(folder) ? Path.GetDirectoryName(file) : folder;
            string target = Path.Combine(directory, name + extension);
            for (int i = 1; File.Exists(target); i++)
            {
                target = Path.Combine(directory, name + " (" + i + ")" + extension);
            }
            return target;
        }

        private static void Fail(Task task, Exception ex)
        {
            task.LastError = ex;
            task.Status = Enums.TaskStatus.EndedWithError;
            LogManager.Instance.Add(new LogItem
            {
                Type = LogItemType.Warning,
                Description = ex.Message,
                Exception = ex,
                Occured = DateTime.Now,
                TaskEventType = TaskEventType.TaskError
            });
        }

        private void UpdateActiveState()
        {
            lock (Tasks)
            {
                IsActive = Tasks.Any(t => t.IsWorking);
            }
        }

        private void UpdatePriorities()
        {
            for (int i = 0; i < Tasks.Count; i++)
            {
                Tasks[i].PrioritySort = i;
            }
        }

        /// <summary>
        /// Writes the downloads that have not ended (and, with PersisCompletedTasks, those that
        /// have) to the saved list.
        /// </summary>
        private void SaveTasks()
        {
            try
            {
                List<DownloadTaskState> states;
                lock (Tasks)
                {
                    states = Tasks.OfType<DownloadTask>()
                        .Where(t => PersisCompletedTasks || (t.Status != Enums.TaskStatus.Ended && t.Status != Enums.TaskStatus.Canceled))
                        .Select(t => t.GetState()).ToList();
                }
                File.WriteAllText(ApplicationSettings.TasksLocation, JsonConvert.SerializeObject(states, StateSettings));
            }
            catch (Exception ex)
            {
                LogManager.Instance.Add(new LogItem { Type = LogItemType.Debug, Description = "Failed to save the task list", Exception = ex, Occured = DateTime.Now });
            }
        }

        private void LoadTasks()
        {
            if (!File.Exists(ApplicationSettings.TasksLocation))
            {
                return;
            }
            try
            {
                var states = JsonConvert.DeserializeObject<List<DownloadTaskState>>(File.ReadAllText(ApplicationSettings.TasksLocation), StateSettings);
                foreach (var state in states ?? new List<DownloadTaskState>())
                {
                    AddTask(new DownloadTask(state));
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Add(new LogItem { Type = LogItemType.Debug, Description = "Failed to load the task list", Exception = ex, Occured = DateTime.Now });
            }
        }
    }
}
