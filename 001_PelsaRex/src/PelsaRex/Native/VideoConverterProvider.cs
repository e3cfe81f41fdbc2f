using PelsaRex.Instrumentation;
using VD.Core.Interfaces;

namespace PelsaRex.Native
{
    /// <summary>
    /// Gives each task that converts, merges or records its own ffmpeg converter.
    /// </summary>
    public class VideoConverterProvider : IVideoConverterProvider
    {
        public IVideoConverter GetVideoConverter()
        {
            return new VideoConverter();
        }
    }
}
