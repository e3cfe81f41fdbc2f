/*
 * Builds the list of embedded video links found on a page for a selection dialog. The constructor
 * stores the links, wires two commands and sets the window title, then starts initVideos.
 * initVideos runs synchronously up to its await, so the constructor can return before Videos is
 * published. A feature check may cap the list and show a warning dialog. The view selects all or
 * none through ChangeSelection and reports the outcome through CloseDialogCommand, which raises
 * DialogClosed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using VD.Core.Common;
using VD.Core.Enums;
using VD.Core.FunctionalityManagement;
using PelsaRex.Instrumentation;
using PelsaRex.UI.Helpers;
using PelsaRex.UI.Windows;
using PelsaRex.UI.Windows.MultipleDownloads;
using VD.Core.Localization;

namespace PelsaRex.ViewModel
{
    public class DetectedEmbeddedWindowViewModel : Notifier
    {
        #region Construction, Initialization

        public DetectedEmbeddedWindowViewModel(IEnumerable<string> links, string domain)
        {
            _links = links;
            _domain = domain;
            // Both commands can always execute.
            CloseDialogCommand = new RelayCommand(this.ExecuteCloseDialogCommand, param => true);
            ChangeSelection = new RelayCommand(this.changeSelection, param => true);
            WindowTitle = LocExtension.GetString("VideoLinksFound") + " " + domain;
            initVideos();
        }
		
		/// <summary>
		/// Links at index 0 to 3 are always added. From the fifth link on, each one needs
		/// CheckAvailability to pass, and the first failure stops the loop. Example: with six links
		/// and the check failing, four videos are added and counter ends at 4.
		/// </summary>
		async void initVideos()
		{
			_videos = new List<FoundEmbeddedVideo>();
			int counter = 0;
			foreach (string url in _links)
			{
				if (counter > 3)
				{
					if (!FunctionalityManagementCore.Instance.CheckAvailability(
							LimitedFunctions.EmbeddedVideoAnalysing, false))
					{
						break;
					}
				}
                _videos.Add(new FoundEmbeddedVideo(url));
				counter++;
			}
			// This branch runs whenever more than three videos were added, whether or not the loop
			// was cut short.
			if (counter > 3)
			{
				if (FunctionalityManagementCore.Instance.Version == ApplicationVersion.LimitedNew)
				{
					UI.Windows.DialogResult dialogResult = await UIHelper.ShowPlusFeaturesWarning(PlusFeatureWarnings.EmbeddedDetectionLimitation);
					if (dialogResult == UI.Windows.DialogResult.Positive)
					{
						MainWindow window = (MainWindow)(App.Current).MainWindow;
						if (window != null)
						{
							window.Register();
							// Returning here skips the Videos assignment, so no change
							// notification is raised for the list, although the field already
							// holds it.
							return;
						}
					}
					else if (dialogResult == UI.Windows.DialogResult.Negative)
					{
						//visit appropriate site
						Process.Start("https://www.product.example/features");
					}
				}
			}
            // The field was filled at the start, so this assignment mainly raises the Videos
            // notification that refreshes bindings.
            Videos = _videos;
		}

        void changeSelection(object param)
        {
            if (Videos == null) return;
            // param must be a boxed bool; null or any other type makes this unboxing throw.
            bool select = (bool)param;
            foreach (var vid in Videos)
            {
                vid.Selected = select;
            }
        }

        #endregion

        #region Execution and CanExecute methods

        void ExecuteCloseDialogCommand(object param)
        {
            // A bool param is passed through unchanged. Otherwise only a string equal to "true",
            // ignoring case, gives true. Example: "TRUE" gives true, while "yes" or null gives
            // false.
            DialogClosed?.Invoke(this, param is bool download ? download : "True".Equals(param as string, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Raised by CloseDialogCommand; true when the selected videos are to be downloaded.
        /// </summary>
        public event EventHandler<bool> DialogClosed;

        #endregion

        #region Properties and Private Members

        private readonly IEnumerable<string> _links;
        private readonly string _domain;

        private List<FoundEmbeddedVideo> _videos;
        public List<FoundEmbeddedVideo> Videos
        {
            get { return _videos; }
            set
            {
                _videos = value;
                NotifyPropertyChanged("Videos");
            }
        }

        public ICommand CloseDialogCommand { get; private set; }
        public ICommand ChangeSelection { get; private set; }



        private string _windowTitle;
        public string WindowTitle
        {
            get { return _windowTitle; }
            set
            {
                _windowTitle = value;
                NotifyPropertyChanged("WindowTitle");
            }
        }
        #endregion

    }
}
