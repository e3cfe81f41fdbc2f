/*
 * Wraps one download, conversion or burning task for a WPF list, as either a live task or a
 * finished record rebuilt from a CompletedTask. Flags such as CanBeCanceled, CanBeDeleted and
 * CanBePlayed are computed on each read from the task's status, its children and its live or
 * mirror details, and the relay commands use them to decide when they can run. For a live task,
 * every property change on the task is turned into change notifications for all derived
 * properties, so bindings re-read them. Pause, resume and delete go through the TaskManager
 * singleton. Removing a finished record edits and saves the completed operations list.
 */
using System;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using VD.Core.Tasks;
using PelsaRex.Instrumentation;
using System.Windows.Input;
using VD.Core.Localization;
using VD.Core.Enums;
using VD.Core.Models;
using System.ComponentModel;
using System.Net;
using Microsoft.WindowsAPICodePack.Shell;
using VD.Core.Conversion;
using System.Linq;
using PelsaRex.UI.Helpers;
using System.Drawing.Imaging;
using System.Windows.Media.Animation;
using VD.Core.Settings;
using VD.Core.Common;
using System.IO;

namespace PelsaRex.ViewModel
{
    public class DownloadTaskViewModel : Notifier
    {
		/// <summary>
		/// Used by Thumbnail whenever no real image is known; ThumbnailSource compares against it
		/// to know the cached image is only the placeholder and may be replaced.
		/// </summary>
		private const string DEFAULT_THUMBNAIL = "pack://application:,,,/TelmeLin;component/images/gui/noVideoImage.png";

		/// <summary>
		/// Backing value for TotalPercentOfComplection, written from outside through its setter; it
		/// is only read back for master tasks that are not showing single-task data.
		/// </summary>
		double totalPercentOfCompletion;
		/// <summary>
		/// Non-null only for view models built from a finished record; DeleteTask and ShowProgress
		/// branch on it.
		/// </summary>
		public CompletedTask OfflineTask;
		public bool ShowProgress { get { return OfflineTask == null; } }

		public event EventHandler StatusChanged;

        public event EventHandler ObjectPropertyChanged;

        /// <summary>
        /// Rebuilds a DownloadTask from a stored record so the same bindings work for finished
        /// items. The master and every child share one state object with Success status. Each
        /// child's page URL is the record's referer URL, not its own page. No task events are
        /// subscribed, because the record does not change. Download again, resume and cancel are
        /// built with a predicate that always returns false.
        /// </summary>
        public DownloadTaskViewModel(CompletedTask task)
        {
            var state = new DownloadTaskState { Status = TaskStatus.Success, Duration = task.VideoLength, VideoPageURL = task.PageURL, SpecifiedTargetFile = task.FileName, ThumbnailUrl = task.Thumbnail };
            var downloadTask = new DownloadTask(state)
            {
                PlaylistTitle = task.GroupTitle,
                PlaylistUrl = task.GroupUrl,
                Caption = task.Name,
                ConversionProfile = ConversionProfileManager.Instance.FindById(ConversionProfileManager.DEFAULT_PROFILE_ID),
                Children = task.ListItem.Select(x => new DownloadTask(state) { Caption = x.Caption, ThumbnailUrl = x.Thumbnail, SpecifiedTargetFile = x.FileName, DurationFormatted = x.VideoLength, Status = TaskStatus.Success, VideoPageUrl = task.RefererURL }).ToList()
            };

            this.DeleteTaskCommand = new RelayCommand(this.ExecuteDeleteTaskCommand, param => this.CanBeDeleted);
            this.DownloadAgainCommand = new RelayCommand(this.ExecuteDownloadAgainCommand, param => false);
            this.ResumeCommand = new RelayCommand(this.ExecuteResumeCommand, param => false);
            this.CancelCommand = new RelayCommand(this.ExecuteCancelCommand, param => false);
            this.PlayCommand = new RelayCommand(this.ExecutePlayCommand, param => this.CanBePlayed);

            this.Task = downloadTask;
            this.OfflineTask = task;
        }

