using System.Collections.Specialized;
using System.Linq;
using VD.Core.Clipboard;

namespace TelmeLin.TabControllers
{
	public partial class VDClipboardTabLogic
	{
		/// <summary>
		/// Keeps the list in step with the clipboard manager: a clip the Download tab's watcher adds
		/// shows at the top, a removed one leaves the list, and a cleared manager empties it.
		/// </summary>
		void Items_CollectionChanged (object sender, NotifyCollectionChangedEventArgs e)
		{
			mainController.BeginInvokeOnMainThread (() => {
				if (e.Action == NotifyCollectionChangedAction.Reset) {
					ClipsDatasource.Data.Clear ();
					unfilteredData.Clear ();
				}
				if (e.OldItems != null) {
					foreach (ClipboardItem item in e.OldItems) {
						ClipsDatasource.Data.RemoveAll (l => l.PageUrl == item.ItemURL);
						unfilteredData.RemoveAll (l => l.PageUrl == item.ItemURL);
					}
				}
				if (e.NewItems != null) {
					foreach (ClipboardItem item in e.NewItems) {
						if (ClipsDatasource.Data.FirstOrDefault (l => l.PageUrl == item.ItemURL) == null)
							AddItemToDatasource (item, true);
					}
				}
				ClipsList.ReloadData ();
				ClipsListTable.ReloadData ();
				mainController.ClipboardEmptyMessage.Hidden = ClipboardManager.Instance.Items.Count > 0;
				mainController.NotifyClipboardItems (unfilteredData.Count);
				mainController.StatusClipboard = SetStatusBar ();
			});
		}
	}
}
