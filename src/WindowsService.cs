using System.ServiceProcess;

namespace VideoConvert
{
    /// <summary>
    /// 服务方式运行（VideoConvert.exe -s）：服务启动、停止时启动、停止转化线程。
    /// </summary>
    public class WindowsService : ServiceBase
    {
        public WindowsService()
        {
            // This is the same name the window uses for its Run value.
            ServiceName = App.AppName_VideoConvert;
        }

        protected override void OnStart(string[] args)
        {
            SvcManager.StartThread();
        }

        protected override void OnStop()
        {
            SvcManager.StopThread();
        }
    }
}
