using VD.Core.Common;

namespace PelsaRex.ViewModel
{
    /// <summary>
    /// One entry of the output file name menu: a placeholder (FormatTemplate) and the text that
    /// explains it; an entry that is not enabled is a heading.
    /// </summary>
    public class OutputFileFormatViewModel : Notifier
    {
        private bool _isSelected;
        private bool _isEnabled = true;

        public string Text { get; set; }

        public string FormatTemplate { get; set; }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                NotifyPropertyChanged("IsEnabled");
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }
    }
}
