using System;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace VideoConvert.Tests
{
    public class WorkerTests
    {
        static Thread WorkerThread()
        {
            return (Thread)typeof(SvcManager).GetField("tmpThread", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        /// <summary>
        /// Waits until the worker sleeps in its loop, inside the try whose finally clears the running flag, so that a
        /// stop right after the start does not abort it before it gets there.
        /// </summary>
        static void WaitForWorkerLoop()
        {
            Thread worker = WorkerThread();
            Media.WaitFor(() => (worker.ThreadState & ThreadState.WaitSleepJoin) != 0, 10);
        }

        [Fact]
        public void StartThreadRunsTheWorkerOnceAndStopThreadEndsIt()
        {
            SvcManager.StartThread();
            WaitForWorkerLoop();
            Assert.True(SvcManager.IsRunning);
            Thread worker = WorkerThread();
            SvcManager.StartThread();
            Assert.Same(worker, WorkerThread());
            Assert.True(SvcManager.IsRunning);
            SvcManager.StopThread();
            Assert.False(SvcManager.IsRunning);
            Assert.False(worker.IsAlive);
            SvcManager.StartThread();
            WaitForWorkerLoop();
            Assert.True(SvcManager.IsRunning);
            SvcManager.StopThread();
            Assert.False(SvcManager.IsRunning);
        }

        [Fact]
        public void ServiceStartAndStopRunTheWorker()
        {
            using (WindowsService service = new WindowsService())
            {
                Assert.Equal(App.AppName_VideoConvert, service.ServiceName);
                typeof(ServiceBase).GetMethod("OnStart", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, new object[] { new string[0] });
                WaitForWorkerLoop();
                Assert.True(SvcManager.IsRunning);
                typeof(ServiceBase).GetMethod("OnStop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, null);
                Assert.False(SvcManager.IsRunning);
            }
        }

        [Fact]
        public void WindowRunsTheWorkerAndItsCheckBoxSetsStartWithWindows()
        {
            const string runKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
            App.RemoveRegistry(App.AppName_VideoConvert, Application.ExecutablePath);
            using (WindowsApplication window = new WindowsApplication())
            {
                window.Show();
                WaitForWorkerLoop();
                Assert.True(SvcManager.IsRunning);
                CheckBox autoStart = (CheckBox)window.Controls["chkAutoStart"];
                Assert.False(autoStart.Checked);
                MethodInfo click = typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance);
                click.Invoke(autoStart, new object[] { EventArgs.Empty });
                using (RegistryKey run = Registry.CurrentUser.OpenSubKey(runKey))
                {
                    Assert.Equal(Application.ExecutablePath, run.GetValue(App.AppName_VideoConvert));
                }
                click.Invoke(autoStart, new object[] { EventArgs.Empty });
                using (RegistryKey run = Registry.CurrentUser.OpenSubKey(runKey))
                {
                    Assert.Null(run.GetValue(App.AppName_VideoConvert));
                }
                window.Close();
                Assert.False(SvcManager.IsRunning);
            }
        }
    }
}
