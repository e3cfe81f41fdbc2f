using System;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using VD.Core.Interfaces;
using VD.Core.Models;

namespace VD.Core.Common
{
    /// <summary>
    /// Watches whether the machine is connected and tells the apps when the connection goes or
    /// comes back, so they can pause and resume downloads. The state is read from the machine's
    /// network interfaces when they change and every half minute; no outside address is asked.
    /// </summary>
    public class NetworkManager : IIPAddressManager
    {
        private static readonly Lazy<NetworkManager> _instance = new Lazy<NetworkManager>(() => new NetworkManager().StartWatching());

        private static readonly TimeSpan CheckInterval = TimeSpan.FromSeconds(30);

        /// <summary>
        /// The address a proxy is tried on: the app's main video site.
        /// </summary>
        private const string ProxyTestUrl = "http://www.youtube.com/";

        private readonly object _stateLock = new object();
        private PclTimer _timer;

        /// <summary>
        /// Starts in the state the machine is in now.
        /// </summary>
        private NetworkManager()
        {
            ConnectionState = Probe() ? ConnectionStates.Available : ConnectionStates.Unavailable;
        }

        public static NetworkManager Instance => _instance.Value;

        public ConnectionStates ConnectionState { get; private set; }

        public event EventHandler InternetConnectionAvailableEvent;

        public event EventHandler InternetConnectionUnavailableEvent;

        /// <summary>
        /// Reads the state again and raises the matching event once when it changed.
        /// </summary>
        private void CheckConnection()
        {
            var state = Probe() ? ConnectionStates.Available : ConnectionStates.Unavailable;
            lock (_stateLock)
            {
                if (state == ConnectionState)
                {
                    return;
                }
                ConnectionState = state;
            }
            if (state == ConnectionStates.Available)
            {
                InternetConnectionAvailableEvent?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                InternetConnectionUnavailableEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Asks ProxyTestUrl through the given proxy. True when the site answers through it; false
        /// when the proxy can't be reached, wants other credentials (407) or can't reach the site
        /// (502-504), or nothing comes within 15 seconds.
        /// </summary>
        public bool TestProxy(ProxyParameters parameters)
        {
            if (parameters == null || string.IsNullOrEmpty(parameters.Address))
            {
                return false;
            }
            try
            {
                var proxy = parameters.Port > 0 ? new WebProxy(parameters.Address, parameters.Port) : new WebProxy(parameters.Address);
                if (!string.IsNullOrEmpty(parameters.Username))
                {
                    proxy.Credentials = new NetworkCredential(parameters.Username, parameters.Password);
                }
                var handler = new HttpClientHandler { Proxy = proxy, UseProxy = true, AllowAutoRedirect = false };
                using (var client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(15) })
                using (var response = Task.Run(() => client.GetAsync(ProxyTestUrl)).GetAwaiter().GetResult())
                {
                    int status = (int)response.StatusCode;
                    return status != 407 && (status < 502 || status > 504);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool Probe()
        {
            try
            {
                return NetworkInterface.GetIsNetworkAvailable();
            }
            catch (Exception)
            {
                return false;
            }
        }

        private NetworkManager StartWatching()
        {
            try
            {
                NetworkChange.NetworkAvailabilityChanged += (sender, e) => CheckConnection();
                NetworkChange.NetworkAddressChanged += (sender, e) => CheckConnection();
            }
            catch (Exception)
            {
                // Some platforms give no change notices; the timer below still sees changes.
            }
            _timer = new PclTimer(CheckInterval, CheckConnection).Start();
            return this;
        }
    }
}
