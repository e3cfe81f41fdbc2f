namespace VD.Core.Enums
{
    /// <summary>
    /// The state of the main window, with the values of the WPF window states.
    /// </summary>
    public enum WindowState
    {
        Normal = 0,
        Minimized = 1,
        Maximized = 2
    }
}
