using Foundation;

namespace TelmeLin
{
	[Register ("UpdateWindowController")]
	partial class UpdateWindowController
	{
		void ReleaseDesignerOutlets ()
		{
		}
	}
}
