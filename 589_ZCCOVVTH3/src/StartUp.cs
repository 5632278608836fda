/*
 * Runs a cost report. It reads system options and the menu's command row, then shows a parameter
 * form. CallReport runs the stored procedure named in that row, keeps the totals table as tbTong
 * and a copy of the detail table as tbDetail, and on its first run opens a modal browse grid over
 * tbDetail. The browse's CTRL_R, CTRL_L, F5 and F7 events, and the F10 and F5 keys, rerun the
 * report, reopen the form, sort, show one row's detail and preview the printed report. All state
 * is held in static fields shared by these handlers, so CallReport must first run with isFirstLoad
 * true.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows;
using System.Data.SqlClient;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;


using System.Data;

namespace ZCCOVVTH3
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Latest procedure result: table 0 is renamed tbTong (totals and layout strings), table 1
        /// tbDetail, and table 2 holds the hierarchical rows used when sorting.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        /// <summary>
        /// Passed to ReportManager on F7; each CallReport sets it to 0.
        /// </summary>
        private static int KindStyleReport = -1;
        /// <summary>
        /// The copy bound to the main grid, replaced on each run and each sort so that changes to
        /// it never reach dsReport.
        /// </summary>
        public static DataTable tbDetail = new DataTable();
        public static string Title = "";
        public static string TableList = "dmvv";
        /// <summary>
        /// Main grid column layout, read from the first row of tbTong in the current language.
        /// </summary>
        private static string strBrowse = "";
        public static DataRow CommandInfo;
        public static DateTime M_ngay_ct0;
        public static string AccountFilter = "";
        public static string M_IP_TIEN, M_IP_TIEN_NT, InputQuantityOption, InputPriceOption, InputPriceForeignOption, CurrencyCodeOption;
        /// <summary>
        /// Browse layouts from the command row, split on '|'; element 1 is the detail grid layout.
        /// </summary>
        public static string[] arrayFields = null;
        public static DataTable dtInfo;
        private static FrmCOVVTH3 _Form;
        /// <summary>
        /// Set once the main browse dialog returns, so the Closing handler added in oBrowse_CTRL_L
        /// stops cancelling and the form can really close.
        /// </summary>
        private static bool browseClosed;
        private static FormBrowse oBrowse;
        /// <summary>
        /// Built on the first run and reused with new parameter values on later runs.
        /// </summary>
        private static SqlCommand cmd;
        /// <summary>
        /// Shared with SapXepFrm: -1 leaves the grid as it is, 0 restores table 1, and any other
        /// value shows table 2.
        /// </summary>
        public static int SortMode;
        /// <summary>
        /// Parameters of the last run, reused by the Ctrl+R rerun and by Detail.
        /// </summary>
        static string sdate, edate, _cach_tinh, _ma_vv, _Advance, _ma_dvcs, strstore;

        public override void Run()
        {
            StartupBase.Namespace = "ZCCOVVTH3";
            CurrencyCodeOption = StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
            M_ngay_ct0 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
            M_IP_TIEN = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString();
            InputQuantityOption = StartupBase.SysObj.GetOption("M_IP_SL").ToString();
            InputPriceOption = StartupBase.SysObj.GetOption("M_IP_GIA").ToString();
            InputPriceForeignOption = StartupBase.SysObj.GetOption("M_IP_GIA_NT").ToString();
            // The command row for the menu id set at startup supplies the title, browse layouts,
            // account filter, procedure name and report file.
            CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);

            Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
            if (StartupBase.M_LAN != "V") Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
            // Vbrowse1 or Ebrowse1 is picked by language, like the title above.
            arrayFields = (StartupBase.M_LAN.Equals("V") ? CommandInfo["Vbrowse1"].ToString() : CommandInfo["Ebrowse1"].ToString()).Split('|');

            dtInfo = new DataTable();
            dtInfo.TableName = "tbInfo";
            dtInfo.Columns.Add("StartDate");
            dtInfo.Columns.Add("EndDate");
            dtInfo.Rows.Add("", "");

            AccountFilter = CommandInfo["parameter"].ToString().Trim();
            if (CommandInfo != null)
            {
                _Form = new FrmCOVVTH3();
                browseClosed = false;
                SysFunc.LoadIcon(_Form);
                _Form.Title = Title;
                // ShowDialog blocks here; CallReport closes this form after the first browse
                // dialog returns.
                _Form.ShowDialog();
            }
        }

        public static void CallReport(bool isFirstLoad, object tu_ngay, object den_ngay, string ma_vv, string advance, string ma_dvcs)
        {
            // Each run starts with no sort chosen, so the grid shows table 1 until F10 is used.
            SortMode = -1;
            strstore = CommandInfo["store_proc"].ToString();
            // Dates go to the procedure as yyyyMMdd text; an empty value is sent as an empty
            // string, and a non-empty one must be a DateTime for the cast.
            sdate = string.IsNullOrEmpty(tu_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)tu_ngay);
            edate = string.IsNullOrEmpty(den_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)den_ngay);
            _cach_tinh = "2"; _ma_vv = ma_vv; _Advance = advance; _ma_dvcs = ma_dvcs;
            KindStyleReport = 0;
            try
            {
                if (isFirstLoad)
                {
                    // In T-SQL, EXEC with a variable runs the procedure whose name the variable
                    // holds, so @store selects the procedure and the other parameters are passed
                    // by position.
                    cmd = new SqlCommand("EXEC @store @ngay_ct1, @ngay_ct2, @ma_vv, @Tk_gt, @advance, @ma_dvcs, @cach_tinh");
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = strstore;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = sdate;
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = edate;
                    cmd.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = ma_vv;
                    cmd.Parameters.Add("@tk_gt", SqlDbType.VarChar).Value = AccountFilter;
                    cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = advance;
                    cmd.Parameters.Add("@ma_dvcs", SqlDbType.NVarChar).Value = ma_dvcs;
                    cmd.Parameters.Add("@cach_tinh", SqlDbType.NVarChar).Value = _cach_tinh;
                    dsReport = Sql.ExcuteReader(cmd);
                    // Later code finds these tables by name, so the procedure must return at least
                    // two tables.
                    dsReport.Tables[0].TableName = "tbTong";
                    dsReport.Tables[1].TableName = "tbDetail";

                    tbDetail = dsReport.Tables[1].Copy();

                    // The grid layout string comes from the procedure result, not from the command
                    // row.
                    strBrowse = dsReport.Tables["tbTong"].Rows[0][StartupBase.M_LAN.Equals("V") ? "v_Browse" : "e_Browse"].ToString().Trim();

                    // The handlers are attached only here, so later runs must reuse this same
                    // browse instead of creating a new one.
                    oBrowse = new FormBrowse(StartupBase.SysObj, tbDetail.DefaultView, strBrowse);
                    oBrowse.F7 += oBrowse_F7;
                    oBrowse.F5 += oBrowse_F5;
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.CTRL_L += oBrowse_CTRL_L;
                    oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;
                    var oBt = oBrowse.frmBrw.ToolBar.FindName("tbReport");
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.RemoveSetRowColor();
                    oBrowse.frmBrw.Title = Title;
                }
                else
                {
                    // Later runs need cmd and oBrowse from an earlier first-load call; they only
                    // refresh the parameter values.
                    cmd.Parameters["@store"].Value = strstore;
                    cmd.Parameters["@ngay_ct1"].Value = sdate;
                    cmd.Parameters["@ngay_ct2"].Value = edate;
                    cmd.Parameters["@ma_vv"].Value = ma_vv;
                    cmd.Parameters["@tk_gt"].Value = AccountFilter;
                    cmd.Parameters["@advance"].Value = advance;
                    cmd.Parameters["@ma_dvcs"].Value = ma_dvcs;
                    cmd.Parameters["@cach_tinh"].Value = _cach_tinh;
                    dsReport.Tables.Clear();
                    dsReport = Sql.ExcuteReader(cmd);
                    dsReport.Tables[0].TableName = "tbTong";
                    dsReport.Tables[1].TableName = "tbDetail";

                    tbDetail = dsReport.Tables[1].Copy();
                    strBrowse = dsReport.Tables["tbTong"].Rows[0][StartupBase.M_LAN.Equals("V") ? "v_Browse" : "e_Browse"].ToString().Trim();
                    // The layout is rebuilt because the new result may carry a different strBrowse
                    // or columns.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    var fl = SysFunc.CreateFieldLayout(StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, strBrowse, tbDetail);
                    oBrowse.DataGrid.FieldLayouts.Add(fl);
                    SysFunc.CreateSumFieldList(StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, strBrowse);
                    oBrowse.DataGrid.DataSource = tbDetail.DefaultView;
                    // Old summary definitions are cleared before UpdateSumaryFields, so totals
                    // from the previous run do not remain.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.RemoveSetRowColor();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }
                if (isFirstLoad)
                {
                    oBrowse.SetRowColorByTag("bold", "1");
                    oBrowse.frmBrw.LanguageID = "ZCCOVVTH3_2";
                    // This blocks until the user leaves the browse; setting browseClosed before
                    // closing the form keeps the Closing handler from only hiding it.
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _Form.Close();
                }
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }

        

        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // Reopens the parameter form for a new run; while the browse is open, Closing is then
            // cancelled so the form only hides and stays reusable.
            _Form.isFirstLoad = false;
            _Form.Visibility = Visibility.Visible;
            _Form.txtngay_ct1.Focus();
            _Form.Closing += delegate (Object ss, CancelEventArgs ee)
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _Form.Visibility = Visibility.Hidden;
            };
        }

        private static void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // WPF reports F10 as a system key, so it is read from SystemKey and not from Key.
            if (Keyboard.Modifiers == ModifierKeys.None && e.SystemKey == Key.F10)
                btXapXep_Click(null, null);
            if (Keyboard.IsKeyDown(Key.F5) && Keyboard.Modifiers == ModifierKeys.None)
                Detail();
        }

        private static void btXapXep_Click(object sender, RoutedEventArgs e)
        {
            var frm = new SapXepFrm();
            frm.ShowDialog();
            // -1 means Escape was pressed, or the dialog was closed another way while the value
            // was still -1 from CallReport.
            if (SortMode == -1) return;
            if (SortMode == 0)
            {
                // Mode 0 returns to the flat table 1, with trailing spaces trimmed from both name
                // columns.
                tbDetail = dsReport.Tables[1].Copy();
                tbDetail.TableName = "tbDetail";
                foreach (DataRow dr in tbDetail.Rows)
                {
                    dr["ten_vv2"] = dr["ten_vv2"].ToString().Trim();
                    dr["ten_vv"] = dr["ten_vv"].ToString().Trim();
                }
            }
            else
            {
                tbDetail = dsReport.Tables[2].Copy();
                tbDetail.TableName = "tbDetail";
                foreach (DataRow dr in tbDetail.Rows)
                {
                    // Names are indented four spaces per level below 1: bac_vv 1 gives no indent,
                    // and bac_vv 3 gives 8 spaces. bac_vv must be a boxed decimal of at least 1.
                    dr["ten_vv"] = new string(' ', ((int)(decimal)dr["bac_vv"] - 1) * 4) + dr["ten_vv"].ToString().Trim();
                    dr["ten_vv2"] = new string(' ', ((int)(decimal)dr["bac_vv"] - 1) * 4) + dr["ten_vv2"].ToString().Trim();
                }
            }
            oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
            oBrowse.frmBrw.oBrowse.FieldLayouts.Add(SysFunc.CreateFieldLayout(StartupBase.SysObj, oBrowse.frmBrw.oBrowse, strBrowse, tbDetail));
            oBrowse.frmBrw.oBrowse.DataSource = tbDetail.DefaultView;
            // The footer puts a label in the name column for the current language, and the totals
            // come from tbTong row 0, formatted with M_IP_TIEN. They do not depend on the rows or
            // the order shown.
            oBrowse.AddValueSummary(new string[] { StartupBase.M_LAN == "V" ? "ten_vv" : "ten_vv2", "cp_nvl", "cp_nc", "cp_mtc", "cp_sxc", "tong_cp", "cp_tp" },
                new string[]
                    {
                        StartupBase.M_LAN.Equals("V") ? "Tổng cộng:" : "Total:",
                        DecimalTryParse(dsReport.Tables["tbTong"].Rows[0]["cp_nvl"]).ToString(M_IP_TIEN),
                        DecimalTryParse(dsReport.Tables["tbTong"].Rows[0]["cp_nc"]).ToString(M_IP_TIEN),
                        DecimalTryParse(dsReport.Tables["tbTong"].Rows[0]["cp_mtc"]).ToString(M_IP_TIEN),
                        DecimalTryParse(dsReport.Tables["tbTong"].Rows[0]["cp_sxc"]).ToString(M_IP_TIEN),
                        DecimalTryParse(dsReport.Tables["tbTong"].Rows[0]["tong_cp"]).ToString(M_IP_TIEN),
                        DecimalTryParse(dsReport.Tables["tbTong"].Rows[0]["cp_tp"]).ToString(M_IP_TIEN)
                    });
        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // The rerun reads the dates again from the form, but keeps the codes and advance
            // filter of the last run.
            CallReport(false, _Form.txtngay_ct1.Value, _Form.txtngay_ct2.Value, _ma_vv, _Advance, _ma_dvcs);
        }

        private static void oBrowse_F5(object sender, EventArgs e)
        {
            Detail();
        }

        private static void Detail()
        {
            // The detail grid uses the second browse layout, while the main grid's strBrowse stays
            // as it is.
            string strDetailBrowse = GetTableShow(true);
            string ma_vv = "";
            string ten_vv = "";
            // Nothing happens without an active row; a row with a null ma_vv still runs, with an
            // empty code.
            if (oBrowse.ActiveRecord == null) return;
            if (oBrowse.ActiveRecord.Cells["ma_vv"].Value != null)
            {
                ma_vv = oBrowse.ActiveRecord.Cells["ma_vv"].Value.ToString().Trim();
                if (StartupBase.M_LAN == "V")
                    ten_vv = oBrowse.ActiveRecord.Cells["ten_vv"].Value.ToString().Trim();
                else ten_vv = oBrowse.ActiveRecord.Cells["ten_vv2"].Value.ToString().Trim();
            }
            try
            {
                var cmd = new SqlCommand("EXEC @store @ngay_ct1, @ngay_ct2, @ma_vv, @Tk_gt, @advance, @ma_dvcs, @cach_tinh");
                // The detail procedure is the main procedure's name with _Detail added, called
                // with the same parameters in the same order.
                cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = strstore + "_Detail";
                cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = sdate;
                cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = edate;
                cmd.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = ma_vv;
                cmd.Parameters.Add("@Tk_gt", SqlDbType.VarChar).Value = AccountFilter;
                cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = _Advance;
                cmd.Parameters.Add("@ma_dvcs", SqlDbType.NVarChar).Value = _ma_dvcs;
                cmd.Parameters.Add("@cach_tinh", SqlDbType.Int).Value = _cach_tinh;
                var ds = Sql.ExcuteReader(cmd);
                // A detail window opens only when the procedure returns at least one table.
                if (ds != null && ds.Tables.Count > 0)
                {
                    var oFrmBrw2 = new FormBrowse(StartupBase.SysObj, ds.Tables[0].DefaultView, strDetailBrowse);
                    oFrmBrw2.frmBrw.EscToClose = true;
                    oFrmBrw2.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                    // Cat_Dau is applied to the Vietnamese title; the English one below replaces
                    // it as is.
                    oFrmBrw2.frmBrw.Title = SysFunc.Cat_Dau("Chi tiet phat sinh du an: " + ma_vv + " - " + ten_vv);
                    if (StartupBase.M_LAN != "V") oFrmBrw2.frmBrw.Title = "Detail of: " + ma_vv + " - " + ten_vv;
                    oFrmBrw2.frmBrw.LanguageID = "COVVTH3Detail";
                    oFrmBrw2.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            // This local set shadows the static dsReport; it holds copies of tbTong and of the
            // current tbDetail, so the preview follows the current sort.
            var dsReport = new DataSet();
            dsReport.Tables.Add(StartUp.dsReport.Tables["tbTong"].Copy());
            dsReport.Tables.Add(tbDetail.Copy());

            var myReport = new ReportManager(StartUp.SysObj, StartUp.CommandInfo["rep_file"].ToString(), KindStyleReport);
            myReport.Preview(dsReport);
            // The filter is reset on the local copy after the preview returns.
            SysFunc.ResetFilter(ref dsReport, "tbDetail");
        }

        /// <summary>
        /// Gives the main (element 0) or detail (element 1) layout of arrayFields and leaves the
        /// shared strBrowse of the main grid as it is.
        /// </summary>
        private static string GetTableShow(bool isDetail)
        {
            if (!isDetail)
                return StartUp.arrayFields[0];
            else
                return StartUp.arrayFields[1];
        }

        /// <summary>
        /// Gives 0 for null, or for text that fails to parse under the current culture; DBNull
        /// gives an empty string and so 0, while "12.5" gives 12.5 where '.' is the decimal
        /// separator.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            var result = new decimal();
            if (value != null) decimal.TryParse(value.ToString(), out result);
            return result;
        }
    }
}
