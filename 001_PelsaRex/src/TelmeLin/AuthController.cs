/*
 * Drives a WKWebView through an OAuth sign-in for YouTube, Facebook or Twitter, or through a
 * Facebook share dialog, and reports the outcome by ending the application's modal session.
 * Callers start it with SetProviderType, which loads the provider's start page, or with
 * SetFacebookPost. After that, AuthBrowserNavigationDelegate calls Navigating and Navigated, which
 * inspect the current URL or the page title. On success ResponseData holds the token, code or
 * redirect URL, and SuccessOnClose holds the code passed to StopModalWithCode. WebBrowser is an
 * outlet, so the view must be loaded before either setup call.
 */
using Foundation;
using AppKit;
using VD.Core.Enums;
using System;
using WebKit;
using VD.Core.Helpers;
using VD.Core.Settings;
using TelmeLin.Common;

namespace TelmeLin
{
	[Register ("AuthController")]
	public class AuthController : NSViewController
	{

		WebAuthenticationType providerType;
		const string TWITTER_OAUTH_URL = "https://api.twitter.com/oauth/authorize?oauth_token={0}";
		const string FACEBOOK_OAUTH_URL = "https://www.facebook.com/dialog/oauth?client_id={0}&redirect_uri=https://videoapp.example/tabs/integration/v4/index.html&scope=public_profile&display=popup&response_type=token";
        const string YOUTUBE_OAUTH_URL = "https://accounts.google.com/o/oauth2/auth?redirect_uri=urn:ietf:wg:oauth:2.0:oob:auto&response_type=code&client_id={0}&scope=https://www.googleapis.com/auth/plus.login https://www.googleapis.com/auth/youtube&approval_prompt=force&access_type=offline";
		const string END_AUTH_URL = "https://videoapp.example";
		const string END_AUTH_SSL_URL = "https://videoapp.example";
		const string FACEBOOK_APP_ID = "YOUR_FACEBOOK_APP_ID";
		const string YOUTUBE_APP_ID = "YOUR_YOUTUBE_CLIENT_ID";
		const string FACEBOOK_SHARE_URL = "https://www.facebook.com/dialog/share?app_id={0}&display=popup&hashtag=#TelmeLin&href={1}&redirect_uri=https://videoapp.example&quote=I have downloaded this video with TelmeLin&access_token={2}";
		/// <summary>
		/// Third button code on success and Second on cancel; the caller compares the modal result
		/// with these.
		/// </summary>
		public nint SuccessOnClose {
			get;
			private set;
		}
		/// <summary>
		/// Facebook access token, Twitter redirect URL, or YouTube authorization code, depending on
		/// the provider.
		/// </summary>
		public string ResponseData {
			get;
			private set;
		}

		/// <summary>
		/// When set, Navigated only checks whether the share dialog has finished.
		/// </summary>
		bool isFacebookShare;

		public void SetProviderType (WebAuthenticationType type)
		{
			providerType = type;
			StartAuthentication ();
		}
		public void SetFacebookPost (string url)
		{
			isFacebookShare = true;
			var accessTocken = ApplicationSettings.Instance.FacebookAccessToken;
			// The href is first a placeholder, so that escaping the whole URL leaves it alone. It
			// is then replaced by the fully escaped link, so "a?b=c&d" becomes "a%3Fb%3Dc%26d" and
			// cannot break the query.
			var share_url = string.Format (FACEBOOK_SHARE_URL, FACEBOOK_APP_ID, "SHAREHREF", accessTocken);
			var escaped_share_url = new NSString (share_url).CreateStringByAddingPercentEscapes (NSStringEncoding.UTF8).ToString ().Replace ("SHAREHREF", Uri.EscapeDataString (url));
			var share_nsurl = NSUrl.FromString (escaped_share_url);
			// An unparsable URL loads nothing and leaves the spinner running.
			if (share_nsurl != null)
				WebBrowser.LoadRequest (new NSUrlRequest (share_nsurl));
		}
		#region Constructors

		// Called when created from unmanaged code
		public AuthController (IntPtr handle) : base (handle)
		{
		}

		#endregion

        public override void ViewDidLoad()
        {
            // The browser stays hidden behind the spinner until the first Navigated call.
            WebBrowser.NavigationDelegate = new AuthBrowserNavigationDelegate(this);
            WebBrowser.Hidden = true;
            ActivityProgress.StartAnimation(this);
            base.ViewDidLoad();
        }

