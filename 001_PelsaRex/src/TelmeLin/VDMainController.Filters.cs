/*
 * Wires and styles the filter controls of the main view controller's search, history, downloads,
 * feeds and clipboard tabs. Each filter handler marks one filter of its group as selected through
 * ToggleFilterForced, then asks that tab's logic object (logicSearch, logicHistory, logicDownload,
 * logicFeeds or logicClipboard) to refilter or rerun its query. Handlers hop to a pool thread with
 * Task.Run and straight back with InvokeOnMainThread, so the UI changes run on the main thread
 * after the click handler has returned. The Set...Actions methods attach handlers with +=, so
 * calling one twice adds every handler twice. Other helpers restyle popup menu items, fill the
 * feed follow-options menu, round group images and sync the log toggle states.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Foundation;
using VD.Core.Common;
using VD.Core.Enums;
using AppKit;
using System.Drawing;
using VD.Core.Feeds;
using VD.Core.Video;
using VD.Core.Helpers;
using VD.Mac.Common;
using VD.Core.Conversion;
using System.Collections.Generic;
using VD.Core.Localization;
using TelmeLin.Common;
using VD.Core.Interfaces;
using VD.Core.Models;
using Newtonsoft.Json.Linq;
using VD.Mac;
using System.Text;
using System.Security.Policy;
using System.Net.Http;

namespace TelmeLin
{
	public partial class VDMainController : NSViewController
	{
		#region Session Part

		#region Search Session Part

		/// <summary>
		/// Enables the four search filter buttons and shows their boxes together, or disables and
		/// hides them together; the chained assignment gives every control the same value.
		/// </summary>
		public void ToggleSearchOptions(bool enable)
		{
			btnFilterSearchPlaylists.Enabled = btnFilterSearchChannels.Enabled = btnFilterSearchVideos.Enabled = btnFilterSearchAll.Enabled = enable;
			boxFilterSearchPlaylists.Hidden = boxFilterSearchChannels.Hidden = boxFilterSearchVideos.Hidden = boxFilterSearchAll.Hidden = !enable;
			// The reload button is set enabled on both paths, so it stays usable even while the
			// filters are hidden.
			btnBarSearchReload.Enabled = true;
		}

		#endregion Search Session Part

		#region History Session Part

		/// <summary>
		/// Same enable-and-show pattern for the four history filters; history has no reload button
		/// to keep enabled.
		/// </summary>
		public void ToggleHistoryOptions(bool enable)
		{
			btnFilterHistoryChannels.Enabled = btnFilterHistoryPlaylists.Enabled = btnFilterHistoryVideos.Enabled = btnFilterHistoryAll.Enabled = enable;
			boxFilterHistoryChannels.Hidden = boxFilterHistoryPlaylists.Hidden = boxFilterHistoryVideos.Hidden = boxFilterHistoryAll.Hidden = !enable;
		}

		#endregion History Session Part

		#region Clipboard Session Part

		/// <summary>
		/// Unlike search and history, the clipboard clear button is switched with the filters, so
		/// hiding the filters hides it too.
		/// </summary>
		public void ToggleClipboardOptions(bool enable)
		{
			btnFilterClipboardPlaylists.Enabled = btnFilterClipboardChannels.Enabled = btnFilterClipboardVideos.Enabled = btnFilterClipboardAll.Enabled = btnClearClipboard.Enabled = enable;
			boxFilterClipboardPlaylists.Hidden = boxFilterClipboardChannels.Hidden = boxFilterClipboardVideos.Hidden = boxFilterClipboardAll.Hidden = btnClearClipboard.Hidden = !enable;
		}

		#endregion Clipboard Session Part

		#region Feeds Session Part

		/// <summary>
		/// Feeds have only three filters (all, playlists and channels) and no videos filter; the
		/// clear button is enabled and shown along with them.
		/// </summary>
		public void ToggleFeedsOptions(bool enable)
		{
			btnFilterFeedsAll.Enabled = btnFilterFeedsPlaylists.Enabled = btnFilterFeedsChannels.Enabled = btnClearFeeds.Enabled = enable;
			boxFilterFeedsAll.Hidden = boxFilterFeedsChannels.Hidden = boxFilterFeedsPlaylists.Hidden = btnClearFeeds.Hidden = !enable;
		}

		#endregion Feeds Session Part

		#endregion Session Part

		#region Various

		#region Playlist Extraction

		/// <summary>
		/// Returns an empty list when the URL is null or empty or no downloader descriptor matches
		/// it; otherwise creates the descriptor's Type and asks it for the playlist's videos.
		/// </summary>
		private List<MovieInfo> ExtractPlaylistVideos(string playlistUrl)
		{
			var videos = new List<MovieInfo>();
			if (string.IsNullOrEmpty(playlistUrl))
				return videos;

			var plHandler = playlistUrl.GetPlaylistDownloader();
			if (plHandler == null)
				return videos;

			// Activator.CreateInstance needs a public parameterless constructor, and the cast
			// throws InvalidCastException if the Type does not implement IPlaylistDownloader.
			var instance = (IPlaylistDownloader)Activator.CreateInstance(plHandler.Type);
			if (instance != null)
				return instance.GetPlaylistVideos(playlistUrl).ToList();

			return videos;
		}

		#endregion Playlist Extraction

		#region Output Profile Combo Drawer

		/// <summary>
		/// Uses each item's current Enabled flag as its role: disabled items are drawn as group
		/// headers and enabled items as normal entries, both from EmptyMessageDownload's font. Both
		/// style methods write the same Enabled value back, so calling this again gives the same
		/// result.
		/// </summary>
		private void RedrawOutputProfileCombo(NSPopUpButton cmb)
		{
			// ItemCount is an nint, so it is narrowed to int for the loop bound.
			var count = (int)cmb.ItemCount;
			for (int i = 0; i < count; i++)
			{
				var item = cmb.Menu.ItemAt(i);

				if (!item.Enabled)
					SetMenuHeaderStyle(item, item.Title, EmptyMessageDownload.Font);
				else
					SetMenuNormalStyle(item, item.Title, EmptyMessageDownload.Font);
			}
		}

		/// <summary>
		/// Header items get 65% opacity text, white in dark mode and black otherwise, in the base
		/// font converted to 12 points. The appearance is read at call time, so a later switch
		/// between light and dark keeps the old colour until the combo is redrawn.
		/// </summary>
		private void SetMenuHeaderStyle(NSMenuItem item, string title, NSFont font)
		{
			var style = new NSMutableParagraphStyle
			{
				Alignment = NSTextAlignment.Left
			};

			var textAttributes = new NSStringAttributes()
			{
				ForegroundColor = Helper.IsViewInDarkMode(this.View) ? NSColor.White.ColorWithAlphaComponent(0.65f) : NSColor.Black.ColorWithAlphaComponent(0.65f),
				ParagraphStyle = style,
				Font = NSFontManager.SharedFontManager.ConvertFont(font, 12),
			};

			item.AttributedTitle = new NSAttributedString(title, textAttributes);
			// Keeps the header disabled so it cannot be chosen and so the next redraw still treats
			// it as a header.
			item.Enabled = false;
		}

		/// <summary>
		/// Normal entries keep the base font unchanged and are indented one level, which places
		/// them visually under the preceding header.
		/// </summary>
		private void SetMenuNormalStyle(NSMenuItem item, string title, NSFont font)
		{
			var style = new NSMutableParagraphStyle
			{
				Alignment = NSTextAlignment.Left
			};

			var textAttributes = new NSStringAttributes()
			{
				ParagraphStyle = style,
				Font = font,
			};

			item.AttributedTitle = new NSAttributedString(title, textAttributes);
			item.IndentationLevel = 1;
			item.Enabled = true;
		}

		#endregion Output Profile Combo Drawer

		#region Action Toggles

		#region Search Tab

		/// <summary>
		/// Each search filter handler hides the site selection first, then sets all four filters;
		/// the fourth argument is true only for the clicked filter. For the playlists and channels
		/// filters the last argument is logicSearch's MaySearchPlaylists or MaySearchChannels, so
		/// those two follow what the search logic reports.
		/// </summary>
		private void SetSearchFilterActions()
		{
			btnFilterSearchAll.Activated += (sender, e) =>
			{
				HideSearchSitesSelection = true;

				Task.Run(() =>
				{
					InvokeOnMainThread(() =>
					{
						ToggleFilterForced(boxFilterSearchAll, lblFilterSearchAll, btnFilterSearchAll, true, true);
						ToggleFilterForced(boxFilterSearchPlaylists, lblFilterSearchPlaylists, btnFilterSearchPlaylists, false, logicSearch.MaySearchPlaylists);
						ToggleFilterForced(boxFilterSearchChannels, lblFilterSearchChannels, btnFilterSearchChannels, false, logicSearch.MaySearchChannels);
						ToggleFilterForced(boxFilterSearchVideos, lblFilterSearchVideos, btnFilterSearchVideos, false, true);

						// The search is rerun only once at least one search has happened, so a
						// filter click before any search just changes the buttons.
						if (logicSearch.AtLeastOneSearchPerformed)
							logicSearch.StartSearch();
					});
				});
			};

			btnFilterSearchVideos.Activated += (sender, e) =>
			{
				HideSearchSitesSelection = true;

				Task.Run(() =>
				{
					InvokeOnMainThread(() =>
					{
						// Only this handler makes the All filter's last argument conditional: it
						// is true when playlists or channels may be searched. For example, with
						// both flags false it is false. The other three handlers pass true.
						var maySearchAny = logicSearch.MaySearchPlaylists || logicSearch.MaySearchChannels;
						ToggleFilterForced(boxFilterSearchAll, lblFilterSearchAll, btnFilterSearchAll, false, maySearchAny);
						ToggleFilterForced(boxFilterSearchPlaylists, lblFilterSearchPlaylists, btnFilterSearchPlaylists, false, logicSearch.MaySearchPlaylists);
						ToggleFilterForced(boxFilterSearchChannels, lblFilterSearchChannels, btnFilterSearchChannels, false, logicSearch.MaySearchChannels);
						ToggleFilterForced(boxFilterSearchVideos, lblFilterSearchVideos, btnFilterSearchVideos, true, true);

						if (logicSearch.AtLeastOneSearchPerformed)
							logicSearch.StartSearch();
					});
				});
			};

			btnFilterSearchPlaylists.Activated += (sender, e) =>
			{
				HideSearchSitesSelection = true;

				Task.Run(() =>
				{
					InvokeOnMainThread(() =>
					{
						ToggleFilterForced(boxFilterSearchAll, lblFilterSearchAll, btnFilterSearchAll, false, true);
						ToggleFilterForced(boxFilterSearchPlaylists, lblFilterSearchPlaylists, btnFilterSearchPlaylists, true, logicSearch.MaySearchPlaylists);
						ToggleFilterForced(boxFilterSearchChannels, lblFilterSearchChannels, btnFilterSearchChannels, false, logicSearch.MaySearchChannels);
						ToggleFilterForced(boxFilterSearchVideos, lblFilterSearchVideos, btnFilterSearchVideos, false, true);

						if (logicSearch.AtLeastOneSearchPerformed)
							logicSearch.StartSearch();
					});
				});
			};

			btnFilterSearchChannels.Activated += (sender, e) =>
			{
				HideSearchSitesSelection = true;

				Task.Run(() =>
				{
					InvokeOnMainThread(() =>
					{
						ToggleFilterForced(boxFilterSearchAll, lblFilterSearchAll, btnFilterSearchAll, false, true);
						ToggleFilterForced(boxFilterSearchPlaylists, lblFilterSearchPlaylists, btnFilterSearchPlaylists, false, logicSearch.MaySearchPlaylists);
						ToggleFilterForced(boxFilterSearchChannels, lblFilterSearchChannels, btnFilterSearchChannels, true, logicSearch.MaySearchChannels);
						ToggleFilterForced(boxFilterSearchVideos, lblFilterSearchVideos, btnFilterSearchVideos, false, true);

						if (logicSearch.AtLeastOneSearchPerformed)
							logicSearch.StartSearch();
					});
				});
			};
		}

		/// <summary>
		/// Looks through the playlist-type feeds for one whose playlist ID appears in the given
		/// URL.
		/// </summary>
		private bool PlaylistSubscribed(string url)
		{
			var feeds = FeedsManager.Instance.FeedDescriptions
				.Where(f => f.FeedType == SubscriptionType.Playlist);
			if (feeds == null)
				return false;

			if (feeds.ToList().Count == 0)
				return false;

			foreach (var feed in feeds.ToList())
			{
				// The ID is the text after "playlistId=" in the feed URL, cut at the first "&".
				// For example, "...?playlistId=PL123&index=2" gives "PL123", and a url containing
				// "list=PL123" returns true. Feeds where that yields null or empty are skipped.
				var feedUrl = StringHelper.JustAfter(feed.Url, "playlistId=");
				if (!string.IsNullOrEmpty(feedUrl))
				{
					if (feedUrl.Contains("&"))
						feedUrl = StringHelper.JustBefore(feedUrl, "&");

					// The match is a plain substring test on url, which must be non-null once a
					// feed with an ID is reached.
					if (url.Contains(feedUrl))
						return true;
				}
			}

			return false;
		}

		#endregion Search Tab

		#region History Tab

		/// <summary>
		/// History handlers pass true as the last argument for all four filters, and the fourth
		/// argument is true only for the clicked one. Each handler calls FilterHistoryItems every
		/// time, with no prior-search condition as on the search tab.
		/// </summary>
		private void SetHistoryFilterActions()
		{
			btnFilterHistoryAll.Activated += (sender, e) =>
			{
				Task.Run(() =>
				{
					InvokeOnMainThread(() =>
					{
						ToggleFilterForced(boxFilterHistoryAll, lblFilterHistoryAll, btnFilterHistoryAll, true, true);
						ToggleFilterForced(boxFilterHistoryVideos, lblFilterHistoryVideos, btnFilterHistoryVideos, false, true);
						ToggleFilterForced(boxFilterHistoryChannels, lblFilterHistoryChannels, btnFilterHistoryChannels, false, true);
						ToggleFilterForced(boxFilterHistoryPlaylists, lblFilterHistoryPlaylists, btnFilterHistoryPlaylists, false, true);

						logicHistory.FilterHistoryItems();
					});
				});
			};

			btnFilterHistoryVideos.Activated += (sender, e) =>
			{
				Task.Run(() =>
				{
					InvokeOnMainThread(() =>
					{
						ToggleFilterForced(boxFilterHistoryAll, lblFilterHistoryAll, btnFilterHistoryAll, false, true);
						ToggleFilterForced(boxFilterHistoryVideos, lblFilterHistoryVideos, btnFilterHistoryVideos, true, true);
						ToggleFilterForced(boxFilterHistoryChannels, lblFilterHistoryChannels, btnFilterHistoryChannels, false, true);
						ToggleFilterForced(boxFilterHistoryPlaylists, lblFilterHistoryPlaylists, btnFilterHistoryPlaylists, false, true);

						logicHistory.FilterHistoryItems();
					});
				});
			};

			btnFilterHistoryPlaylists.Activated += (sender, e) =>
			{
				Task.Run(() =>
				{
					InvokeOnMainThread(() =>
					{
						ToggleFilterForced(boxFilterHistoryAll, lblFilterHistoryAll, btnFilterHistoryAll, false, true);
						ToggleFilterForced(boxFilterHistoryVideos, lblFilterHistoryVideos, btnFilterHistoryVideos, false, true);
						ToggleFilterForced(boxFilterHistoryChannels, lblFilterHistoryChannels, btnFilterHistoryChannels, false, true);
						ToggleFilterForced(boxFilterHistoryPlaylists, lblFilterHistoryPlaylists, btnFilterHistoryPlaylists, true, true);

						logicHistory.FilterHistoryItems();
					});
				});
			};

			btnFilterHistoryChannels.Activated += (sender, e) =>
			{
				Task.Run(() =>
				{
					InvokeOnMainThread(() =>
					{
						ToggleFilterForced(boxFilterHistoryAll, lblFilterHistoryAll, btnFilterHistoryAll, false, true);
						ToggleFilterForced(boxFilterHistoryVideos, lblFilterHistoryVideos, btnFilterHistoryVideos, false, true);
						ToggleFilterForced(boxFilterHistoryChannels, lblFilterHistoryChannels, btnFilterHistoryChannels, true, true);
						ToggleFilterForced(boxFilterHistoryPlaylists, lblFilterHistoryPlaylists, btnFilterHistoryPlaylists, false, true);

						logicHistory.FilterHistoryItems();
					});
				});
			};
		}

		#endregion History Tab

		#region Downloads Tab

		/// <summary>
		/// This public method and the four after it let other code switch the downloads filter as
		/// well as the buttons. They differ only in which of the five filters gets true as the
		/// fourth argument. Because of Task.Run and InvokeOnMainThread, the call returns before the
		/// buttons or the list change.
		/// </summary>
		public void SetDownloadsFilterToAll()
		{
			Task.Run(() =>
			{
				InvokeOnMainThread(() =>
				{
					ToggleFilterForced(boxFilterDownloadsAll, lblFilterDownloadsAll, btnFilterDownloadsAll, true, true);
					ToggleFilterForced(boxFilterDownloadsActive, lblFilterDownloadsActive, btnFilterDownloadsActive, false, true);
					ToggleFilterForced(boxFilterDownloadsFailed, lblFilterDownloadsFailed, btnFilterDownloadsFailed, false, true);
					ToggleFilterForced(boxFilterDownloadsCanceled, lblFilterDownloadsCanceled, btnFilterDownloadsCanceled, false, true);
					ToggleFilterForced(boxFilterDownloadsCompleted, lblFilterDownloadsCompleted, btnFilterDownloadsCompleted, false, true);

					// Runs after all five filters are set, so FilterDownloads sees the new
					// selection.
					logicDownload.FilterDownloads();
				});
			});
		}

		public void SetDownloadsFilterToActive()
		{
			Task.Run(() =>
			{
				InvokeOnMainThread(() =>
				{
					ToggleFilterForced(boxFilterDownloadsAll, lblFilterDownloadsAll, btnFilterDownloadsAll, false, true);
					ToggleFilterForced(boxFilterDownloadsActive, lblFilterDownloadsActive, btnFilterDownloadsActive, true, true);
					ToggleFilterForced(boxFilterDownloadsFailed, lblFilterDownloadsFailed, btnFilterDownloadsFailed, false, true);
					ToggleFilterForced(boxFilterDownloadsCanceled, lblFilterDownloadsCanceled, btnFilterDownloadsCanceled, false, true);
					ToggleFilterForced(boxFilterDownloadsCompleted, lblFilterDownloadsCompleted, btnFilterDownloadsCompleted, false, true);

					logicDownload.FilterDownloads();
				});
			});
		}

		public void SetDownloadsFilterToFailed()
		{
			Task.Run(() =>
			{
				InvokeOnMainThread(() =>
				{
					ToggleFilterForced(boxFilterDownloadsAll, lblFilterDownloadsAll, btnFilterDownloadsAll, false, true);
					ToggleFilterForced(boxFilterDownloadsActive, lblFilterDownloadsActive, btnFilterDownloadsActive, false, true);
					ToggleFilterForced(boxFilterDownloadsFailed, lblFilterDownloadsFailed, btnFilterDownloadsFailed, true, true);
					ToggleFilterForced(boxFilterDownloadsCanceled, lblFilterDownloadsCanceled, btnFilterDownloadsCanceled, false, true);
					ToggleFilterForced(boxFilterDownloadsCompleted, lblFilterDownloadsCompleted, btnFilterDownloadsCompleted, false, true);

					logicDownload.FilterDownloads();
				});
			});
		}

		public void SetDownloadsFilterToCanceled()
		{
			Task.Run(() =>
			{
				InvokeOnMainThread(() =>
				{
					ToggleFilterForced(boxFilterDownloadsAll, lblFilterDownloadsAll, btnFilterDownloadsAll, false, true);
					ToggleFilterForced(boxFilterDownloadsActive, lblFilterDownloadsActive, btnFilterDownloadsActive, false, true);
					ToggleFilterForced(boxFilterDownloadsFailed, lblFilterDownloadsFailed, btnFilterDownloadsFailed, false, true);
					ToggleFilterForced(boxFilterDownloadsCanceled, lblFilterDownloadsCanceled, btnFilterDownloadsCanceled, true, true);
					ToggleFilterForced(boxFilterDownloadsCompleted, lblFilterDownloadsCompleted, btnFilterDownloadsCompleted, false, true);

					logicDownload.FilterDownloads();
				});
			});
		}

		public void SetDownloadsFilterToCompleted()
		{
			Task.Run(() =>
			{
				InvokeOnMainThread(() =>
				{
					ToggleFilterForced(boxFilterDownloadsAll, lblFilterDownloadsAll, btnFilterDownloadsAll, false, true);
					ToggleFilterForced(boxFilterDownloadsActive, lblFilterDownloadsActive, btnFilterDownloadsActive, false, true);
					ToggleFilterForced(boxFilterDownloadsFailed, lblFilterDownloadsFailed, btnFilterDownloadsFailed, false, true);
					ToggleFilterForced(boxFilterDownloadsCanceled, lblFilterDownloadsCanceled, btnFilterDownloadsCanceled, false, true);
					ToggleFilterForced(boxFilterDownloadsCompleted, lblFilterDownloadsCompleted, btnFilterDownloadsCompleted, true, true);

					logicDownload.FilterDownloads();
				});
			});
		}

		/// <summary>
		/// Clicks go through the same public methods, so a click and a call from code take one
		/// path.
		/// </summary>
		private void SetDownloadsFilterActions()
		{
			btnFilterDownloadsAll.Activated += (sender, e) =>
			{
				SetDownloadsFilterToAll();
			};

			btnFilterDownloadsActive.Activated += (sender, e) =>
			{
				SetDownloadsFilterToActive();
			};

			btnFilterDownloadsFailed.Activated += (sender, e) =>
			{
				SetDownloadsFilterToFailed();
			};

			btnFilterDownloadsCanceled.Activated += (sender, e) =>
			{
				SetDownloadsFilterToCanceled();
			};

			btnFilterDownloadsCompleted.Activated += (sender, e) =>
			{
				SetDownloadsFilterToCompleted();
			};
		}

		#endregion Downloads Tab

		#region Feeds Tab

		/// <summary>
		/// Feed handlers set the three feed filters with the clicked one selected, then call
		/// FilterFeeds every time.
		/// </summary>
		private void SetFeedsFilterActions()
		{
			btnFilterFeedsAll.Activated += (sender, e) =>
			{
				Task.Run(() =>
				{
					InvokeOnMainThread(() =>
					{
						ToggleFilterForced(boxFilterFeedsAll, lblFilterFeedsAll, btnFilterFeedsAll, true, true);
						ToggleFilterForced(boxFilterFeedsChannels, lblFilterFeedsChannels, btnFilterFeedsChannels, false, true);
						ToggleFilterForced(boxFilterFeedsPlaylists, lblFilterFeedsPlaylists, btnFilterFeedsPlaylists, false, true);

						logicFeeds.FilterFeeds();
					});
				});
			};

			btnFilterFeedsPlaylists.Activated += (sender, e) =>
			{
				Task.Run(() =>
				{
					InvokeOnMainThread(() =>
					{
						ToggleFilterForced(boxFilterFeedsAll, lblFilterFeedsAll, btnFilterFeedsAll, false, true);
						ToggleFilterForced(boxFilterFeedsChannels, lblFilterFeedsChannels, btnFilterFeedsChannels, false, true);
						ToggleFilterForced(boxFilterFeedsPlaylists, lblFilterFeedsPlaylists, btnFilterFeedsPlaylists, true, true);

						logicFeeds.FilterFeeds();
					});
				});
			};

			btnFilterFeedsChannels.Activated += (sender, e) =>
			{
				Task.Run(() =>
				{
					InvokeOnMainThread(() =>
					{
						ToggleFilterForced(boxFilterFeedsAll, lblFilterFeedsAll, btnFilterFeedsAll, false, true);
						ToggleFilterForced(boxFilterFeedsChannels, lblFilterFeedsChannels, btnFilterFeedsChannels, true, true);
						ToggleFilterForced(boxFilterFeedsPlaylists, lblFilterFeedsPlaylists, btnFilterFeedsPlaylists, false, true);

						logicFeeds.FilterFeeds();
					});
				});
			};
		}

		#endregion Feeds Tab

		#region Clipboard Tab

		/// <summary>
		/// Clipboard handlers follow the history pattern over four filters and call FilterClips
		/// every time.
		/// </summary>
		private void SetClipboardFilterActions()
		{
			btnFilterClipboardAll.Activated += (sender, e) =>
			{
				Task.Run(() =>
				{
					InvokeOnMainThread(() =>
					{
						ToggleFilterForced(boxFilterClipboardAll, lblFilterClipboardAll, btnFilterClipboardAll, true, true);
						ToggleFilterForced(boxFilterClipboardVideos, lblFilterClipboardVideos, btnFilterClipboardVideos, false, true);
						ToggleFilterForced(boxFilterClipboardChannels, lblFilterClipboardChannels, btnFilterClipboardChannels, false, true);
						ToggleFilterForced(boxFilterClipboardPlaylists, lblFilterClipboardPlaylists, btnFilterClipboardPlaylists, false, true);

						logicClipboard.FilterClips();
					});
				});
			};

			btnFilterClipboardVideos.Activated += (sender, e) =>
			{
				Task.Run(() =>
				{
					InvokeOnMainThread(() =>
					{
						ToggleFilterForced(boxFilterClipboardAll, lblFilterClipboardAll, btnFilterClipboardAll, false, true);
						ToggleFilterForced(boxFilterClipboardVideos, lblFilterClipboardVideos, btnFilterClipboardVideos, true, true);
						ToggleFilterForced(boxFilterClipboardChannels, lblFilterClipboardChannels, btnFilterClipboardChannels, false, true);
						ToggleFilterForced(boxFilterClipboardPlaylists, lblFilterClipboardPlaylists, btnFilterClipboardPlaylists, false, true);

						logicClipboard.FilterClips();
					});
				});
			};

			btnFilterClipboardPlaylists.Activated += (sender, e) =>
			{
				Task.Run(() =>
				{
					InvokeOnMainThread(() =>
					{
						ToggleFilterForced(boxFilterClipboardAll, lblFilterClipboardAll, btnFilterClipboardAll, false, true);
						ToggleFilterForced(boxFilterClipboardVideos, lblFilterClipboardVideos, btnFilterClipboardVideos, false, true);
						ToggleFilterForced(boxFilterClipboardChannels, lblFilterClipboardChannels, btnFilterClipboardChannels, false, true);
						ToggleFilterForced(boxFilterClipboardPlaylists, lblFilterClipboardPlaylists, btnFilterClipboardPlaylists, true, true);

						logicClipboard.FilterClips();
					});
				});
			};

			btnFilterClipboardChannels.Activated += (sender, e) =>
			{
				Task.Run(() =>
				{
					InvokeOnMainThread(() =>
					{
						ToggleFilterForced(boxFilterClipboardAll, lblFilterClipboardAll, btnFilterClipboardAll, false, true);
						ToggleFilterForced(boxFilterClipboardVideos, lblFilterClipboardVideos, btnFilterClipboardVideos, false, true);
						ToggleFilterForced(boxFilterClipboardChannels, lblFilterClipboardChannels, btnFilterClipboardChannels, true, true);
						ToggleFilterForced(boxFilterClipboardPlaylists, lblFilterClipboardPlaylists, btnFilterClipboardPlaylists, false, true);

						logicClipboard.FilterClips();
					});
				});
			};
		}

		#endregion Clipboard Tab

		#endregion Action Toggles

		#region Subscribe Combo Control

		/// <summary>
		/// Clears the menu first, so refilling it never duplicates entries. It then adds three
		/// items in a fixed order (indices 0, 1 and 2).
		/// </summary>
		private void FillFeedsSubsribeOptions()
		{
			cmbFeedsExpandedFollowOptions.Menu.RemoveAllItems();
			// Titles are localized, but RepresentedObject carries a fixed key string, so code
			// reading the selection can compare keys whatever the UI language.
			var item0 = new NSMenuItem { Title = LocExtension.GetString("FeedDisabled"), RepresentedObject = (NSString)"disabled" };
			cmbFeedsExpandedFollowOptions.Menu.AddItem(item0);
			var item1 = new NSMenuItem { Title = LocExtension.GetString("FeedAutoRefresh"), RepresentedObject = (NSString)"autorefresh" };
			cmbFeedsExpandedFollowOptions.Menu.AddItem(item1);
			var item2 = new NSMenuItem { Title = LocExtension.GetString("FeedAutoDownload"), RepresentedObject = (NSString)"autodownload" };
			cmbFeedsExpandedFollowOptions.Menu.AddItem(item2);
		}

		#endregion Subscribe Combo Control

		#region SubClasses .. Button Clicked

		/// <summary>
		/// Go hides the site selection and starts a search, passing false, where the filter
		/// handlers call StartSearch with no argument. Cancel only hides the site selection and
		/// does not touch the search logic.
		/// </summary>
		private void SetSubclassedActions()
		{
			btnSearchBoxGo.Activated += (sender, e) =>
			{
				HideSearchSitesSelection = true;

				// The search box Go button starts a new search, like the
				// filter buttons, which rerun it with defaults.
				logicSearch.StartSearch(false);
			};

			btnSearchBoxCancel.Activated += (sender, e) =>
			{
				HideSearchSitesSelection = true;
			};
		}

		#endregion SubClasses .. Button Clicked

		#region View Drawings

		/// <summary>
		/// A radius of 30 and no border round the image's corners. AxesIndependently stretches the
		/// image to fill the view without keeping its aspect ratio.
		/// </summary>
		private void RoundGroupImage(RoundedImageView img)
		{
			img.BorderSize = 0;
			img.Radius = 30;
			img.Scale = NSImageScale.AxesIndependently;
		}

		private void AdjustVisuals()
		{
			// Removes the border of the scroll view that encloses the downloads tiles.
			tilesDownloads.EnclosingScrollView.BorderType = NSBorderType.NoBorder;

			// The as casts give null for an outlet that is not a RoundedImageView, and
			// RoundGroupImage would then throw NullReferenceException on its first property set.
			RoundGroupImage(imgSearchGroup as RoundedImageView);
			RoundGroupImage(imgGroupFeeds as RoundedImageView);
			RoundGroupImage(imgClipboardGroup as RoundedImageView);
			RoundGroupImage(imgHistoryGroup as RoundedImageView);
		}

		#endregion View Drawings

		#region Logging

		/// <summary>
		/// Gives the status-menu action and the six per-tab log buttons the same state, so the log
		/// toggle looks the same wherever it is shown.
		/// </summary>
		private void SetToggleLogButtons(NSCellStateValue value)
		{
			StatusActionShowLog.State = value;
			btnShowLogSearchTab.State = value;
			btnShowLogBrowser.State = value;
			btnShowLogConvert.State = value;
			btnShowLogHistory.State = value;
			btnShowLogFeeds.State = value;
			btnShowLogClips.State = value;
		}

		#endregion Logging

		#endregion Various
	}
}
