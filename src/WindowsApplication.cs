using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace VideoConvert
{
    /// <summary>
    /// 桌面方式运行：窗口打开时启动转化线程，关闭时停止。
    /// </summary>
    public partial class WindowsApplication : Form
    {
        /// <summary>
        /// Per-user Run key: a value here whose data is an executable path makes Windows start that
        /// program at logon.
        /// </summary>
        const string RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        public WindowsApplication()
        {
            InitializeComponent();
            // OpenSubKey gives null when the key is missing. The box shows only whether the value
            // exists, not whether it points at this executable.
            using (RegistryKey run = Registry.CurrentUser.OpenSubKey(RunKey))
            {
                chkAutoStart.Checked = run != null && run.GetValue(App.AppName_VideoConvert) != null;
            }
        }

        private void WindowsApplication_Load(object sender, EventArgs e)
        {
            Text = "视频转化 v" + App.Ver;
            SvcManager.StartThread();
            RefreshStatus();
        }

        /// <summary>
        /// Closing the window always stops the worker, so in desktop mode conversion runs only
        /// while the form is open.
        /// </summary>
        private void WindowsApplication_FormClosing(object sender, FormClosingEventArgs e)
        {
            SvcManager.StopThread();
        }

        private void btnStart_Click(object sender, EventArgs e)
        {
            SvcManager.StartThread();
            RefreshStatus();
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            SvcManager.StopThread();
            RefreshStatus();
        }

        /// <summary>
        /// Click fires after the box has toggled, so Checked is already the new state. CreateSubKey
        /// opens the key writable and creates it if missing.
        /// </summary>
        private void chkAutoStart_Click(object sender, EventArgs e)
        {
            if (chkAutoStart.Checked)
            {
                using (RegistryKey run = Registry.CurrentUser.CreateSubKey(RunKey))
                {
                    App.AddRegistry(run, App.AppName_VideoConvert, Application.ExecutablePath);
                }
            }
            else
            {
                App.RemoveRegistry(App.AppName_VideoConvert, Application.ExecutablePath);
            }
        }

        /// <summary>
        /// The timer ticks every 1000 ms, so the label follows state changes made by the worker
        /// thread.
        /// </summary>
        private void timerStatus_Tick(object sender, EventArgs e)
        {
            RefreshStatus();
        }

        void RefreshStatus()
        {
            lblStatus.Text = (SvcManager.IsRunning ? "状态：运行中" : "状态：已停止") + Environment.NewLine
                + "当前任务：" + SvcManager.CurrentExecTaskFilePath;
        }
    }
}
