using System;
using Foundation;

namespace TelmeLin.Common
{
	/// <summary>
	/// Formatter of the tweet text field: it refuses an edit that makes the message longer than a
	/// tweet (140 characters) and shows the length of each accepted one in the post window's counter.
	/// </summary>
	public class TwitterMessageFormatter : NSFormatter
	{
		public const int MaxLength = 140;

		readonly TwitterPostController controller;

		public TwitterMessageFormatter (TwitterPostController controller)
		{
			this.controller = controller;
		}

		public override string StringFor (NSObject value)
		{
			return value?.ToString () ?? string.Empty;
		}

		public override bool IsPartialStringValid (string partialString, out string newString, out NSString error)
		{
			newString = null;
			error = null;
			int length = partialString?.Length ?? 0;
			if (length > MaxLength) {
				error = new NSString ("A tweet has at most " + MaxLength + " characters.");
				return false;
			}
			controller.SetCounter (length);
			return true;
		}
	}
}
