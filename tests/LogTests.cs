using System;
using System.IO;
using System.Reflection;
using System.Threading;
using RendaDex.Media.Constant;
using Xunit;

namespace VideoConvert.Tests
{
    public class LogTests
    {
        [Fact]
        public void PruningDeletesLogsOlderThanTwoDaysOnly()
        {
            string folder = Path.Combine(FileHelper.AssemblyFolder, "Logs");
            Directory.CreateDirectory(folder);
            string old = Path.Combine(folder, DateTime.Now.AddDays(-3).ToString("yyyy-MM-dd") + ".log");
            // This name has no dashes, unlike the three-day-old one. It and the undated name must
            // both survive pruning.
            string today = Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd") + ".log");
            string notDated = Path.Combine(folder, "notes.log");
            foreach (string f in new[] { old, today, notDated })
            {
                File.WriteAllText(f, "log");
            }
            // DeleteLogFolder is private static and reached by reflection. Renaming it or changing
            // its binding breaks this test at run time, not at build.
            typeof(App).GetMethod("DeleteLogFolder", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            Assert.False(File.Exists(old));
            Assert.True(File.Exists(today));
            Assert.True(File.Exists(notDated));
        }

        [Fact]
        public void UnhandledExceptionsAreLoggedWithTheirMessage()
        {
            // Random ids make the asserted text unique, since today's log file is shared with
            // other tests.
            string worker = "worker fault " + IDHelper.NewID(), window = "window fault " + IDHelper.NewID();
            // The file listeners must be added before the handlers run, or their entries never
            // reach today's log.
            NTrace.AddFileListeners(App.AppName_VideoConvert);
            // Both handlers are called with a null sender, so they must not rely on it.
            typeof(App).GetMethod("CurrentDomain_UnhandledException", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { null, new UnhandledExceptionEventArgs(new Exception(worker), false) });
            typeof(App).GetMethod("Application_ThreadException", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { null, new ThreadExceptionEventArgs(new Exception(window)) });
            string log = File.ReadAllText(Path.Combine(FileHelper.AssemblyFolder, "Logs", DateTime.Now.ToString("yyyy-MM-dd") + ".log"));
            Assert.Contains(worker, log);
            Assert.Contains(window, log);
        }
    }
}
