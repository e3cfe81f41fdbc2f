namespace VD.Core.Video.Mp4Parser
{
    /// <summary>
    /// A remote MP4 file as its server describes it: where it is, its size, its type and whether the
    /// server serves parts of it (which seeking into it needs).
    /// </summary>
    public class Mp4File
    {
        public string Url { get; set; }

        public long ContentLength { get; set; }

        public string ContentType { get; set; }

        public bool AcceptsRanges { get; set; }
    }
}
