// Stand-in for the maker's RendaDex.Media library (RendaDex.Media.Constant): only the members that VideoConvert calls.
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace RendaDex.Media.Constant
{
    /// <summary>
    /// 日志：AddFileListeners 之后，每条日志追加到程序目录 Logs\yyyy-MM-dd.log 中。
    /// </summary>
    public static class NTrace
    {
        static readonly object lck = new object();
        static string logFolder;

        public static void AddFileListeners(string app)
        {
            logFolder = Path.Combine(FileHelper.AssemblyFolder, "Logs");
            FileHelper.CreateFolder(logFolder);
        }

        public static void LogAppMessage(string app, string format, params object[] args)
        {
            Write(app, "INFO", string.Format(format, args));
        }

        public static void LogAppError(string app, Exception err)
        {
            Write(app, "ERROR", err.ToString());
        }

        public static void LogAppError(string app, string text)
        {
            Write(app, "ERROR", text);
        }

        public static void LogMessage(string format, params object[] args)
        {
            Write("", "INFO", string.Format(format, args));
        }

        public static void LogError(string text)
        {
            Write("", "ERROR", text);
        }

        static void Write(string app, string level, string text)
        {
            if (logFolder == null)
            {
                return;
            }
            DateTime now = DateTime.Now;
            lock (lck)
            {
                File.AppendAllText(Path.Combine(logFolder, now.ToString("yyyy-MM-dd") + ".log"),
                    string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} {3}{4}", now, level, app, text, Environment.NewLine));
            }
        }
    }

    public class ExSys : Exception
    {
        public ExSys(string message) : base(message)
        {
        }

        public ExSys(string format, params object[] args) : base(string.Format(format, args))
        {
        }
    }

    public static class FileHelper
    {
        /// <summary>
        /// 程序所在目录（本库与程序在同一目录）。
        /// </summary>
        public static string AssemblyFolder
        {
            get { return Path.GetDirectoryName(new Uri(typeof(FileHelper).Assembly.CodeBase).LocalPath); }
        }

        public static void CreateFolder(string folder)
        {
            Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// 路径为空或文件不存在时不做任何事。
        /// </summary>
        public static void DeleteFile(string file)
        {
            if (!string.IsNullOrEmpty(file) && File.Exists(file))
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// 移动文件，目标已存在时先删除。
        /// </summary>
        public static void MoveFile(string source, string target)
        {
            DeleteFile(target);
            File.Move(source, target);
        }

        /// <summary>
        /// 临时目录中的新路径，不带扩展名，由调用者加上。
        /// </summary>
        public static string GetTempFile()
        {
            return Path.Combine(Path.GetTempPath(), IDHelper.NewID());
        }

        /// <summary>
        /// 文件能以不共享方式打开时为 true。
        /// </summary>
        public static bool CanNonShareAccess(string file)
        {
            try
            {
                using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    return true;
                }
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }
    }

    public static class XmlHelper
    {
        public static T FromFile<T>(string file)
        {
            using (FileStream stream = File.OpenRead(file))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }
    }

    public static class IDHelper
    {
        public static string NewID()
        {
            return Guid.NewGuid().ToString("N");
        }
    }

    public static class Common
    {
        /// <summary>
        /// 程序的版本号。
        /// </summary>
        public static string Version
        {
            get { return (Assembly.GetEntryAssembly() ?? typeof(Common).Assembly).GetName().Version.ToString(); }
        }
    }
}
