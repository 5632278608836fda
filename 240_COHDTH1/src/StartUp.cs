/*
 * Runs a report that shows rows from a stored procedure for a chosen account and date range in a
 * browse grid, with refresh, print and drill-down keys. Run loads the menu's command record and
 * opens the filter form modally. CallReport executes the first procedure named in that record,
 * stores the result as tbDetail in the shared dsReport, and either builds the browse window or, on
 * later calls, rebinds it. The key handlers rely on the static state left by the last CallReport:
 * dates, condition, report style, the Noco flag, the command and the browse window.
 */
using Infragistics.Windows.DataPresenter;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport4;
using System;
using System.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace COHDTH1
{
    public partial class StartUp : DalnoLio.StartupBase
    {
        /// <summary>
        /// Shared with the preview handlers; holds the current result under the name tbDetail.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        /// <summary>
        /// Hold the last CallReport's dates as yyyyMMdd strings, or empty, so the F5 drill-down
        /// queries the same period.
        /// </summary>
        static string StartDate = String.Empty, EndDate = String.Empty;
        static string Condition = String.Empty;
        static int KindStyleReport = -1;
        /// <summary>
        /// Stays "*" until CallReport stores the caller's value; the F7 preview passes "*" to the
        /// report as "0".
        /// </summary>
        static string Noco = "*";
        static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        static FrmFilter _Form;
        public static DataRow CommandInfo;
        public static String Title = "";
        /// <summary>
        /// Created on first load and kept, so refreshes only change parameter values and rerun the
        /// same statement.
        /// </summary>
        static System.Data.SqlClient.SqlCommand cmd;
        public static string TableList = String.Concat("v_COHDTH1");
        public override void Run()
        {
            DalnoLio.StartupBase.Namespace = "COHDTH1";
            // Without a command record there is nothing to run, so Run returns before any form is
            // shown.
            CommandInfo = LorlaNor.SysFunc.GetCommandInfo(DalnoLio.StartupBase.Menu_Id);
            if (CommandInfo == null)
                return;
            // The bar column is used when M_LAN is "V"; any other language uses bar2.
            Title = LorlaNor.SysFunc.Cat_Dau(DalnoLio.StartupBase.M_LAN != "V" ? CommandInfo["bar2"].ToString() : CommandInfo["bar"].ToString());
            _Form = new FrmFilter();
            _Form.Title = Title;
            // ShowDialog blocks until the filter form closes, and the process then exits, so the
            // whole report runs inside this modal session.
            _Form.ShowDialog();
            Environment.Exit(0);
        }
        /// <summary>
        /// Builds a one-row table "tableInfo" holding the two dates as dd-MM-yyyy (empty when a
        /// value's text is empty) and StartupBase.M_MA_NT0.
        /// </summary>
        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay)
        {
            DataTable dt = new DataTable("tableInfo");
            dt.Columns.Add("ngay_ct1", typeof(string));
            dt.Columns.Add("ngay_ct2", typeof(string));
            dt.Columns.Add("ma_nt0", typeof(string));
            string tungay = string.IsNullOrEmpty(tu_ngay.ToString()) ? "" : string.Format("{0:dd-MM-yyyy}", (DateTime)tu_ngay);
            string denngay = string.IsNullOrEmpty(den_ngay.ToString()) ? "" : string.Format("{0:dd-MM-yyyy}", (DateTime)den_ngay);
            dt.Rows.Add(tungay, denngay, DalnoLio.StartupBase.M_MA_NT0);
            return dt;
        }
        /// <summary>
        /// With isFirstLoad true this creates cmd and oBrowse and shows the browse modally; with
        /// false it reuses both, so the first call must pass true. The arguments are stored in
        /// statics before querying so the key handlers see them later.
        /// </summary>
        public static void CallReport(bool isFirstLoad, object tu_ngay, object den_ngay, string tk, string ten_tk, string condition, int mau_bc, string ghi_no_co)
        {
            Condition = condition;
            KindStyleReport = mau_bc;
            Noco = ghi_no_co;
            // store_proc holds procedure names separated by '|': index 0 runs here and index 1 in
            // the F5 drill-down, so for "p1|p2" this call executes p1.
            String[] slspStr = CommandInfo["store_proc"].ToString().Split('|');
            DataTable oTable;
            String TableShow = GetTableShow(KindStyleReport, false, Noco);
            // Dates become yyyyMMdd strings; a value whose text is empty becomes "" instead of
            // being cast to DateTime.
            StartDate = string.IsNullOrEmpty(tu_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)tu_ngay);
            EndDate = string.IsNullOrEmpty(den_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)den_ngay);
            if (isFirstLoad)
            {
                cmd = new System.Data.SqlClient.SqlCommand();
                cmd.CommandText = "Exec " + slspStr[0] + " @ngay_ct1, @ngay_ct2, @tk, @noco,@Loaihd, @condition";
                cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = StartDate;
                cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = EndDate;
                cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                cmd.Parameters.Add("@noco", SqlDbType.Char, 1).Value = Noco;
                cmd.Parameters.Add("@Loaihd", SqlDbType.Char, 1).Value = _Form.txtLoai_hd.Text.Trim();
                cmd.Parameters.Add("@condition", SqlDbType.NVarChar).Value = condition;
                DataSet ds = DalnoLio.Sql.ExcuteReader(cmd);
                oTable = ds.Tables[0];
                // The table is detached from the returned DataSet first because a DataTable can
                // belong to only one DataSet, and adding it to dsReport while still attached would
                // throw.
                ds.Tables.Remove(oTable);
                oTable.TableName = "tbDetail";
                dsReport.Tables.Add(oTable);
                oBrowse = new FormBrowse(oTable.DefaultView, TableShow);
                oBrowse.F7 += oBrowse_F7;
                // Key presses on the browse window also reach frmBrw_PreviewKeyDown, which handles
                // Ctrl+P and F5.
                oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;
                oBrowse.F5 += oBrowse_F5;
                oBrowse.CTRL_R += oBrowse_CTRL_R;
                oBrowse.CTRL_L += oBrowse_CTRL_L;
                // For M_LAN "V" the title uses bar and the account's ten_tk; otherwise bar2 and
                // ten_tk2, both read from the account box's RowResult.
                string title = DalnoLio.StartupBase.M_LAN == "V" ? CommandInfo["bar"].ToString() + ", tk " + (_Form.txttk.Text.Trim() + " - " + (string)_Form.txttk.RowResult["ten_tk"].ToString()) : CommandInfo["bar2"].ToString() + ", account " + (_Form.txttk.Text.Trim() + " - " + (string)_Form.txttk.RowResult["ten_tk2"].ToString());
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(title);
            }
            else
            {
                cmd.Parameters["@ngay_ct1"].Value = StartDate;
                cmd.Parameters["@ngay_ct2"].Value = EndDate;
                cmd.Parameters["@tk"].Value = tk;
                cmd.Parameters["@noco"].Value = Noco;
                cmd.Parameters["@Loaihd"].Value = _Form.txtLoai_hd.Text.Trim();
                cmd.Parameters["@condition"].Value = condition;
                // The previous tbDetail must leave dsReport before the new one is added, or the
                // duplicate table name would throw.
                if (dsReport.Tables.Contains("tbDetail"))
                    dsReport.Tables.Remove("tbDetail");
                DataSet ds = DalnoLio.Sql.ExcuteReader(cmd);
                oTable = ds.Tables[0];
                ds.Tables.Remove(oTable);
                oTable.TableName = "tbDetail";
                // The layout is rebuilt from the new table, and sum fields and summary definitions
                // are reset so the totals match the new rows.
                oBrowse.DataGrid.FieldLayouts.Clear();
                FieldLayout fl = LorlaNor.SysFunc.CreateFieldLayout(oBrowse.DataGrid as DalnoLio.BasicGridView, TableShow, oTable);
                oBrowse.DataGrid.FieldLayouts.Add(fl);
                SysFunc.CreateSumFieldList(oBrowse.DataGrid as DalnoLio.BasicGridView, TableShow);
                oBrowse.DataGrid.DataSource = oTable.DefaultView;
                dsReport.Tables.Add(oTable);
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();
            }
            String s = tk;
            // A comma in tk means a list of accounts, so the dash is dropped, and GetTenTk, which
            // looks the whole string up as one account, returns "" when no row matches. For tk
            // "131" the subtitle reads "TÀI KHOẢN: 131 - " followed by the upper-cased name.
            SmReport4.QuickReport.Properties["SubTitle"] = string.Format("TÀI KHOẢN: {0} {1} {2}", s, s.Contains(",") ? "" : "-", GetTenTk(s, 0));
            SmReport4.QuickReport.Properties["SubTitle2"] = string.Format("ACCOUNT: {0} {1} {2}", s, s.Contains(",") ? "" : "-", GetTenTk(s, 1));
            oBrowse.SetRowColorByTag("tag", "0");
            // Only the first call shows the browse; ShowDialog blocks until it closes, and the
            // filter form is closed after that. Later calls run while the browse is already open.
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "COHDTH1_1";
                oBrowse.ShowDialog();
                _Form.Close();
            }
        }
        /// <summary>
        /// lan 0 returns ten_tk and any other value returns ten_tk2, both upper-cased; an account
        /// with no row gives "".
        /// </summary>
        public static string GetTenTk(string tk, int lan)
        {
            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("SELECT ten_tk, ten_tk2 FROM dmtk WHERE tk = @tk");
            cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
            DataSet ds = DalnoLio.Sql.ExcuteReader(cmd);
            if (ds.Tables[0].Rows.Count > 0)
                return lan == 0 ? ds.Tables[0].Rows[0]["ten_tk"].ToString().ToUpper() : ds.Tables[0].Rows[0]["ten_tk2"].ToString().ToUpper();
            return "";
        }
        /// <summary>
        /// Reopens the filter form over the browse. Focus on the account box is queued at
        /// Background priority so it is set after the form becomes visible.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _Form.isFirstLoad = false;
            _Form.Visibility = System.Windows.Visibility.Visible;
            LorlaNor.SysFunc.GetControl(_Form);
            _Form.Dispatcher.BeginInvoke(new Action(() => { _Form.txttk.IsFocus = true; }), DispatcherPriority.Background);
            // Closing is cancelled and the form hidden instead, so the same filter form can be
            // shown again on the next press.
            _Form.Closing += delegate (object ss, System.ComponentModel.CancelEventArgs ee)
            {
                ee.Cancel = true;
                LorlaNor.SysFunc.SetControl(_Form);
                _Form.Visibility = System.Windows.Visibility.Hidden;
            };
        }
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            FrmFilter test1 = _Form;
            // Reruns the query with the filter form's current dates and account but with the
            // condition, report style and Noco stored by the last call.
            CallReport(false, test1.txtngay_ct1.Value, test1.txtngay_ct2.Value, test1.txttk.Text, test1.tblten_tk.Text, Condition, KindStyleReport, Noco);
        }
        static void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Ctrl+P previews the whole dsReport with no grid filter copied and no Noco argument,
            // unlike the F7 handler.
            if (Keyboard.IsKeyDown(Key.P) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                ReportManager oRpt = new ReportManager(CommandInfo["rep_file"].ToString(), KindStyleReport);
                oRpt.Preview(dsReport);
            }
            // F5 with no modifier opens the same drill-down as the F5 event.
            if (Keyboard.IsKeyDown(Key.F5) && Keyboard.Modifiers == ModifierKeys.None)
                oBrowse_F5(null, null);
        }
        static void oBrowse_F7(object sender, EventArgs e)
        {
            // A Noco of "*" is passed to the report as "0"; any other value goes through
            // unchanged.
            ReportManager oRpt = new ReportManager(CommandInfo["rep_file"].ToString(), KindStyleReport, Noco.Equals("*") ? "0" : Noco);
            // tbDetail is filled from the grid's filtered view before the preview, and ResetFilter
            // runs on the same table only after the preview returns.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, "tbDetail");
            oRpt.Preview(dsReport);
            SysFunc.ResetFilter(ref dsReport, "tbDetail");
        }
        static void oBrowse_F5(object sender, EventArgs e)
        {
            // Only a data record can be drilled into; no active record, or a summary or group row,
            // ends the handler.
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord)
                return;
            DataRowView currentRow = oBrowse.ActiveRecord.DataItem as DataRowView;
            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
            String[] slspStr = CommandInfo["store_proc"].ToString().Split('|');
            cmd.CommandText = "Exec " + slspStr[1] + " @mahd, @tk, @tkdu, @StartDate, @EndDate, @Noco, @Condition";
            cmd.Parameters.Add("@mahd", SqlDbType.VarChar).Value = currentRow["ma_hd"].ToString().Trim();
            // The account is sent with a trailing %, so "131" becomes "131%", and tkdu is sent as
            // "%".
            cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = _Form.txttk.Text.Trim() + "%";
            cmd.Parameters.Add("@tkdu", SqlDbType.VarChar).Value = "%";
            // Dates, Noco and Condition come from the last CallReport, not from the filter form's
            // current fields.
            cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartDate;
            cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = EndDate;
            cmd.Parameters.Add("@Noco", SqlDbType.VarChar).Value = Noco;
            cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = Condition;
            System.Data.DataSet ds = DalnoLio.Sql.ExcuteReader(cmd);
            FormBrowse frmChitiet = new FormBrowse(ds.Tables[0].DefaultView, GetTableShow(KindStyleReport, true, Noco));
            frmChitiet.frmBrw.Title = SysFunc.Cat_Dau((DalnoLio.StartupBase.M_LAN.Equals("V") ? "Chi tiet phat sinh cua: " : "Details arising from: ") + oBrowse.ActiveRecord.Cells["ma_hd"].Value.ToString().Trim() + " - " + oBrowse.ActiveRecord.Cells["dien_giai"].Value.ToString().Trim());
            frmChitiet.AddValueSummary(new string[] { "so_ct" }, new string[] { DalnoLio.StartupBase.M_LAN.Equals("V") ? "Tổng cộng:" : "Total:" });
            // Both column pairs are summed; the _nt columns use the M_IP_TIEN_NT format option and
            // the others use M_IP_TIEN.
            frmChitiet.AddTotalSummary(new string[] { "ps_no_nt", "ps_co_nt" }, "{0:" + DalnoLio.StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString() + "}", Infragistics.Windows.DataPresenter.SummaryCalculator.Sum);
            frmChitiet.AddTotalSummary(new string[] { "ps_no", "ps_co" }, "{0:" + DalnoLio.StartupBase.SysObj.GetOption("M_IP_TIEN").ToString() + "}", Infragistics.Windows.DataPresenter.SummaryCalculator.Sum);
            frmChitiet.frmBrw.LanguageID = "COHDTH1_2";
            frmChitiet.ShowDialog();
        }
    }
}
