/*
 * Layer-backed view behind each log row; the layer is needed because the row controller paints its
 * background colour directly on it, and vibrancy is turned off so those colours show as set.
 */
using System;
using AppKit;
using Foundation;

namespace TelmeLin.ViewControllers.LogMessages
{
	[Register ("LogItem")]
	public class LogItem : NSView
	{
		public override void AwakeFromNib()
		{
			base.AwakeFromNib ();
			WantsLayer = true;
		}

		public override bool AllowsVibrancy
		{
			get
			{
				return false;
			}
		}

		public LogItem (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public LogItem (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}
	}
}
