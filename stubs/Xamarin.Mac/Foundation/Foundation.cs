// Stand-in for Xamarin.Mac (Foundation): strings, collections, URLs, notifications, defaults and process info
// as plain .NET objects. Collections and defaults keep what is put in them; nothing talks to macOS.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Foundation
{
	public class NSString : NSObject
	{
		readonly string value;

		public NSString (string str)
		{
			value = str ?? string.Empty;
		}

		public static explicit operator NSString (string str) => str == null ? null : new NSString (str);

		public static implicit operator string (NSString str) => str?.value;

		public static bool operator == (NSString a, NSString b) => string.Equals (a?.value, b?.value);

		public static bool operator != (NSString a, NSString b) => !(a == b);

		public override bool Equals (object obj) => obj is NSString other && other.value == value;

		public override int GetHashCode () => value.GetHashCode ();

		public override string ToString () => value;

		/// <summary>The string with every character that may not stand in a URL percent-escaped as UTF-8.</summary>
		public string CreateStringByAddingPercentEscapes (NSStringEncoding encoding)
		{
			const string legal = "!#$&'()*+,-./:;=?@[]_~";
			var sb = new System.Text.StringBuilder ();
			foreach (var b in System.Text.Encoding.UTF8.GetBytes (value)) {
				var c = (char)b;
				if (b < 128 && (char.IsLetterOrDigit (c) || legal.IndexOf (c) >= 0))
					sb.Append (c);
				else
					sb.Append ('%').Append (b.ToString ("X2"));
			}
			return sb.ToString ();
		}
	}

	public enum NSStringEncoding : ulong
	{
		ASCIIStringEncoding = 1,
		UTF8 = 4,
		Unicode = 10,
	}

	public static class NSUrlUtilities_NSString
	{
		public static string CreateStringByAddingPercentEscapes (NSString str, NSStringEncoding encoding)
		{
			return str?.CreateStringByAddingPercentEscapes (encoding);
		}
	}

	public class NSNumber : NSValue
	{
		readonly int value;

		public NSNumber (int value)
		{
			this.value = value;
		}

		public override string ToString () => value.ToString (System.Globalization.CultureInfo.InvariantCulture);
	}

	public class NSValue : NSObject
	{
	}

	public class NSData : NSObject
	{
		readonly byte[] bytes;

		internal NSData (byte[] bytes)
		{
			this.bytes = bytes ?? new byte[0];
		}

		public byte[] ToArray () => (byte[])bytes.Clone ();
	}

	public class NSDate : NSObject
	{
		public NSDate ()
		{
			Value = DateTime.UtcNow;
		}

		NSDate (DateTime value)
		{
			Value = value.ToUniversalTime ();
		}

		internal DateTime Value { get; }

		public static explicit operator NSDate (DateTime dt) => new NSDate (dt);

		public override string ToString () => Value.ToString ("yyyy-MM-dd HH:mm:ss +0000");
	}

	[Flags]
	public enum NSCalendarUnit : ulong
	{
		Year = 4,
		Month = 8,
		Day = 16,
		Hour = 32,
		Minute = 64,
		Second = 128,
	}

	public class NSDateComponents : NSObject
	{
		public nint Hour { get; set; }
		public nint Minute { get; set; }
	}

	public class NSCalendar : NSObject
	{
		public static NSCalendar CurrentCalendar { get; } = new NSCalendar ();

		public NSDateComponents Components (NSCalendarUnit unitFlags, NSDate date)
		{
			var local = date.Value.ToLocalTime ();
			return new NSDateComponents { Hour = local.Hour, Minute = local.Minute };
		}
	}

	public class NSArray : NSObject
	{
		internal readonly List<NSObject> items = new List<NSObject> ();

		public NSArray ()
		{
		}

		public nuint Count => (nuint)items.Count;

		public static NSArray FromObjects (params object[] items)
		{
			var array = new NSArray ();
			foreach (var item in items)
				array.items.Add (Wrap (item));
			return array;
		}

		static NSObject Wrap (object item)
		{
			switch (item) {
			case null:
				return null;
			case NSObject o:
				return o;
			case string s:
				return new NSString (s);
			case int i:
				return new NSNumber (i);
			default:
				return new NSString (item.ToString ());
			}
		}

		public T GetItem<T> (nuint index) where T : NSObject
		{
			return (T)items [(int)index];
		}
	}

	public class NSMutableArray : NSArray
	{
		public NSMutableArray ()
		{
		}

		/// <summary>The count as a signed native int, as the models hand it on to their nint properties.</summary>
		public new nint Count => (nint)items.Count;

		public void Add (NSObject obj)
		{
			items.Add (obj);
		}

		public void Insert (NSObject obj, nint index)
		{
			items.Insert ((int)index, obj);
		}

		public void RemoveObject (nint index)
		{
			items.RemoveAt ((int)index);
		}
	}

	public class NSSet : NSObject
	{
		readonly List<NSObject> items = new List<NSObject> ();

		public NSSet (params NSObject[] objs)
		{
			foreach (var o in objs)
				if (!items.Contains (o))
					items.Add (o);
		}

		public T[] ToArray<T> () where T : class => items.OfType<T> ().ToArray ();
	}

	public class NSIndexPath : NSObject
	{
		public NSIndexPath ()
		{
		}

		public static NSIndexPath FromItemSection (nint item, nint section) => new NSIndexPath { Item = item, Section = section };

		public nint Item { get; private set; }
		public nint Section { get; private set; }
	}

	public class NSIndexSet : NSObject
	{
		readonly SortedSet<nuint> indexes = new SortedSet<nuint> ();

		public NSIndexSet ()
		{
		}

		public nuint Count => (nuint)indexes.Count;

		internal void Add (nuint index) => indexes.Add (index);

		public bool Contains (nuint index) => indexes.Contains (index);
	}

	public class NSDictionary : NSObject, IEnumerable<KeyValuePair<NSObject, NSObject>>
	{
		internal readonly Dictionary<string, KeyValuePair<NSObject, NSObject>> entries = new Dictionary<string, KeyValuePair<NSObject, NSObject>> ();

		public NSDictionary ()
		{
		}

		public NSObject this [string key] {
			get => entries.TryGetValue (key, out var e) ? e.Value : null;
			set => entries [key] = new KeyValuePair<NSObject, NSObject> (new NSString (key), value);
		}

		public IEnumerator<KeyValuePair<NSObject, NSObject>> GetEnumerator () => entries.Values.GetEnumerator ();

		IEnumerator IEnumerable.GetEnumerator () => GetEnumerator ();
	}

	public class NSMutableDictionary : NSDictionary
	{
	}

	public class NSError : NSObject
	{
		internal NSError (string description)
		{
			LocalizedDescription = description;
		}

		public string LocalizedDescription { get; }

		public override string ToString () => LocalizedDescription ?? base.ToString ();
	}

	public class NSUrl : NSObject
	{
		readonly string url;

		public NSUrl (string urlString)
		{
			url = urlString;
		}

		NSUrl (string url, bool isFile)
		{
			this.url = url;
			IsFileUrl = isFile;
		}

		public static NSUrl FromString (string s) => s == null ? null : new NSUrl (s);

		public static NSUrl FromFilename (string path) => new NSUrl (path, true);

		bool IsFileUrl { get; }

		/// <summary>The path, unescaped, without a trailing slash.</summary>
		public string Path {
			get {
				string path;
				if (IsFileUrl)
					path = url;
				else if (url.StartsWith ("/", StringComparison.Ordinal))
					path = Uri.UnescapeDataString (url.Split ('?', '#') [0]);
				else if (Uri.TryCreate (url, UriKind.Absolute, out var uri))
					path = Uri.UnescapeDataString (uri.AbsolutePath);
				else
					path = url;
				return path.Length > 1 ? path.TrimEnd ('/') : path;
			}
		}

		public string LastPathComponent => System.IO.Path.GetFileName (Path);

		public bool HasDirectoryPath => url.Split ('?', '#') [0].EndsWith ("/", StringComparison.Ordinal);

		public override string ToString () => url;
	}

	public class NSUrlRequest : NSObject
	{
		public NSUrlRequest (NSUrl url)
		{
			Url = url;
		}

		public NSUrl Url { get; }
	}

	public class NSHttpCookie : NSObject
	{
	}

	/// <summary>The cookie store of the web views, which load nothing: it stays empty.</summary>
	public class NSHttpCookieStorage : NSObject
	{
		public static NSHttpCookieStorage SharedStorage { get; } = new NSHttpCookieStorage ();

		public NSHttpCookie[] CookiesForUrl (NSUrl url) => new NSHttpCookie[0];
	}

	public class NSBundle : NSObject
	{
		public static NSBundle MainBundle { get; } = new NSBundle ();

		NSDictionary info;

		/// <summary>The version keys, taken from the entry assembly (there is no Info.plist here).</summary>
		public NSDictionary InfoDictionary {
			get {
				if (info == null) {
					var version = (Assembly.GetEntryAssembly () ?? typeof (NSBundle).Assembly).GetName ().Version ?? new Version (1, 0, 0, 0);
					info = new NSDictionary ();
					info ["CFBundleShortVersionString"] = new NSString ($"{version.Major}.{version.Minor}.{Math.Max (version.Build, 0)}");
					info ["CFBundleVersion"] = new NSString (Math.Max (version.Revision, 0).ToString ());
				}
				return info;
			}
		}
	}

	public class NSNotification : NSObject
	{
		internal NSNotification (string name, NSObject obj, NSDictionary userInfo)
		{
			Name = name;
			Object = obj;
			UserInfo = userInfo;
		}

		public string Name { get; }
		public NSObject Object { get; }
		public NSDictionary UserInfo { get; }
	}

	public class NSNotificationEventArgs : EventArgs
	{
		internal NSNotificationEventArgs (NSNotification notification)
		{
			Notification = notification;
		}

		public NSNotification Notification { get; }
	}

	/// <summary>Nothing posts a notification on the stand-in: an observer is taken and never called.</summary>
	public class NSNotificationCenter : NSObject
	{
		public static NSNotificationCenter DefaultCenter { get; } = new NSNotificationCenter ();

		public NSObject AddObserver (NSString aName, Action<NSNotification> notify, NSObject fromObject)
		{
			return new NSObject ();
		}

		public NSObject AddObserver (NSString aName, Action<NSNotification> notify)
		{
			return AddObserver (aName, notify, null);
		}

		public void RemoveObserver (NSObject observer)
		{
		}
	}

	/// <summary>Defaults: nothing reads them on the stand-in, and none is kept.</summary>
	public class NSUserDefaults : NSObject
	{
		public static NSUserDefaults StandardUserDefaults { get; } = new NSUserDefaults ();
	}

	public struct NSOperatingSystemVersion
	{
		internal NSOperatingSystemVersion (nint major, nint minor)
		{
			Major = major;
			Minor = minor;
		}

		public nint Major;
		public nint Minor;
	}

	public class NSProcessInfo : NSObject
	{
		public static NSProcessInfo ProcessInfo { get; } = new NSProcessInfo ();

		/// <summary>The process's environment variables.</summary>
		public Dictionary<string, string> Environment {
			get {
				var env = new Dictionary<string, string> ();
				foreach (DictionaryEntry e in System.Environment.GetEnvironmentVariables ())
					env [(string)e.Key] = (string)e.Value;
				if (!env.ContainsKey ("HOME"))
					env ["HOME"] = System.Environment.GetFolderPath (System.Environment.SpecialFolder.UserProfile);
				return env;
			}
		}

		/// <summary>The macOS version when running on macOS; elsewhere the stand-in answers 10.15.0.</summary>
		public NSOperatingSystemVersion OperatingSystemVersion {
			get {
				if (!OperatingSystem.IsMacOS ())
					return new NSOperatingSystemVersion (10, 15);
				var v = System.Environment.OSVersion.Version;
				return new NSOperatingSystemVersion (v.Major, v.Minor);
			}
		}
	}

	public class NSRunLoop : NSObject
	{
		public static NSString NSRunLoopEventTracking { get; } = new NSString ("NSEventTrackingRunLoopMode");
	}

	public class NSFormatter : NSObject
	{
		public NSFormatter ()
		{
		}

		public NSFormatter (IntPtr handle) : base (handle)
		{
		}

		public NSFormatter (NSCoder coder) : base (coder)
		{
		}

		public virtual string StringFor (NSObject value) => value?.ToString ();

		public virtual string EditingStringFor (NSObject value) => StringFor (value);

		public virtual bool IsPartialStringValid (string partialString, out string newString, out NSString error)
		{
			newString = partialString;
			error = null;
			return true;
		}
	}

	public class NSNumberFormatter : NSFormatter
	{
		public NSNumberFormatter ()
		{
		}

		public NSNumberFormatter (IntPtr handle) : base (handle)
		{
		}

		public NSNumberFormatter (NSCoder coder) : base (coder)
		{
		}
	}

	[Flags]
	public enum NSDirectoryEnumerationOptions : ulong
	{
		None = 0,
		SkipsSubdirectoryDescendants = 1,
		SkipsPackageDescendants = 2,
		SkipsHiddenFiles = 4,
	}

	/// <summary>Reads the real file system through System.IO.</summary>
	public class NSFileManager : NSObject
	{
		public static NSFileManager DefaultManager { get; } = new NSFileManager ();

		public NSUrl[] GetDirectoryContent (NSUrl url, NSArray properties, NSDirectoryEnumerationOptions options, out NSError error)
		{
			error = null;
			try {
				var entries = new DirectoryInfo (url.Path).EnumerateFileSystemInfos ();
				if (options.HasFlag (NSDirectoryEnumerationOptions.SkipsHiddenFiles))
					entries = entries.Where (e => !e.Name.StartsWith (".", StringComparison.Ordinal) && !e.Attributes.HasFlag (FileAttributes.Hidden));
				return entries.Select (e => NSUrl.FromFilename (e is DirectoryInfo ? e.FullName + "/" : e.FullName)).ToArray ();
			} catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) {
				error = new NSError (ex.Message);
				return null;
			}
		}
	}

	public class NSAppleEventDescriptor : NSObject
	{
		internal NSAppleEventDescriptor ()
		{
		}

		public bool BooleanValue { get; }
	}

	/// <summary>Scripts run against a system that shows nothing and has no login items: each ends without error and returns an empty (false) result.</summary>
	public class NSAppleScript : NSObject
	{
		public NSAppleScript (string source)
		{
		}

		public NSAppleEventDescriptor ExecuteAndReturnError (out NSDictionary errorInfo)
		{
			errorInfo = null;
			return new NSAppleEventDescriptor ();
		}
	}
}
