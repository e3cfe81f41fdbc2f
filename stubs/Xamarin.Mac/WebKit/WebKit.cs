// Stand-in for Xamarin.Mac (WebKit): a web view that shows nothing and loads nothing. It keeps the address it
// was sent to and its back/forward list, tells its navigation delegate that each load started and finished,
// and evaluates scripts on its empty page.
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;

namespace WebKit
{
	public class WKNavigation : NSObject
	{
	}

	public class WKNavigationDelegate : NSObject
	{
		public WKNavigationDelegate ()
		{
		}

		public WKNavigationDelegate (IntPtr handle) : base (handle)
		{
		}

		public virtual void DidStartProvisionalNavigation (WKWebView webView, WKNavigation navigation) { }
		public virtual void DidCommitNavigation (WKWebView webView, WKNavigation navigation) { }
		public virtual void DidFinishNavigation (WKWebView webView, WKNavigation navigation) { }
		public virtual void DidFailNavigation (WKWebView webView, WKNavigation navigation, NSError error) { }
		public virtual void DidFailProvisionalNavigation (WKWebView webView, WKNavigation navigation, NSError error) { }
	}

	public delegate void WKJavascriptEvaluationResult (NSObject result, NSError error);

	public class WKWebView : NSView
	{
		readonly List<NSUrl> history = new List<NSUrl> ();
		int current = -1;

		public WKWebView ()
		{
		}

		public WKWebView (IntPtr handle) : base (handle)
		{
		}

		public WKWebView (NSCoder coder) : base (coder)
		{
		}

		public WKWebView (CGRect frame) : base (frame)
		{
		}

		public WKNavigationDelegate NavigationDelegate { get; set; }
		public NSUrl Url => current >= 0 ? history [current] : null;
		public bool CanGoBack => current > 0;
		public bool CanGoForward => current >= 0 && current < history.Count - 1;

		/// <summary>Goes to the request's address (nothing is fetched) and tells the delegate.</summary>
		public WKNavigation LoadRequest (NSUrlRequest request)
		{
			history.RemoveRange (current + 1, history.Count - current - 1);
			history.Add (request.Url);
			current = history.Count - 1;
			return Navigate ();
		}

		/// <summary>Shows the HTML (nothing is drawn) at the base URL, or about:blank.</summary>
		public WKNavigation LoadHtmlString (string htmlString, NSUrl baseUrl)
		{
			return LoadRequest (new NSUrlRequest (baseUrl ?? new NSUrl ("about:blank")));
		}

		public WKNavigation GoBack ()
		{
			if (!CanGoBack)
				return null;
			current--;
			return Navigate ();
		}

		public WKNavigation GoForward ()
		{
			if (!CanGoForward)
				return null;
			current++;
			return Navigate ();
		}

		/// <summary>Nothing is loaded, so the page is empty: a script evaluates to an empty string.</summary>
		public void EvaluateJavaScript (string javascript, WKJavascriptEvaluationResult completionHandler)
		{
			completionHandler?.Invoke (new NSString (string.Empty), null);
		}

		WKNavigation Navigate ()
		{
			var navigation = new WKNavigation ();
			NavigationDelegate?.DidStartProvisionalNavigation (this, navigation);
			NavigationDelegate?.DidCommitNavigation (this, navigation);
			NavigationDelegate?.DidFinishNavigation (this, navigation);
			return navigation;
		}
	}
}
