/*
 * Four threads each add 500 labelled lines to the shared install log at once, and the lines are
 * counted afterwards to check that concurrent AddToLog calls lose or merge none.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using GrapeCity.Installers.Ultimate.Operations;
using GrapeCity.Installers.Ultimate.Variables;
using Xunit;

namespace Installer.Tests
{
    public class CommonOpsTests
    {
        [Fact]
        public void LogLinesFromSeveralThreadsAreAllKeptWithTheirLabels()
        {
            // Each thread captures its own index t, so the labels run from log-test-0 to
            // log-test-3.
            Thread[] threads = Enumerable.Range(0, 4).Select(t => new Thread(() =>
            {
                for (int i = 0; i < 500; i++)
                {
                    CommonOps.AddToLog(CommonOps.GetResourceString("LineLog"), "log-test-" + t);
                }
            })).ToArray();
            foreach (Thread thread in threads)
            {
                thread.Start();
            }
            foreach (Thread thread in threads)
            {
                thread.Join();
            }

            // 4 threads times 500 lines gives 2000; the pattern must match a whole line, so two
            // entries run together on one line would not be counted.
            Assert.Equal(2000, Regex.Matches(Global.InstallLog, @"^Line: log-test-\d\r?$", RegexOptions.Multiline).Count);
        }
    }
}
