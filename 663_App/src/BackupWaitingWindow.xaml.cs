/************************************************************************
 * 자료 제목 : 관리자 프로그램 백업 대기
 * 자료 설명 : 관리자 프로그램
 ************************************************************************/
using JalroTra;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.SqlClient;

namespace App
{
    /// <summary>
    /// 백업 대기창
    /// </summary>
    public partial class BackupWaitingWindow : Form
    {
        /// <summary>
        /// Sets up the wait window with an empty 0 to 100 progress bar and a false dialog result,
        /// which WaitProc later sets to true.
        /// </summary>
        public BackupWaitingWindow(double initialValue)
        {
            this.InitializeComponent();
            this.DialogResult = false;
            Progress.Maximum = 100;
            Progress.Value = 0;
            TitleBar = false; 

            // Chooses one of two notes, depending on whether StartupBase.M_LAN equals
            // Message.M_YES.
            if (!StartupBase.M_LAN.Equals(Message.M_YES))
                this.MessageBlock.Text = Message.M_LAN_NOTE; 
            else
                this.MessageBlock.Text = Message.M_LAN_NOTE1; 
                       
            // Takes the version from the first row of the version table, so that table needs at
            // least one row.
            this.VersionBlock.Text = Convert.ToString(StartupBase.SysObj.VersionInfo.Rows[0][Message.M_VERSION]); 
        }

        public double pgValue
        {
            get { return this.Progress.Value; }
            set { this.Progress.Value = value; }
        }

        //--윈도우창 이동
        private void FrmBackupWaiting_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        //--윈도우창 종료
        protected override void OnClosed(EventArgs e)
        {
        }

        /// <summary>
        /// 로딩창이 로드될 때
        /// </summary>
        void FrmBackupWaitingExecute_Loaded(object sender, RoutedEventArgs e)
        {
            // Two threads run side by side: ExecuteDB only moves the bar, while WaitProc runs the
            // backup and is given the first thread so it can stop it.
            Thread tDBBackup = new Thread(ExecuteDB);
            tDBBackup.Start();
            Thread tWait = new Thread(WaitProc);
            tWait.Start(tDBBackup);
        }


        /// <summary>
        /// 백업 작업 대기...
        /// </summary>
        /// <param name="tr"></param>
        private void ExecuteDB(object tr)
        {
            
            // Moves the bar from 1 to 89, one step a second, so after about 89 seconds it stays
            // short of 100 even if the backup is still running.
            for (int i = 1; i < 90; i++)
            {
                // A worker thread cannot set the control itself, so each value is sent to the UI
                // thread.
                this.Dispatcher.Invoke(new Action<int>(
                       delegate (int Value)
                       {
                           Progress.Value = Value;
                       }
                       ), System.Windows.Threading.DispatcherPriority.Background, i);

                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// 백업 실행...
        /// </summary>
        /// <param name="tr"></param>
        private void WaitProc(object tr)
        {
            try
            {
                string strConnect = StartupBase.SysObj.ConnectionString;
                // Upper-cases the connection string for the check, so the MASTER DATA SOURCE part
                // is added only when no form of it is already there.
                if(!strConnect.ToUpper().Contains(@"MASTER DATA SOURCE"))
                {
                    strConnect = strConnect + @";MASTER DATA SOURCE";
                }
                SqlConnection objSqlConnection = new SqlConnection(strConnect);
                string strSql = @"IB_Backup";
                SqlCommand objSqlCommand = new SqlCommand(strSql, objSqlConnection);
                // CommandTimeout is counted in seconds, so the backup command may run for a very
                // long time before it times out.
                objSqlCommand.CommandTimeout = 900000;
                objSqlConnection.Open();
                int nCnt = objSqlCommand.ExecuteNonQuery();
                objSqlConnection.Close();
            }
            catch (Exception ex)
            {
                // An error is shown but does not stop the flow, so the dialog result below is
                // still set to true.
                MessageBoxResult messageBoxResult = SMessageBox.Show(ex.Message);
            }

            // Stops the progress thread once the backup returns, and ignores any exception this
            // raises.
            try
            {
                ((Thread)tr).Abort();
            }
            catch (Exception) { }


            // DialogResult is set on the UI thread to hand a true result back to the caller.
            this.Dispatcher.Invoke(new Action(
                   delegate
                   {
                       this.DialogResult = true;
                   }
                   ), System.Windows.Threading.DispatcherPriority.Background, null);
        }
    }
}
