using System;
using Foundation;
using WebKit;
using TelmeLin.TabControllers;

namespace TelmeLin.Common
{
	/// <summary>
	/// Navigation delegate of the Web tab's browser: reports the start, the end and the failure of
	/// each page load to the tab's logic.
	/// </summary>
	public class VDBrowserDelegate : WKNavigationDelegate
	{
		readonly VDBrowseTabLogic logic;

		public VDBrowserDelegate (VDBrowseTabLogic logic)
		{
			this.logic = logic;
		}

		public override void DidStartProvisionalNavigation (WKWebView webView, WKNavigation navigation)
		{
			logic.Navigating ();
		}

		public override void DidFinishNavigation (WKWebView webView, WKNavigation navigation)
		{
			logic.Navigated ();
		}

		public override void DidFailNavigation (WKWebView webView, WKNavigation navigation, NSError error)
		{
			logic.NavigationFailed (error);
		}

		public override void DidFailProvisionalNavigation (WKWebView webView, WKNavigation navigation, NSError error)
		{
			logic.NavigationFailed (error);
		}
	}
}
