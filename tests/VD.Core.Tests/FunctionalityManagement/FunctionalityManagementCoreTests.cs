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
        public void TheFreeVersionRefusesThePlusFunctionsWithTheirWarningAndAllowsTheFreeOnes()
        {
            var core = FunctionalityManagementCore.Instance;
            var host = core.HostAssembly;
            core.HostAssembly = typeof(LicenseFactory).Assembly;
            try
            {
                int warnings = ConversionWarnings();

                Assert.Equal(ApplicationVersion.Free, core.Version);
                Assert.True(core.CheckAvailability(LimitedFunctions.RemoveRss));
                // As the Disk tab asks past the three daily conversions.
                Assert.False(core.CheckAvailability(LimitedFunctions.MaximumDailyConversionLimit, true));
                Assert.Equal(warnings + 1, ConversionWarnings());
            }
            finally
            {
                core.HostAssembly = host;
            }
        }

        private static int ConversionWarnings()
        {
            return LogManager.Instance.Count(l => l.Type == LogItemType.Warning && l.Description == LocExtension.GetString("LimitedConversions"));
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
