namespace PelsaRex.UI.Windows
{
    using Instrumentation;
    using MahApps.Metro.Controls;
    using MahApps.Metro.Controls.Dialogs;
    using System.Windows;
    using ViewModel;

    /// <summary>
    /// Base for MahApps dialogs whose view model also serves as the DataContext.
    /// </summary>
    public class BaseCustomDialog : CustomDialog
    {
        private CustomDialogViewModel _viewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="PelsaRex.UI.Windows.BaseCustomDialog" /> class.
        /// </summary>
        public BaseCustomDialog()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PelsaRex.UI.Windows.BaseCustomDialog" /> class.
        /// </summary>
        /// <param name="parentWindow">The parent window.</param>
        public BaseCustomDialog(MetroWindow parentWindow)
            : base(parentWindow)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PelsaRex.UI.Windows.BaseCustomDialog" /> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public BaseCustomDialog(MetroDialogSettings settings)
            : base(settings)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PelsaRex.UI.Windows.BaseCustomDialog" /> class.
        /// </summary>
        public BaseCustomDialog(MetroWindow parentWindow, MetroDialogSettings settings)
            : base(parentWindow, settings)
        {
        }

        public CustomDialogViewModel ViewModel
        {
            get { return _viewModel; }

            // Keeps DataContext in step with ViewModel. Assigning the same instance again does
            // nothing.
            protected set
            {
                if (_viewModel != value)
                {
                    _viewModel = value;
                    this.DataContext = _viewModel;
                }
            }
        }
    }
}
