using System.IO;
using RendaDex.Media.Constant;
using Xunit;

namespace VideoConvert.Tests
{
    public class FfmpegTests
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), IDHelper.NewID());

        [Fact]
        public void VideoInformationReadsDurationWidthAndHeight()
        {
            double duration;
            int width, height;
            ffmpeg.TryGetVideoInformation(Media.MakeVideo(Path.Combine(folder, "a.mp4"), "testsrc=size=176x144:rate=25"), out duration, out width, out height);
            Assert.InRange(duration, 1.9, 2.1);
            Assert.Equal(176, width);
            Assert.Equal(144, height);
        }

        [Fact]
        public void PreviewImageOfOneFlatColourIsRefused()
        {
            string video = Media.MakeVideo(Path.Combine(folder, "blue.mp4"), "color=c=blue:size=320x240");
            Assert.False(ffmpeg.TryGetPreviewImage(video, Path.Combine(folder, "blue.jpg")));
        }
    }
}
