/*
 * Holds the data for one feed entry, which can be a single video, a playlist, a channel or a
 * search group. It is exposed to Cocoa bindings through exported key-value properties. Each setter
 * wraps the assignment in WillChangeValue and DidChangeValue, both for its own key and for every
 * computed key that reads it, so that bound views refresh the derived text too. Site icon,
 * thumbnail and blurred thumbnail are loaded lazily through Helper and kept after the first load.
 * When OriginalFeed is set, it supplies NewItems, IsItemNew and PublishedFormatted. A feed can
 * also hold child FeedModel objects in an observable array under the key feedModelArray.
 */
using Foundation;
using AppKit;
using System;
namespace TelmeLin.ViewControllers.Feeds
{
	[Register("FeedModel")]
	public class FeedModel : NSObject
	{
        /// <summary>
        /// Child feeds shown under this one. SetFeeds replaces the reference with the caller's
        /// array, and every mutation sends change notifications for feedModelArray.
        /// </summary>
        private NSMutableArray results = new NSMutableArray();
		private string title;
		private string thumbnailUrl;
		private int duration;
		private string durationFormatted;
		private string siteIconUrl;
		private string dateAdded;
		private string dateUpdated;
		private bool isHD;
		private bool isPlaylist;
		private bool isChannel;
		private uint groupSize;

		private string id;
		private int newItems;
		private string feedType;
		private NSImage thumbnailImage;
		private string conversionProfileId;
		private bool isDisabled;

		private bool feedLoaded;
		private NSImage blurredThumbnail;
		private NSImage siteIcon;
		private string source;

		public VD.Core.Models.FeedItemInfo OriginalFeed { get; set; }
		public string FeedDescriptionId { get; set; }
		public bool Loading {get;set;}

		public FeedModel()
		{
		}


		[Export("Loaded")]
		public bool Loaded
		{
			get { return this.feedLoaded; }
			set
			{
				// HideTitle is computed from Loaded, so its key is notified together with Loaded.
				WillChangeValue("Loaded");
				WillChangeValue("HideTitle");
				feedLoaded = value;
				DidChangeValue("Loaded");
				DidChangeValue("HideTitle");
			}
		}

		[Export("HideTitle")]
		public bool HideTitle
		{
			get { return !Loaded; }
		}

		public bool Disabled { get; set; }
		public bool AutoDownload { get; set; }
		public string SaveLocation { get; set; }

		[Export("IsDisabled")]
		public bool IsDisabled
		{
			get { return this.isDisabled; }
			set
			{
				WillChangeValue("IsDisabled");
				this.isDisabled = value;
				DidChangeValue("IsDisabled");
			}
		}

		[Export("ConversionProfileId")]
		public string ConversionProfileId
		{
			get { return this.conversionProfileId; }
			set
			{
				WillChangeValue("ConversionProfileId");
				this.conversionProfileId = value;
				DidChangeValue("ConversionProfileId");
			}
		}

		[Export("NewItems")]
		public int NewItems {
			// The getter prefers OriginalFeed.NewItemsNumber. NoNewItems, HasNewItems and both
			// formatted strings read the local newItems field that this setter stores.
			get { return OriginalFeed != null ? OriginalFeed.NewItemsNumber : this.newItems; }
			set {
				WillChangeValue("NewItems");
				WillChangeValue("NewItemsFormatted");
				WillChangeValue("NewItemsFormattedShort");
				WillChangeValue("NoNewItems");
				WillChangeValue("HasNewItems");
				this.newItems = value;
				DidChangeValue("NewItems");
				DidChangeValue("NewItemsFormatted");
				DidChangeValue("NewItemsFormattedShort");
				DidChangeValue("NoNewItems");
				DidChangeValue("HasNewItems");
			}
		}

		[Export("IsItemNew")]
		public bool IsItemNew
		{
			get { return OriginalFeed != null && OriginalFeed.IsItemNew; }
			// The value is discarded, and only change notifications are sent, so that bindings
			// read OriginalFeed.IsItemNew again.
			set {
				WillChangeValue("IsItemNew");
				DidChangeValue("IsItemNew");
			}
		}

		[Export("PublishedFormatted")]
		public string PublishedFormatted
		{
			get
			{
				if (OriginalFeed == null)
					return String.Empty;
				
				// A Published value equal to default(DateTime) is treated as unknown and gives an
				// empty string.
				if (!OriginalFeed.Published.Equals(default(DateTime)))
					return VD.Core.Common.Converters.DateToStringAge(OriginalFeed.Published);

				return string.Empty;
			}
		}

		[Export("NoNewItems")]
		public bool NoNewItems{
			get { return newItems < 1; }
		}

		[Export("HasNewItems")]
		public bool HasNewItems{
			get { return newItems > 0;}
		}

		[Export("NewItemsFormatted")]
		public string NewItemsFormatted {
			get {
				// For example, 42 gives "42 new videos", 999 gives "999 new videos", and 1500
				// gives "999+ new videos".
				if (this.newItems <= 999)
					return this.newItems.ToString() + " new videos";
				else
					return "999+ new videos";
			}
		}

