namespace VD.Core.Enums
{
    /// <summary>
    /// What a schedule plan lets run: downloads or conversions. DownloadScheduler and DOWNLOADER
    /// (the WPF app's names) are other names of Download.
    /// </summary>
    public enum ShedulerType
    {
        Download = 0,
        DownloadScheduler = Download,
        DOWNLOADER = Download,
        Conversion = 1
    }
}
