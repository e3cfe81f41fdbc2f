// Stand-in for Xamarin.Mac (AppKit): windows, window and view controllers and their delegates. No window is
// shown. The lifecycle calls run as AppKit makes them: the first read of a controller's View calls
// ViewDidLoad, the first read of a window controller's Window calls WindowDidLoad, showing a window calls
// ViewDidAppear on its content's controllers, and closing a window raises WillClose.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	[Flags]
	public enum NSWindowStyle : ulong
	{
		Borderless = 0,
		Titled = 1 << 0,
		Closable = 1 << 1,
		Miniaturizable = 1 << 2,
		Resizable = 1 << 3,
		TexturedBackground = 1 << 8,
		UnifiedTitleAndToolbar = 1 << 12,
		FullScreenWindow = 1 << 14,
		FullSizeContentView = 1 << 15,
	}

	public enum NSWindowTitleVisibility : long
	{
		Visible,
		Hidden,
	}

	/// <summary>Called for each tracked event; setting stop ends the tracking.</summary>
	public delegate void NSWindowTrackEventHandler (NSEvent evt, ref bool stop);

	public class NSWindow : NSResponder
	{
		NSView contentView;
		NSViewController contentViewController;
		CGRect frame = new CGRect (0, 0, 480, 360);

		public NSWindow ()
		{
		}

		public NSWindow (IntPtr handle) : base (handle)
		{
		}

		public NSWindow (NSCoder coder) : base (coder)
		{
		}

		public string Title { get; set; } = string.Empty;
		public NSWindowStyle StyleMask { get; set; } = NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.Miniaturizable | NSWindowStyle.Resizable;
		public NSWindowTitleVisibility TitleVisibility { get; set; }
		public bool TitlebarAppearsTransparent { get; set; }
		public NSColor BackgroundColor { get; set; }
		public bool IsOpaque { get; set; } = true;
		public bool ReleasedWhenClosed { get; set; } = true;
		public CGSize MinSize { get; set; }
		public NSCell DefaultButtonCell { get; set; }
		public NSWindowDelegate Delegate { get; set; }
		public NSWindowController WindowController { get; internal set; }
		public NSResponder FirstResponder { get; private set; }
		public bool IsVisible { get; private set; }
		public bool IsMiniaturized { get; private set; }

		/// <summary>The mouse is never over a window here: the point is the window's origin.</summary>
		public CGPoint MouseLocationOutsideOfEventStream => CGPoint.Empty;

		public event EventHandler DidMove;
		public event EventHandler DidResize;
		public event EventHandler WillClose;

		public CGRect Frame => frame;

		public virtual NSView ContentView {
			get {
				if (contentView == null)
					ContentView = new NSView (new CGRect (0, 0, frame.Width, frame.Height));
				return contentView;
			}
			set {
				if (contentView != null)
					contentView.window = null;
				contentView = value;
				if (value != null)
					value.window = this;
			}
		}

		/// <summary>The controller whose view is the window's content.</summary>
		public virtual NSViewController ContentViewController {
			get => contentViewController;
			set {
				contentViewController = value;
				if (value != null)
					ContentView = value.View;
				if (value != null && IsVisible)
					value.Appear ();
			}
		}

		/// <summary>Moves and sizes the window, raising DidMove and DidResize for what changed.</summary>
		public void SetFrame (CGRect frameRect, bool display)
		{
			var old = frame;
			frame = frameRect;
			if (old.Location != frameRect.Location)
				DidMove?.Invoke (this, EventArgs.Empty);
			if (old.Size != frameRect.Size) {
				DidResize?.Invoke (this, EventArgs.Empty);
				Delegate?.DidResize (new NSNotification ("NSWindowDidResizeNotification", this, null));
			}
		}

		public void SetFrame (CGRect frameRect, bool display, bool animate)
		{
			SetFrame (frameRect, display);
		}

		/// <summary>Makes this the main window; it shows nothing.</summary>
		public void MakeKeyAndOrderFront (NSObject sender)
		{
			IsMiniaturized = false;
			NSApplication.SharedApplication.MainWindow = this;
			Show ();
		}

		/// <summary>Shows the window (nothing is drawn): its content's controllers get ViewDidAppear.</summary>
		internal void Show ()
		{
			if (IsVisible)
				return;
			IsVisible = true;
			ContentViewController?.Appear ();
		}

		public bool MakeFirstResponder (NSResponder aResponder)
		{
			if (aResponder != null && !aResponder.BecomeFirstResponder ())
				return false;
			FirstResponder = aResponder;
			return true;
		}

		public void Miniaturize (NSObject sender)
		{
			Delegate?.WillMiniaturize (new NSNotification ("NSWindowWillMiniaturizeNotification", this, null));
			IsMiniaturized = true;
		}

		public void Deminiaturize (NSObject sender)
		{
			IsMiniaturized = false;
		}

		public void PerformWindowDrag (NSEvent theEvent)
		{
		}

		/// <summary>Raises WillClose (event and delegate) and hides the window.</summary>
		public virtual void Close ()
		{
			if (!IsVisible && closed)
				return;
			closed = true;
			WillClose?.Invoke (this, EventArgs.Empty);
			Delegate?.WillClose (new NSNotification ("NSWindowWillCloseNotification", this, null));
			IsVisible = false;
			if (NSApplication.SharedApplication.MainWindow == this)
				NSApplication.SharedApplication.MainWindow = null;
		}

		bool closed;

		/// <summary>Shows the sheet on this window; EndSheet hands its result to the handler.</summary>
		public void BeginSheet (NSWindow sheetWindow, Action<nint> completionHandler)
		{
			sheetWindow.sheetHandler = completionHandler;
			AttachedSheet = sheetWindow;
			sheetWindow.Show ();
		}

		Action<nint> sheetHandler;

		/// <summary>The sheet shown on this window, until it ends.</summary>
		public NSWindow AttachedSheet { get; private set; }

		/// <summary>Ends the sheet: it is hidden and the handler of BeginSheet gets the result.</summary>
		public void EndSheet (NSWindow sheetWindow, NSModalResponse returnCode)
		{
			if (AttachedSheet == sheetWindow)
				AttachedSheet = null;
			sheetWindow.IsVisible = false;
			var handler = sheetWindow.sheetHandler;
			sheetWindow.sheetHandler = null;
			handler?.Invoke ((nint)(long)returnCode);
		}

		/// <summary>No events arrive here: tracking ends at once.</summary>
		public void TrackEventsMatching (NSEventMask mask, double timeout, string mode, NSWindowTrackEventHandler trackingHandler)
		{
		}
	}

	public class NSWindowDelegate : NSObject
	{
		public NSWindowDelegate ()
		{
		}

		public NSWindowDelegate (IntPtr handle) : base (handle)
		{
		}

		public virtual bool WindowShouldClose (NSObject sender) => true;
		public virtual void WillClose (NSNotification notification) { }
		public virtual void WillMiniaturize (NSNotification notification) { }
		public virtual void DidResize (NSNotification notification) { }
		public virtual void WillStartLiveResize (NSNotification notification) { }
		public virtual void DidEndLiveResize (NSNotification notification) { }
		public virtual CGRect WillPositionSheet (NSWindow window, NSWindow sheet, CGRect usingRect) => usingRect;
	}

	public class NSWindowController : NSResponder
	{
		NSWindow window;

		public NSWindowController ()
		{
		}

		public NSWindowController (IntPtr handle) : base (handle)
		{
		}

		public NSWindowController (NSCoder coder) : base (coder)
		{
		}

		public NSStoryboard Storyboard { get; internal set; }

		/// <summary>Makes the window's content, as the storyboard relates it to the window.</summary>
		internal Func<NSViewController> LoadContent { get; set; }

		/// <summary>The window: made on first read, with its content from the storyboard, which calls WindowDidLoad.</summary>
		public NSWindow Window {
			get {
				if (window == null) {
					Window = new NSWindow ();
					if (LoadContent != null)
						window.ContentViewController = LoadContent ();
					WindowDidLoad ();
				}
				return window;
			}
			set {
				window = value;
				if (value != null)
					value.WindowController = this;
			}
		}

		public virtual NSViewController ContentViewController {
			get => Window.ContentViewController;
			set => Window.ContentViewController = value;
		}

		public virtual void WindowDidLoad ()
		{
		}

		public virtual void ShowWindow (NSObject sender)
		{
			Window.MakeKeyAndOrderFront (sender);
		}

		public virtual void Close ()
		{
			window?.Close ();
		}
	}

	public class NSViewController : NSResponder
	{
		NSView view;
		readonly List<NSViewController> children = new List<NSViewController> ();

		public NSViewController ()
		{
		}

		public NSViewController (IntPtr handle) : base (handle)
		{
		}

		public NSViewController (NSCoder coder) : base (coder)
		{
		}

		/// <summary>The view is loaded from the nib on first read.</summary>
		public NSViewController (string nibNameOrNull, NSBundle nibBundleOrNull)
		{
			nibName = nibNameOrNull;
		}

		readonly string nibName;

		public NSStoryboard Storyboard { get; internal set; }
		NSViewController parent;
		public NSViewController[] ChildViewControllers => children.ToArray ();

		/// <summary>The view: made on first read (there is no nib), which calls ViewDidLoad.</summary>
		public virtual NSView View {
			get {
				if (view == null) {
					view = MakeView ();
					LoadOutlets?.Invoke ();
					ViewDidLoad ();
				}
				return view;
			}
			set => view = value;
		}

		internal virtual NSView MakeView () => nibName != null ? NSStoryboard.LoadNib (this, nibName) : new NSView ();

		/// <summary>Connects the outlets, as the storyboard does when the view loads.</summary>
		internal Action LoadOutlets { get; set; }

		/// <summary>The view is shown: this controller and its children get ViewDidAppear.</summary>
		internal void Appear ()
		{
			ViewDidAppear ();
			foreach (var child in children)
				child.Appear ();
		}

		public void AddChildViewController (NSViewController childViewController)
		{
			childViewController.parent?.children.Remove (childViewController);
			children.Add (childViewController);
			childViewController.parent = this;
		}

		public virtual void ViewDidLoad () { }
		public virtual void ViewDidAppear () { }
		public virtual void ViewWillLayout () { }
	}

	public class NSSplitViewController : NSViewController
	{
		public NSSplitViewController ()
		{
		}

		public NSSplitViewController (IntPtr handle) : base (handle)
		{
		}

		public NSSplitViewController (NSCoder coder) : base (coder)
		{
		}

		public virtual void DidResizeSubviews (NSNotification notification) { }

		/// <summary>A split view with a pane for each child's view, as AppKit places a split view item's view.</summary>
		internal override NSView MakeView ()
		{
			var splitView = new NSSplitView ();
			foreach (var child in ChildViewControllers) {
				var pane = new NSView ();
				pane.AddSubview (child.View);
				splitView.AddSubview (pane);
			}
			return splitView;
		}
	}
}
