// Stand-in for the MediaInfo wrapper: the native MediaInfo library is not there, so no stream of
// the file is read; BestVideoStream is null and VideoResolution empty.
namespace MediaInfo
{
    public class MediaInfoWrapper
    {
        private readonly string _filePath;

        public MediaInfoWrapper(string filePath)
        {
            _filePath = filePath;
        }

        public VideoStream BestVideoStream
        {
            get { return null; }
        }

        public string VideoResolution
        {
            get { return string.Empty; }
        }
    }

    public class VideoStream
    {
        public int Width { get; set; }

        public int Height { get; set; }
    }
}
