using Foundation;

namespace TelmeLin
{
	[Register ("TwitterPostWindowController")]
	partial class TwitterPostWindowController
	{
		void ReleaseDesignerOutlets ()
		{
		}
	}
}
