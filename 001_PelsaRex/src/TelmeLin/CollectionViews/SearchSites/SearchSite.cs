/*
 * A view for a collection-view item that passes every mouse press to its controller, if one is
 * set. It accepts the first click even while its window is inactive. Layer backing is turned on
 * when the view awakes from the nib, and touch events are enabled in both constructors.
 */
using System;

using Foundation;
using AppKit;
using TelmeLin.Common;
using CoreGraphics;

namespace TelmeLin.CollectionViews.SearchSites
{
	[Register("SearchSite")]
	public class SearchSite : NSView
	{
		#region Events

		public SearchSiteController Controller { get; set; }

		/// <summary>
		/// Returning true lets a click on an inactive window reach MouseDown straight away, without
		/// a separate click to activate the window first.
		/// </summary>
		public override bool AcceptsFirstMouse(NSEvent theEvent)
		{
			return true;
		}

		public override void MouseDown(NSEvent theEvent)
		{
			// A view with no Controller set ignores presses.
			if (Controller != null)
			{
				Controller.ItemClicked();
			}
		}

		#endregion

		#region Constructors

		public override void AwakeFromNib()
		{			
			base.AwakeFromNib();
			WantsLayer = true;
			AcceptsTouchEvents = true;
		}

		// Called when created from unmanaged code
		public SearchSite(IntPtr handle) : base(handle)
		{
			Initialize();
			AcceptsTouchEvents = true;
		}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public SearchSite(NSCoder coder) : base(coder)
		{
			Initialize();
			AcceptsTouchEvents = true;
		}

		// Shared initialization code
		void Initialize()
		{
			AcceptsTouchEvents = true;
		}

		#endregion
	}
}
