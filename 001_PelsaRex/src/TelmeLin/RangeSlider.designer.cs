using Foundation;

namespace TelmeLin
{
	[Register ("RangeSlider")]
	partial class RangeSlider
	{
		void ReleaseDesignerOutlets ()
		{
		}
	}
}
