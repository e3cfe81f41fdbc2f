using VD.Core.Common;
using VD.Core.Enums;

namespace PelsaRex.ViewModel
{
    /// <summary>
    /// What a sign-in window got back from the site (ResponseData: the final address or the
    /// response text with the token), for the integration option to take the token from.
    /// </summary>
    public class WABViewModel : Notifier
    {
        private string _responseData = string.Empty;

        public WABViewModel(WebAuthenticationType authenticationType)
        {
            AuthenticationType = authenticationType;
        }

        public WebAuthenticationType AuthenticationType { get; private set; }

        public string ResponseData
        {
            get { return _responseData; }
            set
            {
                _responseData = value ?? string.Empty;
                NotifyPropertyChanged("ResponseData");
            }
        }
    }
}
