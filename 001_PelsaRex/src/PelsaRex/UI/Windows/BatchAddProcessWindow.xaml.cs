/*
 * Code-behind for a dialog that builds its view, then sets a new BatchAddProcessViewModel as its
 * data context through the base ViewModel setter.
 */
namespace PelsaRex.UI.Windows
{
    using MahApps.Metro.Controls.Dialogs;
    using System.Windows;
    using PelsaRex.Instrumentation;
    using PelsaRex.ViewModel;

    /// <summary>
    /// Interaction logic for BatchAddProcessWindow.xaml
    /// </summary>
    public partial class BatchAddProcessWindow : BaseCustomDialog
    {
        public BatchAddProcessWindow()
        {
            InitializeComponent();
            this.ViewModel = new BatchAddProcessViewModel();
        }
    }
}
