/*
 * Shows a progress bar while a worker thread posts the vouchers returned by a caller-supplied
 * command and then runs UpdateCL_TGGS for the unit. The Loaded handler picks the path from the
 * command's @Loai_cl value. "4" repeats query, post and update once per voucher date; any other
 * value does one pass over the whole range. Before the window loads, the caller sets Command (with
 * @Ngay_ct1, @Ngay_ct2 and @Loai_cl parameters), Ma_dvcs, Ngay_ct1 and Ngay_ct2. The worker
 * reaches the progress bar and Close only through Application.Current.Dispatcher, and finishes
 * with a completion message.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Infragistics.Windows.Editors;
using JalroTra;
using System.Windows.Threading;

namespace Cacntg
{
    /// <summary>
    /// Interaction logic for FrmWaiting.xaml
    /// </summary>
    public partial class FrmWaiting : Form
    {
        private SqlCommand _command;
        private string _maDvcs;
        private DateTime _ngayCt1;
        private DateTime _ngayCt2;

        /// <summary>
        /// maximum is only a starting value; both calculation methods replace PBar.Maximum.
        /// </summary>
        public FrmWaiting(double maximum)
        {
            InitializeComponent();
            ShowInTaskbar = false;
            PBar.Maximum = maximum;
            PBar.Value = 0;
            LorlaNor.SysFunc.LoadIcon(this);
            
        }

        /// <summary>
        /// Adds value to the current progress instead of replacing it.
        /// </summary>
        public void Set(double value)
        {
            PBar.SetValue(RangeBase.ValueProperty, (double) (PBar.Value + value));
            if (PBar.Value == PBar.Maximum)
            {
            }
        }

        public double Value
        {
            get { return PBar.Value; }
            set { PBar.Value = value; }
        }

        protected override void OnClosed(EventArgs e)
        {
        }
        public SqlCommand Command
        {
            get { return _command; }
            set { _command = value; }
        }
        public string Ma_dvcs
        {
            get { return _maDvcs; }
            set { _maDvcs = value; }
        }
        public DateTime Ngay_ct1
        {
            get { return _ngayCt1; }
            set { _ngayCt1 = value; }
        }
        public DateTime Ngay_ct2
        {
            get { return _ngayCt2; }
            set { _ngayCt2 = value; }
        }

        public void Tinh_tggs_tbdd(SqlCommand cmd, string ma_dvcs, DateTime ngay_ct1, DateTime ngay_ct2)
        {
            //lấy ngày
           var cmdNgay = new SqlCommand("SELECT DISTINCT ngay_ct FROM CT00 c LEFT JOIN dmtk d ON c.tk = d.tk " +
            "WHERE ngay_ct BETWEEN @Ngay_ct1 AND @Ngay_ct2 AND (d.loai_cl_no = @Loai_cl OR d.loai_cl_co = @Loai_cl) AND c.ma_dvcs = @Ma_dvcs");
            // Lists the distinct voucher dates in the range for this unit whose account has
            // loai_cl_no or loai_cl_co equal to '4'.
            cmdNgay.Parameters.Add("@Ngay_ct1", System.Data.SqlDbType.SmallDateTime).Value = ngay_ct1;
            cmdNgay.Parameters.Add("@Ngay_ct2", System.Data.SqlDbType.SmallDateTime).Value = ngay_ct2;
            cmdNgay.Parameters.Add("@Loai_cl", System.Data.SqlDbType.Char).Value =  "4";
            cmdNgay.Parameters.Add("@Ma_dvcs", System.Data.SqlDbType.VarChar).Value =   ma_dvcs;
            
            var ngay_ct = DateTime.Now;
            // Runs on the calling thread before the worker starts, so the date list and the
            // maximum are fixed before any tick.
            var dsNgay = StartupBase.SysObj.ExcuteReader(cmdNgay);
            // Each date adds three ticks, so five dates give a maximum of 16 while the loop adds
            // 15.
            PBar.Maximum = dsNgay.Tables[0].Rows.Count*3 + 1;
            var th = new Thread(obj =>
                {
                    // A separate connection, used only for the post batch, with a Connect Timeout
                    // appended to the shared connection string.
                    var cn = new SqlConnection(StartupBase.SysObj.M_ConnectString + ";Connect Timeout=900000");
                    cn.Open();
                    for (int i = 0; i < dsNgay.Tables[0].Rows.Count; i++)
                    {
                        // Both ends get the same day, so each run of cmd covers one date. ngay_ct
                        // keeps that day for the UpdateCL_TGGS call.
                        cmd.Parameters["@Ngay_ct1"].Value = cmd.Parameters["@Ngay_ct2"].Value = ngay_ct = (DateTime)dsNgay.Tables[0].Rows[i][0];
                        var ds = StartupBase.SysObj.ExcuteReader(cmd);
                        DataTable dtPost = null;

                        // First of the three ticks for this date, added once the query returns.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() => PBar.Value += 1),
                                                          System.Windows.Threading.DispatcherPriority.Background);
                        #region Thực hiện post
                        // With no result tables, or an empty last table, the remaining two ticks
                        // are added at once and both posting and the update are skipped for that
                        // day.
                        if (ds.Tables.Count == 0)
                        {
                            Application.Current.Dispatcher.BeginInvoke(new Action(() => PBar.Value += 2), System.Windows.Threading.DispatcherPriority.Background);
                        }
                        else
                        {
                            // Only the last result table is read; its rows must carry ma_ct and
                            // stt_rec.
                            dtPost = ds.Tables[ds.Tables.Count - 1];
                            if (dtPost.Rows.Count == 0)
                            {
                                Application.Current.Dispatcher.BeginInvoke(new Action(() => PBar.Value += 2), System.Windows.Threading.DispatcherPriority.Background);
                            }
                            else
                            {
                                dtPost = ds.Tables[ds.Tables.Count - 1];
                                var query = "";
                                foreach (DataRow row in dtPost.Rows)
                                {
                                    // PC1 and BN1 go to CACTPC1-Post, PT1 and BC1 go to
                                    // CACTPT1-Post, and other codes add nothing. Single quotes are
                                    // doubled so each value stays inside its literal.
                                    switch (row["ma_ct"].ToString().Trim().ToUpper())
                                    {
                                        case "PC1":
                                        case "BN1":
                                            query += string.Format("\nEXEC [dbo].[CACTPC1-Post] '{0}', '{1}', 1, 1",
                                                                   row["stt_rec"].ToString().Replace("'", "''"), row["ma_ct"].ToString().Replace("'", "''"));
                                            break;
                                        case "PT1":
                                        case "BC1":
                                            query += string.Format("\nEXEC [dbo].[CACTPT1-Post] '{0}', '{1}', 1, 1",
                                                                   row["stt_rec"].ToString().Replace("'", "''"), row["ma_ct"].ToString().Replace("'", "''"));
                                            break;
                                    }
                                }
                                // All EXEC lines for the day go to the server as one batch, which
                                // is skipped when no row matched a code.
                                if (query != "")
                                {
                                    var cmdPost = new SqlCommand(query);
                                    cmdPost.CommandType = System.Data.CommandType.Text;
                                    cmdPost.Connection = cn;
                                    // CommandTimeout is in seconds and applies to the whole batch.
                                    cmdPost.CommandTimeout = 900000;
                                    cmdPost.ExecuteNonQuery();
                                }
                                Application.Current.Dispatcher.BeginInvoke(new Action(() => PBar.Value += 1), System.Windows.Threading.DispatcherPriority.Background);
                                // Runs once per posted day with that day's date and @Loai_cl 4,
                                // through the shared system object rather than cn.
                                var cmd2 = new SqlCommand("UpdateCL_TGGS");
                                cmd2.CommandType = System.Data.CommandType.StoredProcedure;
                                cmd2.Parameters.Add("@Ngay_ct", System.Data.SqlDbType.SmallDateTime).Value = ngay_ct;
                                cmd2.Parameters.Add("@Ma_dvcs", System.Data.SqlDbType.NVarChar).Value = ma_dvcs;
                                cmd2.Parameters.Add("@Loai_cl", System.Data.SqlDbType.Int).Value = 4;
                                StartupBase.SysObj.ExcuteNonQuery(cmd2);
                                Application.Current.Dispatcher.BeginInvoke(new Action(() => PBar.Value += 1), System.Windows.Threading.DispatcherPriority.Background);
                            }
                        }
                        #endregion
                    }

                    // The completion message and Close are queued to the UI thread because the
                    // worker cannot touch the window directly.
                    cn.Close();
                    Application.Current.Dispatcher.BeginInvoke(
                        new Action(() =>
                            {
                                ExMessageBox.Show(45, StartupBase.SysObj, "Chương trình đã thực hiện xong!", "",
                                                  MessageBoxButton.OK,
                                                  MessageBoxImage.Asterisk);
                                Close();
                            }), DispatcherPriority.Background);
                });
                   
            th.Start();
        }

        /// <summary>
        /// One query over the whole range, one post batch and one update, with the same three-tick
        /// bar used by the per-day path.
        /// </summary>
        public void Tinh_tggs_tbthang(SqlCommand cmd, string ma_dvcs, DateTime ngay_ct1, DateTime ngay_ct2)
        {
            var th = new Thread(obj =>
                {
                    var cn = new SqlConnection(StartupBase.SysObj.M_ConnectString + ";Connect Timeout=900000");
                    cn.Open();
                    // The caller's command gets the full range; its parameters are changed in
                    // place.
                    cmd.Parameters["@Ngay_ct1"].Value = ngay_ct1;
                    cmd.Parameters["@Ngay_ct2"].Value = ngay_ct2;
                    var ds = StartupBase.SysObj.ExcuteReader(cmd);
                    DataTable dtPost = null;

                    // A missing result table is replaced with an empty one, so the loop runs zero
                    // times and the update still runs.
                    dtPost = ds.Tables.Count == 0 ? new DataTable() : ds.Tables[ds.Tables.Count - 1];
                    
                    var query = "";
                    foreach (DataRow row in dtPost.Rows)
                    {
                        switch (row["ma_ct"].ToString().Trim().ToUpper())
                        {
                            case "PC1":
                            case "BN1":
                                // The last EXEC argument is 0 here, while the per-day path passes
                                // 1.
                                query += string.Format("\nEXEC [dbo].[CACTPC1-Post] '{0}', '{1}', 1, 0",
                                                       row["stt_rec"].ToString().Replace("'", "''"), row["ma_ct"].ToString().Replace("'", "''"));
                                break;
                            case "PT1":
                            case "BC1":
                                query += string.Format("\nEXEC [dbo].[CACTPT1-Post] '{0}', '{1}', 1, 0",
                                                       row["stt_rec"].ToString().Replace("'", "''"), row["ma_ct"].ToString().Replace("'", "''"));
                                break;
                        }
                    }
                    if (query != "")
                    {
                        var cmdPost = new SqlCommand(query);
                        cmdPost.CommandType = System.Data.CommandType.Text;
                        cmdPost.Connection = cn;
                        cmdPost.CommandTimeout = 900000;
                        cmdPost.ExecuteNonQuery();
                    }
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => PBar.Value += 1), System.Windows.Threading.DispatcherPriority.Background);
                    var cmd2 = new SqlCommand("UpdateCL_TGGS");
                    cmd2.CommandType = System.Data.CommandType.StoredProcedure;
                    // The update is dated at the end of the range.
                    cmd2.Parameters.Add("@Ngay_ct", System.Data.SqlDbType.SmallDateTime).Value = ngay_ct2;
                    cmd2.Parameters.Add("@Ma_dvcs", System.Data.SqlDbType.NVarChar).Value = ma_dvcs;
                    cmd2.Parameters.Add("@Loai_cl", System.Data.SqlDbType.Int).Value = 4;
                    StartupBase.SysObj.ExcuteNonQuery(cmd2);
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => PBar.Value += 1), System.Windows.Threading.DispatcherPriority.Background);

                    cn.Close();
                    Application.Current.Dispatcher.BeginInvoke(
                        new Action(() =>
                            {
                                ExMessageBox.Show(45, StartupBase.SysObj, "Chương trình đã thực hiện xong!", "",
                                                  MessageBoxButton.OK,
                                                  MessageBoxImage.Asterisk);
                                Close();
                            }), DispatcherPriority.Background);
                });
            // Set after the thread is created but before Start, so the maximum is in place before
            // any tick. This path adds two ticks.
            PBar.Maximum = 3;
            th.Start();
        }
        private void FrmWaitingExecute_Loaded(object sender, RoutedEventArgs e)
        {
            // Compared as text, so both an int 4 and a string "4" select the per-day path.
            var s = Command.Parameters["@Loai_cl"].Value.ToString();
            switch (s)
            {
                case "4":
                    Tinh_tggs_tbdd(Command, Ma_dvcs, Ngay_ct1, Ngay_ct2);
                    break;
                default:
                    Tinh_tggs_tbthang(Command, Ma_dvcs, Ngay_ct1, Ngay_ct2);
                    break;
            }
        }
    }
}
