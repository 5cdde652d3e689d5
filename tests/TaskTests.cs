using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using DBServiceClient.DBClient;
using RendaDex.Media.Constant;
using RendaDex.Media.Model.NetWork;
using Xunit;

namespace VideoConvert.Tests
{
    /// <summary>
    /// Starts the DB service stand-in, registers the Format Factory stand-in and runs the worker, as the README says.
    /// </summary>
    public class WorkerFixture : IDisposable
    {
        readonly Process db;

        public WorkerFixture()
        {
            // Under Mono, in the tests' AppDomain, the first SOAP call hides appSettings from later reads: the
            // settings are read (and kept by App) first.
            Assert.True(App.Interval > 0 && App.ConvertTimeout > 0);
            using (Process register = Process.Start(new ProcessStartInfo(Path.Combine(FileHelper.AssemblyFolder, "FormatFactory.exe")) { UseShellExecute = false }))
            {
                register.WaitForExit();
            }
            db = Process.Start(new ProcessStartInfo(Path.Combine(FileHelper.AssemblyFolder, "DBService.exe")) { UseShellExecute = false });
            Media.WaitFor(() =>
            {
                try
                {
                    return App.DB.GetResouce("/opt/resources/none") == null;
                }
                catch (System.Net.WebException)
                {
                    return false;
                }
            }, 30);
            // The worker starts only after the DB answers and Format Factory is registered.
            SvcManager.StartThread();
        }

        public void Dispose()
        {
            SvcManager.StopThread();
            db.Kill();
            db.Dispose();
        }
    }

    public class TaskTests : IClassFixture<WorkerFixture>
    {
        /// <summary>
        /// Every test instance gets a new random root, so source and target names never clash
        /// between tests.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), IDHelper.NewID(), "opt", "resources", "v");

        /// <summary>
        /// Drops the task into the watch folder and waits until the worker has taken it; returns the task file's name.
        /// </summary>
        static string Run(VideoConvertModel task)
        {
            // A unique .tk name per task. The same name is later looked for in the error folder.
            string taskFile = Path.Combine(App.WatchFolder, IDHelper.NewID() + ".tk");
            using (StreamWriter writer = new StreamWriter(taskFile))
            {
                new XmlSerializer(typeof(VideoConvertModel)).Serialize(writer, task);
            }
            // The task file leaving the watch folder is the only sign that the worker has taken
            // it. 180 s covers the conversion itself.
            Media.WaitFor(() => !File.Exists(taskFile), 180);
            return Path.GetFileName(taskFile);
        }

        /// <summary>
        /// The temporary files of the worker's steps, directly in the temporary folder.
        /// </summary>
        static int TempFiles()
        {
            // Only top-level files in the temp folder are counted. Test videos sit in subfolders,
            // and tests run one at a time, so before and after counts compare.
            return new[] { "*.flv", "*.mp4", "*.jpg" }.Sum(pattern => Directory.GetFiles(Path.GetTempPath(), pattern).Length);
        }

        [Fact]
        public void TaskGivesFlvMp4AndJpgAndSavesTheRecord()
        {
            string source = Media.MakeVideo(Path.Combine(folder, "a.avi"));
            string target = Path.Combine(folder, "a.mp4");
            // Counted before the run, so the later equality proves the worker removed its
            // temporary files.
            int temps = TempFiles();
            string name = Run(new VideoConvertModel
            {
                SourceFile = source,
                Flv = target + ".preview.flv",
                Mp4 = target + ".preview.mp4",
                Jpg = target + ".preview.jpg"
            });
            // A task file missing from the error folder means the task succeeded.
            Assert.False(File.Exists(Path.Combine(App.ErrorFolder, name)));
            double duration;
            int width, height;
            ffmpeg.TryGetVideoInformation(target, out duration, out width, out height);
            Assert.True(duration > 0 && width == 320 && height == 240);
            ffmpeg.TryGetVideoInformation(target + ".preview.flv", out duration, out width, out height);
            Assert.True(duration > 0 && width == 320 && height == 240);
            Assert.True(new FileInfo(target + ".preview.jpg").Length > 0);
            // DeleteSource is not set, so the source must remain.
            Assert.True(File.Exists(source));
            Assert.Equal(temps, TempFiles());
            // Reread because duration was last set from the FLV preview. The record's Duration
            // must equal the target's.
            ffmpeg.TryGetVideoInformation(target, out duration, out width, out height);
            // The record is keyed by the target's virtual path, not the source's.
            ResourceModel record = App.DB.GetResouce(SvcManager.ToVirtualPath(target));
            Assert.Equal(SvcManager.ToVirtualPath(target), record.Path);
            Assert.Equal(".mp4", record.Extension);
            Assert.Equal(1, record.State);
            Assert.Equal((decimal)duration, record.Duration);
        }

