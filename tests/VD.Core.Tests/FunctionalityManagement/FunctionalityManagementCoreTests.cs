using System.Linq;
using VD.Core.ErrorManagement;
using VD.Core.FunctionalityManagement;
using VD.Core.Localization;
using Xunit;

namespace VD.Core.Tests.FunctionalityManagement
{
    [Collection("network")]
    public class FunctionalityManagementCoreTests
    {
        [Fact]
        public void TheFreeVersionRefusesConversionsPastTheDailyThreeAndAllowsThemBefore()
        {
            var core = FunctionalityManagementCore.Instance;
            core.HostAssembly = typeof(LicenseFactory).Assembly;
            int warnings = FeedWarnings();

            Assert.Equal(ApplicationVersion.Free, core.Version);
            // As the Disk tab asks: with two conversions done today, one more file passes, two do not.
            Assert.True(Allowed(2, 1));
            Assert.False(Allowed(2, 2));
            Assert.True(core.CheckAvailability(LimitedFunctions.RemoveRss));
            Assert.False(core.CheckAvailability(LimitedFunctions.ADD_SUBSCRIPTIONS, true));
            Assert.Equal(warnings + 1, FeedWarnings());
        }

        private static int FeedWarnings()
        {
            return LogManager.Instance.Count(l => l.Type == LogItemType.Warning && l.Description == LocExtension.GetString("LimitedFeeds"));
        }

        private static bool Allowed(int convertedToday, int files)
        {
            return !(files + convertedToday > 3
                && !FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.MaximumDailyConversionLimit));
        }
    }

    /// <summary>
    /// The host's licence check, as the licence servers answer it here: nothing is genuine.
    /// </summary>
    internal static class LicenseFactory
    {
        public static RefusedLicense LicenseHelper { get; } = new RefusedLicense();
    }

    internal class RefusedLicense
    {
        public bool IsGenuine => false;

        public bool IsTrialActivated => false;
    }
}
