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
	}
}
