/*
 * A collection-view item that shows one SearchSiteModel and paints alternating row backgrounds for
 * light and dark appearance. It reports toggles to the collection view's SearchSiteDelegate. A
 * click on the item flips Site.Selected before it notifies the delegate. The checkbox handler
 * notifies the delegate without changing Selected.
 */
using System;
using AppKit;
using Foundation;
using VD.Core.Common;
using TelmeLin.Common;

namespace TelmeLin.CollectionViews.SearchSites
{
	[Register("SearchSiteController")]
	public class SearchSiteController : NSCollectionViewItem
	{
		SearchSiteModel searchSite;

		[Export("Site")]
		public SearchSiteModel Site
		{
			get { return searchSite; }
			set
			{
				// The will/did pair brackets the assignment so that key-value observers bound to
				// Site re-read the new model.
				WillChangeValue("Site");
				searchSite = value;
				DidChangeValue("Site");
			}
		}

		public bool IsEvenInList { get; set; }

		public override void ViewWillLayout()
		{
			base.ViewWillLayout();
			bool isDarkMode = Helper.IsViewInDarkMode(View);
			// Even rows are white in light mode and grey 40/255 in dark mode. Odd rows are grey
			// 247/255 in light mode and 50/255 in dark mode, so neighbouring rows differ.
			if (IsEvenInList)
			{
				View.Layer.BackgroundColor = isDarkMode ? 
					NSColor.FromRgb((nfloat)(40 / 255.0), (nfloat)(40 / 255.0), (nfloat)(40 / 255.0)).CGColor : 
					NSColor.White.CGColor;
			}
			else
			{
				View.Layer.BackgroundColor = isDarkMode ? 
					NSColor.FromRgb((nfloat)(50 / 255.0), (nfloat)(50 / 255.0), (nfloat)(50 / 255.0)).CGColor : 
					NSColor.FromRgb((nfloat)(247 / 255.0), (nfloat)(247 / 255.0), (nfloat)(247 / 255.0)).CGColor;
			}
		}

		public override bool AcceptsFirstResponder()
		{
			return true;
		}

		public void ItemClicked()
		{
			// Selected is flipped first, so ItemToggled receives the model already in its new
			// state.
			Site.Selected = !Site.Selected;
			(((View.Superview as NSCollectionView).Delegate) as SearchSiteDelegate).ItemToggled(Site);
		}

		public override void ViewDidLoad ()
		{
			// The delegate is looked up on each press through the view's superview, so the item
			// must sit inside a collection view whose Delegate is a SearchSiteDelegate.
			chkSearchSite.Activated += (sender, e) =>
			{
				(((View.Superview as NSCollectionView).Delegate) as SearchSiteDelegate).ItemToggled(Site);
			};
			base.ViewDidLoad ();
		}

		#region Constructors

		// Called when created from unmanaged code
		public SearchSiteController(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public SearchSiteController(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		// Call to load from the XIB/NIB file
		public SearchSiteController() : base("SearchSite", NSBundle.MainBundle)
		{
			Initialize();
		}

		// Shared initialization code
		void Initialize()
		{
		}
		#endregion

		//strongly typed view accessor
		public new SearchSite View
		{
			get {

				return (SearchSite)base.View;
			}
		}

		[Outlet]
		NSButton chkSearchSite { get; set; }

		void ReleaseDesignerOutlets()
		{
			if (chkSearchSite != null)
			{
				chkSearchSite.Dispose();
				chkSearchSite = null;
			}
		}
	}
}
