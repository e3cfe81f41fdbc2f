using System.ComponentModel;

namespace VD.Core.Common
{
    /// <summary>
    /// Base of the view models: tells bindings when one of their properties changed.
    /// </summary>
    public class Notifier : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the named property. Public, so a list can ask its items to
        /// refresh a computed property.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
