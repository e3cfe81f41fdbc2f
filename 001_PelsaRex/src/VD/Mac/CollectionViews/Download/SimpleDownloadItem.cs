using System;
using Foundation;
using AppKit;
using CoreGraphics;
using WebKit;
using VD.Core.Models;
using VD.Core.Common;
using VD.Mac.CollectionViews.Download;
using VD.Mac.CollectionViews.SavePlaylistVideo;
using VD.Mac.TableViews;
using VD.Mac.TableViews.Convert;
using TelmeLin.ViewControllers.Convert;
using TelmeLin.Common;
using VD.Core.Helpers;
using System.Runtime.CompilerServices;

namespace VD.Mac.CollectionViews.Download
{
	#region Simple Download Item

	/// <summary>
	/// Custom view registered under this name so the XIB can instantiate it.
	/// </summary>
	[Register("SimpleDownloadItem")]
	public class SimpleDownloadItem : NSView
    {
        /// <summary>
        /// Turns on layer backing after the view has loaded from the nib.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            // Configure background
            WantsLayer = true;
        }

		#region Constructors
		// Called when created from unmanaged code
		public SimpleDownloadItem(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		// Called when created directly from a XIB file
        [Export("initWithCoder:")]
		public SimpleDownloadItem(NSCoder coder) : base(coder)
		{
			Initialize();
		}
		#endregion

		// Shared initialization code
		void Initialize()
		{
		}
	}
	#endregion
}

namespace VD.Mac.Common
{
	/// <summary>
	/// Number formatter that only allows integer input and shows 0 in place of a null or empty
	/// value.
	/// </summary>
	public class IntegerFormatter : NSNumberFormatter
    {
        /// <summary>
        /// Strings for the specified value.
        /// </summary>
        /// <returns>The for.</returns>
        /// <param name="value">Value.</param>
        public override string StringFor(NSObject value)
        {
            // Null, or a value whose text is empty, is shown as "0" instead of being formatted.
            if (value == null || string.IsNullOrEmpty(value.ToString()))
            {
                return "0";
            }


            return base.StringFor(value);
        }

        /// <summary>
        /// Editings the content for the specified value
        /// </summary>
        /// <returns>The string for.</returns>
        /// <param name="value">Value.</param>
        public override string EditingStringFor(NSObject value)
        {
            if (value == null)
            {
                return "0";
            }

            return base.EditingStringFor(value);
        }


        /// <summary>
        /// Determines wheter a partial string is valid or not
        /// </summary>
        /// <returns><c>true</c>, if partial string valid was ised, <c>false</c> otherwise.</returns>
        /// <param name="partialString">Partial string.</param>
        /// <param name="newString">New string.</param>
        /// <param name="error">Error.</param>
        public override bool IsPartialStringValid(string partialString, out string newString, out NSString error)
        {
            newString = partialString;
            error = null;

            //if input is int, return true else false and set to newstring
            int i = 0;
            // Any text that int.TryParse rejects, including an empty field, a sign alone or a
            // value past int range, is refused here.
            if (!int.TryParse(partialString, out i))
            {
                // Rejecting the edit returns a replacement string for the field to show.
                newString = GetNumbersFromString(partialString);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Takes a string input and tries to extract int value. If it fails, it returns 0
        /// </summary>
        /// <param name="input">Input string</param>
        /// <returns>String containing only integer</returns>
        private string GetNumbersFromString(string input)
        {
            string num = string.Empty;
            // The array holds each character of the input as its own element, so the loop picks
            // digits out one by one.
            string[] str = Array.ConvertAll((input ?? string.Empty).ToCharArray(), c => c.ToString());
            int parsedValue;

            foreach (string s in str)
            {
                if (int.TryParse(s, out parsedValue))
                    num += s;
            }

            if (int.TryParse(num, out parsedValue))
                return num;

            // When the digits make no int (there are none, or they pass int range) the result
            // is "0"; "12a" gives "12" above.
            return "0";
        }
    }
}