		/// <summary>
		/// Percent-escapes the URL and returns null when it cannot be parsed or escaping throws.
		/// GoUrl then loads nothing.
		/// </summary>
		NSUrlRequest GetRequestFromString (string url)
		{
			try {
				var nsurl = NSUrl.FromString (new NSString (url).CreateStringByAddingPercentEscapes (NSStringEncoding.UTF8).ToString ());
				if (nsurl == null)
					return null;
				return new NSUrlRequest (nsurl);
			} catch {
				return null;
			}
		}

		void GoUrl (string url)
		{
			var request = GetRequestFromString (url);
			if (request == null)
				return;
			WebBrowser.LoadRequest (request);
		}

		/// <summary>
		/// Both outcomes end the modal session with their code, which becomes the return value of
		/// the caller's modal run.
		/// </summary>
		void OnSuccess ()
		{
                SuccessOnClose = (nint)NSAlertButtonReturn.Third;
                NSApplication.SharedApplication.StopModalWithCode(SuccessOnClose);
        }

		void OnCancel ()
		{
                SuccessOnClose = (nint)NSAlertButtonReturn.Second;
                NSApplication.SharedApplication.StopModalWithCode(SuccessOnClose);
        }



		/// <summary>
		/// Twitter first fetches a request token through the helper before loading its page. Any
		/// provider not listed here gets the YouTube flow.
		/// </summary>
		void StartAuthentication ()
		{
            var startUrl = string.Empty;
			switch (providerType) {
                case WebAuthenticationType.Youtube:
					startUrl = string.Format (YOUTUBE_OAUTH_URL, YOUTUBE_APP_ID);
                    GoUrl(startUrl);
                    break;
                case WebAuthenticationType.Facebook:
					startUrl = string.Format (FACEBOOK_OAUTH_URL, FACEBOOK_APP_ID);
                    GoUrl(startUrl);
                    break;
                case WebAuthenticationType.Twitter:
					TwitterIntegrationHelper helper = new TwitterIntegrationHelper (new HMACryptor ());
					string token = helper.GetTwitterRequestToken ();
					startUrl = string.Format (TWITTER_OAUTH_URL, token);
					GoUrl (startUrl);
					break;
				default:
					startUrl = string.Format (YOUTUBE_OAUTH_URL, YOUTUBE_APP_ID);
					GoUrl (startUrl);
					break;
			}
		}

