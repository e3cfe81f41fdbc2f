/*
 * Key-value observable model for one search result, bound to tile and table item views. Setters
 * announce their own key and every derived key they feed, such as DurationFormatted and
 * ShowDuration from Duration, or IsGroup and TypeTitle from IsPlaylist and IsChannel, so bound
 * labels refresh together. Thumbnail, site icon and blurred thumbnail are loaded lazily on first
 * read and cached. The model also keeps back-references to its tile and table items and an indexed
 * results array for nested results.
 */
using System;
using AppKit;
using Foundation;
using VD.Core.TalviNia;
using TelmeLin.Common;
using VD.Core.Common;
using VD.Core.Models;
using VD.Core.Localization;
using System.Linq;

namespace TelmeLin.ViewControllers.Search
{
	[Register ("SearchResultModel")]
	public class SearchResultModel : NSObject
	{
		private string title;
		private string thumbnailUrl;
		private Int32 duration;
		private string durationFormatted;
		private string siteIconUrl;
		private string dateAdded;
		/// <summary>
		/// Starts empty, so Age reads blank until Published is set to a year after 2000.
		/// </summary>
		private string age = "";
		/// <summary>
		/// The default lies on the 2000 cutoff used by Published, so an unset date yields no age
		/// text.
		/// </summary>
		private DateTime published = new DateTime(2000, 1, 1);

		private bool isHD;
		private bool isPlaylist;
		private bool isChannel;

		private uint groupSize;
		private string id;
		private NSMutableArray results = new NSMutableArray ();

		private bool isFromClipboard;

		NSImage thumbnailImage;
		NSImage siteIcon;
		NSImage blurredThumbnail;

		/// <summary>
		/// When present, its IsLive flag overrides the duration display with a LIVE label.
		/// </summary>
		public MovieInfo OriginalMovieInfo { get; set; }

		public APISite Site { get; set; }

		public string PageUrl 
		{ 
			get;
			set;
		}

		public SearchItemController ParentTilesController 
		{ 
			get;
			set;
		}

		public VD.Mac.TableViews.Search.SearchItemTableController ParentTableController 
		{
			get;
			set;
		}

		public int DefaultSortOrder 
		{ 
			get;
			set;
		}

		[Export("GroupId")]
		public string GroupId 
		{
			get { return id; }
			set
			{
				WillChangeValue ("GroupId");
				id = value;
				DidChangeValue ("GroupId");
			}
		}

		[Export("Source")]
		public string Source 
		{ 
			get 
			{
				// Example: a site title of News with IsPlaylist set reads News playlist, while a
				// title already containing the lowercase word playlist gets no suffix, since
				// Contains is case-sensitive. Playlist wins when both flags are set, and Site must
				// be set before this is read.
				var source = Site.title;
				if (IsPlaylist && !source.Contains ("playlist")) 
					source += " playlist";
				else if (IsChannel && !source.Contains ("channel")) 
					source += " channel";

				return source;
			}
		}

		[Export("Icon")]
		public NSImage Icon
		{
			get { 
				// The first non-null image is cached; a null load is retried on the next read.
				if(siteIcon != null)
					return siteIcon;

				siteIcon = Helper.GetImageFromUrl (siteIconUrl); 
				return siteIcon;
			}
			set{ 
				WillChangeValue ("Icon");
				siteIcon = value; 
				DidChangeValue ("Icon");
			}
		}

		[Export("SiteIconUrl")]
		public string SiteIconUrl
		{
			get { return siteIconUrl; }
			set
			{
				WillChangeValue ("SiteIconUrl");
				// Icon is announced alongside so that views bound to it re-read it.
				WillChangeValue("Icon");
				siteIconUrl = value;
				DidChangeValue ("SiteIconUrl");
				DidChangeValue("Icon");
			}
		}

		[Export("Duration")]
		public int Duration
		{
			get { return duration; }
			set
			{ 
				WillChangeValue ("Duration");
				// Changing the raw duration also changes the two derived keys, so all three are
				// announced.
				WillChangeValue ("DurationFormatted");
				WillChangeValue ("ShowDuration");
				duration = value;
				DidChangeValue ("Duration");
				DidChangeValue ("DurationFormatted");
				DidChangeValue ("ShowDuration");
			}
		}

