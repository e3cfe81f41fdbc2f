namespace VD.Core.Models
{
    /// <summary>
    /// What the server told of a file before its download: its final address after redirects,
    /// its size (0 when not given) and whether it serves byte ranges.
    /// </summary>
    public class RemoteFileInfo
    {
        public string FileURL { get; set; }

        public long FileSize { get; set; }

        public bool AcceptRanges { get; set; }
    }
}
