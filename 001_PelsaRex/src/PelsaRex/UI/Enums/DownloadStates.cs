/*
 * Download list filter values; All is zero and therefore the default.
 */
namespace PelsaRex.UI.Enums
{
    public enum DownloadStates
    {
        All,
        Active,
        Completed,
        Canceled
    }
}
