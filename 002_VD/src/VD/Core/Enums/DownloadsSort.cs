namespace VD.Core.Enums
{
    /// <summary>
    /// The order of the downloads list; ByPriority is the queue's own order.
    /// </summary>
    public enum DownloadsSort
    {
        ByPriority,
        ByName,
        ByLength,
        ByCategory,
        ByDateCreation
    }
}
