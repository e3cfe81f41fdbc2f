/*
 * Opens the bug-report form with one of two constructors. The first takes the main window, starts
 * with empty fields, limits the screenshot picker to image extensions and focuses the name box.
 * The second pre-fills the description, reproduction steps and problem type, and finds the main
 * window through Application.Current.
 */
using PelsaRex.ViewModel;
using PelsaRex.UI.Helpers;

using System.Windows;

namespace PelsaRex.UI.Windows
{
    /// <summary>
    /// Interaction logic for ReportABug.xaml
    /// </summary>
    public partial class ReportABug 
    {
        private MainWindow MainWindow;
        public ReportABug(MainWindow mainWindow) : base()
        {
            InitializeComponent();
            MainWindow = mainWindow;
            var vm = new ReportABugViewModel(mainWindow, string.Empty, string.Empty, string.Empty);
            ViewModel = vm;

            // The filter text is split on the pipe into a label and a semicolon-separated list of
            // patterns.
            fldBrowse.Filter = "Image files (*.jpg, *.jpeg, *.jpe, *.jfif, *.png, *.tiff, *.bmp, *.gif) | *.jpg; *.jpeg; *.jpe; *.jfif; *.png; *.tiff; *.bmp; *.gif";
            txtName.Focus();

        }
        public ReportABug(string shortDescription, string howToReproduce, string typeofProblem) : base()
        {
            InitializeComponent();
            // The `as` cast yields null if there is no current application or its main window is
            // another type, and that null goes to the view model.
            MainWindow = Application.Current?.MainWindow as MainWindow;
            var vm = new ReportABugViewModel(MainWindow, shortDescription,howToReproduce,typeofProblem);
            ViewModel = vm;
            

        }
    }
}
