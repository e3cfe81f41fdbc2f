using System;
using System.IO;
using System.Net.Http;
using System.Xml.Serialization;
using Newtonsoft.Json;
using VD.Core.Enums;

namespace VD.Core.Models
{
    /// <summary>
    /// One byte range of a download: from InitialStartPosition up to EndPosition (0 when the size
    /// is not known), with StartPosition where the next byte goes. Its positions are kept with a
    /// saved task; the connection and the streams are not.
    /// </summary>
    public class Segment : IDisposable
    {
        private long _rateStartPosition;

        public int Index { get; set; }

        public string CurrentURL { get; set; }

        public long InitialStartPosition { get; set; }

        public long StartPosition { get; set; }

        public long EndPosition { get; set; }

        public bool IsAudio { get; set; }

        public bool ForceMultiSegments { get; set; }

        public SegmentState State { get; set; }

        public int CurrentTry { get; set; }

        [XmlIgnore, JsonIgnore]
        public bool IsWaiting { get; set; }

        [XmlIgnore, JsonIgnore]
        public bool IsRunning { get; set; }

        [XmlIgnore, JsonIgnore]
        public Exception LastError { get; set; }

        [XmlIgnore, JsonIgnore]
        public HttpClient DownloadClient { get; set; }

        [XmlIgnore, JsonIgnore]
        public HttpRequestMessage Request { get; set; }

        [XmlIgnore, JsonIgnore]
        public Stream InputStream { get; set; }

        [XmlIgnore, JsonIgnore]
        public Stream OutputStream { get; set; }

        /// <summary>
        /// When the segment was started, from which Rate is measured.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public DateTime SegmentStarted
        {
            get { return _segmentStarted; }
            set
            {
                _segmentStarted = value;
                _rateStartPosition = StartPosition;
            }
        }
        private DateTime _segmentStarted;

        public long Transfered
        {
            get { return StartPosition - InitialStartPosition; }
        }

        public long TotalToTransfer
        {
            get { return EndPosition > 0 ? EndPosition - InitialStartPosition : 0; }
        }

        public long MissingTransfer
        {
            get { return EndPosition - StartPosition; }
        }

        /// <summary>
        /// Bytes a second since the segment was started.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public double Rate { get; private set; }

        /// <summary>
        /// Puts StartPosition at the given byte, as a tool that reports the bytes done so far
        /// (rtmpdump) tells it, and works out the rate from it.
        /// </summary>
        public void SetStartPosition(long position)
        {
            IncreaseStartPosition(position - StartPosition);
        }

        public void IncreaseStartPosition(long size)
        {
            StartPosition += size;
            double seconds = (DateTime.Now - _segmentStarted).TotalSeconds;
            Rate = seconds > 0 ? (StartPosition - _rateStartPosition) / seconds : 0;
        }

        public void Dispose()
        {
            InputStream?.Dispose();
            InputStream = null;
            OutputStream?.Dispose();
            OutputStream = null;
        }
    }
}
