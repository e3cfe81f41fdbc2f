using System;

using Foundation;
using CoreGraphics;
using AppKit;

namespace VD.Mac
{
	public class SplitViewDelegate : NSSplitViewDelegate
	{
		public SplitViewDelegate ()
		{
		}


		public override CGRect GetEffectiveRect(NSSplitView splitView, CGRect proposedEffectiveRect, CGRect drawnRect, nint dividerIndex)
		{
			//force this divider to be display only - otherwise events are triggered in the UI
			if (dividerIndex == 1)
				return new CGRect(0, 0, 0, 0);

			return proposedEffectiveRect;
		}
	}
}
