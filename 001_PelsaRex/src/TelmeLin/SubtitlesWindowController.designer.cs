using Foundation;

namespace TelmeLin
{
	[Register ("SubtitlesWindowController")]
	partial class SubtitlesWindowController
	{
		void ReleaseDesignerOutlets ()
		{
		}
	}
}
