using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using VD.Core.ErrorManagement;
using VD.Core.Localization;
using VD.Core.Models;
using VD.Core.Tests.Support;
using VD.Core.Video.Resolvers;
using Xunit;

namespace VD.Core.Tests.Localization
{
    [Collection("network")]
    public class StringsResourceTests
    {
        [Fact]
        public void APrivateFacebookVideoIsLoggedWithTheSiteNameItsMessageTakes()
        {
            var logged = new List<string>();
            NotifyCollectionChangedEventHandler onAdd = (s, e) => logged.AddRange(e.NewItems.OfType<LogItem>().Select(l => l.Description));
            LogManager.Instance.CollectionChanged += onAdd;
            try
            {
                using (var server = new WebServer())
                {
                    server.Page("https://www.facebook.com/watch/?v=42", "<div class=\"_585r _50f4\">private</div>");
                    server.UseAsProxy();

                    new FaceBookResolver().GetInitialResourceInfo(new ResourceLocation("https://www.facebook.com/watch/?v=42"));
                }
            }
            finally
            {
                LogManager.Instance.CollectionChanged -= onAdd;
            }

            Assert.Contains("This video is private on Facebook and can't be downloaded.", logged);
        }

        [Fact]
        public void EveryKeyTheSourcesLookUpHasAnEntry()
        {
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "PelsaRex.sln")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            var lookup = new Regex(@"(?:LocExtension|ResourceManager)\s*\.\s*GetString\s*\(\s*""([^""]+)""\s*[,)]|""([^""]+)""\s*\.\s*GetString\s*\(\s*\)");
            var keys = new[] { "001_PelsaRex/src", "002_VD/src" }
                .SelectMany(d => Directory.EnumerateFiles(Path.Combine(root, d), "*.cs", SearchOption.AllDirectories))
                .SelectMany(f => lookup.Matches(File.ReadAllText(f)).Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value))
                .Distinct();

            // A .resources file keeps one name per spelling ignoring case: "OK" has no entry of its
            // own, and the key itself is the text of "Ok".
            var entries = Resources.ResourceManager.GetResourceSet(CultureInfo.InvariantCulture, true, true);
            Assert.Equal(new string[0], keys.Where(k => entries.GetString(k, true) == null).ToArray());
        }
    }
}
