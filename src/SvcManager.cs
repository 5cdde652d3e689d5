using System;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using RendaDex.Media.Constant;
using RendaDex.Media.Model.NetWork;

namespace VideoConvert
{
    public class SvcManager
    {
       
        private static bool tmpThreadRunning = false;
        private static object lckThread = new object();
        private static Thread tmpThread;

        /// <summary>
        /// True only while the flag is set and the worker thread is still alive.
        /// </summary>
        public static bool IsRunning
        {
            get
            {
                return tmpThreadRunning && tmpThread.IsAlive;
            }
        }

        public static string CurrentExecTaskFilePath { get; private set; }

        /// <summary>
        /// The flag is set under the lock before the thread starts, so a second call throws and
        /// only logs.
        /// </summary>
        public static void StartThread()
        {
            try
            {
                CurrentExecTaskFilePath = "";
                lock (lckThread)
                {
                    if (tmpThreadRunning)
                    {
                        throw new ExSys("Thread is running!");
                    }
                    tmpThreadRunning = true;
                }
                NTrace.LogAppMessage(App.AppName_VideoConvert, "VideoConvert v{0} is starting...", App.Ver);
                tmpThread = new Thread(CB_Thread);
                tmpThread.SetApartmentState(ApartmentState.STA);
                tmpThread.Start();
            }
            catch (Exception err)
            {
                NTrace.LogAppError(App.AppName_VideoConvert, err);
            }
        }


        public static void StopThread()
        {
            try
            {
                lock (lckThread)
                {
                    if (!tmpThreadRunning)
                    {
                        return;
                    }
                }
                NTrace.LogMessage("VideoConvert v{0} is stopping...", App.Ver);
                // Abort ends the loop at any point; Join waits for the finally block to clear the
                // flag so StartThread can be called again.
                tmpThread.Abort();
                tmpThread.Join();//必须加此行代码
            }
            catch (Exception err)
            {
                NTrace.LogAppError(App.AppName_VideoConvert, err);
            }
           
        }



