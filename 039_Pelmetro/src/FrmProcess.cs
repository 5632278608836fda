/*
 * Runs a cost calculation for the period and filters held in StartUp on a worker thread, then
 * shows the resulting difference data and closes itself. Form_Loaded starts the thread, which
 * picks one of two paths by StartUp.M_GIA_VT: Tinhgiachung calls a single configured stored
 * procedure, while Tinhgiarieng reads two tables through Pelmetro_getPN, runs GiaiHPT over them in
 * groups, bulk-uploads the rows to dmgiaupload and applies them through Pelmetro_LV. Both paths
 * end with TaoCL1 or TaoCL2 and report through ShowCL or StartUp.ShowErrorAndCL. The percentages
 * shown are estimates: each step starts a DispatcherTimer whose rate comes from that step's
 * duration saved in Sys.Setting, and the step writes its measured duration back. UI changes from
 * the worker go through Dispatcher.BeginInvoke, and threadtinh tells OnClosing whether work is
 * still running.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using LorlaNor;

namespace Pelmetro
{
    /// <summary>
    /// Interaction logic for FrmProcess.xaml
    /// </summary>
    public partial class FrmProcess : JalroTra.Form
    {
        /// <summary>
        /// One solver instance, reused for every group that Giaihe and Giaihe_theolo pass to it.
        /// </summary>
        private GiaiHPT giaiHPT = new GiaiHPT();
        /// <summary>
        /// Second table returned by Pelmetro_getPN; the input that Giaihe splits into groups.
        /// </summary>
        private DataTable tbPN = null;
        /// <summary>
        /// First table returned by Pelmetro_getPN; each of its rows is uploaded with price 0 in
        /// step 3 of Tinhgiarieng.
        /// </summary>
        private DataTable tbKhongGia = null;
        /// <summary>
        /// Text written into a status block when its step ends; the constructor switches it to
        /// English when the language is not "V".
        /// </summary>
        private string hoan_tat = "Hoàn tất";
        /// <summary>
        /// Shared progress timer; only one step drives it at a time because TimerDrump stops it
        /// before re-arming.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Set while the worker runs and cleared when it ends, so OnClosing asks for confirmation
        /// only during work.
        /// </summary>
        private Thread threadtinh = null;
        public FrmProcess()
        {
            InitializeComponent();
            // When M_LAN is "V" the Vietnamese title and labels stay; otherwise the English title
            // is used and the three step labels are replaced.
            LanguageID = "pelmetro_0";
            if (StartupBase.M_LAN.Equals("V"))
                Title = LorlaNor.SysFunc.Cat_Dau(StartUp.drCommandInfo["bar"].ToString());
            else
            {
                Title = LorlaNor.SysFunc.Cat_Dau(StartUp.drCommandInfo["bar2"].ToString());
                hoan_tat = "Completed";

                txtTinhgia.Text = "Calculate average cost";
                txtUpdatePX.Text = "Update average cost";
                txtTaoCL.Text = "Generate difference";
            }
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Labels are reset before the worker starts, so no earlier text shows while the first
            // timer tick is pending.
            txtResultTinhgia.Text = "0%";
            txtResultTaoCL.Text = "";

            // The whole calculation runs off the UI thread; the window stays responsive, and every
            // control change from here must go through the Dispatcher.
            threadtinh = new Thread((x) =>
            {
                // Values "2" and "3" take the separate path; Giaihe then checks "3" again to group
                // by lot as well as item.
                if (StartUp.M_GIA_VT.Equals("2") || StartUp.M_GIA_VT.Equals("3"))
                    Tinhgiarieng();
                else
                    Tinhgiachung();

                // Clearing the field marks the work as finished, so closing the form afterwards
                // needs no confirmation.
                threadtinh = null;
            });
            threadtinh.Start();
        }

        private void Tinhgiachung()
        {
            #region 1. Tính giá
            // The saved duration of the previous run sets the progress rate; a missing, unparsable
            // or zero value falls back to 100 seconds.
            string value = Sys.Setting["PELMETRO_CHUNG_TINH"];
            int lastSencond = 0;
            if (!string.IsNullOrEmpty(value))
                int.TryParse(value, out lastSencond);
            if (lastSencond <= 0) lastSencond = 100;

            // Percent added per tick, so the bar reaches 99.9 after lastSencond seconds; a stored
            // 50 gives 1.998 per second and 99.90% after 50 ticks.
            double dump = 99.9 / lastSencond;

            TimerDrump(100.0, 0, dump, 1);

            Stopwatch swatch = new Stopwatch();
            swatch.Start();

            // The procedure name comes from the command's configuration row; both period pairs get
            // the same period and year, so a single period is calculated.
            SqlCommand cmd = new SqlCommand(StartUp.drCommandInfo["store_proc"].ToString());
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Period1", SqlDbType.Int).Value = StartUp._ky1;
            cmd.Parameters.Add("@Year1", SqlDbType.Int).Value = StartUp._nam1;
            cmd.Parameters.Add("@Period2", SqlDbType.Int).Value = StartUp._ky1;
            cmd.Parameters.Add("@Year2", SqlDbType.Int).Value = StartUp._nam1;
            cmd.Parameters.Add("@Ma_kho", SqlDbType.VarChar).Value = StartUp._ma_kho;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = StartUp._ma_dvcs;
            cmd.Parameters.Add("@Ma_vt", SqlDbType.VarChar).Value = StartUp._ma_vt;
            cmd.Parameters.Add("@Ma_vv", SqlDbType.VarChar).Value = StartUp._ma_vv;
            cmd.Parameters.Add("@Ma_lot", SqlDbType.VarChar).Value = StartUp._ma_lot;
            // Sent as an empty string, not taken from StartUp.
            cmd.Parameters.Add("@OutMa_vts", SqlDbType.VarChar).Value = "";
            cmd.Parameters.Add("@Tk_vt", SqlDbType.VarChar).Value = StartUp._tk_vt;
            cmd.Parameters.Add("@Tk_cl_vt_loc", SqlDbType.VarChar).Value = StartUp._tk_cl_vt;
            cmd.Parameters.Add("@Nh_vt1", SqlDbType.VarChar).Value = StartUp._nh_vt1;
            cmd.Parameters.Add("@Nh_vt2", SqlDbType.VarChar).Value = StartUp._nh_vt2;
            cmd.Parameters.Add("@Nh_vt3", SqlDbType.VarChar).Value = StartUp._nh_vt3;
            cmd.Parameters.Add("@Nh_sc", SqlDbType.VarChar).Value = StartUp._nh_sc;
            cmd.Parameters.Add("@Dk_cl", SqlDbType.VarChar).Value = StartUp._dk_cl;
            cmd.Parameters.Add("@Tinh_giatb", SqlDbType.VarChar).Value = StartUp._tinh_giatb;
            DataSet ds = Sql.ExcuteReader(cmd);

            swatch.Stop();
            // Whole seconds only; days and fractions are dropped, so 1 min 5.7 s saves 65, and a
            // run under one second saves 0, which the next run replaces with the default.
            lastSencond = swatch.Elapsed.Hours * 3600 + swatch.Elapsed.Minutes * 60 + swatch.Elapsed.Seconds;
            Sys.Setting["PELMETRO_CHUNG_TINH"] = lastSencond.ToString();

            // Stops the estimate even if it has not yet reached its maximum; the two labels then
            // show the completion text in place of a percentage.
            TimerStop();
            UpdateState(1, hoan_tat);
            UpdateState(2, hoan_tat);

            #endregion


            #region 2. Tạo CL

            // The difference step keeps its own saved duration; when it parses, it replaces
            // lastSencond, and anything not positive becomes 99.
            value = Sys.Setting["PELMETRO_CHUNG_CL"];
            if (!string.IsNullOrEmpty(value))
                int.TryParse(value, out lastSencond);
            if (lastSencond <= 0) lastSencond = 99;

            dump = 99.9 / lastSencond;

            TimerDrump(100.0, 0.0, dump, 3);

            // The stopwatch is reset so this step's time does not include the first step's.
            swatch.Stop();
            swatch.Reset();
            swatch.Start();
            // StartUp.M_TALBEMEX_CL_CK "1" selects the procedure call in TaoCL1; any other value
            // selects the batch in TaoCL2, whose two result tables feed ShowErrorAndCL.
            if (StartUp.M_TALBEMEX_CL_CK == "1")
                ds = TaoCL1();
            else
                ds = TaoCL2();
            swatch.Stop();

            TimerStop();

            lastSencond = swatch.Elapsed.Hours * 3600 + swatch.Elapsed.Minutes * 60 + swatch.Elapsed.Seconds;
            Sys.Setting["PELMETRO_CHUNG_CL"] = lastSencond.ToString();

            UpdateState(3, hoan_tat);
            #endregion


            // Results are shown on the UI thread at Background priority, after the queued status
            // updates, and the form closes after the message box is dismissed.
            txtResultUpdatePX.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (StartUp.M_TALBEMEX_CL_CK == "1")
                    ShowCL(ds);
                else
                {
                    // The two-table display appears only when StartUp._dk_cl is non-zero and
                    // TaoCL2 returned data; a null from its catch block shows nothing here.
                    if (StartUp._dk_cl != 0 && ds != null)
                        StartUp.ShowErrorAndCL(ds.Tables[0], ds.Tables[1]);
                }

                JalroTra.ExMessageBox.Show(1540, "Chương trình đã thực hiện xong!",
                    MessageBoxButton.OK, MessageBoxImage.Information);

                this.Close();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void Tinhgiarieng()
        {
            int lastSencond = 0;
            string value = Sys.Setting["PELMETRO_RIENG_GETPN"];
            if (!string.IsNullOrEmpty(value))
                int.TryParse(value, out lastSencond);
            // The first step fills the first half of label 1 (0 to 49.8 percent); with the default
            // 98 seconds the bar moves about 0.508 per tick.
            if (lastSencond <= 0) lastSencond = 98;

            double dump = 49.8 / lastSencond;

            TimerDrump(50.0, 0, dump, 1);

            #region 1. PN
            Stopwatch swatch = new Stopwatch();
            swatch.Start();

            // Pelmetro_getPN returns two tables, and the code relies on that order: Tables[0]
            // holds rows that will be uploaded with price 0, and Tables[1] is the input for
            // solving.
            SqlCommand cmd = new SqlCommand("Pelmetro_getPN");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Period1", SqlDbType.Int).Value = StartUp._ky1;
            cmd.Parameters.Add("@Year1", SqlDbType.Int).Value = StartUp._nam1;
            cmd.Parameters.Add("@Period2", SqlDbType.Int).Value = StartUp._ky1;
            cmd.Parameters.Add("@Year2", SqlDbType.Int).Value = StartUp._nam1;
            cmd.Parameters.Add("@Ma_kho", SqlDbType.VarChar).Value = StartUp._ma_kho;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = StartUp._ma_dvcs;
            cmd.Parameters.Add("@Ma_vv", SqlDbType.VarChar).Value = StartUp._ma_vv;
            cmd.Parameters.Add("@Ma_lot", SqlDbType.VarChar).Value = StartUp._ma_lot;
            cmd.Parameters.Add("@Ma_vt", SqlDbType.VarChar).Value = StartUp._ma_vt;
            cmd.Parameters.Add("@Tk_vt", SqlDbType.VarChar).Value = StartUp._tk_vt;
            cmd.Parameters.Add("@Nh_vt1", SqlDbType.VarChar).Value = StartUp._nh_vt1;
            cmd.Parameters.Add("@Nh_vt2", SqlDbType.VarChar).Value = StartUp._nh_vt2;
            cmd.Parameters.Add("@Nh_vt3", SqlDbType.VarChar).Value = StartUp._nh_vt3;
            DataSet ds = Sql.ExcuteReader(cmd);

            tbKhongGia = ds.Tables[0];
            tbPN = ds.Tables[1];


            swatch.Stop();

            TimerStop();

            lastSencond = swatch.Elapsed.Hours * 3600 + swatch.Elapsed.Minutes * 60 + swatch.Elapsed.Seconds;
            Sys.Setting["PELMETRO_RIENG_GETPN"] = lastSencond.ToString();
            #endregion

            #region Giải

            // Reset also stops the stopwatch, so the solving step is neither timed nor saved; its
            // progress comes from Giaihe's group count, not from the timer.
            swatch.Reset();

            // Giaihe writes 50 to 100 percent into label 1 as groups finish, continuing from where
            // the timer stopped.
            DataTable tbup = Giaihe(tbPN);

            swatch.Stop();

            Dispatcher.BeginInvoke(new Action(() =>
            {
                txtResultTinhgia.Text = hoan_tat;
                txtResultTinhgia.SetValue(TextBlock.TextProperty, hoan_tat);
            }), System.Windows.Threading.DispatcherPriority.Background);
            #endregion

            #region 3. Ghi Giá

            // Uploading fills the first half of label 2 (0 to 49.9 percent), and step 4 continues
            // on the same label from 50.
            value = Sys.Setting["PELMETRO_RIENG_UPGIA"];
            if (!string.IsNullOrEmpty(value))
                int.TryParse(value, out lastSencond);
            if (lastSencond <= 0) lastSencond = 99;

            dump = 49.9 / lastSencond;

            TimerDrump(50.0, 0, dump, 2);

            swatch.Stop();
            swatch.Reset();
            swatch.Start();

            // Rows from the first table of Pelmetro_getPN are added to the upload with price 0,
            // alongside the computed prices.
            foreach (DataRow row in tbKhongGia.Rows)
            {
                // Every row gets the current year and period so it matches the rows the solver
                // produced for the same upload.
                var newRow = tbup.NewRow();

                newRow["nam"] = StartUp._nam1;
                newRow["ky"] = StartUp._ky1;
                newRow["lot_nbr"] = row["lot_nbr"];
                newRow["ma_vv"] = row["ma_vv"];
                newRow["ma_kho"] = row["ma_kho"];
                newRow["ma_vt"] = row["ma_vt"];
                newRow["gia"] = 0;
                newRow["gia_nt"] = 0;
                // These two columns carry the same machine name and process id that UpdateGia
                // passes to Pelmetro_LV.
                newRow["computername"] = Environment.MachineName;
                newRow["processid"] = Process.GetCurrentProcess().Id.ToString();

                tbup.Rows.Add(newRow);
            }

            // The solved prices and the zero-price rows reach dmgiaupload together in one bulk
            // copy, before Pelmetro_LV is called.
            BulkUpload(tbup);
            swatch.Stop();

            TimerStop();
            lastSencond = swatch.Elapsed.Hours * 3600 + swatch.Elapsed.Minutes * 60 + swatch.Elapsed.Seconds;
            Sys.Setting["PELMETRO_RIENG_UPGIA"] = lastSencond.ToString();
            #endregion

            #region 4. Apply giá

            value = Sys.Setting["PELMETRO_RIENG_APGIA"];
            if (!string.IsNullOrEmpty(value))
                int.TryParse(value, out lastSencond);
            if (lastSencond <= 0) lastSencond = 99;

            dump = 49.9 / lastSencond;

            // Starts at 50 with a maximum of 100, so label 2 continues from the upload step
            // instead of going back to zero.
            TimerDrump(100.0, 50, dump, 2);

            swatch.Stop();
            swatch.Reset();
            swatch.Start();

            // Returns null if Pelmetro_LV throws, after showing the error; the result is
            // overwritten by the difference step below.
            DataSet dsup = UpdateGia();

            swatch.Stop();

            TimerStop();
            lastSencond = swatch.Elapsed.Hours * 3600 + swatch.Elapsed.Minutes * 60 + swatch.Elapsed.Seconds;
            Sys.Setting["PELMETRO_RIENG_APGIA"] = lastSencond.ToString();
            UpdateState(2, hoan_tat);
            #endregion

            #region 5. Tạo CL

            value = Sys.Setting["PELMETRO_RIENG_CL"];
            if (!string.IsNullOrEmpty(value))
                int.TryParse(value, out lastSencond);
            if (lastSencond <= 0) lastSencond = 99;

            dump = 99.9 / lastSencond;

            // The difference step uses label 3 over the full 0 to 99.9 range.
            TimerDrump(100.0, 0, dump, 3);

            swatch.Stop();
            swatch.Reset();
            swatch.Start();
            if (StartUp.M_TALBEMEX_CL_CK == "1")
                dsup = TaoCL1();
            else
                dsup = TaoCL2();
            swatch.Stop();

            TimerStop();

            lastSencond = swatch.Elapsed.Hours * 3600 + swatch.Elapsed.Minutes * 60 + swatch.Elapsed.Seconds;
            Sys.Setting["PELMETRO_RIENG_CL"] = lastSencond.ToString();

            UpdateState(3, hoan_tat);
            #endregion

            // The DataSet is passed as an argument to the queued delegate, so it uses the value
            // from the difference step.
            Dispatcher.BeginInvoke(new Action<DataSet>((d) =>
            {
                DataSet bc = d;
                if (StartUp.M_TALBEMEX_CL_CK == "1")
                    ShowCL(bc);
                else
                {
                    if (StartUp._dk_cl != 0 && bc != null)
                        StartUp.ShowErrorAndCL(bc.Tables[0], bc.Tables[1]);
                }
                // The window is brought to the front before the modal message box so the message
                // shows over it.
                this.Activate();
                JalroTra.ExMessageBox.Show(1540, "Chương trình đã thực hiện xong!",
                     MessageBoxButton.OK, MessageBoxImage.Information);
                this.Close();
            }), System.Windows.Threading.DispatcherPriority.Background, dsup);


        }
        #region Bulk
        private static void BulkUpload(DataTable dmgiaupload)
        {
            // Builds one column mapping per column, each name paired with itself; columns nam and
            // ky give "nam=nam;ky=ky". The trailing extra semicolon is an empty statement.
            string strWhere = string.Join(";", dmgiaupload.Columns.Cast<DataColumn>().Select(x => string.Format("{0}={0}", x.ColumnName)).ToArray()); ;
            Sql.ExcuteBulkCopy("dmgiaupload", dmgiaupload, strWhere);
        }
        #endregion

        /// <summary>
        /// Groups tbPN by item code and gives each group to giaiHPT, collecting results in one
        /// table shaped like dmgiaupload; with M_GIA_VT "3" it groups by lot and item instead.
        /// </summary>
        public DataTable Giaihe(DataTable tbPN)
        {
            if (StartUp.M_GIA_VT.Equals("3"))
                return Giaihe_theolo(tbPN);

            // WHERE 1 = 0 returns no rows, only the columns of dmgiaupload, so the result table
            // matches the table BulkUpload copies into.
            DataSet dc = Sql.ExcuteReader("SELECT * FROM dmgiaupload WHERE 1 = 0");
            DataTable tbphatsinh = dc.Tables[0];

            // Codes are trimmed before Distinct, so values that differ only in trailing spaces
            // form one group.
            List<string> vt_list = tbPN.Rows.Cast<DataRow>().Select(x => x["ma_vt"].ToString().Trim()).Distinct().ToList();
            // The sort is set once; every filtered copy taken by ToTable below keeps this row
            // order.
            tbPN.DefaultView.Sort = "lot_nbr,ma_vv,ma_vt,ma_kho,ma_khon,ma_vv_n";
            string[] arr = new string[10];

            // Walks the item list in groups of up to 10; 23 items give groups at i = 0, 10 and 20,
            // the last holding 3.
            for (int i = 0, lenght = 0; i < vt_list.Count; i++)
            {
                if (vt_list.Count - i > arr.Length)
                    lenght = arr.Length;
                else
                {
                    lenght = vt_list.Count - i;
                    // A shorter array is made for the last group so no unused slots go into the IN
                    // list.
                    arr = new string[lenght];
                }

                vt_list.CopyTo(i, arr, 0, lenght);
                // Moves i to the last index of the group; the loop's i++ then moves to the first
                // item of the next group.
                i += lenght - 1;

                if (lenght < arr.Length)
                    arr = arr.Where((s, index) => index < lenght).ToArray();

                // Single quotes are doubled so a code containing a quote stays a valid string
                // inside the RowFilter expression.
                string ma_vt_in = string.Join("','", arr.Select(s => s.Replace("'", "''")).ToArray());
                tbPN.DefaultView.RowFilter = string.Format("ma_vt IN ('{0}')", ma_vt_in);
                DataTable source = tbPN.DefaultView.ToTable();

                // The same tbphatsinh is passed for every group and returned when all groups are
                // done.
                giaiHPT.Giaihe(source, tbphatsinh);

                // Progress runs from 50 to 100 using the last index of the group; for 23 items the
                // first group shows 50 + 9 × 50 / 23 = 69.57%.
                Dispatcher.BeginInvoke(new Action<string>((p) =>
                {
                    txtResultTinhgia.Text = p;
                }), System.Windows.Threading.DispatcherPriority.Background, string.Format("{0:#0.00}%", 50 + i * 50.0 / vt_list.Count));
            }

            return tbphatsinh;
        }

        /// <summary>
        /// Same as Giaihe, but each group is one distinct pair of lot and item code, checked
        /// through CalItem, and the filter matches both fields exactly.
        /// </summary>
        public DataTable Giaihe_theolo(DataTable tbPN)
        {
            DataSet dc = Sql.ExcuteReader("SELECT * FROM dmgiaupload WHERE 1 = 0");
            DataTable tbphatsinh = dc.Tables[0];

            List<CalItem> vt_list = tbPN.Rows.Cast<DataRow>().Select(x => new CalItem(x["ma_vt"].ToString().Trim(), x["lot_nbr"].ToString().Trim())).Distinct().ToList();
            tbPN.DefaultView.Sort = "lot_nbr,ma_vv,ma_vt,ma_kho,ma_khon,ma_vv_n";
            for (int i = 0; i < vt_list.Count; i++)
            {

                // Both values have their quotes doubled before going into the RowFilter string.
                string where = string.Format("lot_nbr = '{0}' AND ma_vt = '{1}'", vt_list[i].lot_nbr.Replace("'", "''"), vt_list[i].ma_vt.Replace("'", "''"));
                tbPN.DefaultView.RowFilter = where;
                DataTable source = tbPN.DefaultView.ToTable();

                giaiHPT.Giaihe(source, tbphatsinh);

                Dispatcher.BeginInvoke(new Action<string>((p) =>
                {
                    txtResultTinhgia.Text = p;
                }), System.Windows.Threading.DispatcherPriority.Background, string.Format("{0:#0.00}%", 50 + i * 50.0 / vt_list.Count));
            }

            return tbphatsinh;
        }

        private DataSet UpdateGia()
        {
            try
            {
                // The machine name and process id must match the values written into the uploaded
                // rows in Tinhgiarieng.
                SqlCommand cmd = new SqlCommand("Pelmetro_LV");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@Period1", SqlDbType.Int).Value = StartUp._ky1;
                cmd.Parameters.Add("@Year1", SqlDbType.Int).Value = StartUp._nam1;
                cmd.Parameters.Add("@Period2", SqlDbType.Int).Value = StartUp._ky1;
                cmd.Parameters.Add("@Year2", SqlDbType.Int).Value = StartUp._nam1;
                cmd.Parameters.Add("@Ma_kho", SqlDbType.VarChar).Value = StartUp._ma_kho;
                cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = StartUp._ma_dvcs;
                cmd.Parameters.Add("@Ma_vt", SqlDbType.VarChar).Value = StartUp._ma_vt;
                cmd.Parameters.Add("@Ma_vv", SqlDbType.VarChar).Value = StartUp._ma_vv;
                cmd.Parameters.Add("@Ma_lot", SqlDbType.VarChar).Value = StartUp._ma_lot;
                cmd.Parameters.Add("@Tk_vt", SqlDbType.VarChar).Value = StartUp._tk_vt;
                cmd.Parameters.Add("@Nh_vt1", SqlDbType.VarChar).Value = StartUp._nh_vt1;
                cmd.Parameters.Add("@Nh_vt2", SqlDbType.VarChar).Value = StartUp._nh_vt2;
                cmd.Parameters.Add("@Nh_vt3", SqlDbType.VarChar).Value = StartUp._nh_vt3;
                cmd.Parameters.Add("@Nh_sc", SqlDbType.VarChar).Value = StartUp._nh_sc;
                cmd.Parameters.Add("@Dk_cl", SqlDbType.VarChar).Value = StartUp._dk_cl;
                cmd.Parameters.Add("@Tinh_giatb", SqlDbType.VarChar).Value = StartUp._tinh_giatb;
                cmd.Parameters.Add("@Tk_cl_vt_loc", SqlDbType.VarChar).Value = StartUp._tk_cl_vt;
                cmd.Parameters.Add("@computername", SqlDbType.VarChar).Value = Environment.MachineName;
                cmd.Parameters.Add("@processid", SqlDbType.VarChar).Value = Process.GetCurrentProcess().Id.ToString();
                string cmdtext = StartupBase.SysObj.SqlString(cmd);

                return Sql.ExcuteReader(cmd);
            }
            catch (Exception ex)
            {
                // On any exception the message is shown and null is returned, and the worker goes
                // on to the difference step.
                MessageBox.Show(ex.Message);
            }
            return null;
        }

        private DataSet TaoCL1()
        {
            // Plain command text that passes the parameters to Pelmetro_TinhCL by position, so the
            // order here must match the procedure's parameter list.
            SqlCommand cmd = new SqlCommand("EXEC [dbo].[Pelmetro_TinhCL] @Thang, @Nam, @Ma_kho, @Ma_dvcs, @Ma_vv, @Ma_vt, @Tk_vt, @User_id");
            cmd.Parameters.Add("@Thang", SqlDbType.Int).Value = StartUp._ky1;
            cmd.Parameters.Add("@Nam", SqlDbType.Int).Value = StartUp._nam1;
            cmd.Parameters.Add("@Ma_kho", SqlDbType.VarChar).Value = StartUp._ma_kho;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = StartUp._ma_dvcs;
            cmd.Parameters.Add("@Ma_vv", SqlDbType.VarChar).Value = StartUp._ma_vv;
            cmd.Parameters.Add("@Ma_vt", SqlDbType.VarChar).Value = StartUp._ma_vt;
            cmd.Parameters.Add("@Tk_vt", SqlDbType.VarChar).Value = StartUp._tk_vt;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = Sys.User.M_User_Id;
            string s = StartupBase.SysObj.SqlString(cmd);

            DataSet ds = Sql.ExcuteReader(cmd);
            // No result set, or an empty first table, gives null, which ShowCL treats as nothing
            // to show.
            if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return null;
            return ds;
        }

        private DataSet TaoCL2()
        {
            try
            {
                // The two temporary tables are created empty, with ct70's columns plus ten_vt,
                // before the procedure runs; a procedure called in the same batch can use a
                // caller's temporary tables, and the last two SELECTs return them as Tables[0] and
                // Tables[1].
                SqlCommand cmd = new SqlCommand(@"
                    SELECT ngay_ct, so_ct, ma_kho, ma_vt, lot_nbr, ma_vv, (select ten_vt from dmvt where 1 = 0) as ten_vt, tk_vt, ma_nx, tien_nt_x, tien_xuat
	                    INTO #PXHERRORLIST FROM ct70  WHERE 1 = 0

                    SELECT ngay_ct, so_ct, ma_kho, ma_vt, lot_nbr, ma_vv, (select ten_vt from dmvt where 1 = 0) as ten_vt, tk_vt, ma_nx, tien_nt_x, tien_xuat
	                    INTO #PXHLIST FROM ct70 WHERE 1 = 0

                    EXEC [dbo].[Pelmetro];5 @Period1, @Year1, @Ngay_ct1, @Ngay_ct2, @Ma_Kho, @Ma_dvcs, @Ma_vt,@Ma_vv, @ma_lot, @Nh_sc, @Dk_cl, @Tinh_giatb, @Tk_cl_vt_loc, @Advance;
                    
                    SELECT * FROM #PXHERRORLIST;
                    SELECT * FROM #PXHLIST;
                ")
                {
                    CommandType = CommandType.Text
                };
                cmd.Parameters.Add("@Period1", SqlDbType.Int).Value = StartUp._ky1;
                cmd.Parameters.Add("@Year1", SqlDbType.Int).Value = StartUp._nam1;
                cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = StartUp.Ngay_ct1;
                cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = StartUp.Ngay_ct2;
                cmd.Parameters.Add("@Ma_kho", SqlDbType.VarChar).Value = StartUp._ma_kho;
                cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = StartUp._ma_dvcs;
                cmd.Parameters.Add("@Ma_vt", SqlDbType.VarChar).Value = StartUp._ma_vt;
                cmd.Parameters.Add("@Ma_vv", SqlDbType.VarChar).Value = StartUp._ma_vv;
                cmd.Parameters.Add("@Ma_lot", SqlDbType.VarChar).Value = StartUp._ma_lot;
                cmd.Parameters.Add("@Nh_sc", SqlDbType.VarChar).Value = StartUp._nh_sc;
                cmd.Parameters.Add("@Dk_cl", SqlDbType.VarChar).Value = StartUp._dk_cl;
                cmd.Parameters.Add("@Tinh_giatb", SqlDbType.VarChar).Value = StartUp._tinh_giatb;
                cmd.Parameters.Add("@Tk_cl_vt_loc", SqlDbType.VarChar).Value = StartUp._tk_cl_vt;
                cmd.Parameters.Add("@Advance", SqlDbType.VarChar).Value = "";
                string cmdtext = StartupBase.SysObj.SqlString(cmd);

                // Exceptions are shown in a message box and null is returned.
                return Sql.ExcuteReader(cmd);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Queues a text change for one of the three status blocks on the UI thread; tag 1 is the
        /// price step, 2 the update step, 3 the difference step, and any other tag is ignored.
        /// </summary>
        void UpdateState(int tag, string value)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                switch (tag)
                {
                    case 1:
                        txtResultTinhgia.Text = value;
                        break;
                    case 2:
                        txtResultUpdatePX.Text = value;
                        break;
                    case 3:
                        txtResultTaoCL.Text = value;
                        break;
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Detaching the handler here, together with the detach in Timer_Tick, keeps Timer_Tick
        /// attached at most once when TimerDrump re-arms the timer.
        /// </summary>
        public void TimerStop()
        {
            if (timer != null && timer.IsEnabled)
            {
                timer.Stop();
                timer.IsEnabled = false;
                timer.Tick -= Timer_Tick;
            }
        }

        /// <summary>
        /// Stores the maximum, current value, step and label number in the timer's Tag, so each
        /// tick reads and advances its own state without more fields.
        /// </summary>
        public void TimerDrump(double maxvalue, double startvalue, double dump, double tag)
        {
            TimerStop();

            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tag = new double[] { maxvalue, startvalue, dump, tag };
            timer.Tick += Timer_Tick;

            timer.Start();
        }
        private void Timer_Tick(object sender, EventArgs e)
        {
            var d = (sender as System.Windows.Threading.DispatcherTimer);
            var obj = (double[])d.Tag;
            var max = obj[0];
            var cur = obj[1];
            var dump = obj[2];
            var tag = obj[3];

            // A new array is stored each tick. With maximum 100 and step 0.999, tick 99 shows
            // 98.90%, and tick 100 shows 99.90% and stops, because 99.9 + 0.999 ≥ 100.
            cur += dump;
            d.Tag = new double[] { max, cur, dump, tag };

            UpdateState((int)tag, string.Format("{0:#0.00}%", cur));
            if (cur + dump < max)
                return;

            // The timer stops itself before passing the maximum; later TimerStop calls then see it
            // disabled and do nothing.
            d.Stop();
            d.Tick -= Timer_Tick;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // A running worker needs a Yes before it is aborted; No cancels the close and leaves
            // the work running.
            if (threadtinh != null)
            {
                if (JalroTra.ExMessageBox.Show(1001, "Có chắc chắn ngừng tính giá không?",
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    // Any exception from Abort is ignored so that closing continues.
                    try { threadtinh.Abort(); }
                    catch (Exception) { }

                    threadtinh = null;
                }
                else
                {
                    e.Cancel = true;
                    return;
                }
            }

            // The progress timer is stopped in every path that lets the window close.
            TimerStop();
            base.OnClosing(e);
        }

        public static void ShowCL(DataSet ds)
        {
            // TaoCL1 returns null when there is no data, so no browse window opens.
            if (ds == null)
                return;

            // The browse definition is picked from four configuration columns by interface
            // language and by whether StartUp.M_GIA_TB_NT is "1".
            bool ts = StartUp.M_GIA_TB_NT == "1";
            string data = "";
            if (StartupBase.M_LAN == "V")
                data = StartUp.drCommandInfo[ts ? "Vbrowse2" : "Vbrowse1"].ToString();
            else
                data = StartUp.drCommandInfo[ts ? "Ebrowse2" : "Ebrowse1"].ToString();

            // Only the part after the first '|' is used as the browse layout; a value without '|'
            // opens nothing.
            string[] arr = data.Split('|');
            if (arr.Length < 2)
                return;
            string s = arr[1];

            // When M_QL_LOT_CK is not "1", "IV:" is put after the name of each of the five lot
            // fields in the layout string.
            if (StartUp.M_QL_LOT_CK != "1")
            {
                s = s.Replace("ngay_lot:", "ngay_lot:IV:");
                s = s.Replace("ngay_sx:", "ngay_sx:IV:");
                s = s.Replace("ngay_sd:", "ngay_sd:IV:");
                s = s.Replace("lot_nbr:", "lot_nbr:IV:");
                s = s.Replace("ten_lot:", "ten_lot:IV:");
            }

            // Only the first table is shown, through its DefaultView, in a modal window.
            LorlaNor.SM.FormBrowse.FormBrowse frm = new LorlaNor.SM.FormBrowse.FormBrowse(StartupBase.SysObj, ds.Tables[0].DefaultView, s);
            ((JalroTra.Form)frm.frmBrw).Title = LorlaNor.SysFunc.Cat_Dau("Vật tư phát sinh chênh lệch");
            ((JalroTra.Form)frm.frmBrw).ActiveMainForm = false;
            ((JalroTra.Form)frm.frmBrw).LanguageID = "Pelmetro_CL";
            frm.ShowDialog();
        }
    }
}
