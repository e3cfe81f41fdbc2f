/*
 * Code-behind for a dialog that sets its data context directly to a
 * DetectedEmbeddedWindowViewModel built from the given links and domain.
 */
namespace PelsaRex.UI.Windows
{
    using MahApps.Metro.Controls.Dialogs;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using PelsaRex.ViewModel;

    /// <summary>
    /// Interaction logic for DetectedEmbeddedWindow.xaml
    /// </summary>
    public partial class DetectedEmbeddedWindow : CustomDialog
    {
        public DetectedEmbeddedWindow(IEnumerable<string> links, string domain)
        {
            InitializeComponent();
            this.DataContext = new DetectedEmbeddedWindowViewModel(links, domain);
        }
    }
}
