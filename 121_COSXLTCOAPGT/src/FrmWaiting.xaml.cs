/*
 * Modal progress window that runs a batch of SQL statements produced by another command. Action
 * stores the command and shows the dialog. On load, a worker thread reads the command's result and
 * queues each row's first column to the UI thread as one statement. The queued close comes last,
 * so Action returns only after all statements have run.
 */
using System;
using System.Windows;
using JalroTra;//ErrorBase, StartupBase, ExMessageBox
using System.Data.SqlClient;
using LorlaNor;
using SmErrorLib;
using System.Threading;
using System.ComponentModel;
using System.Windows.Input;

namespace COSXLT.COAP_GT
{
    public partial class FrmWaiting : JalroTra.Form
    {
        BackgroundWorker mWorker;
        SqlCommand Command;

        /// <summary>
        /// Reads and writes the progress bar's maximum, not its current value.
        /// </summary>
        public double pgValue
        {
            get { return PBar.Maximum; }
            set { PBar.Maximum = value; }
        }

        public FrmWaiting()
        {
            InitializeComponent();
            ShowInTaskbar = false;
            SysFunc.LoadIcon(this);
            ActiveMainForm = false;//ngăn lúc đóng lại mở lại form chính
            lblMessage.Text = StartupBase.M_LAN == "V" ? "Đang thực hiện..." : "Processing...";
            txtVer.Text = StartupBase.SysObj.VersionInfo.Rows[0]["product"].ToString();
        }



        private void FrmWaiting_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// The empty body means the base class's OnClosed is never called.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
        }



        public void Action(SqlCommand cmd)
        {
            // Must be set before ShowDialog, because the Loaded handler reads it from the worker
            // thread.
            Command = cmd;
            ShowDialog();
        }

        private void FrmWaitingExecute_Loaded(object sender, RoutedEventArgs e)
        {
            PBar.Value = 0;

            Thread thr = new Thread(new ParameterizedThreadStart((x) =>
            {
                //Dataset chứa kq các lệnh executescalar
                var ds = StartupBase.SysObj.ExcuteReader(Command);

                if (ds.Tables.Count > 0)
                {
                    Dispatcher.BeginInvoke(new System.Action(() => { PBar.Maximum = ds.Tables[0].Rows.Count; }),
                        System.Windows.Threading.DispatcherPriority.Background);

                    // Rows are only queued here. Each statement runs later on the UI thread, in
                    // row order, and a blank one still advances the bar.
                    foreach (System.Data.DataRow dr in ds.Tables[0].Rows)
                    {
                        Dispatcher.BeginInvoke(new System.Action<string>((s) =>
                        {
                            if (!string.IsNullOrEmpty(s))
                                StartupBase.SysObj.ExcuteNonQuery(new SqlCommand(s));
                            PBar.Value += 1;
                        }), System.Windows.Threading.DispatcherPriority.Background, dr[0].ToString());
                    }
                }
                // This is queued at the same Background priority after the row actions, so it runs
                // after them. With no result table the window closes at once.
                Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    this.Close();
                }), System.Windows.Threading.DispatcherPriority.Background);
            }));
            thr.Start();
        }
    }
}