		public void Navigated()
		{
            ActivityProgress.StopAnimation(this);
            ActivityProgress.Hidden = true;
            WebBrowser.Hidden = false;
			// Share flow: the first load of the redirect address ends the session, and an
			// error_code anywhere in it counts as cancel.
			if (isFacebookShare && WebBrowser.Url.ToString ().StartsWith (END_AUTH_URL, StringComparison.InvariantCultureIgnoreCase)) {
				if (WebBrowser.Url.ToString ().Contains ("error_code")) {
					OnCancel ();
				} else {
					OnSuccess ();
				}
			} else {

				switch (providerType) {
				case WebAuthenticationType.Facebook:
					if (WebBrowser.Url.ToString ().StartsWith (END_AUTH_URL, StringComparison.InvariantCultureIgnoreCase) || WebBrowser.Url.ToString ().StartsWith (END_AUTH_URL, StringComparison.InvariantCultureIgnoreCase)) {
						// The token is taken from between "access_token=" and the next "&", so
						// "...#access_token=ABC&expires_in=60" gives "ABC". A non-empty token
						// leads to a fixed Facebook page, and the next branch reports success once
						// that page has loaded.
						ResponseData = WebBrowser.Url.ToString ().JustAfter ("access_token=", "&");
						if (String.IsNullOrEmpty (ResponseData)) {
							OnCancel ();
						} else {
							GoUrl ($"https://www.facebook.com/ExampleVideoApp");
						}
					} else if (WebBrowser.Url.ToString ().EndsWith ("facebook.com/ExampleVideoApp", StringComparison.InvariantCulture)) {
						if (!String.IsNullOrEmpty (ResponseData)) {
							OnSuccess ();
						} else {
							OnCancel ();
						}
					}else if (WebBrowser.Url.ToString ().Contains ("error_reason=user_denied", StringComparison.InvariantCultureIgnoreCase)) {
						OnCancel ();
					}
					break;
				case WebAuthenticationType.Twitter:
					if (WebBrowser.Url.ToString ().StartsWith (END_AUTH_URL, StringComparison.InvariantCultureIgnoreCase) || WebBrowser.Url.ToString ().StartsWith (END_AUTH_URL, StringComparison.InvariantCultureIgnoreCase)) {
						// The whole redirect URL is stored, so the caller extracts the token
						// itself. A URL containing "denied" cancels.
						ResponseData = WebBrowser.Url.ToString ();
						OnSuccess ();
					}else if (WebBrowser.Url.ToString ().Contains ("denied", StringComparison.InvariantCultureIgnoreCase)) {
						OnCancel ();
					};
					break;
                    case WebAuthenticationType.Youtube:
                    // The YouTube out-of-band redirect reports its result in the page title, which
                    // is read with JavaScript. Titles without "code=" are ignored until a later
                    // load. access_denied is checked before the code, which is everything after
                    // "code=", e.g. "Success code=4/xyz" gives "4/xyz". The outcome is posted to
                    // the main thread before the session ends.
                    WebBrowser.EvaluateJavaScript("document.title", (result, error) =>
                    {
                        if (result == null)
                        {
                            this.InvokeOnMainThread(OnCancel);
                            return;
                        }
                        var code = result.ToString();
                        if (!String.IsNullOrEmpty(code) && code.IndexOf("code=", StringComparison.InvariantCultureIgnoreCase) >= 0)
                        {
                            if (code.IndexOf("access_denied", StringComparison.InvariantCultureIgnoreCase) >= 0)
                            {
                                this.InvokeOnMainThread(OnCancel);
                            }
                            else if (code.IndexOf("code=", StringComparison.InvariantCultureIgnoreCase) >= 0)
                            {
                                ResponseData = code.JustAfter("code=");
                                this.InvokeOnMainThread(OnSuccess);
                            }
                        }
                    });
						break;
				default:
					// Same title check as YouTube, but with no branch for a null result.
					WebBrowser.EvaluateJavaScript ("document.title", (result, error) => {
						var code = result.ToString ();
						if (String.IsNullOrEmpty (code))
							return;
						if (code.IndexOf ("code=", StringComparison.InvariantCultureIgnoreCase) == -1)
							return;
						if (code.IndexOf("access_denied", StringComparison.InvariantCultureIgnoreCase) >= 0) {
							this.InvokeOnMainThread (OnCancel);
						} else if (code.IndexOf("code=", StringComparison.InvariantCultureIgnoreCase) >= 0) {
							ResponseData = code.JustAfter ("code=");
							this.InvokeOnMainThread (OnSuccess);
						}
					});
					break;
			}
			}
		}

		/// <summary>
		/// Facebook only. It acts when navigation starts, so a token in the redirect URL ends the
		/// session with success at once, without loading the follow-up page.
		/// </summary>
		public void Navigating()
		{
			if (providerType != WebAuthenticationType.Facebook)
				return;
			if (WebBrowser.Url.ToString ().StartsWith (END_AUTH_URL, StringComparison.InvariantCultureIgnoreCase) || WebBrowser.Url.ToString ().StartsWith (END_AUTH_URL, StringComparison.InvariantCultureIgnoreCase)) {
				ResponseData = WebBrowser.Url.ToString ().JustAfter ("access_token=", "&");
				if (String.IsNullOrEmpty (ResponseData)) {
					OnCancel ();
				} else {
					OnSuccess ();
				}
			} else if (WebBrowser.Url.ToString ().EndsWith ("facebook.com/ExampleVideoApp", StringComparison.InvariantCultureIgnoreCase)) {
				if (!String.IsNullOrEmpty (ResponseData)) {
					OnSuccess ();
				} else {
					OnCancel ();
				}
			}
		}

		/// <summary>
		/// A failed load does nothing; the window stays open until the user closes it.
		/// </summary>
		public void NavigationFailed()
		{
		}

		[Outlet]
		NSProgressIndicator ActivityProgress { get; set; }

		[Outlet]
		WKWebView WebBrowser { get; set; }

		/// <summary>
		/// Disposes both outlets and clears them.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (WebBrowser != null) {
				WebBrowser.Dispose ();
				WebBrowser = null;
			}

			if (ActivityProgress != null) {
				ActivityProgress.Dispose ();
				ActivityProgress = null;
			}
		}
    }
}
