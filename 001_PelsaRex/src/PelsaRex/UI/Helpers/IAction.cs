/*
 * Generic action that takes a sender and a parameter and returns an untyped result.
 */
namespace PelsaRex.UI.Helpers
{
    public interface IAction
    {
        object Execute(object sender, object parameter);
    }
}
