/*
 * Table row view that always reports itself as not emphasized and passes false to the base
 * whatever value is set, so its selection is drawn in the unemphasized style.
 */
using System;
using AppKit;
using Foundation;
using TelmeLin.Common;

namespace VD.Mac
{
	[Register("UnemphasizedRowView")]
	public class UnemphasizedRowView : NSTableRowView
	{
		public UnemphasizedRowView (IntPtr handle) : base (handle)
		{
		}

		public override bool Emphasized
		{
			get
			{
				return false;
			}

			set
			{
				base.Emphasized = false;
			}
		}
	}
}
