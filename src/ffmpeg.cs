using RendaDex.Media.Constant;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace VideoConvert
{
    public static class ffmpeg
    {
        /// <summary>
        /// Reads duration, width and height from the text ffmpeg prints to stderr for "-i". Values
        /// that are not found stay 0, and callers treat 0 as failure.
        /// </summary>
        public static void TryGetVideoInformation(string videoFile,out double duration,out int width, out int height)
        {
            if (!File.Exists(videoFile))
            {
                throw new ExSys("文件不存在! {0}", videoFile);
            }
            duration = 0;
            width = 0;
            height = 0;
            // Any ffmpeg already running, including one from another caller, is killed first.
            clearAllExe();
            using (Process cmd = new Process())
            {
                cmd.StartInfo.UseShellExecute = false;
                cmd.StartInfo.CreateNoWindow = true;
                cmd.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                cmd.StartInfo.RedirectStandardError = true;
                cmd.StartInfo.FileName = App.ffmpegExePath;
                cmd.StartInfo.Arguments = "-i \"" + videoFile + "\"";
                cmd.Start();
                // Reads stderr to its end first, so ffmpeg never waits on a full pipe, then waits
                // at most five minutes for its exit.
                string echoStr = cmd.StandardError.ReadToEnd();
                cmd.WaitForExit(300 * 1000);
                NTrace.LogAppMessage(App.AppName_VideoConvert, "ffmpeg:返回值：{0}", echoStr);
                string[] lines = echoStr.Split('\n');
                foreach (string line in lines)
                {
                    Regex regex = new Regex("Duration: \\d{2}:\\d{2}:\\d{2}.\\d{2}");
                    if (regex.IsMatch(line))
                    {
                        Match match = regex.Match(line);
                        regex = new Regex("\\d{2}:\\d{2}:\\d{2}.\\d{2}");
                        match = regex.Match(match.Value);
                        string[] temp = match.Value.Split(':', '.');

                        // Example: "Duration: 00:01:30.50" gives 0*3600 + 1*60 + 30 + 50/100 =
                        // 90.5 seconds.
                        duration = Convert.ToInt32(temp[0]) * 3600 + Convert.ToInt32(temp[1]) * 60 + Convert.ToInt32(temp[2]) + Convert.ToDouble(temp[3]) / 100;//转化成秒
                    }
                    // Takes the first "WxH" on a Stream line whose width does not start with 0; a
                    // later matching line overwrites it, so the last stream wins.
                    regex = new Regex("Stream.* [1-9]\\d*x\\d+");
                    if (regex.IsMatch(line))
                    {
                        Match match = regex.Match(line);
                        regex = new Regex(" [1-9]\\d*x\\d+");
                        match = regex.Match(match.Value);
                        string[] temp = match.Value.Trim().Split('x');
                        width = Convert.ToInt32(temp[0]);
                        height = Convert.ToInt32(temp[1]);
                       
                    }
                }
            }
        }

        /// <summary>
        /// Tries frames at 1/6 through 5/6 of the length and keeps the first that is not a flat
        /// single colour. Example: a 60 s video is tried at 10, 20, 30, 40 and 50 s.
        /// </summary>
        public static bool TryGetPreviewImage(string videoFile, string outputFile)
        {
            double duration;
            int width;
            int height;
            TryGetVideoInformation(videoFile, out duration, out width, out height);
            if (duration <= 0 || width <= 0 || height <= 0)
            {
                return false;
            }
            bool r = false;
            for (int i = 0; i < 5; i++)
            {
                r = TryGetPreviewImage(videoFile, outputFile, duration / 6 * (i + 1), width, height);
                if (r)
                {
                    r = SampleImage(outputFile);
                }
                if (r)
                {
                    break;
                }
            }
            return r;
        }

        public static bool TryGetPreviewImage(string videoFile, string outputFile,double spot, int width, int height)
        {
            clearAllExe();
            using (Process cmd = new Process())
            {
                cmd.StartInfo.UseShellExecute = false;
                cmd.StartInfo.CreateNoWindow = true;
                cmd.StartInfo.FileName = App.ffmpegExePath;
                // Output is written at the source's own size; -y overwrites an earlier attempt.
                cmd.StartInfo.Arguments = "-i \"" + videoFile + "\" -y -f image2 -ss " + spot + @" -s " + width + "x" + height + " \"" + outputFile + "\"";
                cmd.Start();
                cmd.WaitForExit();
                return File.Exists(outputFile);
            }
        }

        /// <summary>
        /// Returns false when the image is missing, locked, or unreadable, or when eight sampled
        /// pixels (four corners and four inner points) all share one colour, which marks a blank
        /// frame.
        /// </summary>
        static bool SampleImage(string imageFile)
        {
            try
            {
                if (!File.Exists(imageFile))
                {
                    return false;
                }
                if (!FileHelper.CanNonShareAccess(imageFile))
                {
                    return false;
                }
                using (Bitmap d = (Bitmap)Bitmap.FromFile(imageFile))
                {
                    System.Drawing.Color p0 = d.GetPixel(0, 0);
                    System.Drawing.Color p1 = d.GetPixel(0, d.Height - 1);
                    System.Drawing.Color p2 = d.GetPixel(d.Width - 1, d.Height - 1);
                    System.Drawing.Color p3 = d.GetPixel(d.Width - 1, 0);
                    System.Drawing.Color p4 = d.GetPixel(d.Width / 3, d.Height / 3);
                    System.Drawing.Color p5 = d.GetPixel(d.Width / 3, d.Height * 2 / 3);
                    System.Drawing.Color p6 = d.GetPixel(d.Width * 2 / 3, d.Height * 2 / 3);
                    System.Drawing.Color p7 = d.GetPixel(d.Width * 2 / 3, d.Height / 3);
                    if (p0 == p1 && p0 == p2 && p0 == p3 && p0 == p4 && p0 == p5 && p0 == p6 && p0 == p7)
                    {
                        return false;
                    }
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Kills every process named like ffmpeg.exe, then waits a second so it can release file
        /// handles.
        /// </summary>
        static void clearAllExe()
        {
            try
            {
                Process[] processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(App.ffmpegExePath));
                if (processes != null)
                {
                    foreach (Process p in processes)
                    {
                        try
                        {
                            p.Kill();
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }
            Thread.Sleep(1000);
        }
    }
}
