using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace VD.Core.Common
{
    /// <summary>
    /// An observable list that also reports a change inside one of its items: while
    /// TrackItemPropertyChanges is on, an item's PropertyChanged is raised again as a Replace of
    /// that item in CollectionChanged. Items that don't notify are kept but not watched.
    /// </summary>
    public class ItemObservableCollection<T> : ObservableCollection<T>
    {
        public bool TrackItemPropertyChanges { get; set; } = true;

        protected override void InsertItem(int index, T item)
        {
            Watch(item);
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, T item)
        {
            Unwatch(this[index]);
            Watch(item);
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            Unwatch(this[index]);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
            {
                Unwatch(item);
            }
            base.ClearItems();
        }

        private void Watch(T item)
        {
            if (item is INotifyPropertyChanged notifying)
            {
                notifying.PropertyChanged += Item_PropertyChanged;
            }
        }

        private void Unwatch(T item)
        {
            if (item is INotifyPropertyChanged notifying)
            {
                notifying.PropertyChanged -= Item_PropertyChanged;
            }
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!TrackItemPropertyChanges)
            {
                return;
            }
            var item = (T)sender;
            int index = IndexOf(item);
            if (index < 0)
            {
                return;
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, item, index));
        }
    }
}
