/*
 * Drives the report module. Run loads the menu's command row and system options, then shows
 * FormLoc modally, whose OK calls CallReport. The first CallReport builds a SqlCommand that runs
 * the stored procedure named in the command row, turns the first result set into amount columns,
 * and opens a FormBrowse over the detail rows. Later calls, from the CTRL_R event or from FormLoc
 * reopened by CTRL_L, reuse that static command and rebind the grid, while F7 previews the printed
 * report from ds. All of this state sits in static fields, so a first-load call must come before
 * any refresh.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using SmReport;
using SysLib;
using System.Data.SqlClient;

namespace COSXLSX.COTHEGT
{
    class StartUp : StartupBase
    {
        public static string Title = "";
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string M_ma_nt0;
        private static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        public static DataTable dtInfo;
        private static DataRow CommandInfo;
        private static SqlCommand cmd = new SqlCommand();
        public static DataSet ds = new DataSet();
        public static DateTime ngayKy1;
        private static FormLoc _frmLoc;
        /// <summary>
        /// Set only after the browse dialog returns. Until then, the Closing handler added by
        /// CTRL_L cancels any close of the filter form and hides it instead.
        /// </summary>
        private static bool browseClosed;
        private static string strstore;
        /// <summary>
        /// Read by FormLoc as the lookup table of its GridSearch control.
        /// </summary>
        public static string sqlTableView = "v_cosxlsx-cothgtsp";

        #region Session

        /// <summary>
        /// Last values passed to CallReport, kept so CTRL_R can rerun with them and F7 can build
        /// tbInfo from the same year and period.
        /// </summary>
        private static int g_nam, g_thang;
        private static bool g_kindReport;
        private static string g_so_lsx, g_ma_sp, g_ma_dvcs, g_ma_bpht,
                                        g_filter;

        #endregion

        /// <summary>
        /// If no command row is found for Menu_Id, no form is shown. Any exception thrown here is
        /// shown in a message box.
        /// </summary>
        public override void Run()
        {
            Namespace = "COSXLSX.COTHEGT";
            try
            {
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
                ngayKy1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                dtInfo = new DataTable();
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("StartDate");
                dtInfo.Columns.Add("EndDate");
                if (CommandInfo != null)
                {
                    _frmLoc = new FormLoc();
                    browseClosed = false;
                    LorlaNor.SysFunc.LoadIcon(_frmLoc);
                    Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                    _frmLoc.Title = Title;
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// With isFirstLoad it builds the command, loads data, opens the browse window modally and,
        /// once that closes, closes the filter form. Otherwise it reruns the same command with new
        /// values and rebinds the open grid.
        /// </summary>
        public static void CallReport(bool isFirstLoad, int nam, int ky, string so_lsx, string ma_sp, string ma_dvcs, string ma_bpht,
                                     string filter, 
                                     bool kindReport)
        {                      
            //Tham so
            g_nam = nam; g_thang = ky; g_so_lsx = so_lsx; g_ma_sp = ma_sp; g_ma_dvcs = ma_dvcs; g_ma_bpht = ma_bpht; 
            g_filter = filter;
            g_kindReport = kindReport; 

            strstore = CommandInfo["store_proc"].ToString();
            // true maps to 0 and false to 1; F7 passes this value to ReportManager.
            KindStyleReport = kindReport == true ? 0 : 1;
            
            string strDetailField = "", lstFields;
            try
            {
                if (isFirstLoad)
                {
                    // EXEC with a variable runs the procedure whose name is in @store. Arguments
                    // are positional in the order nam, ky, ma_dvcs, so_lsx, ma_bpht, ma_sp,
                    // filter, which differs from this method's parameter order, so the procedure
                    // must take them in this order.
                    cmd.CommandText = "EXEC @store @nam, @ky,@ma_dvcs, @so_lsx, @ma_bpht, @ma_sp, @filter";
                    // Parameters are added only here; the refresh branch only sets their values,
                    // so it depends on this branch having run on the same static cmd.
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = strstore;
                    cmd.Parameters.Add("@nam", SqlDbType.Int).Value = nam;
                    cmd.Parameters.Add("@ky", SqlDbType.Int).Value = ky;
                    cmd.Parameters.Add("@so_lsx", SqlDbType.Char).Value = so_lsx;
                    cmd.Parameters.Add("@ma_sp", SqlDbType.NVarChar).Value = ma_sp;
                    cmd.Parameters.Add("@ma_dvcs", SqlDbType.NVarChar).Value = ma_dvcs;
                    cmd.Parameters.Add("@ma_bpht", SqlDbType.NVarChar).Value = ma_bpht;                    
                    cmd.Parameters.Add("@filter", SqlDbType.NVarChar).Value = filter;

                    ds = SysObj.ExcuteReader(cmd);
                    if (ds !=null && ds.Tables.Count >0)
                    {
                        // The first result set is the group list that drives the amount columns;
                        // the second holds the detail rows shown in the grid.
                        ds.Tables[0].TableName = "dmnhytcp";
                        ds.Tables[1].TableName = "tbDetail";

                        // One column spec per group row, joined with ';'. Example: a row with stt
                        // 3, an empty ten_ngan and ten_nhom "X" gives "nhom3_tien:130:N0:I0:S:H=X"
                        // in Vietnamese mode.
                        lstFields = string.Join(";", ds.Tables[0].Rows.Cast<DataRow>().Select(x =>
                        {
                            string t = x[M_LAN == "V" ? "ten_ngan" : "ten_ngan2"].ToString().Trim();
                            if (t == "") t = x[M_LAN == "V" ? "ten_nhom" : "ten_nhom2"].ToString().Trim();
                            string s = string.Format("nhom{0}_tien:130:N0:I0:S:H={1}", x["stt"], t);
                            return s;
                        }).ToArray());                        

                        if (M_LAN == "V")
                            strDetailField = CommandInfo["vBrowse1"].ToString().Trim();
                        else
                            strDetailField = CommandInfo["eBrowse1"].ToString().Trim();

                        /// xoa default filter in browse verify
                        strDetailField = strDetailField.Replace(";{0}:0;", ";{0};");
                        
                        // The template's {0} is replaced by the group columns, so "a;{0};b"
                        // becomes "a;nhom1_tien:...;nhom2_tien:...;b". Any other braces in the
                        // template are also read as format items.
                        strDetailField = string.Format(strDetailField, lstFields);

                        oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, ds.Tables["tbDetail"].DefaultView, strDetailField);
                        oBrowse.CTRL_R += oBrowse_CTRL_R;
                        oBrowse.CTRL_L += oBrowse_CTRL_L;
                        oBrowse.F7 += oBrowse_F7;
                        oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                        oBrowse.frmBrw.Title = StartUp.Title;

                    }
                }
                else
                {
                    // Refresh path: @store and the column layout from the first load are reused,
                    // and only the parameter values and the grid's data change.
                    if (ds == null) return;
                    cmd.Parameters["@nam"].Value = nam;
                    cmd.Parameters["@ky"].Value = ky;               
                    cmd.Parameters["@so_lsx"].Value = so_lsx;
                    cmd.Parameters["@ma_sp"].Value = ma_sp;
                    cmd.Parameters["@ma_dvcs"].Value = ma_dvcs;
                    cmd.Parameters["@ma_bpht"].Value = ma_bpht;
                    cmd.Parameters["@filter"].Value = filter;

                    ds.Tables.Clear();
                    ds = SysObj.ExcuteReader(cmd);
                    ds.Tables[0].TableName = "dmnhytcp";
                    ds.Tables[1].TableName = "tbDetail";

                    if (ds != null && ds.Tables.Count > 0)
                    {
                        oBrowse.frmBrw.oBrowse.DataSource = ds.Tables["tbDetail"].DefaultView;

                        // Summaries are cleared and rebuilt so the totals match the new rows.
                        oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                        oBrowse.UpdateSumaryFields();
                        oBrowse.SetActiveRecord();
                    }
                }
                // ShowDialog blocks until the browse window closes. browseClosed is set before
                // _frmLoc.Close, so its Closing handlers let the form close.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "COSXLSX.COTHEGT_1";
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _frmLoc.Close();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        

        /// <summary>
        /// Reopens the hidden filter dialog in refresh mode. From then on, closing it only hides
        /// it while the browse window is open.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            _frmLoc.txtNam.Focus();
            // Each CTRL_L adds one more Closing handler, and every one of them performs the same
            // check.
            _frmLoc.Closing += (ss, ee) => { if (browseClosed) return; ee.Cancel = true; _frmLoc.Visibility = Visibility.Hidden; };
        }

        /// <summary>
        /// Picks a browse template from CommandInfo: mau_bc 0 gives browse1, 1 gives browse2, and
        /// any other value an empty string. Language "V" uses the V columns; every other language
        /// uses the E columns.
        /// </summary>
        private static string GetTableShow(int mau_bc, bool isDetail)
        {
            string Rtn = string.Empty;
            switch (StartupBase.M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0:
                            Rtn = CommandInfo["Vbrowse1"].ToString(); break;
                        case 1:
                            Rtn = CommandInfo["Vbrowse2"].ToString(); break;
                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0:
                            Rtn = CommandInfo["Ebrowse1"].ToString(); break;
                        case 1:
                            Rtn = CommandInfo["Ebrowse2"].ToString(); break;
                    }
                    break;
            }
            return Rtn;
        }

        /// <summary>
        /// Builds a one-row table whose values all come from column defaults. Example: ky 3 gives
        /// ten_ky "KỲ 3 NĂM " and ten_ky2 "MONTH 3 YEAR ", each followed by the year.
        /// </summary>
        public static DataTable CreateTableInfo(int nam, int ky)
        {
            DataTable tbInfo = new DataTable();
            tbInfo.TableName = "tbInfo";
            string ky_tv = "KỲ " + ky.ToString() + " NĂM " + nam.ToString();
            string ky_ta = "MONTH " + ky.ToString() + " YEAR " + nam.ToString();

            DataColumn dc = new DataColumn("ten_ky", typeof(string));
            dc.DefaultValue = ky_tv;
            tbInfo.Columns.Add(dc);

            dc = new DataColumn("ten_ky2", typeof(string));
            dc.DefaultValue = ky_ta;
            tbInfo.Columns.Add(dc);

            dc = new DataColumn("nam", typeof(int));
            dc.DefaultValue = nam;
            tbInfo.Columns.Add(dc);

            dc = new DataColumn("ky", typeof(int));
            dc.DefaultValue = ky;
            tbInfo.Columns.Add(dc);

            // The row is created after every column exists, so it picks up all the defaults.
            DataRow dr = tbInfo.NewRow();
            tbInfo.Rows.Add(dr);
            return tbInfo;
        }

        /// <summary>
        /// Reruns the report through the refresh branch, using the values saved by the last
        /// CallReport.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallReport(false, g_nam, g_thang, g_so_lsx, g_ma_sp, g_ma_dvcs, g_ma_bpht, 
                            g_filter,
                            g_kindReport);
        }

        static void oBrowse_Esc(object sender, EventArgs e)
        {
            oBrowse.frmBrw.Close();
            // Only shuts the application down when it is not running inside ZalnoVel.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
        }

        /// <summary>
        /// Stays -1 until the first CallReport sets it to 0 or 1.
        /// </summary>
        private static int KindStyleReport = -1;
        static void oBrowse_F7(object sender, EventArgs e)
        {
            // Table 1 is tbDetail. An empty result shows message 2045 and stops.
            if (ds.Tables[1].Rows.Count == 0)
            {
                ExMessageBox.Show(2045, SysObj, "Không có dữ liệu để in!", "Ledgerline", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // A refresh replaces ds, so tbInfo is added again after each reload and reflects the
            // current g_nam and g_thang.
            if (!ds.Tables.Contains("tbInfo"))
                ds.Tables.Add(CreateTableInfo(g_nam, g_thang));

            ReportManager rpManager = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            // tbDetail goes through DSCopyWithFilter with the grid before the preview and through
            // ResetFilter after it, so these two calls bracket Preview.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref ds, "tbDetail");
            rpManager.Preview(ds);
            SysFunc.ResetFilter(ref ds, "tbDetail");
        }

        /// <summary>
        /// Returns 0 for null or for text that does not parse as a decimal under the current
        /// culture; otherwise it returns the parsed value.
        /// </summary>
        static decimal DecimalTryParse(object value)
        {
            decimal i = new decimal(0);
            if (value != null)
                decimal.TryParse(value.ToString(), out i);
            return i;
        }
    }
}
