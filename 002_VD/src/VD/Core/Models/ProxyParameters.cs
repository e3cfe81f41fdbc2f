namespace VD.Core.Models
{
    /// <summary>
    /// An HTTP proxy to try out before it is saved in the settings.
    /// </summary>
    public class ProxyParameters
    {
        public string Address { get; set; }

        public int Port { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }
    }
}
