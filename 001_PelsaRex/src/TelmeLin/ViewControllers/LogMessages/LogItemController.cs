/*
 * Collection view item for one log row, holding its LogModel through a key-value observed property
 * and painting the row background by state. Selection wins over striping: selected rows get a
 * highlight colour, and other rows get the alternating stripe or clear, each picked for dark or
 * light appearance. Colours are re-applied on layout and whenever Selected changes, and a double
 * click forwards the model to the collection view's delegate.
 */
using System;
using AppKit;
using Foundation;
using TelmeLin.Common;

namespace TelmeLin.ViewControllers.LogMessages
{
	[Register ("LogItemController")]
	public class LogItemController : NSCollectionViewItem
	{
		LogModel logItem;

		[Export("LogItem")]
		public LogModel LogItem 
		{ 
			get
			{
				return logItem;
			}
			set
			{
				WillChangeValue ("LogItem");
				logItem = value;
				DidChangeValue ("LogItem");
			}
		}

		public override void ViewDidLoad ()
		{
			// The layer must exist before any background colour is written to View.Layer.
			View.WantsLayer = true;
			base.ViewDidLoad ();
		}

		public override void ViewWillLayout ()
		{
			// Re-applying on every layout picks up the current dark or light appearance, because
			// IsViewInDarkMode is asked each time.
			SetAlternatingColor (LogItem.AlternatingBackground);
			base.ViewWillLayout ();
		}

		public void SetAlternatingColor(bool alternating)
		{
			var darkTheme = Helper.IsViewInDarkMode (View);
			// The selected colour overrides the striped or clear one.
			if (Selected)
			{
				View.Layer.BackgroundColor = darkTheme ? NSColor.FromRgb(40, 35, 34).CGColor : NSColor.FromRgb(179, 187, 194).CGColor;
				return;
			}
			if (alternating) 
			{
				// 244,245,245
				View.Layer.BackgroundColor = darkTheme ? NSColor.FromRgb(50, 46, 44).CGColor : NSColor.FromRgb(244, 245, 245).CGColor;
				return;
			}
			View.Layer.BackgroundColor = NSColor.Clear.CGColor;
		}

		public override bool Selected 
		{
			get
			{
				return base.Selected;
			}
			set
			{
				base.Selected = value;
				if (value)
				{
					View.Layer.BackgroundColor = Helper.IsViewInDarkMode (View) ? NSColor.FromRgb(40, 35, 34).CGColor : NSColor.FromRgb(179, 187, 194).CGColor;
					return;
				}
				// Deselecting restores the stripe or clear background taken from the model.
				SetAlternatingColor (LogItem.AlternatingBackground);
			}
		}

		public override void MouseUp(NSEvent theEvent)
		{
			// A ClickCount above one treats the release as a double click; the superview must be
			// an NSCollectionView whose delegate is a LogItemViewDelegate.
			if(theEvent.ClickCount > 1)
			{
				((View.Superview as NSCollectionView).Delegate as VD.Mac.CollectionViews.LogMessages.LogItemViewDelegate).ItemDoubleClicked (logItem);
			}
			base.MouseUp (theEvent);
		}

		public LogItemController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public LogItemController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		public LogItemController () : base ("LogItem", NSBundle.MainBundle)
		{
			Initialize ();
		}

		public LogItemController (string nibName, NSBundle nibBundle) : base (nibName, nibBundle)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}

		new public LogItem View {
			get {
				return (LogItem)base.View;
			}
		}
	}
}
