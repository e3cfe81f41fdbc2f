using System;
using System.IO;
using System.Linq;
using System.Threading;
using VD.Core.Common;
using VD.Core.Conversion;
using VD.Core.Enums;
using VD.Core.Helpers;
using VD.Core.Models;
using VD.Core.Tasks;
using VD.Core.Video;
using VD.Core.Video.Resolvers;

namespace VD.Core.Example
{
    /// <summary>
    /// Downloads the video of a page into a folder as the apps' Download tab does without its
    /// dialog: dotnet run --project examples/VD.Core.Example -- URL FOLDER
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: VD.Core.Example URL FOLDER");
                return 2;
            }
            InitNativeMethods();
            var task = AddDownload(args[0], args[1]);
            if (task == null)
            {
                return 1;
            }
            while (task.ResultFile == null && task.Status != TaskStatus.EndedWithError && task.Status != TaskStatus.Canceled)
            {
                Console.WriteLine("{0}: {1:0}% {2}", task.Status, task.PercentOfCompletion, task.Progress);
                Thread.Sleep(500);
            }
            Console.WriteLine("{0}: {1}", task.Status, task.ResultFile ?? task.LastError?.Message);
            return task.Status == TaskStatus.Ended && File.Exists(task.ResultFile) ? 0 : 1;
        }

        public static void InitNativeMethods()
        {
            NativeImplementation.FileAccess = new FileSystemAccess();
            NativeImplementation.VideoConverterProvider = new NoVideoConverterProvider();
            NativeImplementation.CompletedOperationsManager = new ExampleCompletedOperations();
        }

        /// <summary>
        /// Resolves the page, names the file from its title and queues its download; null when no
        /// resolver takes the page or it has no video.
        /// </summary>
        public static DownloadTask AddDownload(string url, string folder)
        {
            var handler = url.GetHandlerByURL();
            if (handler == null)
            {
                Console.Error.WriteLine("No site resolver takes " + url);
                return null;
            }
            var resolver = (BaseResolver)Activator.CreateInstance(handler.Type);
            var info = resolver.GetInitialResourceInfo(new ResourceLocation(url), false);
            if (info == null)
            {
                Console.Error.WriteLine("No video found at " + url);
                return null;
            }
            // The default profile keeps the best stream as it comes: no conversion.
            var profile = ConversionProfileManager.Instance.FindById(ConversionProfileManager.DEFAULT_PROFILE_ID);
            var mirrors = ConversionProfileManager.FindSuitableMirror(info.Mirrors, profile);
            string fileName = Utils.FormatFileName(info.Title) + BaseResolver.GetFileFormat(info.MappedUrl, mirrors.ToArray());

            var taskManager = TaskManager.Instance;
            taskManager.Suspend();
            try
            {
                var guid = taskManager.AddDownloadTask(url, Path.Combine(folder, fileName), 2, profile, false, info.Duration, handler, info.Title);
                return (DownloadTask)taskManager.Tasks.First(t => t.Guid == guid);
            }
            finally
            {
                taskManager.Resume();
            }
        }
    }
}
