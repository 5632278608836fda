/*
 * Progress window that runs database maintenance on a separate thread and then ends the
 * application. The thread calls the Reindex procedure for a list of SQL statements, runs the
 * procedure named in StartUp.drCommandInfo["store_proc"], executes each listed statement, then
 * shrinks the database. Progress-bar changes are queued to the UI thread, and the last one shows
 * the result message, hides the window and shuts down.
 */
using JalroTra;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.ComponentModel;
using LorlaNor;
using SysLib;

namespace Smbtr
{
    /// <summary>
    /// Interaction logic for FrmWaiting.xaml
    /// </summary>
    public partial class FrmWaiting : JalroTra.Form
    {
        BackgroundWorker mWorker;

        /// <summary>
        /// Despite its name, this reads and writes the bar's Maximum, not its Value.
        /// </summary>
        public double pgValue
        {
            get { return PBar.Maximum; }
            set { PBar.Maximum = value; }
        }
        public FrmWaiting()
        {
            InitializeComponent();
            this.ShowInTaskbar = false;
            // Placeholder maximum; the thread replaces it once the statement list is known.
            PBar.Maximum = 3;
            PBar.Value = 0;
            this.Topmost = true;
            LorlaNor.SysFunc.LoadIcon(this);
            ActiveMainForm = false;
            lblMessage.Text = JalroTra.StartupBase.M_LAN == "V" ? "Đang thực hiện ..." : "Processing ...";
            txtVer.Text = StartupBase.SysObj.VersionInfo.Rows[0]["product"].ToString(); ;
        }
        private void FrmWaiting_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        protected override void OnClosed(EventArgs e)
        {
        }

        private void FrmWaitingExecute_Loaded(object sender, RoutedEventArgs e)
        {
            Thread thread = new Thread(new ParameterizedThreadStart(delegate (object x)
            {
                SqlCommand cmd = new SqlCommand("Reindex");
                cmd.CommandType = CommandType.StoredProcedure;
                DataTable tblIndex = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
                this.Dispatcher.BeginInvoke(new Action(()=>
                {
                    // The maximum is the statement count plus two, one step each for the stored
                    // procedure and the shrink. With 5 rows it is 7, reached after 1 + 5 + 1
                    // increments.
                    PBar.Maximum = tblIndex.Rows.Count+2;
                }), System.Windows.Threading.DispatcherPriority.Background, new object[] { });
                cmd = new SqlCommand(StartUp.drCommandInfo["store_proc"].ToString());
                cmd.CommandType = CommandType.StoredProcedure;
                DataSet ds = StartupBase.SysObj.ExcuteReader(cmd);
                // {0} is filled later with the first cell of the first table the stored procedure
                // returned.
                string msg = "Có [{0}] bản ghi trắng đã được xóa.";
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    PBar.Value += 1;
                }), System.Windows.Threading.DispatcherPriority.Background, new object[] { });
                cmd = new SqlCommand("");
                cmd.CommandType = CommandType.Text;
                // The timeout is set on the reused command, so it covers every listed statement
                // and the shrink, but not the two procedure calls before it.
                cmd.CommandTimeout = 6000000;
                foreach (DataRow dr in tblIndex.Rows)
                {
                    // Each Reindex row carries one statement in its first column.
                    cmd.CommandText = dr[0].ToString();
                    StartupBase.SysObj.ExcuteNonQuery(cmd);
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        PBar.Value += 1;
                    }), System.Windows.Threading.DispatcherPriority.Background, new object[] { });
                }
                cmd.CommandText = "DBCC SHRINKDATABASE (0);";
                cmd.CommandType = CommandType.Text;
                StartupBase.SysObj.ExcuteNonQuery(cmd);
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    PBar.Value += 1;
                    // Negating Top moves the window upward, off-screen when Top was positive,
                    // before the message box opens.
                    this.Top = -this.Top;
                    JalroTra.ExMessageBox.Show(300, StartupBase.SysObj, string.Format(msg, ds.Tables[0].Rows[0][0]), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    this.Hide();
                    Application.Current.Shutdown();
                }), System.Windows.Threading.DispatcherPriority.Background, new object[] { });   
            }));
            thread.Start();
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            System.Windows.Application.Current.Shutdown();
        }
    }
}