        /// <summary>
        /// Live-task constructor: subscribing to PropertyChanged and StatusChanged here keeps the
        /// derived flags and the StatusChanged event in step with the running task.
        /// </summary>
        public DownloadTaskViewModel(Task task)
        {
            this.Task = task ?? throw new ArgumentNullException();

            this.Task.PropertyChanged += this.Task_PropertyChanged;
            this.Task.StatusChanged += Task_StatusChanged;
            this.DeleteTaskCommand = new RelayCommand(this.ExecuteDeleteTaskCommand, param => this.CanBeDeleted);
            this.DownloadAgainCommand = new RelayCommand(this.ExecuteDownloadAgainCommand, param => this.CanBeReDownloaded);
            this.PauseCommand = new RelayCommand(this.ExecutePauseCommand, param => true);
            this.ResumeCommand = new RelayCommand(this.ExecuteResumeCommand, param => this.CanBeResumed);
            this.CancelCommand = new RelayCommand(this.ExecuteCancelCommand, param => this.CanBeCanceled);
            this.PlayCommand = new RelayCommand(this.ExecutePlayCommand, param => this.CanBePlayed);
        }

        /// <summary>
        /// Re-raises the task's status change with this view model as sender, so listeners holding
        /// view models need not map back from tasks.
        /// </summary>
        private void Task_StatusChanged(object sender, EventArgs e)
        {
            StatusChanged?.Invoke(this, new EventArgs());
        }

        public ICommand PlayCommand { get; private set; }

        public event EventHandler<RedownloadEventArgs> Redownload;

        private void ExecutePlayCommand(object param)
        {

        }

        /// <summary>
        /// Counts the master plus its children: a playlist task with 3 children reports 4. A task
        /// without a child list, or one that is not a download, reports 0.
        /// </summary>
        public int ChildrenTasksCount
        {
            get
            {
                if (this.Task is DownloadTask)
                {
                    var dt = this.Task as DownloadTask;
                    if (dt.Children == null)
                        return 0;
                    else
                        return dt.Children.Count + 1;
                }
                return 0;
            }
        }

        /// <summary>
        /// True only for a master download that shows its children rather than the single-task
        /// summary.
        /// </summary>
        public bool MasterTaskIndicator
        {
            get
            {
                return (IsMasterTask && !(this.Task as DownloadTask).DisplaySingleMasterTaskData);
            }
        }

        /// <summary>
        /// A download with an empty but non-null child list is not a master.
        /// </summary>
        public bool IsMasterTask
        {
            get
            {
                if (this.Task is DownloadTask)
                {
                    var task = this.Task as DownloadTask;
                    return task.Children != null && task.Children.Count > 0;
                }
                return false;
            }
        }

        public double PercentOfCompletion
        {
            get
            {
                return this.Task.PercentOfCompletion;
            }
        }

