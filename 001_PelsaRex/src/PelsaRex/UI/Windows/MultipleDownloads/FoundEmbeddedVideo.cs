using VD.Core.Common;

namespace PelsaRex.UI.Windows.MultipleDownloads
{
    /// <summary>
    /// A video found embedded in a page, and whether the user picked it for download.
    /// </summary>
    public class FoundEmbeddedVideo : Notifier
    {
        private bool _selected = true;

        public FoundEmbeddedVideo(string url)
        {
            Url = url;
        }

        public string Url { get; private set; }

        public bool Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                NotifyPropertyChanged("Selected");
            }
        }
    }
}
