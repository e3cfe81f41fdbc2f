/*
 * View model for a dialog where the user picks a subtitle language from a supplied list. OK stores
 * the choice in ApplicationSettings, switches closed-caption downloading to immediate, saves the
 * settings and then raises OkPressed. Cancel only sets DialogResult to false and raises
 * CancelPressed. Both commands can always execute.
 */
using VD.Core.Localization;
using VD.Core.Settings;
using PelsaRex.Instrumentation;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace PelsaRex.ViewModel
{
    public class SubtitleLanguageWindowViewModel : CustomDialogViewModel, IOkCancelViewModel, ICancelViewModel
    {
        private bool _dialogResult;
        private List<SupportedLanguage> _languages;
        private bool _rememberChoice;
        private readonly ApplicationSettings _settings = ApplicationSettings.Instance;
        private SupportedLanguage _selectedLanguage;

        /// <summary>
        /// The list must hold at least one language: its first entry becomes the initial selection,
        /// and an empty list makes the indexer throw.
        /// </summary>
        public SubtitleLanguageWindowViewModel(List<SupportedLanguage> languages)
        {
            Languages = languages;
            InitCommands();
            SelectedLanguage = Languages[0];
        }

        public event EventHandler CancelPressed;
        public event EventHandler OkPressed;

        public ICommand CancelCommand { get; private set; }

        public bool DialogResult
        {
            get => _dialogResult;
            set
            {
                if (_dialogResult == value)
                    return;

                _dialogResult = value;
                NotifyPropertyChanged("DialogResult");
            }
        }

        public List<SupportedLanguage> Languages
        {
            get => _languages;
            set
            {
                _languages = value;
                NotifyPropertyChanged("Languages");
            }
        }

        public bool RememberChoice
        {
            get => _rememberChoice;
            set
            {
                _rememberChoice = value;
                NotifyPropertyChanged("RememberChoice");
            }
        }

        public SupportedLanguage SelectedLanguage
        {
            get => _selectedLanguage;
            set
            {
                _selectedLanguage = value;
                NotifyPropertyChanged("SelectedLanguage");
            }
        }

        public ICommand OkDialogCommand { get; private set; }
        public ICommand CancelDialogCommand { get; private set; }

        private void ExecuteCancelCommand(object param)
        {
            DialogResult = false;
            CancelPressed?.Invoke(this, new EventArgs());
        }

        private void InitCommands()
        {
            CancelCommand = new RelayCommand(ExecuteCancelCommand, param => true);
            OkDialogCommand = new RelayCommand(ExecuteOkCommand, param => true);
        }

        private void ExecuteOkCommand(object param)
        {
            DialogResult = true;

            // Select preffered language
            string preferedCode = SelectedLanguage.Code.ToString();

            // When the choice is remembered, the stored preferred code is the first code in
            // SupportedLanguages.Languages that shares the selected code's first two characters,
            // or the selected code itself when none matches. For example, with "en-GB" selected
            // and "en-US" listed first, "en-US" is stored. Both codes need at least two characters
            // or Substring throws.
            if (RememberChoice)
            {
                foreach (SupportedLanguage supported in SupportedLanguages.Languages)
                {
                    if (supported.Code.ToString().Substring(0, 2) == preferedCode.ToString().Substring(0, 2))
                    {
                        preferedCode = supported.Code.ToString();
                        break;
                    }
                }

                _settings.CCPreferredLanguage = preferedCode;
            }

            // The exact selected code is stored as the current language whether or not the choice
            // is remembered.
            _settings.CCLanguageSelected = SelectedLanguage.Code.ToString();
            _settings.DownloadClosedCaptionsImmediately = ApplicationSettings.DownloadCCChoice.Yes;
            _settings.Save();

            // OkPressed fires only after the settings are saved.
            OkPressed?.Invoke(this, new EventArgs());
        }
    }
}
