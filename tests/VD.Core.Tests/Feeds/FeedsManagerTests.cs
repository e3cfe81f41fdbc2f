using System.Linq;
using VD.Core.Feeds;
using VD.Core.Models;
using VD.Core.Tests.Support;
using Xunit;

namespace VD.Core.Tests.Feeds
{
    [Collection("network")]
    public class FeedsManagerTests
    {
        private const string FeedUrl = "http://vimeo.com/someone/videos/rss";

        [Fact]
        public void RefreshedRssFeedListsItsVideosAndMarksTheNewOnes()
        {
            using (var server = new WebServer())
            {
                server.UseAsProxy();
                server.Page(FeedUrl,
                    "<?xml version=\"1.0\"?><rss version=\"2.0\" xmlns:media=\"http://search.yahoo.com/mrss/\"><channel><title>someone</title>"
                    + "<item><title>Third</title><link>https://vimeo.com/3</link><pubDate>Wed, 03 Jan 2024 10:00:00 +0000</pubDate>"
                    + "<media:content url=\"https://player.vimeo.com/3\" duration=\"95\"><media:thumbnail url=\"https://i.vimeocdn.com/3.jpg\"/></media:content></item>"
                    + "<item><title>Second</title><link>https://vimeo.com/2</link><pubDate>Tue, 02 Jan 2024 10:00:00 +0000</pubDate></item>"
                    + "</channel></rss>",
                    "application/rss+xml");
                var description = new FeedDescription { Name = "someone", Location = new ResourceLocation(FeedUrl) };
                description.FeedItems.Add(new DownloadedFeedItems { Url = "https://vimeo.com/2", VideoName = "Second" });

                string continuation = string.Empty;
                bool apiError;
                var items = FeedsManager.DownloadFeedItemData(description, string.Empty, ref continuation, out apiError, false).ToList();

                Assert.False(apiError);
                Assert.Equal(new[] { "https://vimeo.com/3", "https://vimeo.com/2" }, items.Select(i => i.LinkUrl));
                Assert.Equal(new[] { "Third", "Second" }, items.Select(i => i.VideoName));
                Assert.Equal(new[] { true, false }, items.Select(i => i.IsNew));
                Assert.All(items, i => Assert.Same(description, i.Feed));
                Assert.Equal("https://i.vimeocdn.com/3.jpg", items[0].ThumnailUrl);
                Assert.Equal(95, items[0].Duration.TotalSeconds);
                Assert.Equal(2024, items[0].Published.Year);
                Assert.Single(description.FeedItems);
            }
        }
    }
}
