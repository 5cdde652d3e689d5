using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VideoConvert.Tests
{
    static class Media
    {
        /// <summary>
        /// A video of the given seconds (two unless told) with a sine tone, made by the ffmpeg on the PATH from a lavfi
        /// source (320x240 unless told) and any further output options.
        /// </summary>
        public static string MakeVideo(string file, string lavfiVideo = "testsrc=size=320x240:rate=25", int seconds = 2, string options = "")
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (Process p = Process.Start(new ProcessStartInfo("ffmpeg", string.Format(
                "-nostdin -v error -y -f lavfi -i {0}:duration={2} -f lavfi -i sine=duration={2} -shortest {3} \"{1}\"", lavfiVideo, file, seconds, options)) { UseShellExecute = false }))
            {
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
            return file;
        }

        public static void WaitFor(Func<bool> done, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < end)
            {
                Thread.Sleep(200);
            }
            Assert.True(done());
        }
    }
}
