using System;
using AppKit;

namespace VD.Mac.Common
{
	/// <summary>
	/// Encapsulates a system tag
	/// </summary>
	public class SystemTag
	{
		/// <summary>
		/// Gets the name of the tag
		/// </summary>
		/// <value>The name of the tag.</value>
		public string TagName {get; private set;}

		/// <summary>
		/// Gets the color of the tag
		/// </summary>
		/// <value>The color of the tag.</value>
		public NSColor TagColor{get; private set;}

		/// <summary>
		/// Stores a tag name with its display color.
		/// </summary>
		public SystemTag(string name, NSColor color)
		{
			TagName = name;
			TagColor = color;
		}
	}

    /// <summary>
    /// Event arguments for a search box click, telling whether the clear button was the one
    /// clicked.
    /// </summary>
    public class SearchBoxClickedEventArgs : EventArgs
    {
        public bool ClearButtonClicked { get; set; }

        public SearchBoxClickedEventArgs()
        {
        }
    }
}
