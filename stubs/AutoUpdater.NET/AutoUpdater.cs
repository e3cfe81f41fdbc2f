// Stand-in for AutoUpdater.NET: no update server is asked and no update window is shown. Start
// only keeps the address it was given, as if no update were available.
using System.Windows;

namespace AutoUpdaterDotNET
{
    public static class AutoUpdater
    {
        private static Window _owner;
        private static string _appCast;

        public static bool Synchronous { get; set; }

        public static void SetOwner(Window owner)
        {
            _owner = owner;
        }

        public static void Start(string appCast)
        {
            _appCast = appCast;
        }
    }
}
