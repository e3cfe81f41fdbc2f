using VD.Core.Localization;
using Xunit;

namespace VD.Core.Tests.Localization
{
    public class LocalizationTests
    {
        [Fact]
        public void KeyWithTextGivesTheTextAndUnknownKeyGivesTheKey()
        {
            Assert.Equal("Unable to obtain the video information.", "UnableToObtainInitialInfo".GetString());
            Assert.Equal("NoSuchKey", LocExtension.GetString("NoSuchKey"));
            Assert.Equal("[NoSuchKey]", LocExtension.GetValue("NoSuchKey", "[{0}]"));
        }
    }
}
