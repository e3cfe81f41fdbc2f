using System;
using System.Collections.Generic;
using System.Linq;
using VD.Core.Enums;
using VD.Core.Models;
using VD.Core.Tests.Support;
using VD.Core.Video.Search;
using Xunit;

namespace VD.Core.Tests.Searchers
{
    [Collection("network")]
    public class YouTubeHTMLSearcherTests
    {
        [Fact]
        public void KeywordSearchReadsVideosFromTheResultsPage()
        {
            const string url = "https://www.youtube.com/results?pbj=1&search_query=funny+cats&sp=EgIQAQ%253D%253D";
            const string json = @"[{},{""response"":{""contents"":{""twoColumnSearchResultsRenderer"":{""primaryContents"":{""sectionListRenderer"":{""contents"":[
{""itemSectionRenderer"":{""contents"":[
{""videoRenderer"":{""videoId"":""vid12345678"",""title"":{""runs"":[{""text"":""Funny cats""}]},
""thumbnail"":{""thumbnails"":[{""url"":""http://img/1.jpg""}]},""lengthText"":{""simpleText"":""18:45""},
""descriptionSnippet"":{""runs"":[{""text"":""Cats.""}]}}},
{""continuationItemRenderer"":{""continuationEndpoint"":{""continuationCommand"":{""token"":""CT1""}}}}]}}]}}}}}}]";
            using (var server = new WebServer())
            {
                server.Page(url, json, "application/json");
                server.UseAsProxy();

                List<MovieInfo> results;
                bool found = new YouTubeHTMLSearcher().Search(SearchType.Keyword, "funny cats", null, out results);

                Assert.True(found);
                var video = Assert.Single(results);
                Assert.Equal("Funny cats", video.VideoName);
                Assert.Equal("https://www.youtube.com/watch?v=vid12345678", video.LinkUrl);
                Assert.Equal("http://img/1.jpg", video.ThumnailUrl);
                Assert.Equal(new TimeSpan(0, 18, 45), video.Duration);
                Assert.Equal("Cats.", video.Description);
                Assert.Equal("CT1", video.PageToken);
            }
        }

        [Fact]
        public void ChannelWithoutVideoCountKeepsTheChannelsAfterIt()
        {
            const string url = "https://www.youtube.com/results?pbj=1&search_query=cats&sp=CAASAhAC";
            const string json = @"[{},{""response"":{""contents"":{""twoColumnSearchResultsRenderer"":{""primaryContents"":{""sectionListRenderer"":{""contents"":[
{""itemSectionRenderer"":{""contents"":[
{""channelRenderer"":{""channelId"":""UC1"",""title"":{""simpleText"":""Cats Live""},""thumbnail"":{""thumbnails"":[{""url"":""//img/c1.jpg""}]}}},
{""channelRenderer"":{""channelId"":""UC2"",""title"":{""simpleText"":""Cat Tube""},""thumbnail"":{""thumbnails"":[{""url"":""//img/c2.jpg""}]},
""videoCountText"":{""runs"":[{""text"":""12""}]}}}]}}]}}}}}}]";
            using (var server = new WebServer())
            {
                server.Page(url, json, "application/json");
                server.UseAsProxy();

                List<MovieInfo> results;
                new YouTubeHTMLSearcher().Search(SearchType.Username, "cats", null, out results);

                Assert.Equal(new[] { "Cats Live", "Cat Tube" }, results.Select(r => r.VideoName));
            }
        }
    }
}
