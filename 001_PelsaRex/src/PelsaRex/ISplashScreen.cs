/*
 * Startup screen contract that takes status messages and a load-complete signal.
 */
namespace PelsaRex
{
    public interface ISplashScreen
    {
        void AddMessage(string message);
        void LoadComplete();
    }
}
