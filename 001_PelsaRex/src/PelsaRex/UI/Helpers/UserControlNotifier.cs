/*
 * A UserControl base implementing INotifyPropertyChanged: derived controls call
 * NotifyPropertyChanged from a setter, CallerMemberName supplies the property name, and the event
 * starts with an empty handler.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace PelsaRex.UI.Helpers
{
    public class UserControlNotifier : UserControl, INotifyPropertyChanged
    {
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

    }
}
