namespace VD.Core.Enums
{
    /// <summary>
    /// The order of the history list.
    /// </summary>
    public enum HistorySort
    {
        Date,
        Duration,
        Name,
        Site
    }
}
