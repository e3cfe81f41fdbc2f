using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace VD.Core.Models
{
    /// <summary>
    /// A list that XmlSerializer writes as its items and that tells its listeners when it
    /// changes, as the screens that show it need.
    /// </summary>
    public class SerializableList<T> : ObservableCollection<T>
    {
        public SerializableList()
        {
        }

        public SerializableList(IEnumerable<T> items)
            : base(items)
        {
        }
    }
}
