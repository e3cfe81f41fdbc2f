namespace TelmeLin.Common
{
	/// <summary>
	/// Watcher of the URLs the user visits. The main controller declares one but nothing in the app
	/// creates or reads it, so it has no members.
	/// </summary>
	public class UrlHistoryWatcher
	{
	}
}
