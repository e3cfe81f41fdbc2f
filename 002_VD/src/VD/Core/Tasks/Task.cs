using System;
using System.Collections.Generic;
using System.ComponentModel;
using VD.Core.Localization;
using VD.Core.Models;
using VD.Core.Video;

namespace VD.Core.Tasks
{
    /// <summary>
    /// A job of the program that TaskManager runs: a download or a conversion. It tells its
    /// status, progress and time left to the screens that bind to it.
    /// </summary>
    public abstract class Task : INotifyPropertyChanged, IDisposable
    {
        private Enums.TaskStatus _status;
        private double _percentOfCompletion;
        private TimeSpan _eta;
        private string _caption;
        private string _specifiedTargetFile;
        private string _statusInfo;
        private Exception _lastError;
        private long _originalFileSize;
        private string _durationFormatted;
        private VideoConversionProfile _outputProfile;
        private bool _displaySingleMasterTaskData;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised after Status changed, with the task as sender.
        /// </summary>
        public event EventHandler StatusChanged;

        protected Task()
        {
            Guid = Guid.NewGuid();
            CreationDate = DateTime.Now;
        }

        public Guid Guid { get; set; }

        public DateTime CreationDate { get; set; }

        /// <summary>
        /// The place of the task in the queue of TaskManager, the first 0.
        /// </summary>
        public int PrioritySort { get; set; }

