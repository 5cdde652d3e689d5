using System;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using RendaDex.Media.Constant;
using RendaDex.Media.Serialization;
using Microsoft.Win32;
using System.Configuration;
using DBServiceClient.DBClient;
using System.IO;

namespace VideoConvert
{
   internal static class App
    {
        public static string AppName_VideoConvert = "VideoConvert";

        #region 公共方法
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            bool createdNew;
            try
            {
                // The named mutex keeps a second copy from running; a second start leaves at once
                // without logging or touching the watch folder.
                using (Mutex mutex = new Mutex(true, Application.ProductName, out createdNew))
                {
                    if (!createdNew)
                    {
                        return;
                    }
                    NTrace.AddFileListeners(AppName_VideoConvert);

                    // Old logs are pruned once, five minutes after start, off the main thread so
                    // startup is not delayed.
                    Task.Factory.StartNew(()=> {
                        Thread.Sleep(300 * 1000);
                        DeleteLogFolder();
                    });

                    // Any argument equal to "-s" in any case selects service mode; otherwise the
                    // desktop window runs.
                    int isSvc = 0;
                    if (args != null)
                    {
                        foreach (string s in args)
                        {
                            if (s.ToUpper() == "-S")
                            {
                                isSvc = 1;
                                break;
                            }
                        }
                    }

                    if (isSvc == 1)
                    {
                        ServiceBase.Run(new ServiceBase[] { new WindowsService() });
                    }
                    else
                    {
                        Application.EnableVisualStyles();
                        Application.SetCompatibleTextRenderingDefault(false);
                        // Routes UI thread exceptions to Application_ThreadException instead of
                        // the default error dialog.
                        Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
                        Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
                        AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
                        Application.Run(new WindowsApplication());
                    }
                }
            }
            catch (Exception err)
            {
                NTrace.LogAppError(AppName_VideoConvert, err);
            }
        }

