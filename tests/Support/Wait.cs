using System;
using System.Diagnostics;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests.Support
{
    /// <summary>
    /// Bounded polling for states that worker threads reach.
    /// </summary>
    public static class Wait
    {
        /// <summary>
        /// Waits until condition holds and fails the test after timeoutSeconds.
        /// </summary>
        public static void Until(Func<bool> condition, double timeoutSeconds = 10, string what = null)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed.TotalSeconds < timeoutSeconds, "timed out waiting for " + (what ?? "condition"));
                Thread.Sleep(50);
            }
        }
    }
}
