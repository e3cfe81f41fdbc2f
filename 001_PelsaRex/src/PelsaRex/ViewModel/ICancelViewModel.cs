/*
 * Dialog view model contract that exposes a cancel command and a cancel event.
 */
using System;
using System.Windows.Input;

namespace PelsaRex.ViewModel
{
    public interface ICancelViewModel
    {
        event EventHandler CancelPressed;
        ICommand CancelDialogCommand { get; }
    }
}
