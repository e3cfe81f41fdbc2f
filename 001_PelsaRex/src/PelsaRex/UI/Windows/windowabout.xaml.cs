/*
 * Code-behind for the About window: after loading its XAML, it sets an AboutWindowModel, built
 * from this window and the main window, as the binding source.
 */
using System.Windows;
using System.Windows.Controls;
using PelsaRex.Instrumentation;

namespace PelsaRex.UI.Windows
{
    /// <summary>
    /// Interaction logic for WindowAbout.xaml
    /// </summary>
    public partial class WindowAbout : Window
    {
        public WindowAbout(MainWindow mainWindow)
        {
            InitializeComponent();
            this.DataContext = new AboutWindowModel(this, mainWindow);
        }
    }
}