        /// <summary>
        /// Logs exceptions from non-UI threads; when the runtime is terminating, exits with code 1
        /// so the process ends with a failure code.
        /// </summary>
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            NTrace.LogError(e.ExceptionObject.ToString());
            if (e.IsTerminating)
            {
                Environment.Exit(1);
            }
        }

        static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // Abort and dispose exceptions arise during normal shutdown, so they are not logged.
            if (e.Exception is ThreadAbortException || e.Exception is ObjectDisposedException)
            {
                return;
            }
            NTrace.LogError(e.Exception.ToString());
        }
        #endregion

        #region 公共属性


        static string webURL;
        public static string WebURL
        {
            // The host part is built once from configuration; the service path is appended on
            // every read.
            get {
                if (string.IsNullOrEmpty(webURL))
                {
                    webURL = string.Format("http://{0}:{1}", ConfigurationHelper<ServerConfiguration>.Current.WebIP4Server, ConfigurationHelper<ServerConfiguration>.Current.WebPort);
                }
                return string.Format("{0}/Services/DBService.asmx", webURL);
            }
        }

        public static DBService _db;
        /// <summary>
        /// One shared client, created on first use and pointed at WebURL; later changes to WebURL
        /// do not reach it.
        /// </summary>
        public static DBService DB
        {
            get {
                if (_db == null)
                {
                    _db = new DBService();
                    _db.Url = WebURL;
                }
                return _db;
            }
        }


        static int? interval;
        public static int Interval
        {
            get
            {
                // Read once and cached; a missing setting throws on every access until present,
                // and a non-numeric value throws from int.Parse. The value is in milliseconds, as
                // it is passed to Thread.Sleep.
                if (interval == null)
                {
                    string v = ConfigurationManager.AppSettings["Interval"];
                    if (string.IsNullOrEmpty(v))
                    {
                        throw new ExSys("appSettings - Interval not found!");
                    }
                    interval = int.Parse(v);
                }
                return interval.Value;
            }
        }

        static int? convertTimeout;
        public static int ConvertTimeout
        {
            get
            {
                // Value is in seconds; the converter wait multiplies it by 1000.
                if (convertTimeout == null)
                {
                    string v = ConfigurationManager.AppSettings["ConvertTimeout"];
                    if (string.IsNullOrEmpty(v))
                    {
                        throw new ExSys("appSettings - ConvertTimeout not found!");
                    }
                    convertTimeout = int.Parse(v);
                }
                return convertTimeout.Value;
            }
        }

        static string watchFolder;
        public static string WatchFolder
        {
            get
            {
                if (string.IsNullOrEmpty(watchFolder))
                {
                    watchFolder = Path.Combine(FileHelper.AssemblyFolder, @"Tasks\VideoConvert");
                }
                // The folder is checked on every read so it is recreated if deleted while running.
                if (!Directory.Exists(watchFolder))
                {
                    FileHelper.CreateFolder(watchFolder);
                }
                return watchFolder;
            }
        }

        public static string ErrorFolder
        {
            get
            {
                string folder = Path.Combine(FileHelper.AssemblyFolder, "VideoErrorTasks");
                FileHelper.CreateFolder(folder);
                return folder;
            }
        }

        public static string Ver
        {
            get
            {
                return Common.Version;
            }
        }

        /// <summary>
        /// Lookup order: current-user registry, local-machine registry, then the two default
        /// install folders. The first existing FormatFactory.exe wins; if none exists, this throws.
        /// </summary>
        public static string FactoryExePath
        {
            get
            {
                string path = "";
                RegistryKey myKey = Registry.CurrentUser.OpenSubKey(@"Software\FreeTime");
                if (myKey != null)
                {
                    path = myKey.GetValue("FormatFactory", "").ToString();
                    myKey.Close();
                    string factoryExe = Path.Combine(path, "FormatFactory.exe");
                    if (File.Exists(factoryExe))
                    {
                        return factoryExe;
                    }
                }
                myKey = Registry.LocalMachine.OpenSubKey(@"Software\FreeTime");
                if (myKey != null)
                {
                    path = myKey.GetValue("FormatFactory", "").ToString();
                    myKey.Close();
                    string factoryExe = Path.Combine(path, "FormatFactory.exe");
                    if (File.Exists(factoryExe))
                    {
                        return factoryExe;
                    }
                }
                path = @"C:\Program Files (x86)\FreeTime\FormatFactory";
                if (!string.IsNullOrEmpty(path))
                {
                    string factoryExe = Path.Combine(path, "FormatFactory.exe");
                    if (File.Exists(factoryExe))
                    {
                        return factoryExe;
                    }
                }
                path = @"C:\Program Files\FreeTime\FormatFactory";
                if (!string.IsNullOrEmpty(path))
                {
                    string factoryExe = Path.Combine(path, "FormatFactory.exe");
                    if (File.Exists(factoryExe))
                    {
                        return factoryExe;
                    }
                }
                throw new ExSys("请安装格式化工厂!");
            }
        }

        /// <summary>
        /// ffmpeg.exe must sit beside the assembly; there is no other search location.
        /// </summary>
        public static string ffmpegExePath
        {
            get
            {
                string ffmpegExe = Path.Combine(FileHelper.AssemblyFolder, "ffmpeg.exe");
                if (!File.Exists(ffmpegExe))
                {
                    throw new ExSys("未发现ffmpeg.exe! {0}", ffmpegExe);
                }
                return ffmpegExe;
            }
        }
        #endregion

        #region 公共方法

        /// <summary>
        /// Log names are read as yyyyMMdd, with dashes removed first, so "2024-01-05" and
        /// "20240105" both parse. Files older than two days are deleted; names too short or not
        /// dates are skipped by the per-file catch.
        /// </summary>
        private static void DeleteLogFolder()
        {
            try
            {
                string folder = Path.Combine(FileHelper.AssemblyFolder, "Logs");
                if (!Directory.Exists(folder))
                {
                    return;
                }
                string[] files = Directory.GetFiles(folder, "*.log", SearchOption.AllDirectories);
                foreach (string f in files)
                {
                    try
                    {
                        string logName = Path.GetFileNameWithoutExtension(f);
                        int year = 0, month = 0, day = 0;
                        if (logName.Contains("-"))
                        {
                            logName = logName.Replace("-", "");
                        }
                        int.TryParse(logName.Substring(0,4),out year);
                        int.TryParse(logName.Substring(4, 2), out month);
                        int.TryParse(logName.Substring(6, 2), out day);
                        // TryParse leaves 0 on failure, so any unparsable part skips the file.
                        if (year == 0 || month == 0 || day == 0)
                        {
                            continue;
                        }
                        TimeSpan days = DateTime.Now - new DateTime(year, month, day);
                        if (days.TotalDays <= 2)
                        {
                            continue;
                        }
                        FileHelper.DeleteFile(f);
                    }
                    catch
                    {
                    }
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Removes the auto-start value from the current user's Run key; the second argument is not
        /// used.
        /// </summary>
        public static void RemoveRegistry(string key, string exePath)
        {
            try
            {
                RegistryKey currentUser = Registry.CurrentUser;	//判断当前登录用户
                RegistryKey run = currentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");//打开HKEY_CURRENT_USER下的run，如果不存在则自动创建一个。
                run.DeleteValue(key, false);
                run.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes only when the value is missing, is not a string, or differs ignoring case, so
        /// repeated calls do not rewrite the registry.
        /// </summary>
        public static void AddRegistry(RegistryKey reg, string key, string value)
        {
            if (reg.GetValue(key) != null)
            {
                string path = reg.GetValue(key).ToString();
                RegistryValueKind kind = reg.GetValueKind(key);
                if (kind != RegistryValueKind.String || path.ToLower() != value.ToLower())
                {
                    reg.SetValue(key, value, RegistryValueKind.String);
                }
            }
            else
            {
                reg.SetValue(key, value, RegistryValueKind.String);
            }
        }
        #endregion
    }


}
