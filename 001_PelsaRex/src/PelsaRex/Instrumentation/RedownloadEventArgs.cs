using System;
using VD.Core.Models;
using VD.Core.Tasks;

namespace PelsaRex.Instrumentation
{
    /// <summary>
    /// A finished or failed task is to be downloaded again, with the given profile.
    /// </summary>
    public class RedownloadEventArgs : EventArgs
    {
        public DownloadTask Task { get; set; }

        public VideoConversionProfile ConversionProfile { get; set; }
    }
}