		[Export("NewItemsFormattedShort")]
		public string NewItemsFormattedShort {
			get {
				if (this.newItems <= 999)
					return this.newItems.ToString();
				else
					return "999+";
			}
		}

		[Export("FeedType")]
		public string FeedType {
			get { return feedType; }
			set  {
				WillChangeValue("FeedType");
				this.feedType = value;
				DidChangeValue("FeedType");
			}
		}

		[Export("GroupId")]
		public string GroupId {
			get {return this.id;}
			set
			{
				WillChangeValue("GroupId");
				this.id = value;
				DidChangeValue("GroupId");
			}
		}

		[Export("Icon")]
		public NSImage Icon {
			get { 
				// After the first successful load, the cached image is returned on every later
				// read. A null or empty SiteIconUrl gives null and caches nothing.
				if (this.siteIcon != null)
					return this.siteIcon;
				if (String.IsNullOrEmpty(siteIconUrl))
					return null;
				this.siteIcon = TelmeLin.Common.Helper.GetImageFromUrl(this.siteIconUrl);
				return this.siteIcon;
			}
		}

		[Export("SiteIconUrl")]
		public string SiteIconUrl {
			get {return this.siteIconUrl;}
			set  {
				WillChangeValue("SiteIconUrl");
				WillChangeValue("Icon");
				this.siteIconUrl = value;
				this.DidChangeValue("SiteIconUrl");
				DidChangeValue("Icon");
			}
		}

		[Export("Duration")]
		public int Duration {
			get {return this.duration;}
			set {
				WillChangeValue("Duration");
				WillChangeValue("DurationFormatted");
				this.duration = value;
				DidChangeValue("Duration");
				DidChangeValue("DurationFormatted");
			}
		}

		[Export("DurationFormatted")]
		public string DurationFormatted {
			get {
				// An explicitly set string wins. Otherwise the text is worked out from the integer
				// duration on each read.
				if (!string.IsNullOrEmpty(this.durationFormatted))
					return this.durationFormatted;
				else
					return VD.Core.Common.Converters.ConvertDuration(this.duration);
			}
			set  {
				WillChangeValue("DurationFormatted");
				this.durationFormatted = value;
				DidChangeValue("DurationFormatted");
			}
		}

		[Export("Title")]
		public string Title {
			get {return this.title;}
			set  {
				this.WillChangeValue("Title");
				this.title = value;
				this.DidChangeValue("Title");
			}
		}
		[Export("Source")]
		public string Source {
			get {return this.source;}
			set  {
				this.WillChangeValue("Source");
				this.source = value;
				this.DidChangeValue("Source");
			}
		}

		[Export("ThumbnailUrl")]
		public string ThumbnailUrl
		{
			get { return this.thumbnailUrl;}
			set
			{
				WillChangeValue("ThumbnailUrl");
				WillChangeValue("Thumbnail");
				this.thumbnailUrl = value;
				DidChangeValue("ThumbnailUrl");
				DidChangeValue("Thumbnail");
			}
		}

		public NSImage BlurredThumbnail
		{
			get { 
				// Reading Thumbnail here may start the thumbnail load. The blurred copy is made
				// once and then cached.
				if (this.Thumbnail == null)
					return null;
				if (this.blurredThumbnail != null)
					return this.blurredThumbnail;
				
				blurredThumbnail = TelmeLin.Common.Helper.GetImageBlurred(this.Thumbnail); 
				return blurredThumbnail;
			}
		}

		[Export("Thumbnail")]
		public NSImage Thumbnail {
			get {
		
				// Order of lookup: the cached image, then a bundled service logo for search
				// groups, then a load from thumbnailUrl. Only the URL load is cached.
				if (this.thumbnailImage != null)
					return this.thumbnailImage;
				
				// For a search group, the service logo is picked by a substring of
				// OriginalFeed.LinkUrl. If no substring matches, the code falls through to the URL
				// load.
				if (this.IsGroup && FeedType.ToLower() == "search" && OriginalFeed != null)
				{
					if (OriginalFeed.LinkUrl.Contains("googleapis.com"))
						return NSImage.ImageNamed("youtube-color.png");
					if (OriginalFeed.LinkUrl.Contains("dailymotion.com"))
						return NSImage.ImageNamed("dailymotion-color.png");
					if (OriginalFeed.LinkUrl.Contains("vimeo.com"))
						return NSImage.ImageNamed("vimeo-color.png");
					if (OriginalFeed.LinkUrl.Contains("soundcloud.com"))
						return NSImage.ImageNamed("soundcloud-color.png");
				}

				// thumbnailImage is known to be null at this point, so an empty URL gives null.
				if (String.IsNullOrEmpty(this.thumbnailUrl))
					return this.thumbnailImage;

				this.thumbnailImage = TelmeLin.Common.Helper.GetImageFromUrl(this.thumbnailUrl);
				return this.thumbnailImage;
			}
			set
			{
				WillChangeValue("Thumbnail");
				this.thumbnailImage = value;
				DidChangeValue("Thumbnail");
			}
		}

