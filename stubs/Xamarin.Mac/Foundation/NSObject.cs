// Stand-in for Xamarin.Mac (Foundation): the base object, its attributes and main-thread helpers.
// Plain .NET objects: there is no Objective-C runtime; key-value coding keeps what is put in it.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Foundation
{
	[AttributeUsage (AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Struct)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute ()
		{
		}

		public RegisterAttribute (string name)
		{
			Name = name;
		}

		public string Name { get; set; }
	}

	[AttributeUsage (AttributeTargets.Property)]
	public sealed class OutletAttribute : Attribute
	{
		public OutletAttribute ()
		{
		}

		public OutletAttribute (string name)
		{
			Name = name;
		}

		public string Name { get; set; }
	}

	[AttributeUsage (AttributeTargets.Method)]
	public sealed class ActionAttribute : Attribute
	{
		public ActionAttribute ()
		{
		}

		public ActionAttribute (string selector)
		{
			Selector = selector;
		}

		public string Selector { get; set; }
	}

	public enum ArgumentSemantic
	{
		None = -1,
		Assign = 0,
		Copy = 1,
		Retain = 2,
		Weak = 3,
		Strong = Retain,
		UnsafeUnretained = Assign,
	}

	[AttributeUsage (AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property)]
	public class ExportAttribute : Attribute
	{
		public ExportAttribute ()
		{
		}

		public ExportAttribute (string selector)
		{
			Selector = selector;
		}

		public ExportAttribute (string selector, ArgumentSemantic semantic)
		{
			Selector = selector;
			ArgumentSemantic = semantic;
		}

		public string Selector { get; set; }
		public ArgumentSemantic ArgumentSemantic { get; set; }
	}

	[AttributeUsage (AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue)]
	public sealed class NullAllowedAttribute : Attribute
	{
	}

	public sealed class NSObjectFlag
	{
		public static readonly NSObjectFlag Empty = null;

		NSObjectFlag ()
		{
		}
	}

	public class NSObject : IDisposable
	{
		static long lastHandle;

		public NSObject ()
		{
			Handle = (IntPtr)Interlocked.Increment (ref lastHandle);
		}

		public NSObject (IntPtr handle)
		{
			Handle = handle == IntPtr.Zero ? (IntPtr)Interlocked.Increment (ref lastHandle) : handle;
		}

		protected NSObject (NSObjectFlag x) : this ()
		{
		}

		public NSObject (NSCoder coder) : this ()
		{
		}

		public IntPtr Handle { get; private set; }

		public virtual string Description => ToString ();

		public virtual void AwakeFromNib ()
		{
		}

		/// <summary>Runs the action at once on the calling thread: there is no separate main thread here.</summary>
		public void InvokeOnMainThread (Action action)
		{
			action ();
		}

		/// <summary>
		/// Held while the app handles a user's action, as the main thread would be busy with it: what is queued
		/// for the main thread runs after that.
		/// </summary>
		internal static readonly object MainThread = new object ();

		/// <summary>Queues the action on a thread-pool thread and returns at once; it runs once no user's action is being handled.</summary>
		public void BeginInvokeOnMainThread (Action action)
		{
			ThreadPool.QueueUserWorkItem (_ => {
				lock (MainThread)
					action ();
			});
		}

		public virtual void WillChangeValue (string forKey)
		{
		}

		public virtual void DidChangeValue (string forKey)
		{
		}

		public virtual void SetValueForKey (NSObject value, NSString key)
		{
		}

		public void Dispose ()
		{
			Dispose (true);
			GC.SuppressFinalize (this);
		}

		protected virtual void Dispose (bool disposing)
		{
		}
	}

	public class NSCoder : NSObject
	{
	}
}