        /// <summary>
        /// A burning or conversion task that is working can always be cancelled. Any other task can
        /// be cancelled while its status is not Finished, Success, Canceled or Error. A master also
        /// counts as cancellable if any child is: for example, a Success master with one Working
        /// child returns true.
        /// </summary>
        public bool CanBeCanceled
        {
            get
            {
                bool result = ((this.Task is BurningTaskBase || this.Task is ConversionTask) && this.Task.IsWorking)
                    || (this.Task.Status != TaskStatus.Finished 
                    &&  this.Task.Status != TaskStatus.Success 
                    &&  this.Task.Status != TaskStatus.Canceled
                    &&  this.Task.Status != TaskStatus.Error);

                if(this.Task is DownloadTask)
                {
                    var downloadTask = this.Task as DownloadTask;
                    if(this.IsMasterTask)
                    {
                        var child = downloadTask.Children.FirstOrDefault(t => t.CanBeCanceled);
                        return result || child != null;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Deletable once playable or in Success, Error or Finished. A master is held back while
        /// any child can still be cancelled. A live download that can still be cancelled cannot be
        /// deleted until recording stops.
        /// </summary>
        public bool CanBeDeleted
        {
            get
            {
                bool result = (this.CanBePlayed ||
                                 this.Task.Status == TaskStatus.Success ||
                                 this.Task.Status == TaskStatus.Error)
                                 || this.Task.Status == TaskStatus.Finished;

                if (this.Task is DownloadTask)
                {
                    var downloadTask = this.Task as DownloadTask;
                    if (this.IsMasterTask)
                    {
                        var child = downloadTask.Children.FirstOrDefault(t => t.CanBeCanceled);
                        return result && child == null;
                    }
                    else if (downloadTask.IsLive && this.CanBeCanceled)
                    {
                        return false;
                    }
                }
                return result;
            }
        }

        public bool CanBeLaunched
        {
            get
            {
                return this.Task.Status == TaskStatus.Success;
            }
        }

        /// <summary>
        /// Pausing needs a working download that is not live, has a resource location, and is not
        /// using F4M or RTMP. Tasks other than downloads only need Working status.
        /// </summary>
        public bool CanBePaused
        {
            get
            {
                if (this.Task is DownloadTask)
                {
                    var dt = this.Task as DownloadTask;
                    return this.Task.Status == TaskStatus.Working &&
                                  !dt.IsLive &&
                                  dt.ResourceLocation != null &&
                                  !(dt.ResourceLocation is F4MResourceLocation) &&
                                  !(dt.ResourceLocation is RTMPResourceLocation);
                }
                return this.Task.Status == TaskStatus.Working;
            }
        }

        /// <summary>
        /// A download that is not live plays only after Success. A live one also plays when
        /// Finished, or while a live recording is in progress if its page URL contains one of three
        /// host fragments.
        /// </summary>
        public bool CanBePlayed
        {
            get
            {
                if (this.Task is DownloadTask)
                {
                    var downloadTask = this.Task as DownloadTask;
                    if (!downloadTask.IsLive)
                        return this.Task.Status == TaskStatus.Success;
                    else
                        return (this.Task.Status == TaskStatus.Success || this.Task.Status == TaskStatus.Finished) ||
                            (downloadTask.IsLiveRecording &&
                                (downloadTask.VideoPageUrl.Contains("youtube.com/") || downloadTask.VideoPageUrl.Contains("showroom-live.com/") || downloadTask.VideoPageUrl.Contains("twitch.tv/")));
                }
                else
                    return this.Task.Status == TaskStatus.Success;
            }

        }

        /// <summary>
        /// Masters that show their children report the externally set total. Every other case
        /// reports the task's own percentage, so the setter's value is ignored for them.
        /// </summary>
        public double TotalPercentOfComplection
        {
            get
            {
                if (this.Task is DownloadTask)
                {
                    var dt = this.Task as DownloadTask;
                    if (dt.Children != null && dt.Children.Count > 0 && !dt.DisplaySingleMasterTaskData)
                        return totalPercentOfCompletion;
                    else
                        return this.Task.PercentOfCompletion;
                }
                else
                    return this.Task.PercentOfCompletion;
            }
            set
            {
                totalPercentOfCompletion = value;
                NotifyPropertyChanged(nameof(TotalPercentOfComplection));
            }
        }

        /// <summary>
        /// Only downloads can be downloaded again, and only from Finished, Error or Success.
        /// </summary>
        public bool CanBeReDownloaded
        {
            get
            {
                return this.Task is DownloadTask &&
                    (this.Task.Status == TaskStatus.Finished || this.Task.Status == TaskStatus.Error || this.Task.Status == TaskStatus.Success);
            }
        }

        public bool CanBeResumed
        {
            get
            {
                return this.Task.Status == TaskStatus.Paused;
            }
        }

        public ICommand CancelCommand { get; private set; }

        /// <summary>
        /// Reading the caption also raises notifications for both cancel icons and the cancel
        /// tooltip, so those refresh whenever the caption binding re-reads.
        /// </summary>
        public string Caption
        {
            get
            {
                if(this.Task is DownloadTask)
                {
                    NotifyPropertyChanged(nameof(CancelOrStopRecordingIconWhite));
                    NotifyPropertyChanged(nameof(CancelOrStopRecordingIconBlue));
                    NotifyPropertyChanged(nameof(CancelTaskTooltip));
                    var downloadTask = this.Task as DownloadTask;
                    // A master with children shows its playlist title, falling back to the task
                    // caption when the title is null or empty.
                    var caption = downloadTask.Children != null && downloadTask.Children.Count > 0 && !string.IsNullOrEmpty(downloadTask.PlaylistTitle) ? downloadTask.PlaylistTitle : this.Task.Caption;
                    // Captions may carry HTML entities, for example "&amp;" becomes "&".
                    return WebUtility.HtmlDecode(caption);
                }
                else
                    return WebUtility.HtmlDecode(this.Task.Caption);
            }
        }

        public ICommand DeleteTaskCommand { get; private set; }

        public ICommand DownloadAgainCommand { get; private set; }

        /// <summary>
        /// The tooltip follows the mirror in use, or the first mirror before one is chosen. A live
        /// mirror switches the text from cancel to stop recording.
        /// </summary>
        public string CancelTaskTooltip
        {
            get
            {
                if (this.Task is DownloadTask && (this.Task as DownloadTask).Mirrors != null)
                {
                    var dt = this.Task as DownloadTask;
                    var mirrorInUse = dt.MirrorInUse == null ? dt.Mirrors[0] : dt.MirrorInUse;
                    if(mirrorInUse.IsLive)
                        return LocExtension.GetString("StopRecording");
                    else
                        return LocExtension.GetString("Cancel");
                }
                else
                    return LocExtension.GetString("Cancel");
            }
        }

        /// <summary>
        /// Chooses the white icon: stop recording for a live mirror in use, otherwise the remove
        /// icon. No mirror in use also gives the remove icon.
        /// </summary>
        public string CancelOrStopRecordingIconWhite
        {
            get
            {
                var downloadTask = (this.Task as DownloadTask);
                if (downloadTask.MirrorInUse != null)
                {
                    var mirrorInUse = downloadTask.MirrorInUse;
                    if (mirrorInUse.IsLive)
                        return "/TelmeLin;component/images/Icon/png/StopRecordingWhite.png";
                    else
                        return "/TelmeLin;component/images/Icon/png/RemoveWhite.png";
                }
                else
                    return "/TelmeLin;component/images/Icon/png/RemoveWhite.png";
            }
        }

        /// <summary>
        /// Blue counterpart of the white icon above, chosen by the same rule.
        /// </summary>
        public string CancelOrStopRecordingIconBlue
        {
            get
            {
                var downloadTask = (this.Task as DownloadTask);
                if (downloadTask.MirrorInUse != null)
                {
                    var mirrorInUse = downloadTask.MirrorInUse;
                    if (mirrorInUse.IsLive)
                        return "/TelmeLin;component/images/Icon/png/StopRecordingBlue.png";
                    else
                        return "/TelmeLin;component/images/Icon/png/RemoveBlue.png";
                }
                else
                    return "/TelmeLin;component/images/Icon/png/RemoveBlue.png";
            }
        }

        /// <summary>
        /// Hides a duration that is empty or all zeros in either the hours or the minutes format.
        /// </summary>
        public bool DurationVisible
        {
            get
            {
                return !string.IsNullOrEmpty(this.Task.DurationFormatted) && this.Task.DurationFormatted != "00:00:00" && this.Task.DurationFormatted != "00:00";
            }
        }

        public ICommand PauseCommand { get; private set; }
        public ICommand ResumeCommand { get; private set; }

        public VD.Core.Enums.TaskStatus Status
        {
            get
            {
                return this.Task.Status;
            }
        }

        public Task Task { get; }

        /// <summary>
        /// Excluded from XML serialization; the value is derived from the task on every read.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string Thumbnail
        {
            get
            {
                // Resolution order for downloads: thumbnail URL, then local thumbnail file path,
                // then the default image. Every other task type gets the default.
                string result;

                if (Task != null)
                {
                    if (Task is DownloadTask dt)
                    {
                        result = dt.ThumbnailUrl ?? dt.ThumbnailFilePath;

                        if (result == null)
                        {
                            result = DEFAULT_THUMBNAIL;
                        }
                    }
                    else
                    {
                        result = DEFAULT_THUMBNAIL;
                    }
                }
                else
                {
                    result = DEFAULT_THUMBNAIL;
                }

                return result;
            }
        }

        /// <summary>
        /// Re-encodes a GDI bitmap as PNG into memory so WPF can load it.
        /// </summary>
        private BitmapImage ToBitmapImage(System.Drawing.Bitmap bitmap)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                bitmap.Save(memory, ImageFormat.Png);
                // Save leaves the stream at its end; rewinding lets BitmapImage read from the
                // start.
                memory.Position = 0;
                BitmapImage bitmapimage = new BitmapImage();
                bitmapimage.BeginInit();
                bitmapimage.StreamSource = memory;
                // OnLoad makes the image decode during EndInit, so it stays usable after the using
                // block disposes the stream.
                bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapimage.EndInit();

                return bitmapimage;
            }
        }

        /// <summary>
        /// Cache for ThumbnailSource; _thumbnailPath records where the cached image came from.
        /// </summary>
        ImageSource _thumbnailSource;
        string _thumbnailPath;

        /// <summary>
        /// Excluded from XML serialization like Thumbnail.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ImageSource ThumbnailSource
        {
            get
            {
                // Loads again when nothing is cached or only the placeholder is cached. A real
                // thumbnail that arrives later then replaces the default on the next read
                // triggered by the Thumbnail notifications.
                if (_thumbnailSource == null || _thumbnailPath == DEFAULT_THUMBNAIL)
                {
                    if (!(Task is ConversionTask))
                    {
                        if (String.IsNullOrEmpty(this.Thumbnail))
                        {
                            return null;
                        }
                        // Thumbnail must be an absolute URI or pack URI; the Uri constructor
                        // throws on a relative path.
                        _thumbnailSource = new BitmapImage(new Uri(this.Thumbnail));
                        _thumbnailPath = this.Thumbnail;
                    }
                    else
                    {
                        // Conversion tasks use the shell's extra-large thumbnail of the source
                        // file. Any failure returns null and caches nothing, so the next read
                        // tries again.
                        try
                        {
                            var convTask = (ConversionTask)this.Task;

                            string convOrigFileName = convTask.OriginalFile;
                            ShellFile shellFile = ShellFile.FromFilePath(convOrigFileName);
                            _thumbnailSource = ToBitmapImage(shellFile.Thumbnail.ExtraLargeBitmap);
                            _thumbnailPath = convOrigFileName;
                        }
                        catch
                        {
                            return null;
                        }
                    }

                }
                return _thumbnailSource;
            }
        }

        public bool IsSelected
        {
            get;
            set;
        }

        /// <summary>
        /// Runs the cancellation on a thread-pool task so the UI thread is not blocked. Children
        /// are cancelled first, each in its own try, so one failing child does not stop the rest.
        /// The master is cancelled last.
        /// </summary>
        private void ExecuteCancelCommand(object parameter)
        {
            try
            {
                var task = new System.Threading.Tasks.Task(new Action(() =>
                {
                    if (this.Task is DownloadTask)
                    {
                        DownloadTask dt = this.Task as DownloadTask;
                        if (dt.Children != null && dt.Children.Count > 0)
                        {
                            foreach (var child in dt.Children)
                            {
                                try
                                {
                                    if (child.CanBeCanceled)
                                        child.Cancel();
                                }
                                catch { }
                            }

                        }
                    }
                    this.Task.Cancel();
                }));
                task.Start();
            }
            catch { }
        }

        /// <summary>
        /// Finished records are removed from the completed operations list, and that list is saved.
        /// For live tasks, the TaskManager is suspended while children and then the master are
        /// removed. The finally block resumes it even if a removal throws.
        /// </summary>
        private void DeleteTask()
        {
            if (OfflineTask != null)
            {
                CompletedOperationsManager.Instance.GetCompletedOperations().Remove(OfflineTask);
                CompletedOperationsManager.Instance.Save();
            }
            else
            {
                TaskManager.Instance.Suspend();
                try
                {
                    // First remove children and corresponding files
                    if (this.Task is DownloadTask)
                    {
                        var dt = this.Task as DownloadTask;

                        if (dt.Children != null && dt.Children.Count > 0)
                        {
                            foreach (var task in dt.Children)
                            {
                                // A failure to delete files is swallowed, so the task entry is
                                // still removed from the manager.
                                try
                                {
                                    DeleteVideoWithSubtitleFile(task.SpecifiedTargetFile);
                                }
                                catch { }
                                TaskManager.Instance.DeleteTask(task);
                            }
                        }
                    }

                    try
                    {
                        DeleteVideoWithSubtitleFile(this.Task.SpecifiedTargetFile);
                    }
                    catch { }
                    TaskManager.Instance.DeleteTask(this.Task);
                }
                finally
                {
                    TaskManager.Instance.Resume();
                }
            }
        }

        /// <summary>
        /// Deletes every file in the target's folder whose name without extension matches the
        /// target's, whatever its extension. For example, a path of clip.mp4 also removes clip.srt
        /// and clip.vtt beside it. The name match uses ordinal string equality. A null path does
        /// nothing.
        /// </summary>
        public void DeleteVideoWithSubtitleFile(string subTitleFileName)
        {
            if (subTitleFileName != null)
            {
                string subtitleFileNameWithoutExtension = Path.GetFileNameWithoutExtension(subTitleFileName);

                string folderName = Path.GetDirectoryName(subTitleFileName);

                var fileEntries = Directory.GetFiles(folderName);
                foreach (var fileInFolder in fileEntries)
                {
                    var folderFileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileInFolder);
                    if (subtitleFileNameWithoutExtension == folderFileNameWithoutExtension)
                    {
                        File.Delete(fileInFolder);
                    }
                }
            }
        }

        /// <summary>
        /// When confirmation is enabled, both answers store the inverse of the "don't show again"
        /// box and save settings, but only the yes answer deletes. When confirmation is disabled,
        /// deletion happens at once.
        /// </summary>
        private async void ExecuteDeleteTaskCommand(object parameter)
        {
            if (ApplicationSettings.Instance.DeletionConfirmation)
            {
                await UIHelper.ShowConfirmationMessage(LocExtension.GetString("DeleteTasksConfirmation"),
                vm =>
                {
                    ApplicationSettings.Instance.DeletionConfirmation = !vm.DontShowAgain;
                    ApplicationSettings.Instance.Save();
                    this.DeleteTask();
                }, vm =>
                {
                    ApplicationSettings.Instance.DeletionConfirmation = !vm.DontShowAgain;
                    ApplicationSettings.Instance.Save();
                },
                true,
                VD.Core.Localization.LocExtension.GetString("OptionYes"),
                VD.Core.Localization.LocExtension.GetString("OptionNo"));
            }
            else
            {
                this.DeleteTask();
            }
        }

        /// <summary>
        /// Restarting is left to the Redownload subscriber, which receives the task and its output
        /// profile.
        /// </summary>
        private void ExecuteDownloadAgainCommand(object parameter)
        {
            if (this.Task.CanDownload)
            {
                DownloadTask task = (DownloadTask)this.Task;
                Redownload?.Invoke(this, new RedownloadEventArgs { Task = task, ConversionProfile = task.OutputProfile });
            }
        }

        /// <summary>
        /// The flags are checked again here because a command can be run without its can-execute
        /// predicate being consulted.
        /// </summary>
        private void ExecutePauseCommand(object parameter)
        {
            if (this.CanBePaused)
            {
                TaskManager.Instance.PauseTask(this.Task);
            }
        }

        private void ExecuteResumeCommand(object parameter)
        {
            if (this.CanBeResumed)
            {
                TaskManager.Instance.ResumeTask(this.Task);
            }
        }

        /// <summary>
        /// Every derived property reads task state, so any task property change re-announces all of
        /// them rather than mapping single property names. ObjectPropertyChanged then tells
        /// listeners that the whole item changed.
        /// </summary>
        private void Task_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged(nameof(CanBeDeleted));
            NotifyPropertyChanged(nameof(CanBeLaunched));
            NotifyPropertyChanged(nameof(CanBeReDownloaded));
            NotifyPropertyChanged(nameof(CanBePaused));
            NotifyPropertyChanged(nameof(CanBeResumed));
            NotifyPropertyChanged(nameof(CanBeCanceled));
            NotifyPropertyChanged(nameof(CanBePlayed));
            NotifyPropertyChanged(nameof(PercentOfCompletion));
            NotifyPropertyChanged(nameof(IsMasterTask));
            NotifyPropertyChanged(nameof(MasterTaskIndicator));
            NotifyPropertyChanged(nameof(ChildrenTasksCount));
            NotifyPropertyChanged(nameof(Caption));
            NotifyPropertyChanged(nameof(Status));
            NotifyPropertyChanged(nameof(Thumbnail));
            NotifyPropertyChanged(nameof(ThumbnailSource));
            ObjectPropertyChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Uses the decoded caption, so a master shows its playlist title.
        /// </summary>
        public override string ToString()
        {
            return this.Caption;
        }
    }
}
