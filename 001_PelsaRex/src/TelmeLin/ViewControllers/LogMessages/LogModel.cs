/*
 * Key-value observable model for one log entry, used through Cocoa bindings. Each exported setter
 * wraps its change in WillChangeValue and DidChangeValue so that bound views refresh. The results
 * array exposes the indexed accessor names that bindings use to add, insert, remove or replace
 * nested LogModel entries. AlternatingBackground and AlertStyle are plain properties with no
 * change notification.
 */
using System;
using AppKit;
using Foundation;
using VD.Core.TalviNia;
using TelmeLin.Common;
using VD.Core.Common;
using VD.Core.Models;
using VD.Core.Localization;

namespace TelmeLin.ViewControllers.LogMessages
{
	[Register ("LogModel")]
	public class LogModel : NSObject
	{
		private string message;
		private NSImage icon;
		private string logDate;
		private NSMutableArray results = new NSMutableArray ();
		private NSAlertStyle alertStyle = NSAlertStyle.Informational;

		public bool AlternatingBackground
		{
			get;
			set;
		}

		[Export("Message")]
		public string Message
		{
			get { return message; }
			set
			{
				WillChangeValue ("Message");
				message = value;
				DidChangeValue ("Message");
			}
		}

		[Export("Icon")]
		public NSImage Icon
		{
			get { return icon; }
			set
			{
				WillChangeValue ("Icon");
				icon = value;
				DidChangeValue ("Icon");
			}
		}

		[Export("LogDate")]
		public string LogDate
		{
			get { return logDate; }
			set
			{
				WillChangeValue ("LogDate");
				logDate = value;
				DidChangeValue ("LogDate");
			}
		}

		public NSAlertStyle AlertStyle 
		{
			get
			{
				return alertStyle;
			}
			set
			{
				alertStyle = value;
			}
		}

		/// <summary>
		/// Every mutator below announces logModelArray, the key this getter is exported under, so
		/// observers of this key see each change.
		/// </summary>
		[Export("logModelArray")]
		public NSArray SearchResults
		{
			get { return this.results; }
		}

		[Export("NumberOfResults")]
		public nint NumberOfResults
		{
			get { return (nint)this.results.Count; }
		}

		[Export("addObject:")]
		public void AddSearchResult (LogModel result)
		{
			WillChangeValue ("logModelArray");
			this.results.Add (result);
			DidChangeValue ("logModelArray");
		}

		[Export ("insertObject:inLogModelArrayAtIndex:")]
		public void InsertDownload (LogModel result,nint index)
		{
			WillChangeValue ("logModelArray");
			this.results.Insert (result, index);
			DidChangeValue ("logModelArray");
		}

		[Export("removeObjectFromLogModelArrayAtIndex:")]
		public void RemoveDownload (nint index)
		{
			WillChangeValue ("logModelArray");
			// With an nint argument this removes the element at that index, not a matching object.
			this.results.RemoveObject (index);
			DidChangeValue ("logModelArray");
		}

		[Export("setLogModelArray:")]
		public void SetSearchResults (NSMutableArray array)
		{
			WillChangeValue ("logModelArray");
			// The passed array reference replaces the stored one, so later changes made directly
			// to it bypass these notifications.
			this.results = array;
			DidChangeValue ("logModelArray");
		}
	}
}
