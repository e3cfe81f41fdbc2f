/*
 * Opens the subtitle language dialog and, on every construction, stores and saves the
 * auto-captions choice before the view model gets the language list.
 */
using System.Collections.Generic;
using System.Windows;
using VD.Core.Localization;
using VD.Core.Settings;
using PelsaRex.ViewModel;

namespace PelsaRex.UI.Windows
{
    public partial class SubtitleLanguageWindow : BaseCustomDialog
    {
        public SubtitleLanguageWindow(List<SupportedLanguage> languages)
        {
            this.InitializeComponent();

            // We should pre-select Auto CC option
            ApplicationSettings.Instance.DownloadClosedCaptionsImmediately = ApplicationSettings.DownloadCCChoice.AUTO_CAPTIONS;
            // Saving here persists the forced choice even if the dialog is then cancelled.
            ApplicationSettings.Instance.Save();

            ViewModel = new SubtitleLanguageWindowViewModel(languages);
        }
    }
}
