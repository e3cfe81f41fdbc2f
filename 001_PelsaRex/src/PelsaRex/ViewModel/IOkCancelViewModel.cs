/*
 * Extends the cancel contract with an OK command and an OK event.
 */
using System;
using System.Windows.Input;

namespace PelsaRex.ViewModel
{
    public interface IOkCancelViewModel : ICancelViewModel
    {
        event EventHandler OkPressed;
        ICommand OkDialogCommand { get; }
    }
}
