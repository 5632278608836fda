/*
 * Runs a year-scoped maintenance screen. Run loads command info and options, asks for a year in
 * GldmpbLoc, has the DataProvider query a header table (Ph) and a detail table (Ct), and then
 * opens a FormBrowse2 master/detail grid. Function keys and added toolbar buttons lead to the New,
 * Edit, Copy, View, F6, Delete and Print actions. Each editing action copies the focused header
 * row into a cloned table and opens GldmpbF3; only when that window returns true does it write
 * through dp and then refresh or reselect the grid record. Deleting is refused while any of the
 * twelve monthly linked records still exists in ct00.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalroTra;
using LorlaNor.SM.FormBrowse2;
using LorlaNor;
using System.Windows;
using System.Data.SqlClient;
using System.Data;
using Infragistics.Windows.DataPresenter;
using System.Windows.Documents;
using System.ComponentModel;
using System.Windows.Input;
using SmDefine;
using SmReport;
using System.Diagnostics;

namespace Gldmpb
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Set at the start of each action so other code can read which action is running; OnDel
        /// sets it before its checks, the others after them.
        /// </summary>
        public static SmDefine.ActionTask currentTask = ActionTask.Other;
        /// <summary>
        /// Static and assigned only in Show; every handler dereferences it, so they all rely on
        /// Show having built the browser.
        /// </summary>
        public static FormBrowse2 oBrowse;

        /// <summary>
        /// Holds the year, the Ph/Ct tables and the write methods; every action shares it, and it
        /// is handed to the edit windows as their Provider.
        /// </summary>
        private DataProvider dp = new DataProvider();

        /// <summary>
        /// One-row table whose "nam" column carries the chosen year; OnPrint appends a copy of it
        /// to the report data set.
        /// </summary>
        private System.Data.DataTable dtInfo;

        public StartUp()
        {
            // The single row is created here so Run can write Rows[0] without checking first.
            dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add(new DataColumn("nam", typeof(int)));
            dtInfo.Rows.Add(dtInfo.NewRow());
        }

        public override void Run()
        {
            Namespace = "Gldmpb";

            // LoadOption must run first, because it fills Cmd.Info before GetLocWin reads Cmd.Bar
            // for the dialog title.
            LoadOption();
            GldmpbLoc w = GetLocWin();
            if (w.ShowDialog() == false)
                return;

            // The chained assignment stores the chosen year in dp.Year and in the report info row.
            // dp.Year is used later by Query, by new rows and by the print SQL.
            dtInfo.Rows[0]["nam"] = dp.Year = (int)w.txtYear.nValue;

            dp.Query();
            Show();
        }

        private void Show()
        {
            // Returns silently if the data is invalid, if Cmd.Fields has fewer than two entries
            // (header grid and detail grid), or if Utl.Verify rejects either one.
            if (!dp.IsValid)
                return;

            if (Cmd.Fields.Length < 2)
                return;

            if (!Utl.Verify(dp.Ph, Cmd.Fields[0]) || !Utl.Verify(dp.Ct, Cmd.Fields[1]))
                return;

            // The browser gets the header view and the detail view, with "stt_rec" as the key
            // column.
            StartUp.oBrowse = new FormBrowse2(SysObj, dp.Ph.DefaultView, dp.Ct.DefaultView, Cmd.Fields[0], Cmd.Fields[1], "stt_rec");
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(Cmd.Bar);
            // Ctrl+R reaches Refresh through the browser's own event. All other shortcuts come
            // through PreviewKeyUp.
            oBrowse.CTRL_R += new FormBrowse2.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            oBrowse.frmBrw.PreviewKeyUp += new System.Windows.Input.KeyEventHandler(frmBrw_PreviewKeyUp);
            // Initial sort is by stt, ascending; Refresh applies the same sort again after it
            // rebinds the grid.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SortedFields.Add(new FieldSortDescription("stt", ListSortDirection.Ascending, false));
            ModifyToolBar();
            
            oBrowse.frmBrw.LanguageID = "GldmpbBrowse";
            // Blocks until the browser closes; every action below runs while this dialog is open.
            oBrowse.ShowDialog();
        }

        private void frmBrw_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Ctrl+F4 is tested before the modifier filter below, which drops every key pressed
            // with a modifier. Plain F4 means New and Ctrl+F4 means Copy.
            if (e.Key == Key.F4 && (Keyboard.Modifiers == ModifierKeys.Control))
            {
                oBrowse_F5(null, null);
                return;
            }
            // Any other key pressed with a modifier, such as Shift+F2, is ignored.
            if (Keyboard.Modifiers != ModifierKeys.None)
                return;
            switch (e.Key)
            {
                case Key.F2:
                    oBrowse_F2(null, null);
                    break;
                case Key.F3:
                    oBrowse_F3(null, null);
                    break;
                case Key.F4:
                    oBrowse_F4(null, null);
                    break;
                case Key.F6:
                    oBrowse_F6(null, null);
                    break;
                case Key.F7:
                    oBrowse_F7(null, null);
                    break;

                case Key.F8:
                    oBrowse_F8(null, null);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// The header DataRow behind the active grid record, or null when no record is active.
        /// Precondition: the active record is a DataRecord whose DataItem is a DataRowView.
        /// </summary>
        private DataRow PhRow
        {
            get
            {
                if (oBrowse.frmBrw.oBrowse.ActiveRecord == null)
                    return null;

                DataRecord rec = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
                return (rec.DataItem as DataRowView).Row;
            }
        }

        #region Event oBrowse

        /// <summary>
        /// The key and toolbar handlers below only forward to the On* methods, so keyboard and
        /// button paths go through the same checks.
        /// </summary>
        private void oBrowse_F8(object sender, EventArgs e)
        {
            OnDel();
        }

        private void oBrowse_F7(object sender, EventArgs e)
        {
            OnPrint();
        }

        private void oBrowse_F5(object sender, EventArgs e)
        {
            OnCopy();
        }

        private void oBrowse_F4(object sender, EventArgs e)
        {
            OnNew();
        }

        private void oBrowse_F3(object sender, EventArgs e)
        {
            OnEdit();
        }

        private void oBrowse_F2(object sender, EventArgs e)
        {
            OnView();
        }

        private void bIn_Click(object sender, RoutedEventArgs e)
        {
            OnPrint();
        }

        private void bXoa_Click(object sender, RoutedEventArgs e)
        {
            OnDel();
        }

        private void bSua_Click(object sender, RoutedEventArgs e)
        {
            OnEdit();
        }

        private void bXem_Click(object sender, RoutedEventArgs e)
        {
            OnView();
        }

        private void bMoi_Click(object sender, RoutedEventArgs e)
        {
            OnNew();
        }

        private void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            Refresh();
        }


        #endregion


        #region Event ToolbarButton

        private void bCopy_Click(object sender, RoutedEventArgs e)
        {
            OnCopy();
        }



        #endregion


        /// <summary>
        /// Builds a new header row in a clone of Ph (same schema, no rows), so nothing reaches the
        /// grid until the window is accepted. The defaults are the year, the next stt from GetStt,
        /// pb_vv_yn "0" and an empty tk; the detail starts with one blank row.
        /// </summary>
        private void OnNew()
        {
            if (!dp.IsValid)
                return;
            currentTask = ActionTask.Add;

            // The flag is static and keeps its last value, so each action sets it before creating
            // the window.
            GldmpbF3.IsReadOnly = false;
            GldmpbF3 winGldmpbF3 = new GldmpbF3();

            DataTable dtPh = dp.Ph.Clone();
            DataRow dr = dtPh.NewRow();
            dr["nam"] = dp.Year;
            dr["stt"] = dp.GetStt();
            dr["pb_vv_yn"] = "0";
            dr["tk"] = "";
            dtPh.Rows.Add(dr);

            DataTable dtCt = dp.Ct.Clone();
            dtCt.Rows.Add(dtCt.NewRow());

            winGldmpbF3.Provider = dp;
            winGldmpbF3.DataContext = dtPh;
            winGldmpbF3.Source = dtCt;

            if (M_LAN == "V")
                winGldmpbF3.Title = "Them but toan";
            else
                winGldmpbF3.Title = "New";

            // Only a true result saves; a false or null result discards the new row.
            bool? result = winGldmpbF3.ShowDialog();
            if (result == false || result == null)
                return;
            // InsertNew returns the stored row, and the queued lambda looks for the grid record
            // bound to that same row by reference.
            var rNew = dp.InsertNew(dr, winGldmpbF3.Source);

            // Background priority lets pending dispatcher work of higher priority run first. If no
            // record matches, the active record stays as it was.
            oBrowse.frmBrw.Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (DataRecord xx in oBrowse.frmBrw.oBrowse.Records)
                    if (xx.DataItem != null)
                        if ((xx.DataItem as DataRowView).Row == rNew)
                        {
                            oBrowse.frmBrw.oBrowse.ActiveRecord = xx;
                            break;
                        }
            }), System.Windows.Threading.DispatcherPriority.Background, null);
        }

        /// <summary>
        /// Read-only view. The focused row's values are copied into a clone, so the window works on
        /// its own copy and not on the grid row.
        /// </summary>
        private void OnView()
        {
            if (!dp.IsValid || dp.Ph.Rows.Count == 0 || PhRow == null)
                return;
            currentTask = ActionTask.View;

            GldmpbF3.IsReadOnly = true;
            GldmpbF3 winGldmpbF3 = new GldmpbF3();

            DataTable dtPh = dp.Ph.Clone();
            DataRow dr = dtPh.NewRow();
            dr.ItemArray = PhRow.ItemArray;
            dtPh.Rows.Add(dr);

            winGldmpbF3.Provider = dp;
            winGldmpbF3.DataContext = dtPh;
            // ToTable copies only the rows currently visible through Ct's default view. The dialog
            // result is not used.
            winGldmpbF3.Source = dp.Ct.DefaultView.ToTable();

            if (M_LAN == "V")
                winGldmpbF3.Title = "Xem but toan";
            else
                winGldmpbF3.Title = "View";

            winGldmpbF3.ShowDialog();
        }

        private void OnEdit()
        {
            if (!dp.IsValid || dp.Ph.Rows.Count == 0 || PhRow == null)
                return;
            currentTask = ActionTask.Edit;

            GldmpbF3.IsReadOnly = false;
            GldmpbF3 winGldmpbF3 = new GldmpbF3();

            DataTable dtPh = dp.Ph.Clone();
            DataRow dr = dtPh.NewRow();
            dr.ItemArray = PhRow.ItemArray;
            // A DBNull tk is replaced with an empty string before the row reaches the window.
            if (dr["tk"] == null || dr["tk"] is DBNull)
                dr["tk"] = "";

            dtPh.Rows.Add(dr);

            DataTable dtCt = dp.Ct.DefaultView.ToTable();
            // For any language other than "V", the copied details show ten_tk2 in ten_tk. Ct
            // itself is unchanged because dtCt is a copy; OnView does not make this swap.
            if (M_LAN != "V")
            {
                foreach (DataRow row in dtCt.Rows)
                    row["ten_tk"] = row["ten_tk2"];
            }

            winGldmpbF3.Provider = dp;
            winGldmpbF3.DataContext = dtPh;
            winGldmpbF3.Source = dtCt;

            if (M_LAN == "V")
                winGldmpbF3.Title = "Sua but toan";
            else
                winGldmpbF3.Title = "Edit";

            bool? result = winGldmpbF3.ShowDialog();
            if (result == false || result == null)
                return;

            // After saving, each cell of the active record is overwritten from dr by field name.
            // Every grid field must therefore exist as a column of dr, or the indexer throws.
            dp.UpdateEdit(dr, winGldmpbF3.Source);

            DataRecord recTmp = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            foreach (Cell cell in recTmp.Cells)
                cell.Value = dr[cell.Field.Name];
        }

        /// <summary>
        /// Works like OnEdit, but the copy takes a fresh stt from GetStt and is saved through
        /// InsertNew as a new record. All other header values are carried over from the focused
        /// row.
        /// </summary>
        private void OnCopy()
        {
            if (!dp.IsValid || dp.Ph.Rows.Count == 0 || PhRow == null)
                return;
            currentTask = ActionTask.Copy;

            GldmpbF3.IsReadOnly = false;
            GldmpbF3 winGldmpbF3 = new GldmpbF3();

            DataTable dtPh = dp.Ph.Clone();
            DataRow dr = dtPh.NewRow();
            dr.ItemArray = PhRow.ItemArray;
            dr["stt"] = dp.GetStt();
            if (dr["tk"] == null || dr["tk"] is DBNull)
                dr["tk"] = "";
            dtPh.Rows.Add(dr);

            DataTable dtCt = dp.Ct.DefaultView.ToTable();
            if (M_LAN != "V")
            {
                foreach (DataRow row in dtCt.Rows)
                    row["ten_tk"] = row["ten_tk2"];
            }
            winGldmpbF3.Provider = dp;
            winGldmpbF3.DataContext = dtPh;
            winGldmpbF3.Source = dtCt;

            if (M_LAN == "V")
                winGldmpbF3.Title = "Them but toan";
            else
                winGldmpbF3.Title = "New";

            bool? result = winGldmpbF3.ShowDialog();
            if (result == false || result == null)
                return;
            var rNew = dp.InsertNew(dr, winGldmpbF3.Source);

            oBrowse.frmBrw.Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (DataRecord xx in oBrowse.frmBrw.oBrowse.Records)
                    if (xx.DataItem != null)
                        if ((xx.DataItem as DataRowView).Row == rNew)
                        {
                            oBrowse.frmBrw.oBrowse.ActiveRecord = xx;
                            break;
                        }
            }), System.Windows.Threading.DispatcherPriority.Background, null);
        }

        private void OnDel()
        {
            // The task is set before the checks. There is no PhRow test here, because CheckPb and
            // DeleteData each handle a missing active record.
            currentTask = ActionTask.Delete;
            if (!dp.IsValid || dp.Ph.Rows.Count == 0)
                return;
            if (!CheckPb())
                return;
            // The default answer is No; only an explicit Yes goes on to delete.
            if (ExMessageBox.Show(805, SysObj, "Có chắc chắn xóa không?", "", MessageBoxButton.YesNo,
                MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                return;
            DeleteData();
        }

        private void oBrowse_F6(object sender, EventArgs e)
        {
            OnF6();
        }

        /// <summary>
        /// Opens GldmpbF6 for the focused header. The F6 input table is the static
        /// DataProvider.DataF6, and its first row receives kieu_pb.
        /// </summary>
        private void OnF6()
        {
            if (!dp.IsValid || dp.Ph.Rows.Count == 0 || PhRow == null)
                return;
            currentTask = ActionTask.Other;

            DataTable dtOut = DataProvider.DataF6;
            DataRow dr = PhRow;
            string stt_rec = dr["stt_rec"].ToString();
            string kieu_pb = dr["kieu_pb"].ToString().Trim();
            // A blank or zero type becomes "1"; for example, " 0 " trims to "0" and is sent as
            // "1".
            if (kieu_pb == "" || kieu_pb == "0")
                kieu_pb = "1";
            dtOut.Rows[0]["kieu_pb"] = kieu_pb;
            GldmpbF6 wF6 = new GldmpbF6();
            if (M_LAN == "V")
                wF6.Title = "Khai bao tai khoan no";
            else
                wF6.Title = "Declare debit account";
            wF6.DataContext = dtOut;
            wF6.Stt_rec = stt_rec;

            // Continues only on OK with a data source. The filter keeps the rows marked tag = true
            // and is set on the window's view itself; ToTable copies them, and an empty result
            // stops here.
            if (wF6.ShowDialog() != true || wF6.DataSource == null)
                return;
            wF6.DataSource.RowFilter = "tag = true";
            DataTable dtResult = wF6.DataSource.ToTable();
            if (dtResult.Rows.Count == 0)
                return;
            // Detail record count minus one; for example, 3 records give 2 and an empty grid gives
            // -1. InsertCt receives this value.
            int nBefore = oBrowse.frmBrw.oBrowseCt.Records.Count - 1;
            kieu_pb = wF6.txtKieu_pb.Text.Trim();
            DataView dvDmGrid = oBrowse.frmBrw.oBrowseCt.DataSource as DataView;
            string tk = wF6.txtTk.Text.Trim();
            // The account names come from the lookup row of txtTk, so a row must have been chosen
            // there.
            string ten_tk = wF6.txtTk.RowResult["ten_tk"].ToString();
            string ten_tk2 = wF6.txtTk.RowResult["ten_tk2"].ToString();
            dp.InsertCt(stt_rec, dtResult, nBefore, kieu_pb, tk, ten_tk, ten_tk2, dtOut);
            // Writes the chosen type and account back to the focused header row. AcceptChanges
            // commits every pending change in that row's table.
            dr["kieu_pb"] = kieu_pb;
            dr["tk_tao_ds"] = tk;
            dr.Table.AcceptChanges();

            // After the insert, the first detail record becomes active if there is one.
            oBrowse.frmBrw.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (oBrowse.frmBrw.oBrowseCt.Records.Count > 0)
                    oBrowse.frmBrw.oBrowseCt.ActiveRecord = oBrowse.frmBrw.oBrowseCt.Records[0];
            }), System.Windows.Threading.DispatcherPriority.Background, null);
        }

        /// <summary>
        /// Returns true when there is nothing focused. Otherwise it queries ct00 once for each of
        /// the twelve monthly keys and stops at the first month that still has data.
        /// </summary>
        private bool CheckPb()
        {
            if (oBrowse.frmBrw.oBrowse.ActiveRecord == null)
                return true;
            DataRow drFocus = PhRow;
            if (drFocus == null)
                return true;
            string stt_rec = "";
            for (int i = 1; i <= 12; i++)
            {
                // The "00" format pads the month, so i = 3 reads column "stt_rec03". An empty
                // value is still queried, as "".
                stt_rec = drFocus[string.Format("stt_rec{0:00}", i)].ToString().Trim();
                string sql = "SELECT TOP 1 1 FROM ct00 WHERE stt_rec = @stt_rec";
                SqlCommand cmd = new SqlCommand(sql);
                cmd.Parameters.AddWithValue("@stt_rec", stt_rec);
                DataSet ds = SysObj.ExcuteReader(cmd);
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    // The message names the month number i that blocked the delete.
                    ExMessageBox.Show(810, SysObj, string.Format("Số liệu bút toán tháng [{0}] vẫn tồn tại. Không xoá được!", i), "",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Deletes the focused header and its details in one SQL batch that uses the same
        /// parameter, then removes the matching rows from the local tables.
        /// </summary>
        private void DeleteData()
        {
            if (oBrowse.frmBrw.oBrowse.ActiveRecord == null)
                return;
            DataRow drFocus = PhRow;
            if (drFocus == null)
                return;
            string stt_rec = drFocus["stt_rec"].ToString();

            string sqlText = "DELETE dmpb WHERE stt_rec=@stt_rec;\nDELETE dmpb1 WHERE stt_rec=@stt_rec";
            SqlCommand cmd = new SqlCommand(sqlText);
            cmd.Parameters.AddWithValue("@stt_rec", stt_rec);
            SysObj.ExcuteNonQuery(cmd);

            // Removing the row and committing keeps Ph in step with the database without a
            // requery.
            dp.Ph.Rows.Remove(drFocus);
            dp.Ph.AcceptChanges();

            // j advances only when no row is removed, because RemoveAt shifts the later rows down.
            // For example, with rows A,X,X,B and X matching, index 1 is removed twice and B is
            // then checked.
            int j = 0;
            while (j < dp.Ct.Rows.Count)
            {
                if (dp.Ct.Rows[j]["stt_rec"].ToString() != stt_rec)
                {
                    j++;
                    continue;
                }
                dp.Ct.Rows.RemoveAt(j);
            }
        }

        /// <summary>
        /// Loads every header of the year with its details and account names. The LEFT JOINs keep
        /// headers that have no detail, and group labels are built in both languages.
        /// </summary>
        private void OnPrint()
        {
            currentTask = ActionTask.Print;
            string sql = "SELECT a.stt, a.tk as tk_co, b.ten_tk as ten_tk_co, b.ten_tk2 as ten_tk_co2, " +
                         "a.ten_bt, c.tk as tk_no, d.ten_tk as ten_tk_no, d.ten_tk2 as ten_tk_no2, c.ma_vv, c.ma_bpht, " +
                         "c.ma_px, c.ma_phi,  (N'Tài khoản có: ' + RTRIM(a.tk) + ' - ' + b.ten_tk) as ten_group, (N'Credit account: ' + RTRIM(a.tk) + ' - ' + b.ten_tk2) as ten_group2 " +
                         "FROM dmpb a " +
                         "LEFT JOIN dmtk b ON a.tk = b.tk " +
                         "LEFT JOIN dmpb1 c ON a.stt_rec = c.stt_rec " +
                         "LEFT JOIN dmtk d ON c.tk = d.tk " +
                         "WHERE nam = {0} ORDER BY a.stt,ten_group,ten_group2";
            // The year is an int, so Format inserts only digits.
            sql = string.Format(sql, dp.Year);
            Debug.WriteLine(sql);
            SqlCommand cmd = new SqlCommand(sql);
            DataSet ds = SysObj.ExcuteReader(cmd);
            // Returns silently when the query gives no data set or no tables.
            if (ds == null || ds.Tables.Count == 0)
                return;
            // A copy is needed because a DataTable can belong to only one DataSet, and dtInfo is
            // added again on every print.
            ds.Tables.Add(dtInfo.Copy());
            ReportManager rm = new ReportManager(SysObj, Cmd.Rep_file, Cmd.ReportType);
            rm.Preview(ds);
        }

        /// <summary>
        /// Queries again and rebinds both grids, then restores the focus to the same position. It
        /// assumes dp.Data has at least two tables (header, detail), although only a count of zero
        /// is checked.
        /// </summary>
        private void Refresh()
        {
            dp.Query();
            if (dp.Data == null || dp.Data.Tables.Count == 0)
                return;

            int index = -1;
            // The position is saved before rebinding, because the new data source replaces the
            // records.
            if (oBrowse.frmBrw.oBrowse.ActiveRecord != null)
                index = (oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord).Index;

            oBrowse.frmBrw.oBrowse.DataSource = dp.Data.Tables[0].DefaultView;
            oBrowse.frmBrw.oBrowseCt.DataSource = dp.Data.Tables[1].DefaultView;

            // Queued so it runs after the rebinding. It applies the stt sort again and clamps the
            // saved index; for example, index 5 with 3 records becomes 2, and with no records it
            // becomes -1 and returns.
            oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(new Action(() =>
            {
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SortedFields.Clear();
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SortedFields.Add(new FieldSortDescription("stt", ListSortDirection.Ascending, false));

                if (index >= oBrowse.frmBrw.oBrowse.Records.Count)
                    index = oBrowse.frmBrw.oBrowse.Records.Count - 1;
                if (index < 0)
                    return;

                oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[index];
            }), System.Windows.Threading.DispatcherPriority.Background, null);
        }

        /// <summary>
        /// Hides the standard report buttons and appends seven action buttons in a fixed order.
        /// Each tooltip names the shortcut that frmBrw_PreviewKeyUp handles for the same action.
        /// </summary>
        private void ModifyToolBar()
        {
            var tbReport = oBrowse.frmBrw.ToolBar.FindName("tbReport") as System.Windows.Controls.ToolBar;
            if (tbReport == null)
                return;
            (tbReport.FindName("btnEdit") as ToolBarButton).Visibility = Visibility.Collapsed;
            (tbReport.FindName("btnDetail") as ToolBarButton).Visibility = Visibility.Collapsed;
            (tbReport.FindName("btnExport") as ToolBarButton).Visibility = Visibility.Collapsed;
            (tbReport.FindName("btnPrint") as ToolBarButton).Visibility = Visibility.Collapsed;
            (tbReport.FindName("btnOption") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;

            var btnMoi = new ToolBarButton();
            btnMoi.Text = "Mới";
            btnMoi.Name = "btnMoi";
            btnMoi.ToolTip = "F4";
            btnMoi.ImagePath = @"Images\AddNew.png";
            btnMoi.BorderBrush = null;
            btnMoi.Click += new RoutedEventHandler(bMoi_Click);

            var btnSua = new ToolBarButton();
            btnSua.Text = "Sửa";
            btnSua.Name = "btnSua";
            btnSua.ToolTip = "F3";
            btnSua.ImagePath = @"Images\Edit.png";
            btnSua.BorderBrush = null;
            btnSua.Click += new RoutedEventHandler(bSua_Click);

            var btnCopy = new ToolBarButton();
            btnCopy.Text = "Copy";
            btnCopy.Name = "btnCopy";
            btnCopy.ToolTip = "Ctrl+F4";
            btnCopy.ImagePath = @"Images\Copy.png";
            btnCopy.BorderBrush = null;
            btnCopy.Click += new RoutedEventHandler(bCopy_Click);

            var btnXem = new ToolBarButton();
            btnXem.Text = "Xem";
            btnXem.Name = "btnXem";
            btnXem.ToolTip = "F2";
            btnXem.ImagePath = @"Images\View.png";
            btnXem.BorderBrush = null;
            btnXem.Click += new RoutedEventHandler(bXem_Click);

            var btnTinh = new ToolBarButton();
            btnTinh.Text = "Khai báo tài khoản nợ";
            btnTinh.Name = "btnTinh";
            btnTinh.ToolTip = "F6";
            btnTinh.ImagePath = @"Images\Preview.png";
            btnTinh.BorderBrush = null;
            btnTinh.Click += new RoutedEventHandler(bF6_Click);

            var btnXoa = new ToolBarButton();
            btnXoa.Text = "Xóa";
            btnXoa.Name = "btnXoa";
            btnXoa.ToolTip = "F8";
            btnXoa.ImagePath = @"Images\Delete.png";
            btnXoa.BorderBrush = null;
            btnXoa.Click += new RoutedEventHandler(bXoa_Click);

            var btnIn = new ToolBarButton();
            btnIn.Text = "In";
            btnIn.Name = "btnIn";
            btnIn.ToolTip = "F7";
            btnIn.ImagePath = @"Images\Printer.png";
            btnIn.BorderBrush = null;
            btnIn.Click += new RoutedEventHandler(bIn_Click);

            tbReport.Items.Add(btnMoi);
            tbReport.Items.Add(btnSua);
            tbReport.Items.Add(btnCopy);
            tbReport.Items.Add(btnXem);
            tbReport.Items.Add(btnTinh);
            tbReport.Items.Add(btnXoa);
            tbReport.Items.Add(btnIn);
        }

        private void bF6_Click(
            object sender,
            RoutedEventArgs e)
        {
            OnF6();
        }

        /// <summary>
        /// Cmd.Info is loaded from the menu id, and then the options are loaded through SysObj.
        /// </summary>
        private void LoadOption()
        {
            Cmd.Info = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            Options.Load(SysObj);
        }

        private GldmpbLoc GetLocWin()
        {
            // The title is assigned twice; the value that remains is SysFunc.Cat_Dau(Cmd.Bar), the
            // same text the browser uses.
            GldmpbLoc locWin = new GldmpbLoc();
            locWin.Title = Cmd.Bar;
            locWin.BindingSysObj = SysObj;
            locWin.Title = SysFunc.Cat_Dau(Cmd.Bar);
            SysFunc.LoadIcon(locWin);
            return locWin;
        }
    }
}
