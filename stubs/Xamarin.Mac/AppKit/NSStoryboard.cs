// Stand-in for Xamarin.Mac (AppKit): the app's storyboard, read from Main.storyboard beside the app (Interface
// Builder's XML), and the nibs of view controllers (NAME.xib beside the app, where there is one). A scene is
// made as AppKit makes it: each object as its customClass (the class registered under that name), menus with
// their items and the action each item sends to its target, views with their identifier, hidden state and
// subviews, buttons with their image, the relationship segues (a window's content, a split view's items) and
// the outlets it connects. An [Outlet] that the storyboard leaves unconnected gets a plain new object of its
// declared type. Then each object gets AwakeFromNib. Nothing is shown.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Foundation;

namespace AppKit
{
	public class NSStoryboard : NSObject
	{
		static XDocument main;
		static Dictionary<string, Type> classes;
		readonly XDocument document;

		/// <summary>The app's main storyboard.</summary>
		public NSStoryboard ()
		{
			document = main ?? (main = XDocument.Load (Path.Combine (AppContext.BaseDirectory, "Main.storyboard")));
		}

		NSStoryboard (XDocument nib)
		{
			document = nib;
		}

		/// <summary>The controller of the scene with that storyboard ID, newly made; null when there is none.</summary>
		public NSObject InstantiateControllerWithIdentifier (string identifier)
		{
			var element = document.Descendants ().FirstOrDefault (e => (string)e.Attribute ("storyboardIdentifier") == identifier);
			return element == null ? null : Load (element);
		}

		/// <summary>The application scene: the app's delegate and main menu, with the delegate's outlets.</summary>
		internal void LoadApplication (NSApplication app)
		{
			var made = new Dictionary<object, NSObject> { [app] = app };
			var element = document.Descendants ("application").First ();
			app.MainMenu = (NSMenu)Make (element.Elements ("menu").First (), made);
			var connection = element.Descendants ("outlet").First (o => (string)o.Attribute ("property") == "delegate");
			app.Delegate = (NSApplicationDelegate)Make (Find ((string)connection.Attribute ("destination")), made);
			Awake (made);
		}

		/// <summary>The controller the app starts with.</summary>
		internal NSObject InstantiateInitialController () => Load (Find ((string)document.Root.Attribute ("initialViewController")));

		NSObject Load (XElement element)
		{
			var made = new Dictionary<object, NSObject> ();
			var controller = Make (element, made);
			Awake (made);
			return controller;
		}

		/// <summary>
		/// A view controller's nib: the view and the outlets that its xib connects to its owner (File's Owner,
		/// id -2); without a xib, as Xamarin's templates make one, its view is of the class registered under the
		/// nib's name. Each other outlet of the view and of the controller gets a plain object of its type.
		/// </summary>
		internal static NSView LoadNib (NSViewController owner, string nibName)
		{
			var path = Path.Combine (AppContext.BaseDirectory, nibName + ".xib");
			var made = new Dictionary<object, NSObject> ();
			NSView view;
			if (File.Exists (path)) {
				var nib = new NSStoryboard (XDocument.Load (path));
				var outlets = nib.Find ("-2").Elements ("connections").Elements ().ToList ();
				var viewOutlet = outlets.First (o => (string)o.Attribute ("property") == "view");
				view = (NSView)nib.Make (nib.Find ((string)viewOutlet.Attribute ("destination")), made);
				outlets.Remove (viewOutlet);
				nib.Connect (owner, outlets, made);
			} else {
				view = (NSView)New (Classes.TryGetValue (nibName, out var type) && typeof (NSView).IsAssignableFrom (type) ? type : typeof (NSView));
				made [view] = view;
				Connect (owner, made);
			}
			Connect (view, made);
			Awake (made);
			return view;
		}

		XElement Find (string id) => document.Descendants ().First (e => (string)e.Attribute ("id") == id);

