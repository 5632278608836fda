/*
 * Shows a topmost progress window while a database backup stored procedure runs on a worker
 * thread. When the window loads, one thread advances the bar by one step each second and a second
 * thread runs the backup. The second thread is handed the first so it can stop it once the command
 * ends. Both success and a logged failure end by setting DialogResult to true on the UI thread.
 */
using System;
using System.Threading;
using System.Windows.Input;

using System.Windows.Controls;
using System.Data.SqlClient;
using JalroTra;

namespace Launcher
{
    /// <summary>
    /// FrmBackupWaitingExecute.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class BackupProgressForm : Form
    {
        public BackupProgressForm(double size)
        {
            InitializeComponent();
            this.DisableAltF4();
            this.Progress.Maximum = 100;
            this.Progress.Value = 0;
            this.Topmost = true;
            this.ShowInTaskbar = false;

            MessageText.Text = (StartupBase.M_LAN == "1"
                ? "데이터베이스 백업 실행 중"
                : "Altarel ERP 시스템 Start"
                );
            // Reads the version from the first row, so VersionInfo must hold at least one row or
            // the constructor throws.
            VersionText.Text = StartupBase.SysObj.VersionInfo.Rows[0]["VERSION"].ToString();
        }

        public double pgValue
        {
            get { return this.Progress.Maximum; }
            set { this.Progress.Maximum = value; }
        }

        private void FrmBackupWaiting_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// The empty override skips the base call, so the Closed event is not raised.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
        }

        private void FrmBackupWaitingExecute_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Thread backThreads = new Thread(new ParameterizedThreadStart(GetPercent));
            backThreads.Start();

            Thread backThread = new Thread(new ParameterizedThreadStart(Execute));
            backThread.Start(backThreads);
        }

        private void GetPercent(object obj)
        {
            // Steps through 1 to 89 at one-second intervals, so the bar reaches 89 after about 89
            // seconds and stays there unless the thread is stopped first.
            for (int i = 1; i < 90; i++)
            {
                this.Dispatcher.BeginInvoke(new Action<int>(x =>
                {
                    Progress.Value = x;
                }), System.Windows.Threading.DispatcherPriority.Background, new object[] { i });
                System.Threading.Thread.Sleep(1000);
            }
        }

        private void Execute(object obj)
        {
            try
            {
                string conStr = StartupBase.SysObj.M_ConnectString;

                if (!conStr.ToUpper().Equals("DATA SOURCE"))
                {
                    conStr += ";Pooling=False";
                }

                SqlConnection con = new SqlConnection(conStr);

                SqlCommand command = new SqlCommand("exec dbo.PROC_SET_BACKUP", con);
                // The timeout is in seconds, so 900000 allows about 250 hours before the command
                // fails.
                command.CommandTimeout = 900000;
                con.Open();
                int count = command.ExecuteNonQuery();
                con.Close();
            }
            catch (Exception e)
            {
                SmErrorLib.ErrorLog.AddMsg(e.Message, "Error");
            }

            // Stops the progress thread, and any exception from the abort is ignored.
            try
            {
                (obj as Thread).Abort();
            }
            catch (Exception)
            {
            }

            Dispatcher.BeginInvoke(new Action(() => this.DialogResult = true), System.Windows.Threading.DispatcherPriority.Background);
        }
    }
}
