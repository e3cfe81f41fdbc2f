using System;
using Foundation;
using WebKit;

namespace TelmeLin.Common
{
	/// <summary>
	/// Navigation delegate of the sign-in window's web view: tells the AuthController when a page
	/// starts loading, when it has loaded and when it failed, so it can read the result URL.
	/// </summary>
	public class AuthBrowserNavigationDelegate : WKNavigationDelegate
	{
		readonly AuthController controller;

		public AuthBrowserNavigationDelegate (AuthController controller)
		{
			this.controller = controller;
		}

		public override void DidStartProvisionalNavigation (WKWebView webView, WKNavigation navigation)
		{
			controller.Navigating ();
		}

		public override void DidFinishNavigation (WKWebView webView, WKNavigation navigation)
		{
			controller.Navigated ();
		}

		public override void DidFailNavigation (WKWebView webView, WKNavigation navigation, NSError error)
		{
			controller.NavigationFailed ();
		}

		public override void DidFailProvisionalNavigation (WKWebView webView, WKNavigation navigation, NSError error)
		{
			controller.NavigationFailed ();
		}
	}
}
