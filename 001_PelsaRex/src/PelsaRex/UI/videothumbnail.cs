/*
 * Bindable thumbnail entry holding a second offset, an image source and a visibility flag.
 * ImageSource and IsVisible raise change notifications through Notifier, while FormattedSecond is
 * recomputed from Second on each read.
 */
using VD.Core.Common;
namespace PelsaRex.UI
{
    public class VideoThumbnail : Notifier
    {
        public string FormattedSecond
        {
            get
            {
                return VD.Core.Helpers.StringHelper.FormatDurationInSeconds(this.Second.ToString());
            }
        }
        public int Second { get; set; }
        private string _imageSource;
        public string ImageSource
        {
            get { return _imageSource; }
            set
            {
                _imageSource = value;
                this.NotifyPropertyChanged("ImageSource");
            }
        }
        private bool _isVisible = true;
        public bool IsVisible { get { return _isVisible; }
            set
            {
                _isVisible = value;
                this.NotifyPropertyChanged("IsVisible");
            }
        }

        public VideoThumbnail()
        {
            // Goes through the setter so a notification is raised even though the field already
            // starts true.
            this.IsVisible = true;
        }
    }
}
