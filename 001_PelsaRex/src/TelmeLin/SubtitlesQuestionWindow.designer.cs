using Foundation;

namespace TelmeLin
{
	[Register ("SubtitlesQuestionWindow")]
	partial class SubtitlesQuestionWindow
	{
		void ReleaseDesignerOutlets ()
		{
		}
	}
}
