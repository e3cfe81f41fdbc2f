using System;
using System.ComponentModel;
using System.IO;
using VD.Core.ErrorManagement;
using VD.Core.Interfaces;
using VD.Core.Localization;
using VD.Core.Models;

namespace VD.Core.Tasks
{
    /// <summary>
    /// Converts a file on disk with a profile through the app's converter, as many conversions at
    /// a time as the settings allow (TaskManager.CanStartConversion).
    /// </summary>
    public class ConversionTask : Task
    {
        private readonly IVideoConverter _converter;

        public ConversionTask(string originalFile, string targetFile, VideoConversionProfile profile, IVideoConverter converter,
            bool isAutomaticTask)
        {
            OriginalFile = originalFile;
            Caption = Path.GetFileNameWithoutExtension(originalFile);
            SpecifiedTargetFile = targetFile;
            OutputProfile = profile;
            IsAutomaticTask = isAutomaticTask;
            Type = "Conversion";
            _converter = converter;
            OriginalFileSize = File.Exists(originalFile) ? new FileInfo(originalFile).Length : 0;
            Status = Enums.TaskStatus.NeedToPrepare;
        }

        public string OriginalFile { get; }

        /// <summary>
        /// Raised when the conversion has ended, well or not.
        /// </summary>
        public event EventHandler Converted;

        public override string Progress
        {
            get { return LastError != null ? LastError.Message : PercentOfCompletion.ToString("0") + "%"; }
        }

        public override void Invoke()
        {
            if (Status == Enums.TaskStatus.Canceling || Status == Enums.TaskStatus.Canceled)
            {
                return;
            }
            while (!TaskManager.Instance.CanStartConversion)
            {
                System.Threading.Tasks.Task.Delay(10).Wait();
            }
            LastInvokeTime = DateTime.Now;
            LastError = null;
            PercentOfCompletion = 0;
            Status = Enums.TaskStatus.Converting;
            _converter.ProgressChanged += Converter_ProgressChanged;
            try
            {
                _converter.ConvertFile(OriginalFile, SpecifiedTargetFile, ConversionProfile);
                if (Status != Enums.TaskStatus.Converting)
                {
                    return;
                }
                if (!File.Exists(SpecifiedTargetFile))
                {
                    throw new TelmeLinException(string.Format(LocExtension.GetString("ConversionFailedEvent"), SpecifiedTargetFile));
                }
                ResultFile = SpecifiedTargetFile;
                OriginalFileSize = new FileInfo(SpecifiedTargetFile).Length;
                PercentOfCompletion = 100;
                Status = Enums.TaskStatus.Ended;
                Log(LogItemType.Notification, string.Format(LocExtension.GetString("ConversionCompletedEvent"), Path.GetFileName(SpecifiedTargetFile)), null);
            }
            catch (Exception ex)
            {
                if (Status == Enums.TaskStatus.Converting)
                {
                    LastError = ex;
                    Status = Enums.TaskStatus.EndedWithError;
                    Log(LogItemType.Warning, ex.Message, ex);
                }
            }
            finally
            {
                _converter.ProgressChanged -= Converter_ProgressChanged;
                Converted?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Stops a running conversion; a waiting one is just taken off.
        /// </summary>
        public override void Cancel()
        {
            if (Status == Enums.TaskStatus.Converting)
            {
                Status = Enums.TaskStatus.Canceling;
                _converter.AbortConversion(SpecifiedTargetFile);
            }
            Status = Enums.TaskStatus.Canceled;
        }

        private void Converter_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            PercentOfCompletion = Math.Min(100, e.ProgressPercentage);
        }

        private void Log(LogItemType type, string description, Exception exception)
        {
            LogManager.Instance.Add(new LogItem
            {
                Type = type,
                Description = description,
                Exception = exception,
                Occured = DateTime.Now,
                TaskEventType = exception == null ? TaskEventType.TaskCompleted : TaskEventType.TaskError,
                LogItemStatus = exception == null ? LogItemStatus.Converted : LogItemStatus.None,
                UserInfo = SpecifiedTargetFile
            });
        }
    }
}
