namespace VD.Core.ErrorManagement
{
    /// <summary>
    /// What a task's entry says happened to its video. The screens' other names for the same
    /// outcome are the same value.
    /// </summary>
    public enum LogItemStatus
    {
        None,
        Downloaded,
        Converted,
        Stopped,

        /// <summary>
        /// The entry only carries data (such as a copied address) and is not an outcome.
        /// </summary>
        IgnoreFlag,

        DownloadCompleted = Downloaded,
        Completed = Downloaded,
        ConversionCompleted = Converted
    }
}
