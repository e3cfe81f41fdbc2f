// Stand-in for Xamarin.Mac (AppKit): the application, its delegate, modal sessions, alerts, panels, the
// status bar, the pasteboard, the workspace and sounds. Nothing is shown: there is no window server; the
// run loop loads the main storyboard, shows its first window, starts the app delegate and waits for Terminate.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	public class NSApplicationDelegate : NSObject
	{
		public NSApplicationDelegate ()
		{
		}

		public NSApplicationDelegate (IntPtr handle) : base (handle)
		{
		}

		public virtual void DidFinishLaunching (NSNotification notification)
		{
		}

		public virtual void WillTerminate (NSNotification notification)
		{
		}
	}

	public class NSApplication : NSResponder
	{
		static NSApplication shared;
		readonly ManualResetEventSlim terminated = new ManualResetEventSlim ();
		nint? modalCode;
		bool terminating;

		public NSApplication ()
		{
		}

		public NSApplication (IntPtr handle) : base (handle)
		{
		}

		public static bool CheckForEventAndDelegateMismatches { get; set; } = true;

		public static NSApplication SharedApplication => shared ?? (shared = new NSApplication ());

		public NSApplicationDelegate Delegate { get; set; }
		public NSMenu MainMenu { get; set; } = new NSMenu ();
		public NSMenu HelpMenu { get; set; }
		public NSDockTile DockTile { get; } = new NSDockTile ();

		/// <summary>The window made key last and not closed since, or null: no window is ever shown here.</summary>
		public NSWindow MainWindow { get; internal set; }

		public static void Init ()
		{
			SharedApplication.GetHashCode ();
		}

		/// <summary>
		/// The run loop: loads the main storyboard's application scene (the app delegate and main menu), shows
		/// its initial window, which becomes the main window, calls DidFinishLaunching and waits until Terminate.
		/// </summary>
		public static void Main (string[] args)
		{
			var app = SharedApplication;
			var storyboard = new NSStoryboard ();
			storyboard.LoadApplication (app);
			var windowController = (NSWindowController)storyboard.InstantiateInitialController ();
			windowController.ShowWindow (windowController);
			app.Delegate?.DidFinishLaunching (new NSNotification ("NSApplicationDidFinishLaunchingNotification", app, null));
			app.terminated.Wait ();
		}

		/// <summary>Tells the delegate that the app ends, then lets Main return.</summary>
		public void Terminate (NSObject sender)
		{
			lock (terminated) {
				if (terminating)
					return;
				terminating = true;
			}
			Delegate?.WillTerminate (new NSNotification ("NSApplicationWillTerminateNotification", this, null));
			terminated.Set ();
		}

		/// <summary>True once Hide was called: nothing is shown here either way.</summary>
		public bool Hidden { get; private set; }

		public void Hide (NSObject sender)
		{
			Hidden = true;
		}

		public void PostEvent (NSEvent theEvent, bool atStart)
		{
		}

		/// <summary>
		/// No one but a test (WhileModal, with the window in front) can act in the window here, so the session
		/// ends then: with the code given to StopModalWithCode (by the window's controller while it loaded or
		/// while the test acted), or else with Abort.
		/// </summary>
		public nint RunModalForWindow (NSWindow theWindow)
		{
			theWindow.Show ();
			var user = WhileModal;
			WhileModal = null;
			if (user != null) {
				var front = MainWindow;
				MainWindow = theWindow;
				user (theWindow);
				MainWindow = front;
			}
			var code = modalCode ?? (nint)(long)NSModalResponse.Abort;
			modalCode = null;
			return code;
		}

		/// <summary>Stand-in only: what a test does, as the user would, in the next modal window while it runs.</summary>
		public Action<NSWindow> WhileModal { get; set; }

		public void StopModal ()
		{
			modalCode = (nint)(long)NSModalResponse.Stop;
		}

		public void StopModalWithCode (nint returnCode)
		{
			modalCode = returnCode;
		}

		/// <summary>
		/// Calls the method declared for the action ([Action] or [Export]) on the target or, with none, on the
		/// first of the main window's controller and the app delegate that declares it; false when none does.
		/// </summary>
		public bool SendAction (Selector theAction, NSObject theTarget, NSObject sender)
		{
			foreach (var target in theTarget != null ? new[] { theTarget } : new NSObject[] { MainWindow?.WindowController, Delegate }) {
				for (var type = target?.GetType (); type != null; type = type.BaseType) {
					var method = type.GetMethods (BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)
						.FirstOrDefault (m => m.GetCustomAttribute<ActionAttribute> ()?.Selector == theAction.Name || m.GetCustomAttribute<ExportAttribute> ()?.Selector == theAction.Name);
					if (method != null) {
						lock (MainThread)
							method.Invoke (target, new object[] { sender });
						return true;
					}
				}
			}
			return false;
		}
	}

	public class NSDockTile : NSObject
	{
		public string BadgeLabel { get; set; }
	}

	public enum NSModalResponse : long
	{
		OK = 1,
		Cancel = 0,
		Stop = -1000,
		Abort = -1001,
		Continue = -1002,
	}

	public enum NSAlertButtonReturn : long
	{
		First = 1000,
		Second = 1001,
		Third = 1002,
	}

	public enum NSAlertStyle : ulong
	{
		Warning = 0,
		Informational = 1,
		Critical = 2,
	}

	public class NSAlert : NSObject
	{

		public const int SecondButtonReturn = (int)NSAlertButtonReturn.Second;

		public NSAlert ()
		{
		}

		public NSAlertStyle AlertStyle { get; set; }
		public string MessageText { get; set; }
		public string InformativeText { get; set; }

		public NSButton AddButton (string title)
		{
			return new NSButton { Title = title };
		}

		/// <summary>No one can answer: the alert returns its first (default) button, as Return would.</summary>
		public nint RunModal () => (nint)(long)NSAlertButtonReturn.First;
	}

	public class NSSavePanel : NSWindow
	{
		public NSSavePanel ()
		{
		}

		public NSSavePanel (IntPtr handle) : base (handle)
		{
		}

		public NSUrl DirectoryUrl { get; set; }
		public string Prompt { get; set; }
		public bool CanCreateDirectories { get; set; }

		/// <summary>The chosen URL: none, since no one can choose.</summary>
		public NSUrl Url { get; protected set; }

		/// <summary>No one can choose: the handler is called at once with Cancel.</summary>
		public void BeginSheet (NSWindow window, Action<nint> onComplete)
		{
			onComplete?.Invoke ((nint)(long)NSModalResponse.Cancel);
		}

		/// <summary>No one can choose: the handler is called at once with Cancel.</summary>
		public void Begin (Action<nint> onComplete)
		{
			onComplete?.Invoke ((nint)(long)NSModalResponse.Cancel);
		}
	}

	public class NSOpenPanel : NSSavePanel
	{
		public NSOpenPanel ()
		{
		}

		public NSOpenPanel (IntPtr handle) : base (handle)
		{
		}

		public static NSOpenPanel OpenPanel => new NSOpenPanel ();

		public bool CanChooseFiles { get; set; } = true;
		public bool CanChooseDirectories { get; set; }
		public bool AllowsMultipleSelection { get; set; }
	}

	public enum NSStatusItemLength
	{
		Variable = -1,
		Square = -2,
	}

	public class NSStatusBar : NSObject
	{
		public static NSStatusBar SystemStatusBar { get; } = new NSStatusBar ();

		public NSStatusItem CreateStatusItem (NSStatusItemLength length) => new NSStatusItem ();
	}

	public class NSStatusItem : NSObject
	{
		public NSStatusBarButton Button { get; } = new NSStatusBarButton ();
		public NSMenu Menu { get; set; }
	}

	public class NSStatusBarButton : NSButton
	{
	}

	/// <summary>A pasteboard in this process: it keeps the objects last written to it.</summary>
	public class NSPasteboard : NSObject
	{
		readonly List<NSObject> contents = new List<NSObject> ();

		public static NSPasteboard GeneralPasteboard { get; } = new NSPasteboard ();

		public nint ChangeCount { get; private set; }

		public nint ClearContents ()
		{
			lock (contents) {
				contents.Clear ();
				return ++ChangeCount;
			}
		}

		public bool WriteObjects (NSObject[] objects)
		{
			lock (contents) {
				contents.AddRange (objects);
				ChangeCount++;
			}
			return true;
		}

		public bool CanReadObjectForClasses (Class[] classArray, NSDictionary options)
		{
			return ReadObjectsForClasses (classArray, options).Length > 0;
		}

		/// <summary>The kept objects whose class is one of those asked for (by name, as NSString or NSUrl).</summary>
		public NSObject[] ReadObjectsForClasses (Class[] classArray, NSDictionary options)
		{
			var names = classArray.Select (c => c.Name).ToArray ();
			lock (contents)
				return contents.Where (o => names.Any (n => o.GetType ().Name == n)).ToArray ();
		}
	}

	/// <summary>The workspace: Finder shows nothing here.</summary>
	public class NSWorkspace : NSObject
	{
		public static NSWorkspace SharedWorkspace { get; } = new NSWorkspace ();

		/// <summary>The colours of Finder's seven tag labels, after "none".</summary>
		public NSColor[] FileLabelColors { get; } = {
			NSColor.Clear, NSColor.FromRgb (0.55f, 0.55f, 0.55f), NSColor.FromRgb (0.3f, 0.8f, 0.3f), NSColor.FromRgb (0.7f, 0.4f, 0.9f),
			NSColor.FromRgb (0.2f, 0.5f, 1f), NSColor.FromRgb (1f, 0.85f, 0.2f), NSColor.FromRgb (1f, 0.3f, 0.3f), NSColor.FromRgb (1f, 0.6f, 0.2f),
		};

		/// <summary>A blank icon named after the file's extension.</summary>
		public NSImage IconForFile (string fullPath) => new NSImage { Name = Path.GetExtension (fullPath) };

		/// <summary>Finder is not there to show the file: answers whether the file or folder exists.</summary>
		public bool SelectFile (string fullPath, string rootFullPath)
		{
			var path = string.IsNullOrEmpty (fullPath) ? rootFullPath : fullPath;
			return File.Exists (path) || Directory.Exists (path);
		}
	}

	/// <summary>A named sound; there is no audio output here, so playing it makes no sound.</summary>
	public class NSSound : NSObject
	{
		NSSound ()
		{
		}

		public static NSSound FromName (string name) => new NSSound ();

		public bool Play ()
		{
			return false;
		}
	}

	public class NSScreen : NSObject
	{
		public static NSScreen MainScreen { get; } = new NSScreen ();

		/// <summary>A fixed 1920×1080 screen.</summary>
		public CGRect Frame => new CGRect (0, 0, 1920, 1080);
	}
}
