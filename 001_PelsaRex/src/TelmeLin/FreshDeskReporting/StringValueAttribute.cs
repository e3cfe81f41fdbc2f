using System;

namespace TelmeLin.FreshDeskReporting
{
	/// <summary>
	/// The text that an enum value stands for, e.g. the problem type sent with a support ticket.
	/// </summary>
	[AttributeUsage (AttributeTargets.Field)]
	public class StringValueAttribute : Attribute
	{
		public StringValueAttribute (string value)
		{
			Value = value;
		}

		public string Value { get; }

		/// <summary>
		/// The StringValue text of an enum value, or its name when it has none.
		/// </summary>
		public static string Of (Enum value)
		{
			var field = value.GetType ().GetField (value.ToString ());
			var attribute = field == null ? null : (StringValueAttribute)GetCustomAttribute (field, typeof (StringValueAttribute));
			return attribute?.Value ?? value.ToString ();
		}
	}
}
