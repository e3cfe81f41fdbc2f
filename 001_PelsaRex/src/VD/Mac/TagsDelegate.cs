/*
 * Supplies autocomplete entries for a token field from the system tag list. A tag matches when the
 * typed text appears anywhere in its name, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using Foundation;
using VD.Mac.Common;
using TelmeLin.Common;

namespace VD.Mac
{
	public class TagsDelegate : NSTokenFieldDelegate
	{
		public override string[] GetCompletionStrings(NSTokenField tokenField, string substring, nint tokenIndex, nint selectedIndex)
		{
			var systemTags = Helper.GetSystemTags();
			// Empty input offers every tag; typing "Vi" matches both "movie" and "Video".
			var filteredTags = string.IsNullOrEmpty(substring) ?
				systemTags :
				systemTags.Where(t => t.TagName.ToLower().Contains(substring.ToLower()));

			// When the tag list is null and nothing was typed, the base implementation supplies
			// the completions.
			if (filteredTags == null)
			{
				return base.GetCompletionStrings(tokenField, substring, tokenIndex, selectedIndex);
			}

			var completions = new List<string>();
			foreach (var tag in filteredTags)
			{
				completions.Add(tag.TagName);
			}

			return completions.ToArray();
		}
	}
}
