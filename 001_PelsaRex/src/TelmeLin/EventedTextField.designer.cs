using Foundation;

namespace TelmeLin
{
	[Register ("EventedTextField")]
	partial class EventedTextField
	{
		void ReleaseDesignerOutlets ()
		{
		}
	}
}
