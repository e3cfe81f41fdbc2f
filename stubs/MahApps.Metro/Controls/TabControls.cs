// Stand-in for MahApps.Metro's tab controls, progress bar and toggle switch: the plain WPF
// controls they extend, with the plain WPF look (no animation).
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MahApps.Metro.Controls
{
    public class MetroTabItem : TabItem
    {
    }

    public class MetroAnimatedTabControl : TabControl
    {
    }

    public class MetroProgressBar : ProgressBar
    {
    }

    public class ToggleSwitch : ToggleButton
    {
    }
}