		[Export("ShowDuration")]
		public bool ShowDuration
		{
			get 
			{
				// Live items always show their duration label; otherwise it is hidden for a zero
				// or negative duration or a formatted value of 00:00, so Duration 0 gives false.
				if (OriginalMovieInfo != null && OriginalMovieInfo.IsLive)
					return true;

				return Duration > 0 && DurationFormatted != "00:00";
			}
		}

		[Export("DurationFormatted")]
		public string DurationFormatted
		{
			get 
			{ 
				if (OriginalMovieInfo != null && OriginalMovieInfo.IsLive)
					return " LIVE ";

				// An explicitly set text takes precedence over converting the numeric duration;
				// setting it to null or empty returns to the converted value.
				if (!string.IsNullOrEmpty (durationFormatted))
					return durationFormatted;

				return Converters.ConvertDuration (duration); 
			}
			set
			{ 
				WillChangeValue ("DurationFormatted");
				WillChangeValue ("ShowDuration");
				durationFormatted = value;
				DidChangeValue ("DurationFormatted");
				DidChangeValue ("ShowDuration");
			}
		}

		[Export("Title")]
		public string Title
		{
			get { return title; }
			set
			{
				WillChangeValue ("Title");
				title = value;
				DidChangeValue ("Title");
			}
		}

		[Export("ThumbnailUrl")]
		public string ThumbnailUrl
		{
			get { return thumbnailUrl; }
			set
			{
				WillChangeValue ("ThumbnailUrl");
				WillChangeValue ("Thumbnail");
				thumbnailUrl = value;

				DidChangeValue ("ThumbnailUrl");
				DidChangeValue ("Thumbnail");
			}
		}

		public NSImage BlurredThumbnail
		{
			get 
			{
				if (blurredThumbnail != null)
					return blurredThumbnail;

				// Reading Thumbnail here may trigger the lazy load; without a thumbnail no blurred
				// copy is cached, so a later read tries again.
				if (Thumbnail == null)
					return null;

				blurredThumbnail = Helper.GetImageBlurred (Thumbnail);
				return blurredThumbnail;
			}
		}

		[Export("Thumbnail")]
		public NSImage Thumbnail 
		{ 
			get 
			{ 
				if(thumbnailImage != null)
					return thumbnailImage;

				// Without a URL nothing is fetched and nothing is cached.
				if (string.IsNullOrEmpty (thumbnailUrl))
					return null;

				thumbnailImage = Helper.GetImageFromUrl (thumbnailUrl); 

				return thumbnailImage;
			}
			set 
			{ 
				WillChangeValue ("Thumbnail");
				thumbnailImage = value; 
				DidChangeValue ("Thumbnail");
			}
		}

		[Export("GroupSize")]
		public uint GroupSize
		{
			get { return groupSize; }
			set
			{
				WillChangeValue ("GroupSize");
				// GroupSizeTitle is built from GroupSize, so it is announced with it.
				WillChangeValue ("GroupSizeTitle");
				groupSize = value;
				DidChangeValue ("GroupSize");
				DidChangeValue ("GroupSizeTitle");
			}
		}

		[Export("IsFromClipboard")]
		public bool IsFromClipboard
		{
			get { return isFromClipboard; }
			set
			{
				WillChangeValue ("IsFromClipboard");
				WillChangeValue ("NotIsFromClipboard");
				isFromClipboard = value;
				DidChangeValue ("IsFromClipboard");
				DidChangeValue ("NotIsFromClipboard");
			}
		}

		[Export("NotIsFromClipboard")]
		public bool NotIsFromClipboard
		{
			get { return !isFromClipboard; }
		}

		[Export("DateAdded")]
		public string DateAdded
		{
			get { return dateAdded; }
			set
			{
				WillChangeValue ("DateAdded");
				dateAdded = value;
				DidChangeValue ("DateAdded");
			}
		}

		public DateTime Published 
		{
			get
			{
				return published;
			}

			set
			{
				WillChangeValue ("Age");
				published = value;
				// Years up to and including 2000 count as no date: 2000 and earlier give an empty
				// Age, while 2015 gives the text from DateToStringAge.
				if (published.Year <= 2000) 
					age = string.Empty;
				else 
				{
					age = Converters.DateToStringAge (published);
				}
				DidChangeValue ("Age");
			}
		}

		[Export("Age")] 
		public string Age
		{
			get
			{
				return age;
			}
			set
			{
				WillChangeValue("Age");
				age = value;
				DidChangeValue("Age");
			}
		}

