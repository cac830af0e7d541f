/*
 * Runs the ProcessOverwatch.exe that sits beside the test assembly with two process ids. It checks
 * that the watcher kills the second process once the first ends, and that it exits at once if an
 * argument is not a process id. Parallel runs are turned off for the whole assembly, so tests that
 * start, kill and share processes and settings never overlap.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenroZo.Tests
{
    public class ProcessOverwatchTests
    {
        private static string Watcher => Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "ProcessOverwatch.exe");

        private static Process Sleeper()
        {
            return Process.Start(new ProcessStartInfo("sleep", "60") { UseShellExecute = false });
        }

        [Fact]
        public void KillsTheSecondWhenTheFirstEnds()
        {
            var first = Sleeper();
            var second = Sleeper();
            try
            {
                var watch = Process.Start(new ProcessStartInfo(Watcher, first.Id + " " + second.Id) { UseShellExecute = false });
                // While the first process is alive, the watcher must still be running after 500
                // ms.
                Assert.False(watch.WaitForExit(500));

                first.Kill();

                Assert.True(watch.WaitForExit(5000));
                Assert.True(second.WaitForExit(2000));
            }
            finally
            {
                if (!second.HasExited) second.Kill();
            }
        }

        [Fact]
        public void ExitsAtOnceOnAWrongArgument()
        {
            var watch = Process.Start(new ProcessStartInfo(Watcher, "not-a-pid " + Process.GetCurrentProcess().Id) { UseShellExecute = false });
            Assert.True(watch.WaitForExit(5000));
        }
    }
}
