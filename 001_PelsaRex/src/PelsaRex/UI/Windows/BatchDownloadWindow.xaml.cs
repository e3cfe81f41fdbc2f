/*
 * Code-behind for a batch download dialog. Its view model receives a conversion profile together
 * with either a list of video addresses or a single playlist address.
 */
namespace PelsaRex.UI.Windows
{
    using MahApps.Metro.Controls.Dialogs;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using VD.Core.Common;
    using VD.Core.ErrorManagement;
    using VD.Core.Helpers;
    using VD.Core.Interfaces;
    using VD.Core.Models;
    using VD.Core.Settings;
    using VD.Core.Video;
    using PelsaRex.ViewModel;

    /// <summary>
    /// Interaction logic for BatchDownloadWindow.xaml
    /// </summary>
    public partial class BatchDownloadWindow : BaseCustomDialog
    {
        public BatchDownloadWindow(IList<string> urls, VideoConversionProfile conversionProfile)
        {
            InitializeComponent();
            this.ViewModel = new BatchDownloadViewModel(urls, conversionProfile);
        }

        public BatchDownloadWindow(string playlistUrl, VideoConversionProfile conversionProfile)
        {
            // Here the view model is set before InitializeComponent, the reverse of the other
            // constructor, so the data context already exists when the XAML loads.
            this.ViewModel = new BatchDownloadViewModel(playlistUrl, conversionProfile);
            InitializeComponent();
        }

        private IList<string> GetPlaylistContent(string playlistUrl)
        {
            LogManager.Instance.Add(new LogItem { Type = LogItemType.Loading, Occured = DateTime.Now, TaskEventType = TaskEventType.None, Description = "Extracting playlist videos. Please, wait..." });
            // Looks up a handler for the playlist address and creates its downloader type by
            // reflection, which needs a public parameterless constructor.
            PlaylistDownloadHandler ph = VideoDownloadExtension.GetPlaylistDownloader(playlistUrl);
            IPlaylistDownloader pd = (IPlaylistDownloader)Activator.CreateInstance(ph.Type);
            LogManager.Instance.Add(new LogItem { Type = LogItemType.Ok, Occured = DateTime.Now, TaskEventType = TaskEventType.None, Description = "Playlist videos extraction finished" });
            // ToList reads all items here, so the caller gets a fixed list.
            return pd.GetPlaylistItems(playlistUrl, false).ToList();
        }
    }
}
