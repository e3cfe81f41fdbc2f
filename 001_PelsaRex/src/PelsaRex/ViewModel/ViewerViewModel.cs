/*
 * View model for a viewer dialog whose cancel command is enabled only while CanBeClosed is true.
 * Cancelling clears CanBeClosed, which disables the command, and then raises CancelPressed.
 */
using PelsaRex.Instrumentation;
using System;
using System.Windows.Input;

namespace PelsaRex.ViewModel
{
    internal class ViewerViewModel : CustomDialogViewModel, ICancelViewModel
    {
        public ViewerViewModel()
        {
            InitCommands();
        }

        public event EventHandler CancelPressed;

        public bool CanBeClosed { get => _canBeClosed; set { if (_canBeClosed == value) return; _canBeClosed = value; NotifyPropertyChanged("CanBeClosed"); } }

        public ICommand CancelDialogCommand { get; private set; }

        private void ExecuteCancelDialogCommand(object obj)
        {
            CanBeClosed = false;
            CancelPressed?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Public entry that runs the cancel steps directly, without the command's CanBeClosed
        /// check.
        /// </summary>
        public void ExecuteCancelCommand()
        {
            ExecuteCancelDialogCommand(null);
        }

        private void InitCommands()
        {
            CancelDialogCommand = new RelayCommand(ExecuteCancelDialogCommand, param => CanBeClosed);
        }

        private bool _canBeClosed;
    }
}
