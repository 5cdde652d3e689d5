using RendaDex.Media.Constant;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace VideoConvert
{
    public static class FormatFactory
    {
        public const string Mode_All2Flv = "All to FLV";
        public const string Mode_All2Mp4 = "All to MP4";
        public const string Size_320x240 = "320x240";
        public const string Size_176x144 = "176x144";
        public const string Quality_High = "High quality and size";
        public const string Quality_Medium = "Medium quality and size";
        public const string Quality_Low = "Low quality and size";

        /// <summary>
        /// Kills every running Format Factory process and waits a second before a new run.
        /// </summary>
        static void clearAllExe()
        {
            try
            {
                Process[] processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(App.FactoryExePath));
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

        /// <summary>
        /// Starts Format Factory with mode, profile, source and target, each quoted, and waits up
        /// to ConvertTimeout seconds. Any earlier target is deleted first so a leftover file cannot
        /// pass as output; when the wait runs out, Format Factory is killed and its partial target
        /// deleted.
        /// </summary>
        public static void TryConvert(string videoFile, string targetFile, string methodName, string profileName)
        {
            clearAllExe();
            NTrace.LogAppMessage(App.AppName_VideoConvert, "");
            NTrace.LogAppMessage(App.AppName_VideoConvert, "启用格式化工厂转化");
            NTrace.LogAppMessage(App.AppName_VideoConvert, "原文件:{0}", videoFile);
            NTrace.LogAppMessage(App.AppName_VideoConvert, "目标文件:{0}", targetFile);
            FileHelper.DeleteFile(targetFile);
            string cmd = "\"" + methodName + "\" " + "\"" + profileName + "\" " + "\"" + videoFile + "\" " + "\"" + targetFile + "\"";
            NTrace.LogAppMessage(App.AppName_VideoConvert, "参数：{0}", cmd);
            using (Process p = new Process())
            {
                p.StartInfo.FileName = App.FactoryExePath;
                p.StartInfo.Arguments = cmd;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.UseShellExecute = true;
                p.Start();
                if (!p.WaitForExit(App.ConvertTimeout * 1000))
                {
                    p.Kill();
                    p.WaitForExit();
                    FileHelper.DeleteFile(targetFile);
                }
            }
        }

        /// <summary>
        /// Success needs the target file to exist and a non-zero duration and size. Those values
        /// are read from the converted target, so duration reports the target's length.
        /// </summary>
        public static bool ConvertAndCheck(string videoFile, string targetFile, string methodName, string profileName,out double duration)
        {
            duration = 0;
            int width = 0;
            int height = 0;
            TryConvert(videoFile, targetFile, methodName, profileName);
            if (!File.Exists(targetFile))
            {
                return false;
            }
            ffmpeg.TryGetVideoInformation(targetFile, out duration, out width, out height);
            if (duration <= 0 || width <= 0 || height <= 0)
            {
                return false;
            }
            return true;
        }

    }
}