		[Export("GroupSize")]
		public uint GroupSize
		{
			get { return this.groupSize; }
			set {
				WillChangeValue("GroupSize");
				WillChangeValue("GroupSizeTitle");
				this.groupSize = value;
				DidChangeValue("GroupSize");
				DidChangeValue("GroupSizeTitle");
			}
		}

		[Export("DateAdded")]
		public string DateAdded
		{
			get { return this.dateAdded; }
			set {
				WillChangeValue("DateAdded");
				WillChangeValue("PublishedFormatted");
				this.dateAdded = value;
				DidChangeValue("DateAdded");
				DidChangeValue("PublishedFormatted");
			}
		}

		[Export("DateUpdated")]
		public string DateUpdated
		{
			get { return dateUpdated; }
			set {
				WillChangeValue("DateUpdated");
				this.dateUpdated = value;
				DidChangeValue("DateUpdated");
			}
		}

		[Export("IsPlaylist")]
		public bool IsPlaylist
		{
			get { return isPlaylist; }
			set {
				// IsGroup, NotIsGroup, NotIsPlaylist and TypeTitle all depend on this flag, so
				// each of them is notified as well. IsChannel does the same for its own keys.
				WillChangeValue("IsPlaylist");
				WillChangeValue("TypeTitle");
				WillChangeValue("IsGroup");
				WillChangeValue("NotIsGroup");
				WillChangeValue("NotIsPlaylist");
				this.isPlaylist = value;
				DidChangeValue("IsPlaylist");
				DidChangeValue("TypeTitle");
				DidChangeValue("IsGroup");
				DidChangeValue("NotIsGroup");
				DidChangeValue("NotIsPlaylist");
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
			get { return isChannel;}
			set 
			{
				WillChangeValue("IsChannel");
				WillChangeValue("TypeTitle");
				WillChangeValue("IsGroup");
				WillChangeValue("NotIsGroup");
				WillChangeValue("NotIsChannel");
				this.isChannel = value;
				DidChangeValue("IsChannel");
				DidChangeValue("TypeTitle");
				DidChangeValue("IsGroup");
				DidChangeValue("NotIsGroup");
				DidChangeValue("NotIsChannel");
			}
		}

		[Export("IsGroup")]
		public bool IsGroup
		{
			get { return IsPlaylist || IsChannel; }
		}
		[Export("NotIsGroup")]
		public bool NotIsGroup
		{
			get { return !IsGroup; }
		}

		[Export("HDImage")]
		public NSImage HDImage
		{
			get
			{
				if (!isHD)
					return null;
				else
					return NSImage.ImageNamed("hd.png");
			}
		}

		[Export("IsHD")]
		public bool IsHD
		{
			get { return isHD; }
			set {
				WillChangeValue("IsHD");
				WillChangeValue("HDImage");
				this.isHD = value;
				DidChangeValue("IsHD");
				DidChangeValue("HDImage");
			}
		}
		
		[Export("TypeTitle")]
		public string TypeTitle
		{
			get
			{
				// If both flags are set, playlist wins and the result is "PLAYLIST".
				if (isPlaylist)
					return "PLAYLIST";
				else if (isChannel)
					return "CHANNEL";
				else
					return String.Empty;
			}
		}

		[Export("GroupSizeTitle")]
		public string GroupSizeTitle
		{
			// For example, a GroupSize of 12 gives "12 videos".
			get{return this.GroupSize.ToString() + " videos";}
		}

		[Export("feedModelArray")]
		public NSArray Feeds {
			get {return results;}
		}
		[Export("NumberOfResults")]
		public nint NumberOfResults
		{
			get {return (nint)((NSArray)this.results).Count;}
		}

		/// <summary>
		/// The exported selectors let a bound array controller add, insert, remove or replace
		/// children through KVC. Each one sends change notifications for feedModelArray around the
		/// mutation.
		/// </summary>
		[Export("addObject:")]
		public void AddFeed (FeedModel result)
		{
			WillChangeValue ("feedModelArray");
			this.results.Add (result);
			DidChangeValue ("feedModelArray");
		}
		
		[Export("insertObject:inFeeddModelArrayAtIndex:")]
		public void InsertFeed (FeedModel result, nint index)
		{
			WillChangeValue ("feedModelArray");
			this.results.Insert(result, index);
			DidChangeValue ("feedModelArray");
		}

		[Export("removeObjectFromFeedModelArrayAtIndex:")]
		public void RemoveFeed (nint index)
		{
			WillChangeValue ("feedModelArray");
			this.results.RemoveObject (index);
			DidChangeValue ("feedModelArray");
		}
		
		[Export("setFeedModelArray:")]
		public void SetFeeds(NSMutableArray array)
		{
			WillChangeValue ("feedModelArray");
			this.results = array;
			DidChangeValue ("feedModelArray");
		}
	}
}
