// Stand-in for Xamarin.Mac (ObjCRuntime): class and selector names as plain values; there is no Objective-C runtime.
using System;

namespace ObjCRuntime
{
	public class Class
	{
		public Class (string name)
		{
			Name = name;
		}

		public string Name { get; }

		public static bool ThrowOnInitFailure { get; set; } = true;

		public override string ToString () => Name;
	}

	public class Selector
	{
		public Selector (string name)
		{
			Name = name;
		}

		public string Name { get; }

		public override string ToString () => Name;
	}
}
