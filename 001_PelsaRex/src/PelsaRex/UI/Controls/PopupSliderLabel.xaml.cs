/*
 * A Popup whose IsShown property opens or closes it and, while shown, listens to the placement
 * target's QueryCursor event. Each query nudges HorizontalOffset up and back down, which makes the
 * popup recompute its position and follow a moving target. Show and Hide set IsOpen directly and
 * bypass that subscription.
 */
namespace PelsaRex.UI.Controls;

using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

public class PopupSliderLabel : Popup
{
    public static readonly DependencyProperty IsShownProperty =
        DependencyProperty.Register("IsShown", typeof(bool), typeof(PopupSliderLabel), new PropertyMetadata(false, IsOpenChangedCallback));

    /// <summary>
    /// Gets or sets a value indicating whether the popup is shown.
    /// </summary>
    /// <value>
    /// <c>true</c> if the popup is shown; otherwise, <c>false</c>.
    /// </value>
    public bool IsShown
    {
        get { return (bool)this.GetValue(IsShownProperty); }
        set { this.SetValue(IsShownProperty, value); }
    }

    private void OnPlacementTargetQueryCursor(object sender, QueryCursorEventArgs e)
    {
        // The net offset is unchanged; only the change itself matters.
        this.HorizontalOffset += 0.1;
        this.HorizontalOffset += -0.1;
    }

    private static void IsOpenChangedCallback(
        DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
    {
        PopupSliderLabel popup = (PopupSliderLabel)dependencyObject;
        // PlacementTarget must be set before IsShown changes, or subscribing to its event fails.
        UIElement tooltipTarget = popup.PlacementTarget;
        if ((bool)args.NewValue)
        {
            popup.IsOpen = true;
            tooltipTarget.QueryCursor += popup.OnPlacementTargetQueryCursor;
        }
        else
        {
            popup.IsOpen = false;
            tooltipTarget.QueryCursor -= popup.OnPlacementTargetQueryCursor;
        }
    }

    public void Show()
    {
        this.IsOpen = true;
    }

    public void Hide()
    {
        this.IsOpen = false;
    }
}
