using System;
using System.Threading;
using Xunit;

namespace VD.Core.Tests.Support
{
    internal static class Wait
    {
        /// <summary>
        /// Returns once the condition holds; fails the test when it still does not after 30 seconds.
        /// </summary>
        internal static void For(Func<bool> condition)
        {
            var until = DateTime.Now.AddSeconds(30);
            while (!condition())
            {
                Assert.True(DateTime.Now < until, "timed out");
                Thread.Sleep(20);
            }
        }
    }
}
