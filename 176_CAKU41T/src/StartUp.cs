/*
 * Runs one account report from a menu command: it loads the command's settings and system options,
 * shows the Arso1t2Loc filter dialog, runs the command's stored procedure and shows the detail
 * result in a FormBrowse grid. Show must run first, because its CallReport(true) builds the shared
 * state that everything later relies on: cmdQuery, oBrowse, DsReport and KindStyleReport. Keys in
 * the browse drive the rest. F5 opens a filtered drill-down of the tbDu table for the active row.
 * Ctrl+R calls CallReport(false), which re-runs the same command and swaps in the new tables.
 * Ctrl+A, Ctrl+U and Space set the per-row tag flags that F7 collects for printing.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using CAKU41T;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using System.Data.SqlClient;
using System.Linq;


namespace CAKU41T
{
    /// <summary>
    /// Run creates a fresh StartUp and drives it, so one report session lives in that instance's
    /// fields, while the public static fields stay readable from other code for the life of the
    /// process.
    /// </summary>
    public class StartUp : StartupBase
    {
        private string FieldDetails = "";
        private string AdvanceFilter = "";
        public StartUp() { }

        /// <summary>
        /// Holds the raw stored-procedure result; the first browse is bound to its Tables[1] view,
        /// whereas DsReport keeps renamed copies.
        /// </summary>
        private DataSet dsArso1t2;
        /// <summary>
        /// Filled with tbInfo (one header row), tbDu (result table 0) and tbDetail (result table
        /// 1).
        /// </summary>
        public static DataSet DsReport;
        /// <summary>
        /// Settings row for the menu id; rep_file, title, title2, store_proc and the
        /// Vbrowse/Ebrowse layout columns are read from it.
        /// </summary>
        public static DataRow drCommandInfo;
        private DataTable dtInfo;
        private FormBrowse oBrowse;
        private string[] sFieldArrays;
        /// <summary>
        /// Built once on the first run and executed again on refresh, so Ctrl+R keeps the first
        /// run's dates, account and condition.
        /// </summary>
        private SqlCommand cmdQuery;
        /// <summary>
        /// Stays -1 until the first run sets it from txtMau_bc; 1 selects the browse1 layouts and
        /// three-column summaries, any other value selects browse2 and five columns.
        /// </summary>
        private static int KindStyleReport = -1;
        private string sIp_gia, sIp_gia_nt, sIp_tien, sIp_tien_nt, sIp_sl, sNum_separator;
        /// <summary>
        /// Used as numeric format strings for the drill-down summary amounts, in local and foreign
        /// currency.
        /// </summary>
        public static string M_IP_TIEN, M_IP_TIEN_NT;

        /// <summary>
        /// Defaults only; Show overwrites Ma_nt0 and Language from system options, and ReportID
        /// from the command row.
        /// </summary>
        public static string Ma_nt0 = "VND";
        public static string Language = "V";
        public static string ReportID = "";
        public static string ReportGroup = "";
        public static string Kieu_in = "2";

        /// <summary>
        /// Copied from the filter dialog on the first run and sent to the procedure as yyyyMMdd
        /// strings.
        /// </summary>
        private DateTime ngay_ct1, ngay_ct2;
        public static Arso1t2Loc loc;

        public override void Run()
        {
            // Namespace is set on this instance before the work is handed to a new StartUp.
            Namespace = "CAKU41T";
            new StartUp().Show(Menu_Id);
        }

        private void Show(string id)
        {
            // The options are read before the null check below, so they are loaded even when the
            // command row turns out to be missing.
            drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, id);
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
            Ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");
            Language = SysObj.GetOption("M_LAN").ToString();

            // A missing or empty command row ends the run before any dialog appears.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
            {
                // The process is shut down only when running standalone; inside ZalnoVel the host
                // keeps running and this call just returns.
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
                return;
            }
            ReportID = drCommandInfo["rep_file"].ToString();

            // Single-row header table; every column is typed string, and CallReport(true) must add
            // its values in exactly this column order.
            dtInfo = new DataTable("tbInfo");
            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(string)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(string)));
            dtInfo.Columns.Add(new DataColumn("tk", typeof(string)));
            dtInfo.Columns.Add(new DataColumn("ten_tk", typeof(string)));
            dtInfo.Columns.Add(new DataColumn("ten_tk2", typeof(string)));
            dtInfo.Columns.Add(new DataColumn("ma_ku", typeof(string)));
            dtInfo.Columns.Add(new DataColumn("ten_ku", typeof(string)));
            dtInfo.Columns.Add(new DataColumn("ten_ku2", typeof(string)));
            dtInfo.Columns.Add(new DataColumn("so_ku", typeof(string)));
            dtInfo.Columns.Add(new DataColumn("ngay_ku1", typeof(string)));
            dtInfo.Columns.Add(new DataColumn("ngay_ms", typeof(string)));
            dtInfo.Columns.Add(new DataColumn("ty_le", typeof(string)));
            // An exception in any read skips the remaining reads, which leaves those format fields
            // null rather than stopping the report.
            try
            {
                sNum_separator = (string)SysObj.GetOption("M_NUM_SEPARATOR");
                sIp_gia = (string)SysObj.GetOption("M_IP_GIA");
                sIp_gia_nt = (string)SysObj.GetOption("M_IP_GIA_NT");
                sIp_tien = (string)SysObj.GetOption("M_IP_TIEN");
                sIp_tien_nt = (string)SysObj.GetOption("M_IP_TIEN_NT");
                sIp_sl = (string)SysObj.GetOption("M_IP_SL");
            }
            catch (Exception) { }

            loc = new Arso1t2Loc();
            loc.DisplayLanguage = Language;
            loc.BindingSysObj = SysObj;
            // The title language follows M_LAN, while DisplayLanguage follows the M_LAN option
            // copied into Language.
            loc.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? drCommandInfo["title"].ToString() : drCommandInfo["title2"].ToString());
            LorlaNor.SysFunc.LoadIcon(loc);
            // Only an explicit false result ends the run; any other result goes on to the first
            // report call.
            if (loc.ShowDialog() == false)
            {
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
                return;
            }

            CallReport(true);
        }

        /// <summary>
        /// With IsFirst true it builds the query, DsReport and the browse, then shows the browse
        /// modally; with false it re-executes cmdQuery and rebinds the existing browse.
        /// </summary>
        public void CallReport(bool IsFirst)
        {
            DataTable dtDetail, dt, dtDu;
            string stemp;

            if (IsFirst)
            {
                // The casts assume the dialog left both dates set.
                ngay_ct1 = (DateTime)loc.M_NGAY_CT1;
                ngay_ct2 = (DateTime)loc.M_NGAY_CT2;
                // Lets the account lookup try to fill RowResult before its ten_tk and ten_tk2 are
                // read below.
                if (loc.txtTk.RowResult == null)
                    loc.txtTk.SearchInit();

                // In the "dd/MM/yyyy" format, '/' is the culture's date separator, so Replace
                // turns a result like 05-03-2024 back into 05/03/2024; ngay_ms uses a literal '-'
                // and keeps it.
                dtInfo.Rows.Add(
                    loc.txtNgay_ct1.dValue.ToString("dd/MM/yyyy").Replace('-', '/'),
                    loc.txtNgay_ct2.dValue.ToString("dd/MM/yyyy").Replace('-', '/'),
                    loc.txtTk.Text.ToString().Trim(),
                    loc.txtTk.RowResult["ten_tk"].ToString().Trim(),
                    loc.txtTk.RowResult["ten_tk2"].ToString().Trim(),
                    loc.txtMaKu.Text,
                    "",
                    "",
                    "",
                    DBNull.Value, // ngay_ku1
                    string.IsNullOrEmpty(loc.txtNgay_ms.Text) ? "" : loc.txtNgay_ms.dValue.ToString("dd-MM-yyyy"),
                    DBNull.Value // ty_le
                );
                // dtInfo is added to this DataSet here, and a DataTable can belong to only one
                // DataSet, so this first-run path works once per instance.
                DsReport = new DataSet();
                DsReport.Tables.Add(dtInfo);

                cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
                cmdQuery.CommandType = CommandType.StoredProcedure;
                // Dates go to the procedure as varchar yyyyMMdd, and the account gets a trailing
                // '%', so typing 131 sends "131%".
                cmdQuery.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}", ngay_ct1);
                cmdQuery.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}", ngay_ct2);
                cmdQuery.Parameters.Add("@tk", SqlDbType.VarChar).Value = loc.txtTk.Text.ToString().Trim() + "%";
                cmdQuery.Parameters.Add("@condition", SqlDbType.NVarChar).Value = loc.GetCondition();
                dsArso1t2 = SysObj.ExcuteReader(cmdQuery);

                // Fewer than two tables mean there is no balance table and detail table to show,
                // so the run ends.
                if (dsArso1t2 == null || dsArso1t2.Tables.Count < 2)
                {
                    if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown();
                    return;
                }

                // Copies are renamed so that later code can find them by the names tbDu and
                // tbDetail.
                dtDu = dsArso1t2.Tables[0].Copy();
                dtDu.TableName = "tbDu";
                DsReport.Tables.Add(dtDu);
                dtDetail = dsArso1t2.Tables[1].Copy();
                dtDetail.TableName = "tbDetail";
                DsReport.Tables.Add(dtDetail);

                dt = dsArso1t2.Tables[0];

                // Convert.ToInt16 turns a null value into 0, so an empty template choice falls to
                // the browse2 layouts.
                KindStyleReport = Convert.ToInt16(loc.txtMau_bc.Value);
                // Each layout column holds two '|'-separated parts: part [0] is used for the main
                // browse and part [1] for the F5 drill-down, so "A|B" gives "A" here.
                if (M_LAN.Equals("V"))
                {
                    if (KindStyleReport == 1)
                        stemp = drCommandInfo["Vbrowse1"].ToString().Split('|')[0];
                    else
                        stemp = drCommandInfo["Vbrowse2"].ToString().Split('|')[0];
                }
                else
                {
                    if (KindStyleReport == 1)
                        stemp = drCommandInfo["Ebrowse1"].ToString().Split('|')[0];
                    else
                        stemp = drCommandInfo["Ebrowse2"].ToString().Split('|')[0];
                }
                oBrowse = new FormBrowse(SysObj, dsArso1t2.Tables[1].DefaultView, stemp);
                // The handlers are attached before ShowDialog, so the field layout event fires in
                // time to make the tag column a checkbox.
                oBrowse.DataGrid.FieldLayoutInitialized += new EventHandler<FieldLayoutInitializedEventArgs>(DataGrid_FieldLayoutInitialized);
                oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;
                oBrowse.F7 += _browser_F7;
                oBrowse.F5 += oBrowse_F5;
                oBrowse.CTRL_R += oBrowse_CTRL_R;
                LorlaNor.SysFunc.LoadIcon(oBrowse.frmBrw);
                oBrowse.frmBrw.DisplayLanguage = Language;
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? drCommandInfo["title"].ToString().Trim() + ": Tk " + loc.txtTk.Text : (drCommandInfo["title2"].ToString().Trim() + ": Account " + loc.txtTk.Text));
            }
            else
            {
                dsArso1t2 = SysObj.ExcuteReader(cmdQuery);

                // Fewer than two tables leave the current report data and browse as they are.
                if (dsArso1t2 == null || dsArso1t2.Tables.Count < 2)
                    return;

                // The old tables must be removed first; adding a second table with the same name
                // to a DataSet throws.
                DsReport.Tables.Remove("tbDetail");
                DsReport.Tables.Remove("tbDu");

                dtDu = dsArso1t2.Tables[0].Copy();
                dtDu.TableName = "tbDu";
                DsReport.Tables.Add(dtDu);
                dtDetail = dsArso1t2.Tables[1].Copy();
                dtDetail.TableName = "tbDetail";
                DsReport.Tables.Add(dtDetail);

                dt = dsArso1t2.Tables[0];
                // After rebinding, the old summary definitions are cleared so that
                // UpdateSumaryFields rebuilds totals for the new rows instead of adding
                // duplicates.
                oBrowse.DataGrid.DataSource = dtDetail.DefaultView;
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
            }

            if (IsFirst)
            {
                // ShowDialog blocks until the browse closes, and Ctrl+R refreshes happen inside it
                // through CallReport(false).
                oBrowse.frmBrw.LanguageID = "CAKU41T_2";
                // ShowDialog blocks until the browse closes; afterwards the process ends when not
                // hosted in ZalnoVel.
                oBrowse.ShowDialog();
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Drill-down for the active detail row: it shows the tbDu rows whose ma_ku matches, topped
        /// by opening, period-total and closing summary lines.
        /// </summary>
        void oBrowse_F5(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord) return;
            DataRow dr = (oBrowse.ActiveRecord.DataItem as DataRowView).Row;
            string Ma_ku = dr["ma_ku"].ToString().Trim();
            // Filtering a copy keeps DsReport's tbDu unfiltered; quotes are doubled, so A'B
            // becomes 'A''B' in the filter.
            DataTable dt = DsReport.Tables["tbDu"].Copy();
            dt.DefaultView.RowFilter = "ma_ku LIKE '" + Ma_ku.Replace("'", "''") + "'";
            string stemp;
            if (M_LAN.Equals("V"))
            {
                if (KindStyleReport == 1)
                    stemp = drCommandInfo["Vbrowse1"].ToString().Split('|')[1];
                else
                    stemp = drCommandInfo["Vbrowse2"].ToString().Split('|')[1];
            }
            else
            {
                if (KindStyleReport == 1)
                    stemp = drCommandInfo["Ebrowse1"].ToString().Split('|')[1];
                else
                    stemp = drCommandInfo["Ebrowse2"].ToString().Split('|')[1];
            }
            FormBrowse fbrw = new FormBrowse(SysObj, dt.DefaultView, stemp);
            fbrw.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Chi tiết khế ước: " + Ma_ku + " - " + dr["ten_ku"].ToString().Trim());
            if (M_LAN != "V") fbrw.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("This entry in the period: " + Ma_ku + " - " + dr["ten_ku2"].ToString().Trim());

            // The flag picks the column: with no_co1 "C" and du_dau "1500", ps_no shows 0 and
            // ps_co shows 1500, both formatted with M_IP_TIEN; a flag that is neither N nor C
            // gives the label "Opening balance:" and zeros in both columns.
            if (KindStyleReport == 1)
            {
                fbrw.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co" }, new string[] { (M_LAN.Equals("V") ? "Số dư" : "Opening") + (dr["no_co1"].ToString().Equals("N") ? (M_LAN.Equals("V") ? " nợ" : " debit") : (dr["no_co1"].ToString().Equals("C") ? (M_LAN.Equals("V") ? " có" : " credit") : "")) + (M_LAN.Equals("V") ? " đầu kỳ:" : " balance:"), dr["no_co1"].ToString().Equals("N") ? DecimalTryParse(dr["du_dau"].ToString()).ToString(M_IP_TIEN) : (0).ToString(M_IP_TIEN), dr["no_co1"].ToString().Equals("C") ? DecimalTryParse(dr["du_dau"].ToString()).ToString(M_IP_TIEN) : (0).ToString(M_IP_TIEN) });
                fbrw.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co" }, new string[] { M_LAN.Equals("V") ? "Tổng phát sinh trong kỳ: " : "Total arising amount: ", DecimalTryParse(dr["ps_no"].ToString()).ToString(M_IP_TIEN), DecimalTryParse(dr["ps_co"].ToString()).ToString(M_IP_TIEN) });
                fbrw.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co" }, new string[] { (M_LAN.Equals("V") ? "Số dư" : "Closing") + (dr["no_co2"].ToString().Equals("N") ? (M_LAN.Equals("V") ? " nợ" : " debit") : (dr["no_co2"].ToString().Equals("C") ? (M_LAN.Equals("V") ? " có" : " credit") : "")) + (M_LAN.Equals("V") ? " cuối kỳ:" : " balance:"), dr["no_co2"].ToString().Equals("N") ? DecimalTryParse(dr["du_cuoi"].ToString()).ToString(M_IP_TIEN) : (0).ToString(M_IP_TIEN), dr["no_co2"].ToString().Equals("C") ? DecimalTryParse(dr["du_cuoi"].ToString()).ToString(M_IP_TIEN) : (0).ToString(M_IP_TIEN) });
            }
            else
            {
                // Same three lines with two extra foreign-currency columns, formatted with
                // M_IP_TIEN_NT and placed according to the _nt flags.
                fbrw.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" }, new string[] { (M_LAN.Equals("V") ? "Số dư" : "Opening") + (dr["no_co_nt1"].ToString().Equals("N") ? (M_LAN.Equals("V") ? " nợ" : " debit") : (dr["no_co1"].ToString().Equals("C") ? (M_LAN.Equals("V") ? " có" : " credit") : "")) + (M_LAN.Equals("V") ? " đầu kỳ:" : " balance:"), dr["no_co1"].ToString().Equals("N") ? DecimalTryParse(dr["du_dau"].ToString()).ToString(M_IP_TIEN) : (0).ToString(M_IP_TIEN), dr["no_co1"].ToString().Equals("C") ? DecimalTryParse(dr["du_dau"].ToString()).ToString(M_IP_TIEN) : (0).ToString(M_IP_TIEN), dr["no_co_nt1"].ToString().Equals("N") ? DecimalTryParse(dr["du_dau_nt"].ToString()).ToString(M_IP_TIEN_NT) : (0).ToString(M_IP_TIEN_NT), dr["no_co_nt1"].ToString().Equals("C") ? DecimalTryParse(dr["du_dau_nt"].ToString()).ToString(M_IP_TIEN_NT) : (0).ToString(M_IP_TIEN_NT) });
                fbrw.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" }, new string[] { M_LAN.Equals("V") ? "Tổng phát sinh trong kỳ: " : "Total arising amount: ", DecimalTryParse(dr["ps_no"].ToString()).ToString(M_IP_TIEN), DecimalTryParse(dr["ps_co"].ToString()).ToString(M_IP_TIEN), DecimalTryParse(dr["ps_no_nt"].ToString()).ToString(M_IP_TIEN_NT), DecimalTryParse(dr["ps_co_nt"].ToString()).ToString(M_IP_TIEN_NT) });
                fbrw.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" }, new string[] { (M_LAN.Equals("V") ? "Số dư" : "Closing") + (dr["no_co_nt2"].ToString().Equals("N") ? (M_LAN.Equals("V") ? " nợ" : " debit") : (dr["no_co2"].ToString().Equals("C") ? (M_LAN.Equals("V") ? " có" : " credit") : "")) + (M_LAN.Equals("V") ? " cuối kỳ:" : " balance:"), dr["no_co2"].ToString().Equals("N") ? DecimalTryParse(dr["du_cuoi"].ToString()).ToString(M_IP_TIEN) : (0).ToString(M_IP_TIEN), dr["no_co2"].ToString().Equals("C") ? DecimalTryParse(dr["du_cuoi"].ToString()).ToString(M_IP_TIEN) : (0).ToString(M_IP_TIEN), dr["no_co_nt2"].ToString().Equals("N") ? DecimalTryParse(dr["du_cuoi_nt"].ToString()).ToString(M_IP_TIEN_NT) : (0).ToString(M_IP_TIEN_NT), dr["no_co_nt2"].ToString().Equals("C") ? DecimalTryParse(dr["du_cuoi_nt"].ToString()).ToString(M_IP_TIEN_NT) : (0).ToString(M_IP_TIEN_NT) });
            }

            fbrw.frmBrw.LanguageID = "CAKU41T_3";
            fbrw.ShowDialog();
        }

        /// <summary>
        /// Each cell edit is ended and the record updated so that the tag reaches the underlying
        /// row, which is what F7 reads.
        /// </summary>
        private void SelectAll(bool tag)
        {
            for (int i = 0; i < oBrowse.DataGrid.Records.Count; i++)
            {
                DataRecord dtRecord = oBrowse.DataGrid.Records[i] as DataRecord;
                dtRecord.Cells["tag"].Value = tag;
                dtRecord.Cells["tag"].EndEditMode();
                dtRecord.Update();
            }
        }

        /// <summary>
        /// Toggles the tag through the row view; the cast requires tag to hold a boolean, not
        /// DBNull.
        /// </summary>
        private void SelectEntry()
        {
            DataRecord dtRecord = oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (dtRecord == null || dtRecord.RecordType != RecordType.DataRecord)
                return;
            DataRowView drView = dtRecord.DataItem as DataRowView;
            bool b = (bool)drView["tag"];
            drView["tag"] = !b;
        }

        void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Modifiers must be exactly Control, so Ctrl+Shift+A does not select all; Space works
            // only with no modifier.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (Keyboard.IsKeyDown(Key.A))
                    SelectAll(true);
                if (Keyboard.IsKeyDown(Key.U))
                    SelectAll(false);
            }
            if (Keyboard.Modifiers == ModifierKeys.None)
                if (Keyboard.IsKeyDown(Key.Space))
                    SelectEntry();
        }

        /// <summary>
        /// Turns the tag column into an editable checkbox so that rows can be marked by mouse as
        /// well as by key.
        /// </summary>
        void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            Field dtGroup = oBrowse.DataGrid.FieldLayouts[0].Fields["tag"];
            dtGroup.Settings.EditAsType = typeof(bool);
            dtGroup.Settings.EditorType = typeof(XamCheckEditor);
            dtGroup.Settings.AllowEdit = true;
        }

        /// <summary>
        /// Returns 0 for null or unparseable text; callers pass ToString() of a cell, so DBNull
        /// becomes "" and gives 0, while "12.5" parses under the current culture.
        /// </summary>
        static decimal DecimalTryParse(object value)
        {
            decimal d = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out d);
            return d;
        }

        /// <summary>
        /// Ctrl+R reloads the data into the open browse without reopening the filter dialog.
        /// </summary>
        void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallReport(false);
        }

        void _browser_F7(object sender, EventArgs e)
        {
            // A pending checkbox edit is committed first; otherwise the last click would be
            // missing from the table copied below.
            if (oBrowse.DataGrid.ActiveCell != null && oBrowse.ActiveRecord.RecordType == RecordType.DataRecord)
            {
                oBrowse.DataGrid.ActiveCell.EndEditMode();
                (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();
            }
            // The bound table is copied, filtered to tag=1 and materialised, so the print dialog
            // gets only marked rows and the grid's view stays untouched.
            DataTable dtBrws = (oBrowse.DataGrid.DataSource as DataView).Table.Copy();
            dtBrws.DefaultView.RowFilter = "tag=1";
            dtBrws = dtBrws.DefaultView.ToTable();

            DataRow[] dr = dtBrws.Select();

            // With nothing marked, message 2140 is shown and printing is skipped.
            if (dr.Count() == 0)
            {
                ExMessageBox.Show(2140, SysObj, "Phải đánh dấu trước khi in!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            Arso1t2In SMTT1110In = new Arso1t2In(dr);
            SMTT1110In.ShowDialog();
        }
    }
}
