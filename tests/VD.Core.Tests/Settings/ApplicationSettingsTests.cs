using System;
using System.Collections;
using System.Linq;
using VD.Core.Settings;
using VD.Core.Tests.Support;
using Xunit;

namespace VD.Core.Tests.Settings
{
    [Collection("network")]
    public class ApplicationSettingsTests
    {
        [Fact]
        public void SavedSettingsAreReadBackByANewLoad()
        {
            var settings = ApplicationSettings.Instance;
            var visited = new DateTime(2024, 5, 6, 7, 8, 9);
            string folder = "/music/" + Guid.NewGuid();
            settings.Language = "de";
            settings.DefaultCloseAction = ApplicationSettings.CloseActions.MinimizeToTray;
            settings.DownloadClosedCaptions = ApplicationSettings.DownloadCCChoice.NEVER;
            settings.CCNoPreferredLanguage = ApplicationSettings.NoPreferredLanguageOption.ShowSubtitleLanguages;
            settings.LHDT = visited;
            settings.LNC = 2;
            settings.MaxCacheFolderSizeBytes = 3L * 1024 * 1024 * 1024;
            settings.LastWindowWidth = 812.5;
            settings.FavoriteAudioDiskLocations.Add(folder);
            settings.SearchSites.Add("Vimeo");
            bool saved = false;
            EventHandler onSaved = (sender, e) => saved = true;
            settings.Saved += onSaved;
            try
            {
                settings.Save();
            }
            finally
            {
                settings.Saved -= onSaved;
            }
            Assert.True(saved);

            using (var newLoad = new NewLoad())
            {
                object loaded = newLoad.InstanceOf(typeof(ApplicationSettings));
                Assert.NotSame(settings, loaded);
                Func<string, object> read = name => loaded.GetType().GetProperty(name).GetValue(loaded);

                Assert.Equal("de", read(nameof(settings.Language)));
                Assert.Equal("MinimizeToTray", read(nameof(settings.DefaultCloseAction)).ToString());
                Assert.Equal("NEVER", read(nameof(settings.DownloadClosedCaptions)).ToString());
                Assert.Equal("ShowSubtitleLanguages", read(nameof(settings.CCNoPreferredLanguage)).ToString());
                Assert.Equal(visited, read(nameof(settings.LHDT)));
                Assert.Equal(2, read(nameof(settings.LNC)));
                Assert.Equal(3L * 1024 * 1024 * 1024, read(nameof(settings.MaxCacheFolderSizeBytes)));
                Assert.Equal(812.5, read(nameof(settings.LastWindowWidth)));
                Assert.Equal(settings.FavoriteAudioDiskLocations, ((IEnumerable)read(nameof(settings.FavoriteAudioDiskLocations))).Cast<string>());
                Assert.Equal(settings.SearchSites, ((IEnumerable)read(nameof(settings.SearchSites))).Cast<string>());
            }
        }
    }
}
