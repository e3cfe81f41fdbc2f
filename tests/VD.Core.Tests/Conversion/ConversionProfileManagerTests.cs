using System;
using VD.Core.Conversion;
using VD.Core.Models;
using VD.Core.Tests.Support;
using Xunit;

namespace VD.Core.Tests.Conversion
{
    [Collection("network")]
    public class ConversionProfileManagerTests
    {
        [Fact]
        public void ProfilesAreFoundByNameAndByIdentity()
        {
            var manager = ConversionProfileManager.Instance;

            var byIdentity = manager.FindById("VideoFHD");
            Assert.Equal(1080, byIdentity.Height);
            Assert.Same(byIdentity, manager.Find(byIdentity.Name));
            Assert.NotNull(manager.FindById(ConversionProfileManager.DEFAULT_PROFILE_ID));
            Assert.Null(manager.Find("No such profile"));
            Assert.Null(manager.FindById("NoSuchProfile"));
        }

        [Fact]
        public void ASavedCustomProfileIsThereAfterANewLoad()
        {
            var manager = ConversionProfileManager.Instance;
            var custom = new VideoConversionProfile { Name = "Phone " + Guid.NewGuid(), Identity = Guid.NewGuid().ToString("N"), FileFormat = "3gp", Height = 240 };
            manager.Profiles.Add(custom);
            manager.SaveProfiles();

            using (var newLoad = new NewLoad())
            {
                object loaded = newLoad.InstanceOf(typeof(ConversionProfileManager));
                object found = loaded.GetType().GetMethod(nameof(manager.FindById)).Invoke(loaded, new object[] { custom.Identity });

                Assert.Equal(custom.Name, found.GetType().GetProperty(nameof(custom.Name)).GetValue(found));
                Assert.Equal(240, found.GetType().GetProperty(nameof(custom.Height)).GetValue(found));
            }
            manager.Profiles.Remove(custom);
            manager.SaveProfiles();
        }
    }
}
