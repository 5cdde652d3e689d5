using System.Diagnostics;
using System.IO;
using System.Linq;
using RendaDex.Media.Constant;
using Xunit;

namespace VideoConvert.Tests
{
    public class FfmpegTests
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own random folder. The folder
        /// is never deleted.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), IDHelper.NewID());

        [Fact]
        public void VideoInformationReadsDurationWidthAndHeight()
        {
            double duration;
            int width, height;
            // Four hundred tags make ffmpeg print more than a pipe holds: it must not wait for the reader.
            string tags = string.Concat(Enumerable.Range(0, 400).Select(i => " -metadata t" + i + "=" + new string('x', 200)));
            string video = Media.MakeVideo(Path.Combine(folder, "a.mkv"), "testsrc=size=176x144:rate=25", 2, tags);
            Stopwatch watch = Stopwatch.StartNew();
            ffmpeg.TryGetVideoInformation(video, out duration, out width, out height);
            Assert.InRange(watch.Elapsed.TotalSeconds, 0, 60);
            // MakeVideo made two seconds, and 0.1 s either way allows for container rounding.
            Assert.InRange(duration, 1.9, 2.1);
            Assert.Equal(176, width);
            Assert.Equal(144, height);
        }

        [Fact]
        public void PreviewImageOfOneFlatColourIsRefused()
        {
            // A single flat colour gives no usable preview frame, so TryGetPreviewImage must
            // return false.
            string video = Media.MakeVideo(Path.Combine(folder, "blue.mp4"), "color=c=blue:size=320x240");
            Assert.False(ffmpeg.TryGetPreviewImage(video, Path.Combine(folder, "blue.jpg")));
        }
    }
}
