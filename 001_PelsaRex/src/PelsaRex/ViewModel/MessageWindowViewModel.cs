/*
 * Backs a message dialog with OK, Cancel and two optional buttons, plus a "don't show again"
 * checkbox. Each button command writes a DialogResult into the inherited Result and then raises
 * the matching event, so a listener can read the final choice from Result inside its handler. The
 * disable-notification form of a result is picked only when DontShowAgain and
 * ShowAbilityToDisableNotifications are both true. Caption setters notify bindings, and the OK and
 * second optional captions also ask the host window to adjust the width of their buttons.
 */
using System;
using System.Windows;
using System.Windows.Input;
using VD.Core.Localization;
using PelsaRex.Instrumentation;
using PelsaRex.UI.Windows;


namespace PelsaRex.ViewModel
{
    public class MessageWindowViewModel: CustomDialogViewModel, IOkCancelViewModel, ICancelViewModel
    {
        /// <summary>
        /// Both captions start from the localized string table when the object is created, so the
        /// view shows a caption even if no setter is ever called.
        /// </summary>
        private string _cancelCaption = LocExtension.GetString("Cancel");
        private string _okCaption = LocExtension.GetString("Ok");

        public string _message;
        private bool _dontShowAgain;
        private string _optionCaption;
        private string _option2Caption;
        private bool _showAbilityToDisableNotifications;

        public event EventHandler CancelPressed;
        public event EventHandler OkPressed;
        public event EventHandler OptionPressed;
        public event EventHandler Option2Pressed;

        public MessageWindow Host { get; private set; }

        /// <summary>
        /// Host may be null; the caption setters check it before resizing, so the view model works
        /// without a window.
        /// </summary>
        public MessageWindowViewModel(MessageWindow wnd) : base()
        {
            Host = wnd;
            InitCommands();

        }

        public string OptionCaption
        {
            get => _optionCaption;
            set
            {
                _optionCaption = value;
                NotifyPropertyChanged("OptionCaption"); 
            }
        }

        /// <summary>
        /// Unlike OK and Cancel, this setter has no equality check, so assigning the same text
        /// still raises PropertyChanged and resizes the button again.
        /// </summary>
        public string Option2Caption
        {
            get => _option2Caption;
            set
            {
                _option2Caption = value;
                NotifyPropertyChanged("Option2Caption");
                if (Host != null)
                {
                    Host.SetOption2ButtonWidth(_option2Caption);
                }
            }
        }

        public string OkCaption
        {
            get => _okCaption;
            set
            {
                // The equality check makes assigning the current caption a no-op, so neither
                // PropertyChanged nor a resize happens.
                if (_okCaption != value)
                {
                    _okCaption = value;
                    NotifyPropertyChanged("OkCaption");
                    if (Host != null)
                    {
                        // Only the OK caption sets the right button's width; changing the Cancel
                        // or first optional caption resizes nothing.
                        Host.SetRightButtonWidth(_okCaption);
                    }
                }
            }
        }

        public string CancelCaption
        {
            get => _cancelCaption;
            set
            {
                if (_cancelCaption != value)
                {
                    _cancelCaption = value;
                    NotifyPropertyChanged("CancelCaption");
                }
            }
        }

        public ICommand CancelDialogCommand { get; private set; }

        public ICommand OkDialogCommand { get; private set; }

        public ICommand OptionDialogCommand { get; private set; }
        public ICommand Option2DialogCommand { get; private set; }

        public bool DontShowAgain
        {
            get => _dontShowAgain;
            set
            {
                if (_dontShowAgain != value)
                {
                    _dontShowAgain = value;
                    NotifyPropertyChanged("DontShowAgain");
                }
            }
        }

        public string Message
        {
            get => _message;
            set
            {
                if (_message != value)
                {
                    _message = value;
                    NotifyPropertyChanged("Message");
                }
            }
        }

        public bool ShowAbilityToDisableNotifications
        {
            get => _showAbilityToDisableNotifications;
            set
            {
                if (_showAbilityToDisableNotifications != value)
                {
                    _showAbilityToDisableNotifications = value;
                    NotifyPropertyChanged("ShowAbilityToDisableNotifications");
                }
            }
        }

        public ICommand TestCommand { get; private set; }

        private void ExecuteCancelDialogCommand(object obj)
        {
            // Example: DontShowAgain true with ShowAbilityToDisableNotifications false gives plain
            // Negative, so a checked box that the view does not offer cannot turn notifications
            // off.
            if (DontShowAgain && ShowAbilityToDisableNotifications)
            {
                Result = DialogResult.NegativeDisableNotification;
            }
            else
            {
                Result = DialogResult.Negative;
            }
            // Result is set before the event so handlers, which may close the dialog, already see
            // the final choice.
            CancelPressed?.Invoke(this, new EventArgs());
        }

        private void ExecuteConfirmDialogCommand(object obj)
        {
            if (DontShowAgain && ShowAbilityToDisableNotifications)
            {
                Result = DialogResult.PositiveDisableNotification;
            }
            else
            {
                Result = DialogResult.Positive;
            }
            OkPressed?.Invoke(this, new EventArgs());
        }

        private void ExecuteOptionDialogCommand(object obj)
        {
            if (DontShowAgain && ShowAbilityToDisableNotifications)
            {
                Result = DialogResult.OptionalDisableNotification;
            }
            else
            {
                Result = DialogResult.Optional;
            }

            OptionPressed?.Invoke(this, new EventArgs());
        }

        private void ExecuteOption2DialogCommand(object obj)
        {
            if (DontShowAgain && ShowAbilityToDisableNotifications)
            {
                Result = DialogResult.Optional2DisableNotification;
            }
            else
            {
                Result = DialogResult.Optional2;
            }

            Option2Pressed?.Invoke(this, new EventArgs());
        }

        private void InitCommands()
        {
            // Every can-execute predicate returns true, so the commands never disable their
            // buttons.
            OkDialogCommand = new RelayCommand(ExecuteConfirmDialogCommand, param => true);
            CancelDialogCommand = new RelayCommand(ExecuteCancelDialogCommand, param => true);
            OptionDialogCommand = new RelayCommand(ExecuteOptionDialogCommand, param => true);
            Option2DialogCommand = new RelayCommand(ExecuteOption2DialogCommand, param => true);
        }
    }
}
