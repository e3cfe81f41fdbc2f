using System.Linq;
using VD.Core.Common;
using Xunit;

namespace VD.Core.Tests.Common
{
    public class UrlComparerTests
    {
        [Fact]
        public void LinksCopiedOutOfAScriptMatchTheRequestedOne()
        {
            const string requested = "https://r1.example/videoplayback?id=7&itag=18";

            Assert.Equal(requested, UrlComparer<string>.RemoveInvalidCharacters("https:\\/\\/r1.example\\/videoplayback?id=7\\u0026itag=18 "));
            Assert.Contains(requested, new[] { "\"https://r1.example/videoplayback?id=7&amp;itag=18\"" }, new UrlComparer<string>());
            Assert.DoesNotContain(requested, new[] { "https://r1.example/videoplayback?id=7&itag=22" }, new UrlComparer<string>());
        }
    }
}
