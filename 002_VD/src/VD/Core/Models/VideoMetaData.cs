namespace VD.Core.Models
{
    /// <summary>
    /// Tags written into the downloaded file.
    /// </summary>
    public class VideoMetaData
    {
        public string Title { get; set; }

        public string SubTitle { get; set; }

        public string AuthorName { get; set; }

        public string Comment { get; set; }

        public string ContentProvider { get; set; }

        public string Producer { get; set; }

        public string Genre { get; set; }

        public string Tags { get; set; }

        public int Year { get; set; }

        public float Rating { get; set; }

        public string VideoUrl { get; set; }
    }
}