		[Export("IsPlaylist")]
		public bool IsPlaylist
		{
			get { return isPlaylist; }
			set
			{
				WillChangeValue ("IsPlaylist");
				// Each derived key read from isPlaylist is announced so that bound type labels and
				// group visibility update.
				WillChangeValue ("TypeTitle");
				WillChangeValue ("IsGroup");
				WillChangeValue ("NotIsGroup");
				WillChangeValue ("NotIsPlaylist");
				isPlaylist = value;
				DidChangeValue ("IsPlaylist");
				DidChangeValue ("TypeTitle");
				DidChangeValue ("IsGroup");
				DidChangeValue ("NotIsGroup");
				DidChangeValue ("NotIsPlaylist");
			}
		}

		[Export("NotIsPlaylist")]
		public bool NotIsPlaylist
		{
			get { return !IsPlaylist; }
		}

		[Export("NotIsChannel")]
		public bool NotIsChannel
		{
			get { return !IsChannel; }
		}

		[Export("IsChannel")]
		public bool IsChannel
		{
			get { return isChannel; }
			set
			{
				WillChangeValue ("IsChannel");
				WillChangeValue ("TypeTitle");
				WillChangeValue ("IsGroup");
				WillChangeValue ("NotIsGroup");
				WillChangeValue ("NotIsChannel");
				isChannel = value;
				DidChangeValue ("IsChannel");
				DidChangeValue ("TypeTitle");
				DidChangeValue ("IsGroup");
				DidChangeValue ("NotIsGroup");
				DidChangeValue ("NotIsChannel");
			}
		}

		[Export("IsGroup")]
		public bool IsGroup
		{
			// A result is a group when it is a playlist, a channel or both.
			get { return this.IsPlaylist || this.IsChannel; }
		}

		[Export("NotIsGroup")]
		public bool NotIsGroup
		{
			get { return !this.IsPlaylist && !this.IsChannel; }
		}

		[Export("HDImage")]
		public NSImage HDImage
		{
			get 
			{ 
				if(!isHD)
					return null;

				return NSImage.ImageNamed ("hd.png"); 
			}
		}

		[Export("IsHD")]
		public bool IsHD
		{
			get { return isHD; }
			set
			{
				WillChangeValue ("IsHD");
				WillChangeValue ("HDImage");
				isHD = value;

				DidChangeValue ("IsHD");
				DidChangeValue ("HDImage");
			}
		}

		[Export("TypeTitle")]
		public string TypeTitle
		{
			get 
			{
				if (isPlaylist)
					return "PLAYLIST";

				// The playlist flag is checked first, so an item flagged as both reads PLAYLIST.
				if (isChannel)
					return "CHANNEL";

				return string.Empty;
			}
		}

		[Export("GroupSizeTitle")]
		public string GroupSizeTitle
		{
			get { return  LocExtension.GetString("GroupVideos") + " " + this.GroupSize.ToString(); }
		}

		[Export("GroupSizeFormatted")]
		public string GroupSizeFormatted
		{
			get 
			{ 
				// Clipboard items show their age in this slot instead of a video count.
				if (IsFromClipboard) 
					return Age;

				return this.GroupSize.ToString () + " " + LocExtension.GetString ("VideosNumber"); 
			}
		}

		public SearchResultModel ()
		{
			
		}

		[Export("searchResultModelArray")]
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
		public void AddSearchResult (SearchResultModel result)
		{
			WillChangeValue ("searchResultModelArray");
			// Each mutation announces searchResultModelArray, the key the getter is exported
			// under, so bound controllers reload.
			this.results.Add (result);
			DidChangeValue ("searchResultModelArray");
		}

		[Export ("insertObject:inSearchResultdModelArrayAtIndex:")]
		public void InsertDownload (SearchResultModel result,nint index)
		{
			WillChangeValue ("searchResultModelArray");
			this.results.Insert (result, index);
			DidChangeValue ("searchResultModelArray");
		}

		[Export("removeObjectFromSearchResultModelArrayAtIndex:")]
		public void RemoveDownload (nint index)
		{
			WillChangeValue ("searchResultModelArray");
			this.results.RemoveObject (index);
			DidChangeValue ("searchResultModelArray");
		}

		[Export("setSearchResultModelArray:")]
		public void SetSearchResults (NSMutableArray array)
		{
			WillChangeValue ("searchResultModelArray");
			this.results = array;
			DidChangeValue ("searchResultModelArray");
		}
	}
}