        [Fact]
        public void Mp4SourceWithMp4AloneIsCopiedToItsTarget()
        {
            string source = Media.MakeVideo(Path.Combine(folder, "b.mp4"));
            long size = new FileInfo(source).Length;
            string name = Run(new VideoConvertModel { SourceFile = source, Mp4 = source + ".preview.mp4", DeleteSource = true });
            Assert.False(File.Exists(Path.Combine(App.ErrorFolder, name)));
            // Here the source is also the target. Even with DeleteSource set it must remain, with
            // its size unchanged.
            Assert.Equal(size, new FileInfo(source).Length);
            Assert.Equal(1, App.DB.GetResouce(SvcManager.ToVirtualPath(source)).State);
        }

        [Fact]
        public void Mp4SourceWithoutMp4StaysAsItsOwnTarget()
        {
            string source = Media.MakeVideo(Path.Combine(folder, "e.mp4"));
            long size = new FileInfo(source).Length;
            string name = Run(new VideoConvertModel { SourceFile = source, Jpg = source + ".preview.jpg" });
            Assert.False(File.Exists(Path.Combine(App.ErrorFolder, name)));
            // With no Mp4 requested, the MP4 source is left untouched as the target, and only the
            // JPG preview is added.
            Assert.Equal(size, new FileInfo(source).Length);
            Assert.True(File.Exists(source + ".preview.jpg"));
        }

        [Fact]
        public void TaskWhoseConversionFailsIsNotSavedAndGoesToTheErrorFolder()
        {
            // The frames are zeroed: ffmpeg still reads the length and size, but converts to an empty file.
            string source = Media.MakeVideo(Path.Combine(folder, "c.avi"));
            byte[] data = File.ReadAllBytes(source);
            string text = Encoding.ASCII.GetString(data);
            // Offset just past the "movi" tag. Everything up to the "idx1" index is zeroed, so the
            // headers and index stay intact.
            int frames = text.IndexOf("movi") + 4;
            Array.Clear(data, frames, text.LastIndexOf("idx1") - frames);
            File.WriteAllBytes(source, data);
            string target = Path.Combine(folder, "c.mp4");
            string name = Run(new VideoConvertModel { SourceFile = source, Flv = target + ".preview.flv" });
            Assert.True(File.Exists(Path.Combine(App.ErrorFolder, name)));
            // A failed task saves no record, so the lookup gives null.
            Assert.Null(App.DB.GetResouce(SvcManager.ToVirtualPath(target)));
        }

        [Fact]
        public void ConversionThatOutrunsTheTimeoutIsKilledAndRefused()
        {
            // convertTimeout is private and static and is changed by reflection. The boxed old
            // value is restored in finally because App is shared with the other tests.
            FieldInfo timeout = typeof(App).GetField("convertTimeout", BindingFlags.NonPublic | BindingFlags.Static);
            object seconds = timeout.GetValue(null);
            // A 300-second source cannot finish within the 1-second timeout set below.
            string source = Media.MakeVideo(Path.Combine(folder, "d.avi"), "testsrc=size=160x120:rate=25", 300);
            string target = Path.Combine(folder, "d.flv");
            timeout.SetValue(null, 1);
            try
            {
                double duration;
                Assert.False(FormatFactory.ConvertAndCheck(source, target, FormatFactory.Mode_All2Flv, FormatFactory.Size_320x240, out duration));
                // A killed conversion must leave no target behind.
                Assert.False(File.Exists(target));
            }
            finally
            {
                timeout.SetValue(null, seconds);
            }
        }

        [Fact]
        public void TaskThatFailsFiveTimesGoesToTheErrorFolder()
        {
            string taskFile = Path.Combine(App.WatchFolder, IDHelper.NewID() + ".tk");
            // This text does not parse as a task. The test requires it to reach the error folder
            // unchanged after repeated failures, within 60 s.
            File.WriteAllText(taskFile, "not a task");
            Media.WaitFor(() => !File.Exists(taskFile), 60);
            Assert.Equal("not a task", File.ReadAllText(Path.Combine(App.ErrorFolder, Path.GetFileName(taskFile))));
        }
    }
}
