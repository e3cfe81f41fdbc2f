/*
 * Code-behind for a license dialog whose data context is a LicenseModel built from this window and
 * the main window. Radio-button handlers switch between four collapsible sections: key, trial, buy
 * and recover. Each handler collapses the other three sections and animates the chosen one open to
 * a fixed height. The Next buttons of the buy and recover sections reuse the key handler to move
 * to the key section.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace PelsaRex.UI.Windows
{
    public partial class WindowLicense : Window
    {
        public WindowLicense(MainWindow mainWindow)
        {
            this.InitializeComponent();
            this.DataContext = new LicenseModel(this, mainWindow);
        }
        /// <summary>
        /// Opening animates from 0 to height over 250 ms, while closing jumps from the current
        /// ActualHeight to 0 with zero duration. An animation holds its end value over the local
        /// Height, so an earlier opening animation keeps its section open. Setting Height to 0
        /// alone would not collapse it; only this closing animation replaces the held value.
        /// </summary>
        private void StartAnimation(System.Windows.Controls.Grid grd, double height, bool show)
        {
            double from = show ? 0 : grd.ActualHeight;
            double to = show ? height : 0;
            double timeMs = show ? (double)250 : 0.0;
            DoubleAnimation heightanimation1 = new DoubleAnimation { From = from, To = to, Duration = TimeSpan.FromMilliseconds(timeMs) };
            grd.BeginAnimation(FrameworkElement.HeightProperty, heightanimation1);
        }

        private void rbKey_Click(object sender, RoutedEventArgs e)
        {
            grdTrial.Height = 0.0;
            grdBuy.Height = 0.0;
            grdRecover.Height = 0.0;
            this.StartAnimation(grdTrial, 0.0, false);
            this.StartAnimation(grdBuy, 0.0, false);
            this.StartAnimation(grdRecover, 0.0, false);
            // Open heights differ per section: key 100, trial 105, buy and recover 45.
            this.StartAnimation(grdKey, 100.0, true);
        }

        private void rbTrial_Click(object sender, RoutedEventArgs e)
        {
            grdKey.Height = 0.0;
            grdBuy.Height = 0.0;
            grdRecover.Height = 0.0;
            this.StartAnimation(grdKey, 0.0, false);
            this.StartAnimation(grdBuy, 0.0, false);
            this.StartAnimation(grdRecover, 0.0, false);
            this.StartAnimation(grdTrial, 105.0, true);
        }

        private void rbBuy_Click(object sender, RoutedEventArgs e)
        {
            grdKey.Height = 0.0;
            grdTrial.Height = 0.0;
            grdRecover.Height = 0.0;
            this.StartAnimation(grdKey, 0.0, false);
            this.StartAnimation(grdTrial, 0.0, false);
            this.StartAnimation(grdRecover, 0.0, false);
            this.StartAnimation(grdBuy, 45.0, true);
        }

        private void rdRecover_Click(object sender, RoutedEventArgs e)
        {
            grdKey.Height = 0.0;
            grdTrial.Height = 0.0;
            grdBuy.Height = 0.0;
            this.StartAnimation(grdKey, 0.0, false);
            this.StartAnimation(grdTrial, 0.0, false);
            this.StartAnimation(grdBuy, 0.0, false);
            this.StartAnimation(grdRecover, 45.0, true);
        }

        private void txtTrialName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
            }
        }

        private void txtTrialCode_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter submits a non-empty trial code through the model's ConfirmTrialCodeCommand
            // with a null parameter.
            if (e.Key == Key.Return && !string.IsNullOrEmpty(txtTrialCode.Text))
            {
                var model = this.DataContext as LicenseModel;
                model.ConfirmTrialCodeCommand.Execute(null);
            }
        }

        private void btnBuyNext_Click(object sender, RoutedEventArgs e)
        {
            this.rbKey_Click(rbKey, new RoutedEventArgs());
        }

        private void btnRecoverNext_Click(object obj, RoutedEventArgs e)
        {
            this.rbKey_Click(rbKey, new RoutedEventArgs());
        }
    }
}
