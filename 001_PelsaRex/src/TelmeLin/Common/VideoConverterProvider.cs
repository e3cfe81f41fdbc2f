using VD.Core.Interfaces;

namespace TelmeLin.Common
{
	/// <summary>
	/// Gives each task that converts, merges or records its own ffmpeg converter.
	/// </summary>
	public class VideoConverterProvider : IVideoConverterProvider
	{
		public IVideoConverter GetVideoConverter ()
		{
			return new VideoConverter ();
		}
	}
}
