using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VD.Core.ErrorManagement;
using VD.Core.Helpers;
using VD.Core.Interfaces;
using VD.Core.Conversion;
using VD.Core.Localization;
using VD.Core.Models;
using VD.Core.Video;
using VD.Core.Video.Cache;
using VD.Core.Video.Resolvers;

namespace VD.Core.Tasks
{
    /// <summary>
    /// Downloads the videos of several pages one after another and joins them into one file
    /// through the app's converter.
    /// </summary>
    public class DownloadsMergeTask : Task
    {
        private readonly IList<string> _urls;
        private readonly IVideoConverter _converter;
        private readonly TaskProcessingSignaller _signaller;

        public DownloadsMergeTask(IList<string> urls, string targetFile, string targetDir, VideoConversionProfile profile,
            IVideoConverter converter, TaskProcessingSignaller signaller)
        {
            _urls = urls;
            _converter = converter;
            _signaller = signaller;
            SpecifiedTargetFile = Path.IsPathRooted(targetFile) ? targetFile : Path.Combine(targetDir, targetFile);
            OutputProfile = profile;
            Type = "Merge";
            Status = Enums.TaskStatus.NeedToPrepare;
        }

        public string ThumbnailUrl { get; private set; }

        /// <summary>
        /// Raised after each part and at the end.
        /// </summary>
        public event EventHandler Updated;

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
            LastInvokeTime = DateTime.Now;
            Status = Enums.TaskStatus.Downloading;
            // The converter lists the parts in the reverse of their order, so the first part goes last.
            var parts = new List<string>();
            try
            {
                for (int i = 0; i < _urls.Count; i++)
                {
                    parts.Insert(0, DownloadPart(_urls[i]));
                    PercentOfCompletion = (i + 1) * 100.0 / (_urls.Count + 1);
                    Updated?.Invoke(this, EventArgs.Empty);
                    if ((_signaller != null && _signaller(i + 1, EventArgs.Empty)) || Status != Enums.TaskStatus.Downloading)
                    {
                        parts.ForEach(part => VideoCache.Instance.DeleteCacheItem(part));
                        Status = Enums.TaskStatus.Canceled;
                        return;
                    }
                }
                while (!TaskManager.Instance.CanStartConversion)
                {
                    System.Threading.Tasks.Task.Delay(10).Wait();
                }
                Status = Enums.TaskStatus.Converting;
                _converter.MergeFiles(parts, SpecifiedTargetFile);
                ResultFile = SpecifiedTargetFile;
                OriginalFileSize = File.Exists(SpecifiedTargetFile) ? new FileInfo(SpecifiedTargetFile).Length : 0;
                PercentOfCompletion = 100;
                Status = Enums.TaskStatus.Ended;
            }
            catch (Exception ex)
            {
                parts.ForEach(part => VideoCache.Instance.DeleteCacheItem(part));
                LastError = ex;
                Status = Enums.TaskStatus.EndedWithError;
                LogManager.Instance.Add(new LogItem { Type = LogItemType.Warning, Description = ex.Message, Exception = ex, Occured = DateTime.Now, TaskEventType = TaskEventType.TaskError });
            }
            finally
            {
                Updated?.Invoke(this, EventArgs.Empty);
            }
        }

        public override void Cancel()
        {
            if (Status == Enums.TaskStatus.Converting)
            {
                _converter.AbortConversion(SpecifiedTargetFile);
            }
            Status = Enums.TaskStatus.Canceled;
        }

        /// <summary>
        /// Downloads the stream of the page that suits the profile into a file of the cache.
        /// </summary>
        private string DownloadPart(string url)
        {
            var handler = url.GetHandlerByURL();
            if (handler == null)
            {
                throw new TelmeLinException(LocExtension.GetString("UnableToObtainInitialInfo") + " " + url);
            }
            var resolver = (BaseResolver)Activator.CreateInstance(handler.Type);
            var info = resolver.GetInitialResourceInfo(new ResourceLocation(url), false, true);
            var mirror = ConversionProfileManager.FindSuitableMirror(info.Mirrors, ConversionProfile).FirstOrDefault() ?? info.MappedUrl;
            if (ThumbnailUrl == null)
            {
                ThumbnailUrl = info.Thumbnail;
                Caption = info.Title;
            }
            string part = VideoCache.NewCacheFile(BaseResolver.GetFileFormat(mirror, new[] { mirror }));
            Stream stream;
            if (new HttpHelper().GetRemoteResource(mirror, out stream, true) == null)
            {
                throw new TelmeLinException(LocExtension.GetString("UnableToObtainInitialInfo") + " " + mirror.URL);
            }
            using (stream)
            using (var file = File.Create(part))
            {
                stream.CopyTo(file);
            }
            return part;
        }
    }
}
