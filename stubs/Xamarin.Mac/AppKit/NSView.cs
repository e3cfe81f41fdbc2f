// Stand-in for Xamarin.Mac (AppKit): responders, views, events and tracking areas. Views show nothing and
// get no events; they keep their frame, subviews and the values set on them.
using System;
using System.Collections.Generic;
using CoreAnimation;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public class NSResponder : NSObject
	{
		public NSResponder ()
		{
		}

		public NSResponder (IntPtr handle) : base (handle)
		{
		}

		public NSResponder (NSCoder coder) : base (coder)
		{
		}

		protected NSResponder (NSObjectFlag t) : base (t)
		{
		}

		public virtual NSMenu Menu { get; set; }

		public virtual bool AcceptsFirstResponder () => false;
		public virtual bool BecomeFirstResponder () => true;
		public virtual void KeyDown (NSEvent theEvent) { }
		public virtual void KeyUp (NSEvent theEvent) { }
		public virtual void MouseDown (NSEvent theEvent) { }
		public virtual void MouseUp (NSEvent theEvent) { }
		public virtual void MouseDragged (NSEvent theEvent) { }
		public virtual void MouseMoved (NSEvent theEvent) { }
		public virtual void MouseEntered (NSEvent theEvent) { }
		public virtual void MouseExited (NSEvent theEvent) { }
		public virtual void RightMouseDown (NSEvent theEvent) { }
		public virtual void CursorUpdate (NSEvent theEvent) { }
	}

	public class NSView : NSResponder
	{
		readonly List<NSView> subviews = new List<NSView> ();
		readonly List<NSTrackingArea> trackingAreas = new List<NSTrackingArea> ();
		CGRect frame;

		public NSView ()
		{
		}

		public NSView (IntPtr handle) : base (handle)
		{
		}

		public NSView (NSCoder coder) : base (coder)
		{
		}

		public NSView (CGRect frameRect)
		{
			frame = frameRect;
		}

		protected NSView (NSObjectFlag t) : base (t)
		{
		}

		public virtual CGRect Frame {
			get => frame;
			set => frame = value;
		}

		public virtual CGRect Bounds {
			get => new CGRect (0, 0, frame.Width, frame.Height);
			set => frame.Size = value.Size;
		}

		public virtual bool Hidden { get; set; }
		public virtual nfloat AlphaValue { get; set; } = 1;
		public virtual string Identifier { get; set; }
		public virtual string ToolTip { get; set; }
		public virtual bool WantsLayer { get; set; }
		public virtual CALayer Layer { get; set; } = new CALayer ();
		public virtual bool AllowsVibrancy { get; set; }
		public bool AcceptsTouchEvents { get; set; }
		public bool PostsBoundsChangedNotifications { get; set; }
		public bool PostsFrameChangedNotifications { get; set; }

		public NSView Superview { get; private set; }
		public NSView[] Subviews => subviews.ToArray ();

		/// <summary>The window of the view's topmost superview, set when a window takes it as its content.</summary>
		public virtual NSWindow Window {
			get {
				var view = this;
				while (view.Superview != null)
					view = view.Superview;
				return view.window;
			}
		}

		internal NSWindow window;

		public NSScrollView EnclosingScrollView {
			get {
				for (var view = Superview; view != null; view = view.Superview)
					if (view is NSScrollView scroll)
						return scroll;
				return null;
			}
		}

		public virtual void AddSubview (NSView aView)
		{
			aView.RemoveFromSuperview ();
			subviews.Add (aView);
			aView.Superview = this;
		}

		void RemoveFromSuperview ()
		{
			Superview?.subviews.Remove (this);
			Superview = null;
		}

		public void SetFrameOrigin (CGPoint newOrigin) => frame.Location = newOrigin;
		public void SetFrameSize (CGSize newSize) => frame.Size = newSize;

		/// <summary>Converts through the frames of the superviews (no flipping).</summary>
		public CGRect ConvertRectToView (CGRect aRect, NSView aView)
		{
			var origin = ToWindow (aRect.Location, this);
			if (aView != null) {
				var other = ToWindow (CGPoint.Empty, aView);
				origin = new CGPoint (origin.X - other.X, origin.Y - other.Y);
			}
			return new CGRect (origin, aRect.Size);
		}

		static CGPoint ToWindow (CGPoint p, NSView view)
		{
			for (; view != null; view = view.Superview)
				p = new CGPoint (p.X + view.frame.X, p.Y + view.frame.Y);
			return p;
		}

		public bool IsMouseInRect (CGPoint aPoint, CGRect aRect) => aRect.Contains (aPoint);

		public virtual void AddTrackingArea (NSTrackingArea trackingArea) => trackingAreas.Add (trackingArea);
		public virtual void RemoveTrackingArea (NSTrackingArea trackingArea) => trackingAreas.Remove (trackingArea);
		public virtual void UpdateTrackingAreas () { }
		public virtual bool AcceptsFirstMouse (NSEvent theEvent) => false;
		public virtual void DrawRect (CGRect dirtyRect) { }
		public virtual void Layout () { }
		public virtual void UpdateLayer () { }
		public virtual void ViewWillDraw () { }
		public virtual void ViewDidUnhide () { }

		public void SetNeedsDisplayInRect (CGRect invalidRect)
		{
		}
	}

	public enum NSEventType : ulong
	{
		LeftMouseDown = 1,
		LeftMouseUp = 2,
		RightMouseDown = 3,
		RightMouseUp = 4,
		MouseMoved = 5,
		LeftMouseDragged = 6,
		RightMouseDragged = 7,
		MouseEntered = 8,
		MouseExited = 9,
		KeyDown = 10,
		KeyUp = 11,
	}

	[Flags]
	public enum NSEventMask : ulong
	{
		LeftMouseDown = 1ul << 1,
		LeftMouseUp = 1ul << 2,
		RightMouseDown = 1ul << 3,
		RightMouseUp = 1ul << 4,
		MouseMoved = 1ul << 5,
		LeftMouseDragged = 1ul << 6,
		KeyDown = 1ul << 10,
		KeyUp = 1ul << 11,
	}

	[Flags]
	public enum NSEventModifierMask : ulong
	{
		AlphaShiftKeyMask = 1 << 16,
		ShiftKeyMask = 1 << 17,
		ControlKeyMask = 1 << 18,
		AlternateKeyMask = 1 << 19,
		CommandKeyMask = 1 << 20,
		DeviceIndependentModifierFlagsMask = 0xffff0000,
	}

	/// <summary>An input event: none arrives here; code and tests make them with the values they need.</summary>
	public class NSEvent : NSObject
	{
		public NSEvent ()
		{
		}

		public NSEventType Type { get; set; }
		public NSEventModifierMask ModifierFlags { get; set; }
		public CGPoint LocationInWindow { get; set; }
		public nint ClickCount { get; set; }
		public ushort KeyCode { get; set; }
		public string CharactersIgnoringModifiers { get; set; }
	}

	[Flags]
	public enum NSTrackingAreaOptions : ulong
	{
		MouseEnteredAndExited = 0x01,
		MouseMoved = 0x02,
		CursorUpdate = 0x04,
		ActiveWhenFirstResponder = 0x10,
		ActiveInKeyWindow = 0x20,
		ActiveInActiveApp = 0x40,
		ActiveAlways = 0x80,
		AssumeInside = 0x100,
		InVisibleRect = 0x200,
		EnabledDuringMouseDrag = 0x400,
	}

	public class NSTrackingArea : NSObject
	{
		public NSTrackingArea (CGRect rect, NSTrackingAreaOptions options, NSObject owner, NSDictionary userInfo)
		{
		}
	}

	public enum NSFocusRingType : ulong
	{
		Default,
		None,
		Exterior,
	}

	public enum NSBorderType : ulong
	{
		NoBorder,
		LineBorder,
		BezelBorder,
		GrooveBorder,
	}

	public class NSClipView : NSView
	{
		public NSClipView ()
		{
		}

		public NSClipView (IntPtr handle) : base (handle)
		{
		}
	}

	public class NSScroller : NSControl
	{
		public NSScroller ()
		{
		}

		public NSScroller (IntPtr handle) : base (handle)
		{
		}
	}

	public class NSScrollView : NSView
	{
		public NSScrollView ()
		{
			AddSubview (ContentView);
		}

		public NSScrollView (IntPtr handle) : base (handle)
		{
			AddSubview (ContentView);
		}

		public NSClipView ContentView { get; } = new NSClipView ();
		public NSScroller VerticalScroller { get; set; } = new NSScroller ();
		public NSColor BackgroundColor { get; set; }
		public NSBorderType BorderType { get; set; }
		public bool HasVerticalScroller { get; set; }
		public bool HasHorizontalScroller { get; set; }
		public bool HasVerticalRuler { get; set; }

	}

	public enum NSBoxType : ulong
	{
		NSBoxPrimary,
		NSBoxSecondary,
		NSBoxSeparator,
		NSBoxOldStyle,
		NSBoxCustom,
	}

	/// <summary>A box: its first subview is its content view, as AppKit makes it.</summary>
	public class NSBox : NSView
	{
		public NSBox ()
		{
			AddSubview (new NSView ());
		}

		public NSBox (IntPtr handle) : base (handle)
		{
			AddSubview (new NSView ());
		}

		public NSBox (NSCoder coder) : base (coder)
		{
			AddSubview (new NSView ());
		}

		public NSBox (CGRect frameRect) : base (frameRect)
		{
			AddSubview (new NSView ());
		}

		public string Title { get; set; }
		public NSBoxType BoxType { get; set; }
		public NSColor BorderColor { get; set; }
		public NSColor FillColor { get; set; }
		public nfloat BorderWidth { get; set; }
		public nfloat CornerRadius { get; set; }
	}

	public class NSVisualEffectView : NSView
	{
		public NSVisualEffectView ()
		{
		}

		public NSVisualEffectView (IntPtr handle) : base (handle)
		{
		}

		public NSVisualEffectView (NSCoder coder) : base (coder)
		{
		}

		public NSVisualEffectView (CGRect frameRect) : base (frameRect)
		{
		}

		protected NSVisualEffectView (NSObjectFlag t) : base (t)
		{
		}
	}

	public class NSText : NSView
	{
		public NSText ()
		{
		}

		public NSText (IntPtr handle) : base (handle)
		{
		}
	}

	public class NSTextView : NSText
	{
		public NSTextView ()
		{
		}

		public NSTextView (IntPtr handle) : base (handle)
		{
		}
	}

	public class NSSplitView : NSView
	{
		public NSSplitView ()
		{
		}

		public NSSplitView (IntPtr handle) : base (handle)
		{
		}

		public NSSplitViewDelegate Delegate { get; set; }
		/// <summary>Nothing is laid out: the divider does not move.</summary>
		public void SetPositionOfDivider (nfloat position, nint dividerIndex)
		{
		}
	}

	public class NSSplitViewDelegate : NSObject
	{
		public NSSplitViewDelegate ()
		{
		}

		public NSSplitViewDelegate (IntPtr handle) : base (handle)
		{
		}

		public virtual void DidResizeSubviews (NSNotification notification) { }

		public virtual CGRect GetEffectiveRect (NSSplitView splitView, CGRect proposedEffectiveRect, CGRect drawnRect, nint dividerIndex) => proposedEffectiveRect;
	}

	public class NSTabViewItem : NSObject
	{
		public NSTabViewItem ()
		{
		}

		public NSTabViewItem (IntPtr handle) : base (handle)
		{
		}

		public string Label { get; set; }
	}

	public class NSTabViewItemEventArgs : EventArgs
	{
		internal NSTabViewItemEventArgs (NSTabViewItem item)
		{
			Item = item;
		}

		public NSTabViewItem Item { get; }
	}

	public class NSTabView : NSView
	{
		readonly List<NSTabViewItem> items = new List<NSTabViewItem> ();

		public NSTabView ()
		{
		}

		public NSTabView (IntPtr handle) : base (handle)
		{
		}

		public NSTabViewItem Selected { get; private set; }

		public event EventHandler<NSTabViewItemEventArgs> DidSelect;

		public void Add (NSTabViewItem item)
		{
			items.Add (item);
			if (Selected == null)
				Selected = item;
		}

		public void Remove (NSTabViewItem item)
		{
			items.Remove (item);
			if (Selected == item)
				Selected = items.Count > 0 ? items [0] : null;
		}

		/// <summary>Selects the item at the index, if there is one, and raises DidSelect.</summary>
		public void SelectAt (nint index)
		{
			if (index < 0 || index >= items.Count)
				return;
			Selected = items [(int)index];
			DidSelect?.Invoke (this, new NSTabViewItemEventArgs (Selected));
		}
	}
}