        /// <summary>
        /// Whether the task is being prepared, downloads or converts.
        /// </summary>
        public bool IsWorking
        {
            get
            {
                switch (Status)
                {
                    case Enums.TaskStatus.Preparing:
                    case Enums.TaskStatus.Prepared:
                    case Enums.TaskStatus.WaitingForReconnect:
                    case Enums.TaskStatus.Downloading:
                    case Enums.TaskStatus.Converting:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public string Type { get; set; }

        /// <summary>
        /// The handler of the site the task downloads from; null for other tasks.
        /// </summary>
        public VideoDownloadHandler HandlerType { get; protected set; }

        /// <summary>
        /// The status as the task keeps it, which the task's own threads read.
        /// </summary>
        public Enums.TaskStatus InternalStatus
        {
            get { return _status; }
        }

        public Enums.TaskStatus Status
        {
            get { return _status; }
            set
            {
                bool changed = _status != value;
                _status = value;
                NotifyPropertyChanged("Status");
                NotifyPropertyChanged("StatusFormatted");
                if (changed && StatusChanged != null)
                {
                    StatusChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The status as a person reads it, in the language of the program, e.g. "Downloading";
        /// for a failed task with the reason when one is known.
        /// </summary>
        public virtual string StatusFormatted
        {
            get
            {
                string text = StatusText(Status);
                if (Status == Enums.TaskStatus.EndedWithError)
                {
                    string reason = !string.IsNullOrEmpty(StatusInfo) ? StatusInfo : LastError?.Message;
                    if (!string.IsNullOrEmpty(reason))
                    {
                        text += ": " + reason;
                    }
                }
                return text;
            }
        }

        /// <summary>
        /// The status of the task and of the tasks it groups, as a person reads it; a task that
        /// groups none tells its own (StatusFormatted).
        /// </summary>
        public virtual string GetTotalStatusString()
        {
            return StatusFormatted;
        }

        /// <summary>
        /// Whether a task that groups others (a playlist's master download) shows its own data in
        /// place of the group's totals, as while the group is opened.
        /// </summary>
        public bool DisplaySingleMasterTaskData
        {
            get { return _displaySingleMasterTaskData; }
            set
            {
                _displaySingleMasterTaskData = value;
                NotifyPropertyChanged("DisplaySingleMasterTaskData");
                NotifyPropertyChanged("PercentOfCompletion");
            }
        }

        /// <summary>
        /// The tags (Finder tags on the Mac) to write on the result file once the task has ended;
        /// null for none.
        /// </summary>
        public List<string> FileTags { get; set; }

        /// <summary>
        /// The localized name of a status; the English one where no translation is found.
        /// </summary>
        protected static string StatusText(Enums.TaskStatus status)
        {
            string key, english;
            switch (status)
            {
                case Enums.TaskStatus.NeedToPrepare: key = "Queued"; english = "Queued"; break;
                case Enums.TaskStatus.Scheduled: key = "Scheduled"; english = "Scheduled"; break;
                case Enums.TaskStatus.Preparing: key = "Preparing"; english = "Preparing"; break;
                case Enums.TaskStatus.Prepared: key = "Prepared"; english = "Ready"; break;
                case Enums.TaskStatus.WaitingForReconnect: key = "WaitingForConnection"; english = "Waiting for connection"; break;
                case Enums.TaskStatus.Downloading: key = "Downloading"; english = "Downloading"; break;
                case Enums.TaskStatus.Converting: key = "Converting"; english = "Converting"; break;
                case Enums.TaskStatus.Pausing: key = "Pausing"; english = "Pausing"; break;
                case Enums.TaskStatus.Paused: key = "Paused"; english = "Paused"; break;
                case Enums.TaskStatus.Canceling: key = "Canceling"; english = "Canceling"; break;
                case Enums.TaskStatus.Canceled: key = "Canceled"; english = "Canceled"; break;
                case Enums.TaskStatus.Ended: key = "Completed"; english = "Completed"; break;
                case Enums.TaskStatus.EndedWithError: key = "VideoItemStatusError"; english = "Error"; break;
                default: key = status.ToString(); english = status.ToString(); break;
            }
            return Localized(key, english);
        }

        /// <summary>
        /// The text of the key in the language of the program, else the English text given.
        /// </summary>
        protected static string Localized(string key, string english)
        {
            string text = key.GetString();
            return string.IsNullOrEmpty(text) || text == key ? english : text;
        }

        public string StatusInfo
        {
            get { return _statusInfo; }
            set
            {
                _statusInfo = value;
                NotifyPropertyChanged("StatusInfo");
            }
        }

        public Exception LastError
        {
            get { return _lastError; }
            set
            {
                _lastError = value;
                NotifyPropertyChanged("LastError");
            }
        }

        public virtual string Caption
        {
            get { return _caption; }
            set
            {
                _caption = value;
                NotifyPropertyChanged("Caption");
            }
        }

        /// <summary>
        /// The file the task writes.
        /// </summary>
        public virtual string SpecifiedTargetFile
        {
            get { return _specifiedTargetFile; }
            set
            {
                _specifiedTargetFile = value;
                NotifyPropertyChanged("SpecifiedTargetFile");
            }
        }

        /// <summary>
        /// The file the task made, once it has ended.
        /// </summary>
        public string ResultFile { get; set; }

        public long ResultSize
        {
            get { return OriginalFileSize; }
        }

        public long OriginalFileSize
        {
            get { return _originalFileSize; }
            set
            {
                _originalFileSize = value;
                NotifyPropertyChanged("OriginalFileSize");
            }
        }

        public double PercentOfCompletion
        {
            get { return _percentOfCompletion; }
            set
            {
                _percentOfCompletion = value;
                NotifyPropertyChanged("PercentOfCompletion");
                NotifyPropertyChanged("Progress");
                UpdateEta(value, (DateTime.Now - LastInvokeTime).TotalSeconds);
            }
        }

        public TimeSpan Eta
        {
            get { return _eta; }
            set
            {
                _eta = value;
                NotifyPropertyChanged("Eta");
            }
        }

        public string DurationFormatted
        {
            get { return _durationFormatted; }
            set
            {
                _durationFormatted = value;
                NotifyPropertyChanged("DurationFormatted");
            }
        }

        /// <summary>
        /// The profile the task was given; the conversion follows it unless another is set.
        /// </summary>
        public VideoConversionProfile OutputProfile
        {
            get { return _outputProfile; }
            set
            {
                _outputProfile = value;
                ConversionProfile = value;
            }
        }

        public VideoConversionProfile ConversionProfile { get; set; }

        public bool IgnoreSchedule { get; set; }

        public bool IsAutomaticTask { get; set; }

        public DateTime LastInvokeTime { get; set; }

        public abstract string Progress { get; }

        public virtual bool CanBePaused
        {
            get { return false; }
        }

        public virtual bool CanBeResumed
        {
            get { return false; }
        }

        public virtual bool CanDownload
        {
            get { return false; }
        }

        /// <summary>
        /// Runs the task; it returns once the work is started on its own threads.
        /// </summary>
        public abstract void Invoke();

        public virtual void Pause()
        {
        }

        public abstract void Cancel();

        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Works out the time left from the part done and the seconds taken so far.
        /// </summary>
        protected virtual void UpdateEta(double percentOfCompletion, double value)
        {
            if (percentOfCompletion > 0 && percentOfCompletion < 100 && value > 0)
            {
                Eta = TimeSpan.FromSeconds(value * (100 - percentOfCompletion) / percentOfCompletion);
            }
        }

        public void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