        public static void CB_Thread(object args)
        {
            try
            {
                NTrace.LogAppMessage(App.AppName_VideoConvert, "VideoConvert v{0} started.", App.Ver);
                while (true)
                {
                    // Waits first on every pass, so the first scan happens one interval after
                    // start.
                    Thread.Sleep(App.Interval);
                    try
                    {

                        // Only .tk files directly in the watch folder are jobs; each is retried
                        // until it succeeds.
                        string[] cmdFiles = Directory.GetFiles(App.WatchFolder, "*.tk", SearchOption.TopDirectoryOnly);
                        foreach (string v in cmdFiles)
                        {
                            int errorCount = 0;
                            while (true)
                            {
                                try
                                {
                                    CurrentExecTaskFilePath = v;
                                    ExOneFile(v);
                                    break;
                                }
                                catch (System.Threading.ThreadAbortException)
                                {
                                }
                                catch (Exception err)
                                {
                                    errorCount++;
                                    NTrace.LogAppError(App.AppName_VideoConvert, "失败次数：" + errorCount + ";" + err.ToString());
                                    Thread.Sleep(100);
                                    // After the fifth failure the job file is moved to the error
                                    // folder, replacing any file of the same name there, so it is
                                    // not picked up again.
                                    if (errorCount > 4)
                                    {
                                        string errFile = Path.Combine(App.ErrorFolder, Path.GetFileName(v));
                                        File.Delete(errFile);
                                        File.Move(v, errFile);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    catch (System.Threading.ThreadAbortException)
                    {
                    }
                    catch (Exception err)
                    {
                        NTrace.LogAppError(App.AppName_VideoConvert, err);
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                //此处由于规定的线程终止时强制抛出的异常
                //此处不用特殊处理
            }
            catch (Exception err)
            {
                NTrace.LogAppError(App.AppName_VideoConvert, err);
            }
            finally
            {
                lock (lckThread)
                {
                    tmpThreadRunning = false;
                }
                NTrace.LogAppMessage(App.AppName_VideoConvert, "VideoConvert v{0} stopped.", App.Ver);
            }
        }

        /// <summary>
        /// Job steps run in order FLV, MP4, JPG. targetFile is the path of the last step that ran,
        /// minus its ".preview.*" suffix, and receives the MP4 or the source. The database update
        /// and deleting the job file run only when every step succeeds; the temporary files are
        /// deleted either way.
        /// </summary>
        static void ExOneFile(string taskFile)
        {
            if (!File.Exists(taskFile))
            {
                throw new ExSys("任务文件不存在! {0}", taskFile);
            }
            var task = XmlHelper.FromFile<VideoConvertModel>(taskFile);
            if (!File.Exists(task.SourceFile))
            {
                throw new ExSys("任务包含的文件已经被处理了! {0}",task.SourceFile);
            }
            NTrace.LogAppMessage(App.AppName_VideoConvert, "视频转化开始 {0}", task.SourceFile);
            //读取文件特征数据
            double duration = 0;
            string targetFile = string.Empty;

            string tempJpg = FileHelper.GetTempFile() + ".jpg";
            string tempFlv = FileHelper.GetTempFile() + ".flv";
            string tempMp4 = FileHelper.GetTempFile() + ".mp4";

            // Old outputs are cleared first so stale files are never published for this job.
            FileHelper.DeleteFile(task.Flv);
            FileHelper.DeleteFile(task.Jpg);
            FileHelper.DeleteFile(task.Mp4);

            try
            {
                //转化flv
                if (!string.IsNullOrEmpty(task.Flv))
                {
                    targetFile = task.Flv.Replace(".preview.flv", "");
                    /*当字段扩展是：flv时，目标转码的路径
                        此时转码的路径的默认是flv
                    */
                    if (Path.GetExtension(task.SourceFile).ToLower() == ".flv")
                    {
                        File.Copy(task.SourceFile, tempFlv);
                    }
                    else
                    {
                        bool r = FormatFactory.ConvertAndCheck(task.SourceFile, tempFlv, FormatFactory.Mode_All2Flv, FormatFactory.Size_320x240, out duration);
                        if (!r)
                        {
                            r = FormatFactory.ConvertAndCheck(task.SourceFile, tempFlv, FormatFactory.Mode_All2Flv, FormatFactory.Size_176x144, out duration);
                        }
                        if (!r)
                        {
                            throw new ExSys("转化flv失败! {0}", task.SourceFile);
                        }
                    }

                }
                if (!string.IsNullOrEmpty(task.Mp4))
                {
                    targetFile = task.Mp4.Replace(".preview.mp4", "");
                    if (Path.GetExtension(task.SourceFile).ToLower() == ".mp4")
                    {
                        File.Copy(task.SourceFile, tempMp4);
                    }
                    else
                    {
                        bool r = FormatFactory.ConvertAndCheck(task.SourceFile, tempMp4, FormatFactory.Mode_All2Mp4, FormatFactory.Quality_High, out duration);
                        if (!r)
                        {
                            r = FormatFactory.ConvertAndCheck(task.SourceFile, tempMp4, FormatFactory.Mode_All2Mp4, FormatFactory.Quality_Medium, out duration);
                        }
                        if (!r)
                        {
                            r = FormatFactory.ConvertAndCheck(task.SourceFile, tempMp4, FormatFactory.Mode_All2Mp4, FormatFactory.Quality_Low, out duration);
                        }
                        if (!r)
                        {
                            throw new ExSys("转化mp4失败! {0}", task.SourceFile);
                        }
                    }

                }
                if (!string.IsNullOrEmpty(task.Jpg))
                {
                    // The preview comes from the converted MP4 when there is one, otherwise from
                    // the source.
                    if (File.Exists(tempMp4) || File.Exists(task.SourceFile))
                    {
                        targetFile = task.Jpg.Replace(".preview.jpg", "");
                        string previewSourceFile = File.Exists(tempMp4) ? tempMp4 : task.SourceFile;
                        ffmpeg.TryGetPreviewImage(previewSourceFile, tempJpg);
                    }
                }

                // A job with none of Flv, Mp4 or Jpg set has no target and fails here.
                if (string.IsNullOrEmpty(targetFile))
                {
                    throw new ExSys("string.IsNullOrEmpty(targetFile)");
                }
                // A source that is itself the target stays, unless an MP4 replaces it.
                if (File.Exists(targetFile) && (File.Exists(tempMp4) || targetFile != task.SourceFile))
                {
                    FileHelper.DeleteFile(targetFile);
                }
                //复制预览到目标路径中，结束
                if (task.DeleteSource)
                {
                    if (File.Exists(tempMp4))
                    {
                        FileHelper.MoveFile(tempMp4, targetFile);
                    }
                    else if (File.Exists(task.SourceFile) && targetFile != task.SourceFile)
                    {
                        FileHelper.MoveFile(task.SourceFile, targetFile);
                    }
                    if (File.Exists(tempFlv))
                    {
                        FileHelper.MoveFile(tempFlv, task.Flv);
                    }
                    if (File.Exists(tempJpg))
                    {
                        FileHelper.MoveFile(tempJpg, task.Jpg);
                    }
                }
                else
                {
                    if (File.Exists(tempMp4))
                    {
                        File.Copy(tempMp4, targetFile);
                    }
                    else if (File.Exists(task.SourceFile) && targetFile != task.SourceFile)
                    {
                        File.Copy(task.SourceFile, targetFile);
                    }
                    if (File.Exists(tempFlv))
                    {
                        File.Copy(tempFlv, task.Flv);
                    }
                    if (File.Exists(tempJpg))
                    {
                        File.Copy(tempJpg, task.Jpg);
                    }
                }
                NTrace.LogAppMessage(App.AppName_VideoConvert, "视频转化完成 {0}", task.SourceFile);
                UpdateDB(task, targetFile, duration, taskFile);
            }
            finally
            {
                FileHelper.DeleteFile(tempJpg);
                FileHelper.DeleteFile(tempFlv);
                FileHelper.DeleteFile(tempMp4);
            }
        }

        /// <summary>
        /// When the extension changes, the record is looked up under the source extension and then
        /// renamed to the target extension. Example: source "a.avi", target "/opt/resources/a.mp4"
        /// looks up "/opt/resources/a.avi" and saves Path "…/a.mp4". The job file is deleted only
        /// after a successful save.
        /// </summary>
        static void UpdateDB(VideoConvertModel task, string targetFile, double duration, string taskFile)
        {
            string sourceExt = Path.GetExtension(task.SourceFile);
            string targetExt = Path.GetExtension(targetFile);
            if (sourceExt.ToLower() == targetExt.ToLower())
            {
                string vPath = ToVirtualPath(targetFile);
                var resource = App.DB.GetResouce(vPath);
                if (resource == null)
                {
                    resource = NewResourceModel(vPath, 0);
                    if (resource == null)
                    {
                        throw new ExSys("读数据库信息失败1！{0}", vPath);
                    }
                }
                resource.State = 1;
                resource.Duration = (decimal)duration;
                App.DB.SaveResource(resource);
            }
            else
            {
                string vPath = ToVirtualPath(Path.ChangeExtension(targetFile, sourceExt));
                var resource = App.DB.GetResouce(vPath);
                if (resource == null)
                {
                    resource = NewResourceModel(vPath, 0);
                    if (resource == null)
                    {
                        throw new ExSys("读数据库信息失败2！{0}", vPath);
                    }
                }
                resource.Path = Path.ChangeExtension(resource.Path, targetExt);
                resource.Extension = targetExt;
                resource.State = 1;
                resource.Duration = (decimal)duration;
                App.DB.SaveResource(resource);
            }
            NTrace.LogAppMessage(App.AppName_VideoConvert, "更新数据库信息完成");

            FileHelper.DeleteFile(taskFile);
            NTrace.LogAppMessage(App.AppName_VideoConvert, "删除任务文件完成 {0}", taskFile);
        }

        static DBServiceClient.DBClient.ResourceModel NewResourceModel(string file, decimal duration)
        {
            return new DBServiceClient.DBClient.ResourceModel()
            {
                Id = IDHelper.NewID(),
                Name = Path.GetFileNameWithoutExtension(file),
                Path = file,
                Size = 0,
                Extension = Path.GetExtension(file),
                Category = "video",
                Hash = "",
                ModifyTime = DateTime.Now,
                ModifyUser = "admin",
                Duration = duration,
                State = 0
            };
        }

        /// <summary>
        /// Lower-cases the path, uses forward slashes, and keeps everything from "/opt/resources/"
        /// on. Example: "D:\Opt\Resources\V\a.mp4" gives "/opt/resources/v/a.mp4". Throws if the
        /// marker is absent.
        /// </summary>
        public static string ToVirtualPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ExSys("ToVirtualPath=>path is empty!");
            }
            string v = path.ToLower().Replace("\\", "/");
            int index = v.IndexOf("/opt/resources/");
            if (index == -1)
            {
                throw new ExSys("文件路径无效！{0}", path);
            }
            return v.Substring(index);
        }
    }
}
