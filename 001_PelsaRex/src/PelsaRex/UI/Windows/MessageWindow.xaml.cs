/*
 * Sizes the dialog's buttons so that each fits its caption. Each setter converts the button's font
 * size from pixels to points (size × 72 / 96) and measures the caption with
 * ImageHelper.GetStringLengthInPixels using that size and the font family name. The result becomes
 * the button's width. Only the OK setter moves another control: it places the cancel button
 * relative to the new OK width and returns that width. Empty captions collapse the two option
 * buttons to zero width.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using PelsaRex.ViewModel;


namespace PelsaRex.UI.Windows
{
    /// <summary>
    /// Interaction logic for MessageWindow.xaml
    /// </summary>
    public partial class MessageWindow 
    {
        public MessageWindow() : base()
        {
            InitializeComponent();
            // The view model receives the window itself, and it is created after
            // InitializeComponent so the named buttons already exist.
            ViewModel = new MessageWindowViewModel(this);
        }

        public double SetRightButtonWidth(string caption)
        {
            var rowHeigth = (float)(btnOK.FontSize * 72d / 96d);  // answer is (36px*72)/96 = 27pt
            var fontFamilyName = btnOK.FontFamily.ToString(); // the FontFamily as string

            btnOK.Width = PelsaRex.UI.Helpers.ImageHelper.GetStringLengthInPixels(caption, fontFamilyName, rowHeigth);
            // Canvas.Right is measured from the canvas's right edge, so the cancel button sits 30
            // units further in than the OK width; this only takes effect while btnCancel's parent
            // is a Canvas.
            btnCancel.SetValue(Canvas.RightProperty, btnOK.Width + 30);
            return btnOK.Width;

        }

        public void SetLeftButtonWidth(string caption)
        {
            var rowHeigth = (float)(btnCancel.FontSize * 72d / 96d);  // answer is (36px*72)/96 = 27pt
            var fontFamilyName = btnCancel.FontFamily.ToString(); // the FontFamily as string

            // Unlike the OK setter, this one neither repositions anything nor returns the width.
            btnCancel.Width = PelsaRex.UI.Helpers.ImageHelper.GetStringLengthInPixels(caption, fontFamilyName, rowHeigth);

        }

        public void SetOptionButtonWidth(string caption)
        {
            // A null or empty caption gives zero width, so the button takes no visible space
            // instead of being measured.
            if (string.IsNullOrEmpty(caption))
            {
                btnOption.Width = 0;
                return;
            }
            var rowHeigth = (float)(btnOption.FontSize * 72d / 96d);  // answer is (36px*72)/96 = 27pt
            var fontFamilyName = btnOption.FontFamily.ToString(); // the FontFamily as string

            btnOption.Width = PelsaRex.UI.Helpers.ImageHelper.GetStringLengthInPixels(caption, fontFamilyName, rowHeigth);

        }

        public void SetOption2ButtonWidth(string caption)
        {
            if (string.IsNullOrEmpty(caption))
            {
                btn2Option.Width = 0;
                return;
            }
            // Font size and family are read from btnOption, not btn2Option.
            var rowHeigth = (float)(btnOption.FontSize * 72d / 96d);  // answer is (36px*72)/96 = 27pt
            var fontFamilyName = btnOption.FontFamily.ToString(); // the FontFamily as string

            btn2Option.Width = PelsaRex.UI.Helpers.ImageHelper.GetStringLengthInPixels(caption, fontFamilyName, rowHeigth);

        }
    }
}
