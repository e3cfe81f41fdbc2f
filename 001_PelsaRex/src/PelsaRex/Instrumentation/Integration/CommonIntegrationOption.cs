// Stand-in for the sites' sign-in services (YouTube, Facebook, Twitter), which are not rebuilt:
// an option counts as logged in only while the settings hold a token for it.
using System;
using System.Net.NetworkInformation;
using VD.Core.Common;
using VD.Core.Localization;
using VD.Core.Settings;

namespace PelsaRex.Instrumentation.Integration
{
    /// <summary>
    /// A sign-in to a site (YouTube, Facebook, Twitter).
    /// </summary>
    public abstract class CommonIntegrationOption : Notifier
    {
        /// <summary>
        /// Raised when a token was taken up. Callers assign it (one handler).
        /// </summary>
        public EventHandler TokenReceived { get; set; }

        /// <summary>
        /// Raised when the token was dropped. Callers assign it (one handler).
        /// </summary>
        public EventHandler TokenRevoked { get; set; }

        public abstract string IntegrationName { get; }

        /// <summary>
        /// The token the settings hold for this site, or null.
        /// </summary>
        public abstract string AccessToken { get; protected set; }

        public bool IsLoggedIn
        {
            get { return !string.IsNullOrEmpty(AccessToken); }
        }

        /// <summary>
        /// The network is up, so a sign-in can be tried.
        /// </summary>
        public bool IsConnectionReady
        {
            get
            {
                try
                {
                    return NetworkInterface.GetIsNetworkAvailable();
                }
                catch (NetworkInformationException)
                {
                    return false;
                }
            }
        }

        public string LoginButtonText
        {
            get { return LocExtension.GetString(IsLoggedIn ? "LogOut" : "LogIn"); }
        }

        public bool LoginButtonEnabled
        {
            get { return IsLoggedIn || IsConnectionReady; }
        }

        /// <summary>
        /// Takes up the token the settings hold; without one the option stays logged out.
        /// </summary>
        public virtual void LogIn()
        {
            SyncState();
            if (IsLoggedIn)
                OnTokenReceived();
            UpdateButtonsState();
        }

        /// <summary>
        /// Drops the token from the settings.
        /// </summary>
        public virtual void LogOut()
        {
            bool wasLoggedIn = IsLoggedIn;
            AccessToken = null;
            ApplicationSettings.Instance.Save();
            if (wasLoggedIn)
                TokenRevoked?.Invoke(this, EventArgs.Empty);
            UpdateButtonsState();
        }

        /// <summary>
        /// Re-reads the token from the settings.
        /// </summary>
        public virtual void SyncState()
        {
            NotifyPropertyChanged("AccessToken");
            NotifyPropertyChanged("IsLoggedIn");
        }

        public void UpdateButtonsState()
        {
            NotifyPropertyChanged("LoginButtonText");
            NotifyPropertyChanged("LoginButtonEnabled");
        }

        /// <summary>
        /// Stores a token a sign-in window handed back and takes it up.
        /// </summary>
        protected void AcceptToken(string token)
        {
            if (string.IsNullOrEmpty(token))
                return;
            AccessToken = token;
            ApplicationSettings.Instance.Save();
            SyncState();
            OnTokenReceived();
            UpdateButtonsState();
        }

        protected virtual void OnTokenReceived()
        {
            TokenReceived?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The value of name in a response such as "access_token=...&amp;expires_in=..." or a URL
        /// with such a query or fragment; null when it is not there.
        /// </summary>
        protected static string GetResponseValue(string responseData, string name)
        {
            if (string.IsNullOrEmpty(responseData))
                return null;
            string data = responseData;
            int start = data.IndexOfAny(new[] { '?', '#' });
            if (start >= 0)
                data = data.Substring(start + 1);
            foreach (string pair in data.Split('&', '#'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0 && pair.Substring(0, eq) == name)
                    return Uri.UnescapeDataString(pair.Substring(eq + 1));
            }
            return null;
        }
    }
}
