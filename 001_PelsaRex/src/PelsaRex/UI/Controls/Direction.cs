/*
 * Internal four-way direction values for the UI controls.
 */
namespace PelsaRex.UI.Controls
{
    internal enum Direction
    {
        Up,
        Down,
        Left,
        Right
    }
}
