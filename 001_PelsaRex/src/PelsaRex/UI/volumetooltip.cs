/*
 * Slider whose automatic drag tooltip shows the volume relative to NormalValue instead of the raw
 * value. It reaches the Slider base class's private tooltip through reflection and rewrites its
 * content when a drag starts and on each drag step.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Reflection;

namespace PelsaRex.UI
{
    public class VolumeToolTip : Slider
    {
        public int NormalValue { get; set; }
        private ToolTip _autoToolTip;

        private ToolTip AutoToolTip
        {
            get
            {
                // The private field is looked up once, then the result is cached.
                if (_autoToolTip == null)
                {
                    FieldInfo fi = typeof(Slider).GetField("_autoToolTip", BindingFlags.NonPublic | BindingFlags.Instance);
                    _autoToolTip = fi.GetValue(this) as ToolTip;
                }
                return _autoToolTip;
            }
            set { _autoToolTip = value; }
        }
        protected override void OnThumbDragDelta(DragDeltaEventArgs e)
        {
            // Runs after the base handler so the custom text replaces whatever the base handler
            // put in the tooltip.
            base.OnThumbDragDelta(e);
            FormatAutoToolTipContent();
        }

        protected override void OnThumbDragStarted(DragStartedEventArgs e)
        {
            base.OnThumbDragStarted(e);
            FormatAutoToolTipContent();
        }

        private void FormatAutoToolTipContent()
        {
            // With NormalValue 100, Value 150 shows "+50%" and Value 40 shows "-60%"; the minus
            // sign comes from the negative difference.
            if (Value == NormalValue)
            {
                AutoToolTip.Content = VD.Core.Localization.LocExtension.GetString("NormalVolumeLevel");
            }
            else if (Value > NormalValue)
            {
                AutoToolTip.Content = string.Format("+{0}%", (Value - NormalValue)*100/NormalValue);
            }
            else
            {
                AutoToolTip.Content = string.Format("{0}%", (Value - NormalValue) * 100 / NormalValue);
            }
        }
    }
}