		NSObject Make (XElement element, Dictionary<object, NSObject> made)
		{
			if (made.TryGetValue (element, out var done))
				return done;
			var obj = element.Attribute ("isSeparatorItem") != null ? NSMenuItem.SeparatorItem : New (TypeOf (element));
			made [element] = obj;
			switch (obj) {
			case NSMenu menu:
				menu.Title = (string)element.Attribute ("title");
				foreach (var item in element.Elements ("items").Elements ())
					menu.AddItem ((NSMenuItem)Make (item, made));
				break;
			case NSMenuItem item:
				item.Title = (string)element.Attribute ("title") ?? string.Empty;
				item.Tag = (int?)element.Attribute ("tag") ?? 0;
				if (element.Element ("menu") != null)
					item.Submenu = (NSMenu)Make (element.Element ("menu"), made);
				break;
			case NSButton button:
				button.Image = element.Attribute ("image") == null ? null : NSImage.ImageNamed ((string)element.Attribute ("image"));
				break;
			case NSViewController vc:
				vc.Storyboard = this;
				break;
			case NSWindowController wc:
				wc.Storyboard = this;
				break;
			}
			if (obj is NSView view) {
				if (element.Attribute ("identifier") != null)
					view.Identifier = (string)element.Attribute ("identifier");
				if ((string)element.Attribute ("hidden") == "YES")
					view.Hidden = true;
				foreach (var subview in element.Elements ("subviews").Elements ())
					view.AddSubview ((NSView)Make (subview, made));
			}
			var outlets = new List<XElement> ();
			foreach (var connection in element.Elements ("connections").Elements ()) {
				var destination = (string)connection.Attribute ("destination");
				if (connection.Name.LocalName == "action") {
					((NSMenuItem)obj).Action = new ObjCRuntime.Selector ((string)connection.Attribute ("selector"));
					((NSMenuItem)obj).Target = Make (Find ((string)connection.Attribute ("target")), made);
					continue;
				}
				switch ((string)connection.Attribute ("relationship")) {
				case "window.shadowedContentViewController":
					((NSWindowController)obj).LoadContent = () => (NSViewController)Load (Find (destination));
					break;
				case "splitItems":
					((NSViewController)obj).AddChildViewController ((NSViewController)Load (Find (destination)));
					break;
				default:
					outlets.Add (connection);
					break;
				}
			}
			// A view controller's outlets are connected when its view loads, just before ViewDidLoad.
			if (obj is NSViewController controller)
				controller.LoadOutlets = () => {
					var loaded = new Dictionary<object, NSObject> { [element] = obj };
					Connect (obj, outlets, loaded);
					loaded.Remove (element);
					Awake (loaded);
				};
			else
				Connect (obj, outlets, made);
			return obj;
		}

		/// <summary>Connects the outlets the storyboard names; each other outlet gets a plain object of its type.</summary>
		void Connect (NSObject obj, List<XElement> outlets, Dictionary<object, NSObject> made)
		{
			foreach (var outlet in outlets) {
				var property = Outlets (obj.GetType ()).First (p => p.Name == (string)outlet.Attribute ("property"));
				property.SetValue (obj, Make (Find ((string)outlet.Attribute ("destination")), made));
			}
			Connect (obj, made);
		}

		/// <summary>Gives each outlet still unset a plain object of its type, as if the storyboard connected one.</summary>
		static void Connect (NSObject obj, Dictionary<object, NSObject> made)
		{
			foreach (var property in Outlets (obj.GetType ())) {
				if (property.GetValue (obj) != null || property.PropertyType.IsAbstract)
					continue;
				var value = New (property.PropertyType);
				made [value] = value;
				property.SetValue (obj, value);
				Connect (value, made);
			}
		}

		static void Awake (Dictionary<object, NSObject> made)
		{
			foreach (var obj in made.Values.ToList ())
				obj.AwakeFromNib ();
		}

		static IEnumerable<PropertyInfo> Outlets (Type type)
		{
			for (; type != null; type = type.BaseType)
				foreach (var property in type.GetProperties (BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
					if (property.IsDefined (typeof (OutletAttribute)))
						yield return property;
		}

		/// <summary>The classes registered by name in the assemblies loaded that use AppKit.</summary>
		static Dictionary<string, Type> Classes => classes ?? (classes = AppDomain.CurrentDomain.GetAssemblies ()
			.Where (a => a.GetReferencedAssemblies ().Any (n => n.Name == "Xamarin.Mac"))
			.SelectMany (a => a.GetTypes ())
			.Where (t => t.GetCustomAttribute<RegisterAttribute> (false)?.Name != null)
			.ToDictionary (t => t.GetCustomAttribute<RegisterAttribute> (false).Name));

		/// <summary>The element's customClass (the class registered so), else AppKit's class for its tag.</summary>
		static Type TypeOf (XElement element)
		{
			var name = (string)element.Attribute ("customClass");
			var tag = element.Name.LocalName;
			if (name != null)
				return Classes [name];
			return typeof (NSView).Assembly.GetType ("AppKit.NS" + char.ToUpperInvariant (tag [0]) + tag.Substring (1))
				?? (tag == "customObject" ? typeof (NSObject) : typeof (NSView));
		}

		static NSObject New (Type type)
		{
			var ctor = type.GetConstructor (BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof (IntPtr) }, null);
			var obj = (NSObject)(ctor != null ? ctor.Invoke (new object[] { IntPtr.Zero }) : Activator.CreateInstance (type, true));
			// Interface Builder places each collection and table view in a scroll view.
			if (obj is NSCollectionView || obj is NSTableView)
				new NSScrollView ().ContentView.AddSubview ((NSView)obj);
			return obj;
		}
	}
}
