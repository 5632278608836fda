/*
 * Runs a year-based workflow over a master grid fed by dp.Ph and a detail grid fed by dp.Ct. Run
 * loads the field list of dmpbvv and the command options, asks for a year, loads both lists
 * through dp, and opens a FormBrowse2 window. Cell edits in the CustomTextBox and HesoBox editors
 * are written straight to dmpbvv and dmpb1vv when edit mode ends. Record activation and
 * deactivation pass cell sets to dp so it can track changes. The toolbar buttons and the F3–F8
 * keys collect the ticked master rows as a comma list of stt_rec and pass it to dp.Execute. All
 * handlers use the shared dp and oBrowse fields, so they can only run after Show has built the
 * window.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using LordeVik;
using LorlaNor;
using LorlaNor.SM.FormBrowse2;
using JalroTra;
using SmErrorLib;
using SmReport;
using DataRow = System.Data.DataRow;

namespace NorroRo
{
    class StartUp : StartupBase
    {
        #region Members

        /// <summary>
        /// Created in Run and given the chosen year there; every handler below reads or updates it,
        /// so it must exist before Show.
        /// </summary>
        private DataProvider dp;

        /// <summary>
        /// Stays null until Show builds it; every event handler dereferences it without a check.
        /// </summary>
        private FormBrowse2 oBrowse;
        /// <summary>
        /// Public and static, filled once per Run with the field list of dmpbvv, so other code can
        /// read it without a StartUp instance.
        /// </summary>
        public static DataTable TableFields;

        #endregion

        #region Startup
        /// <summary>
        /// The order matters: LoadOption fills Cmd.Info before GetLocWin reads Cmd.Bar for the
        /// dialog title. Cancelling the dialog ends the run before any data is loaded.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "NorroRo";
            dp = new DataProvider();
            TableFields = ListFunc.GetSqlTableFieldList(SysObj, "dmpbvv");
            LoadOption();

            var f = GetLocWin();
            if (f.ShowDialog() == false) return;

            // The year typed in the dialog drives both the list query and the nam filter in
            // oBrowse_EditModeEnded.
            dp.Year = (int)f.txtYear.nValue;
            dp.GetList();
            Show();
        }
        #endregion

        #region Show
        /// <summary>
        /// Returns 0 for null and DBNull; any other value must be a boxed decimal, since an
        /// unboxing cast of, say, a boxed double throws InvalidCastException.
        /// </summary>
        public static decimal ToDec(object value)
        {
            if (value == null || value is DBNull) return 0M;
            return (decimal)value;
        }
        private void Show()
        {
            // Each guard silently skips the window: Cmd.Fields needs at least two entries, the
            // first checked against dp.Ph and the second against dp.Ct.
            if (dp.IsValid == false) return;
            if (Cmd.Fields.Length < 2) return;
            if (Utl.Verify(dp.Ph, Cmd.Fields[0]) == false) return;
            if (Utl.Verify(dp.Ct, Cmd.Fields[1]) == false) return;

            try
            {
                // Both tables are passed as DefaultView, so filters and sorts set later on those
                // views (as in OnTinhHs) affect what the grids show.
                oBrowse = new FormBrowse2(SysObj, dp.Ph.DefaultView, dp.Ct.DefaultView, Cmd.Fields[0], Cmd.Fields[1], "stt_rec");
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(Cmd.Bar);
                // Ctrl+R from the browse window reloads the data through Refresh.
                oBrowse.CTRL_R += oBrowse_CTRL_R;
                oBrowse.frmBrw.PreviewKeyUp += frmBrw_PreviewKeyUp;

                oBrowse.frmBrw.oBrowse.FieldLayoutInitialized += oBrowse_FieldLayoutInitialized;
                oBrowse.frmBrw.oBrowse.RecordActivated += oBrowse_RecordActivated;
                oBrowse.frmBrw.oBrowse.RecordDeactivating += oBrowse_RecordDeactivating;
                oBrowse.frmBrw.oBrowse.PreviewKeyUp += oBrowse_PreviewKeyUp;
                oBrowse.frmBrw.oBrowse.PreviewKeyDown += oBrowse_PreviewKeyDown;
                oBrowse.frmBrw.oBrowse.EditModeEnded += oBrowse_EditModeEnded;

                oBrowse.frmBrw.oBrowseCt.FieldLayoutInitialized += oBrowseCt_FieldLayoutInitialized;
                oBrowse.frmBrw.oBrowseCt.RecordActivated += oBrowseCt_RecordActivated;
                oBrowse.frmBrw.oBrowseCt.RecordDeactivating += oBrowseCt_RecordDeactivating;
                oBrowse.frmBrw.oBrowseCt.PreviewKeyUp += oBrowseCt_PreviewKeyUp;
                oBrowse.frmBrw.oBrowseCt.PreviewKeyDown += oBrowseCt_PreviewKeyDown;
                oBrowse.frmBrw.oBrowseCt.EditModeEnded += oBrowseCt_EditModeEnded;

                // Master rows are shown ascending by stt; Refresh adds the same sort again after
                // it rebinds the data source.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SortedFields.Add(new FieldSortDescription("stt", System.ComponentModel.ListSortDirection.Ascending, false));

                // Runs after the FormBrowse2 is built, because it looks up the default toolbar
                // inside frmBrw.
                ModifyToolBar();

                oBrowse.frmBrw.LanguageID = "NorroRoBrowse";

                // Blocks until the window closes; any exception during setup or while the dialog
                // is open is logged rather than rethrown.
                oBrowse.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        #endregion

        #region eventHandlers

        /// <summary>
        /// Saves one detail cell at a time. It runs only for HesoBox editors (the heso and sosanh
        /// columns styled in oBrowseCt_FieldLayoutInitialized) and only when the value changed. The
        /// grid field name becomes the column name, and the row is matched on stt_rec and stt_rec0.
        /// </summary>
        private void oBrowseCt_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            if (e.Editor is HesoBox == false || e.Cell.IsDataChanged == false) return;
            string sqlString = "UPDATE dmpb1vv SET {0} = @Value WHERE stt_rec = @SttRec AND stt_rec0 = @SttRec0";
            // The placeholder takes the field name as is, so each edited grid field must have the
            // same name as a column of dmpb1vv.
            sqlString = string.Format(
                sqlString,
                e.Cell.Field.Name);

            var cmd = new SqlCommand(sqlString);
            cmd.Parameters.Add("@Value", SqlDbType.Decimal).Value = e.Editor.Value;
            // A missing key value is bound as DBNull, so the command still has every parameter it
            // needs.
            cmd.Parameters.AddWithValue("@SttRec", e.Cell.Record.Cells["stt_rec"].Value ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@SttRec0", e.Cell.Record.Cells["stt_rec0"].Value ?? DBNull.Value);

            SysObj.ExcuteNonQuery(cmd);
        }

        /// <summary>
        /// Saves one master cell. It runs only for the CustomTextBox fields set up in
        /// oBrowse_FieldLayoutInitialized, sends the value as VarChar, and matches the row by the
        /// year chosen in Run and the record's stt.
        /// </summary>
        private void oBrowse_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            if (e.Editor is CustomTextBox == false || e.Cell.IsDataChanged == false) return;
            string sqlString = "UPDATE dmpbvv SET {0} = @Value WHERE nam = @Year AND stt = @Stt";
            sqlString = string.Format(
                sqlString,
                e.Cell.Field.Name);

            var cmd = new SqlCommand(sqlString);
            cmd.Parameters.Add("@Value", SqlDbType.VarChar).Value = e.Editor.Value;
            cmd.Parameters.Add("@Year", SqlDbType.Int).Value = dp.Year;
            cmd.Parameters.AddWithValue("@Stt", e.Cell.Record.Cells["stt"].Value ?? DBNull.Value);

            SysObj.ExcuteNonQuery(cmd);
        }

        /// <summary>
        /// Arrow keys are marked handled so the grid's own navigation does not run, and Moving
        /// keeps the same column while moving between records.
        /// </summary>
        void oBrowse_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right)
            {
                e.Handled = true;
                Moving(sender as XamDataGrid, e.Key);
            }
        }

        void oBrowseCt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right)
            {
                e.Handled = true;
                Moving(sender as XamDataGrid, e.Key);
            }
        }

        /// <summary>
        /// Keys other than the four arrows fall through without effect; the PreviewKeyDown handlers
        /// only ever pass arrows here.
        /// </summary>
        private void Moving(XamDataGrid view, Key key)
        {
            switch (key)
            {
                case Key.Down:
                    MoveDown(view);
                    break;
                case Key.Up:
                    MoveUp(view);
                    break;
                case Key.Left:
                    MoveLeft(view);
                    break;
                case Key.Right:
                    MoveRight(view);
                    break;
            }
        }

        /// <summary>
        /// Moves to the record above in the same column. For example, an active cell in field 5 of
        /// record 3 becomes field 5 of record 2. With no active cell only the record changes. The
        /// first record (index 0) stays put.
        /// </summary>
        private void MoveUp(XamDataGrid view)
        {
            if (view.ActiveRecord == null) return;
            if (view.ActiveRecord.Index <= 0) return;

            if (view.ActiveCell == null)
            {
                view.ActiveRecord = view.Records[view.ActiveRecord.Index - 1];
            }
            else
            {
                view.ActiveCell = (view.Records[view.ActiveRecord.Index - 1] as DataRecord).Cells[view.ActiveCell.Field.Index];
            }

            // Edit mode is reopened on the new cell so the user can keep typing without a click.
            view.ExecuteCommand(DataPresenterCommands.StartEditMode);
        }

        private void MoveDown(XamDataGrid view)
        {
            if (view.ActiveRecord == null) return;
            // The last record is Records.Count - 1, so moving down from it does nothing.
            if (view.ActiveRecord.Index >= view.Records.Count - 1) return;

            if (view.ActiveCell == null)
            {
                view.ActiveRecord = view.Records[view.ActiveRecord.Index + 1];
            }
            else
            {
                view.ActiveCell = (view.Records[view.ActiveRecord.Index + 1] as DataRecord).Cells[view.ActiveCell.Field.Index];
            }

            view.ExecuteCommand(DataPresenterCommands.StartEditMode);
        }

        /// <summary>
        /// Needs an active cell; field index 0 is the left edge. Field.Index is used as the
        /// position in Cells, so the two orders must agree.
        /// </summary>
        private void MoveLeft(XamDataGrid view)
        {
            if (view.ActiveRecord == null) return;
            if (view.ActiveCell == null || view.ActiveCell.Field.Index <= 0) return;

            view.ActiveCell = (view.ActiveRecord as DataRecord).Cells[view.ActiveCell.Field.Index - 1];
            view.ExecuteCommand(DataPresenterCommands.StartEditMode);
        }

        private void MoveRight(XamDataGrid view)
        {
            if (view.ActiveRecord == null) return;
            // The right edge is the last field of FieldLayouts[0]; without an active cell nothing
            // moves.
            if (view.ActiveCell == null || view.ActiveCell.Field.Index >= view.FieldLayouts[0].Fields.Count - 1) return;

            view.ActiveCell = (view.ActiveRecord as DataRecord).Cells[view.ActiveCell.Field.Index + 1];
            view.ExecuteCommand(DataPresenterCommands.StartEditMode);
        }

        /// <summary>
        /// Enter with no modifier moves to the next cell and opens it for editing. Shift+Enter and
        /// other combinations are ignored here.
        /// </summary>
        private void oBrowse_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.Return:
                        {
                            oBrowse.frmBrw.oBrowse.ExecuteCommand(DataPresenterCommands.CellNext);
                            oBrowse.frmBrw.oBrowse.ExecuteCommand(DataPresenterCommands.StartEditMode);
                        }
                        break;
                }
            }
        }

        private void oBrowseCt_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.Return:
                        {
                            oBrowse.frmBrw.oBrowseCt.ExecuteCommand(DataPresenterCommands.CellNext);
                            oBrowse.frmBrw.oBrowseCt.ExecuteCommand(DataPresenterCommands.StartEditMode);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Flips the tag of the active master record, skipping non-data rows such as headers. A
        /// null or DBNull tag is set to false; any other value must be a bool, or the cast throws.
        /// </summary>
        private void SelectEntry()
        {
            var row = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            if (row == null || row.RecordType != RecordType.DataRecord) return;

            Cell cell = row.Cells["tag"];
            if (cell.Value == null || cell.Value is DBNull)
                cell.Value = false;
            else
                cell.Value = !(bool)cell.Value;
        }

        /// <summary>
        /// Sets the tag on every master record and commits it: EndEditMode closes an open editor
        /// and Update pushes the value into the bound row, so GetSelectedEntries sees the new
        /// state.
        /// </summary>
        private void SelectAll(bool tag)
        {
            for (var i = 0; i < oBrowse.frmBrw.oBrowse.Records.Count; i++)
            {
                var rec = oBrowse.frmBrw.oBrowse.Records[i] as DataRecord;
                rec.Cells["tag"].Value = tag;
                rec.Cells["tag"].EndEditMode();
                rec.Update();
            }
        }

        /// <summary>
        /// Builds the comma list of stt_rec values for ticked rows. Before that it commits the
        /// active cell and record of both grids and reports them to dp, so dp.Execute sees the last
        /// edits. When nothing is ticked it shows message 385 (Rate mode) or 386 (other modes) and
        /// returns null.
        /// </summary>
        private string GetSelectedEntries(Modes mode)
        {
            if (oBrowse.frmBrw.oBrowse.ActiveCell != null)
                oBrowse.frmBrw.oBrowse.ActiveCell.EndEditMode();
            if (oBrowse.frmBrw.oBrowse.ActiveRecord != null)
            {
                (oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord).Update();
                dp.UpdatePhChanged((oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord).Cells);
            }
            if (oBrowse.frmBrw.oBrowseCt.ActiveCell != null)
                oBrowse.frmBrw.oBrowseCt.ActiveCell.EndEditMode();
            if (oBrowse.frmBrw.oBrowseCt.ActiveRecord != null)
            {
                (oBrowse.frmBrw.oBrowseCt.ActiveRecord as DataRecord).Update();
                dp.UpdateCtChanged((oBrowse.frmBrw.oBrowseCt.ActiveRecord as DataRecord).Cells);
            }

            string items = "";
            // This loop walks oBrowse.DataGrid.Records, not oBrowse.frmBrw.oBrowse.Records.
            foreach (DataRecord row in oBrowse.DataGrid.Records)
            {
                // The tag is read from the cell value, so rows scrolled out of view are included.
                // A null, DBNull or non-bool value counts as not ticked.
                var tag = row.Cells["tag"].Value;
                if (tag is bool && (bool)tag)
                    items += "," + row.Cells["stt_rec"].Value.ToString();
            }

            if (items == "")
            {
                if (mode == Modes.Rate)
                    ExMessageBox.Show(385, SysObj, "Chưa chọn danh sách để tính hệ số!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                else
                    ExMessageBox.Show(386, SysObj, "Chưa chọn các bút toán kết chuyển!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return null;
            }

            // The list is built with a leading comma, so ticked rows "A1" and "B2" give ",A1,B2",
            // and Substring(1) returns "A1,B2".
            return items.Substring(1);
        }

        /// <summary>
        /// Runs dp.Execute in Post mode on the ticked rows; the ticks are cleared only when Execute
        /// reports success. An empty selection sends null.
        /// </summary>
        private void OnNew()
        {
            if (dp.Execute(Modes.Post, GetSelectedEntries(Modes.Post)))
            {
                ExMessageBox.Show(390, SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                SelectAll(false);
            }
        }

        /// <summary>
        /// Edits the tien value of the active master row in a GlctpbF3 dialog. Only rows whose
        /// loai_tk reads "1" are accepted; any other value shows message 395.
        /// </summary>
        private void OnEdit()
        {
            if (oBrowse.frmBrw.oBrowse.ActiveRecord == null) return;
            var rec = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            if (rec.DataItem == null) return;
            var row = (rec.DataItem as DataRowView).Row;
            if (row["loai_tk"].ToString() != "1")
            {
                ExMessageBox.Show(395, SysObj, "Tài khoản kết chuyển không phải tài khoản chi tiết!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            var frm = new GlctpbF3();
            frm.DisplayLanguage = M_LAN;
            frm.BindingSysObj = SysObj;
            frm.Title = SysFunc.Cat_Dau("Tiền kết chuyển");
            SysFunc.LoadIcon(frm);
            frm.Tien = row["tien"];
            if (frm.ShowDialog() != true) return;
            // AcceptChanges applies to the whole table, so every row there ends up unchanged. The
            // change is then reported to dp through UpdatePhChanged with the record's cells.
            row["tien"] = frm.Tien;
            row.Table.AcceptChanges();
            dp.UpdatePhChanged(rec.Cells);
        }

        private void OnTinhHs()
        {
            var itemChoosed = GetSelectedEntries(Modes.Rate);
            if (dp.Execute(Modes.Rate, itemChoosed) == false) return;

            SelectAll(false);
            var cmd = new SqlCommand(Cmd.Store_proc);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Year", SqlDbType.Int).Value = dp.Year;
            cmd.Parameters.Add("@Type", SqlDbType.VarChar).Value = "GET";
            cmd.Parameters.Add("@Stt_recs", SqlDbType.VarChar).Value = itemChoosed;
            var result = SysObj.ExcuteReader(cmd);
            // The copy needs the second result table; with fewer than two tables nothing in the
            // detail grid changes.
            if (result.Tables.Count < 2) return;

            var ctView = dp.Ct.DefaultView;
            // FindRows searches on the view's Sort columns, so the sort must be stt_rec then
            // stt_rec0 to match the two key values passed below.
            ctView.Sort = "stt_rec, stt_rec0";
            var oldRowFilter = ctView.RowFilter;
            // The row filter is cleared while copying so detail rows of other master rows, hidden
            // from the view, can still be found. It is restored afterwards.
            ctView.RowFilter = "";
            foreach (DataRow rowModify in result.Tables[1].Rows)
            {
                var rows = ctView.FindRows(new object[] { rowModify["stt_rec"], rowModify["stt_rec0"] });
                if (rows != null)
                {
                    // Only the periods from dp.Ky1 to dp.Ky2 are copied. For example, Ky1 = 3 and
                    // Ky2 = 5 copy heso03 to heso05 and sosanh03 to sosanh05.
                    for (int i = dp.Ky1; i <= dp.Ky2; i++)
                    {
                        var colHeso = string.Format("heso{0:00}", i);
                        var colSosanh = string.Format("sosanh{0:00}", i);
                        foreach (DataRowView row in rows)
                        {
                            row[colHeso] = rowModify[colHeso];
                            row[colSosanh] = rowModify[colSosanh];
                        }
                    }
                }
            }
            ctView.RowFilter = oldRowFilter;
        }

        /// <summary>
        /// Runs dp.Execute in Delete mode; the ticks are cleared whether or not it succeeds, unlike
        /// OnNew.
        /// </summary>
        private void OnDel()
        {
            if (dp.Execute(Modes.Delete, GetSelectedEntries(Modes.Delete)))
                ExMessageBox.Show(400, SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            SelectAll(false);
        }

        /// <summary>
        /// Prints only when dp.Execute in Print mode succeeds; the report data is then read from
        /// dp.DataPrint.
        /// </summary>
        private void OnPrint()
        {
            if (dp.Execute(Modes.Print, GetSelectedEntries(Modes.Print)) == false) return;
            Print(dp.DataPrint);
            SelectAll(false);
        }

        /// <summary>
        /// Opens the report file named by Cmd.Rep_file with the given data set plus a copy of
        /// dp.Info.
        /// </summary>
        private void Print(DataSet ds)
        {
            ReportManager rm = new ReportManager(SysObj, Cmd.Rep_file);
            // A copy is added because a DataTable can belong to only one DataSet; adding dp.Info
            // itself would throw if it already has one.
            var dtPrint = dp.Info.Copy();

            ds.Tables.Add(dtPrint);
            rm.Preview(ds);
        }

        private void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Commits pending edits in both grids and reports them to dp, then reloads and rebinds
        /// both grids. Two actions are queued at Background priority, so the second runs after the
        /// first. The first reloads the data and remembers the index of the active master record.
        /// The second restores that record, clamped to the new count: for example, index 10 with 8
        /// records left becomes 7.
        /// </summary>
        private void Refresh()
        {
            if (oBrowse.frmBrw.oBrowse.ActiveCell != null)
                oBrowse.frmBrw.oBrowse.ActiveCell.EndEditMode();
            if (oBrowse.frmBrw.oBrowseCt.ActiveCell != null)
                oBrowse.frmBrw.oBrowseCt.ActiveCell.EndEditMode();
            if (oBrowse.frmBrw.oBrowse.ActiveRecord != null)
                (oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord).Update();
            if (oBrowse.frmBrw.oBrowseCt.ActiveRecord != null)
                (oBrowse.frmBrw.oBrowseCt.ActiveRecord as DataRecord).Update();
            if (oBrowse.frmBrw.oBrowse.ActiveRecord != null)
                dp.UpdatePhChanged((oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord).Cells);
            if (oBrowse.frmBrw.oBrowseCt.ActiveRecord != null)
                dp.UpdateCtChanged((oBrowse.frmBrw.oBrowseCt.ActiveRecord as DataRecord).Cells);

            // This stays -1 when the reload returns no tables or no record was active, so the
            // second queued action selects nothing.
            int index = -1;
            oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(new Action(() =>
            {
                dp.GetList();
                if (dp.Data == null || dp.Data.Tables.Count == 0) return;
                if (oBrowse.frmBrw.oBrowse.ActiveRecord != null)
                    index = (oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord).Index;
                oBrowse.frmBrw.oBrowse.DataSource = dp.Data.Tables[0].DefaultView;
                // Tables[0] and Tables[1] of dp.Data go to the master and detail grids, the same
                // order Show uses for dp.Ph and dp.Ct.
                oBrowse.frmBrw.oBrowseCt.DataSource = dp.Data.Tables[1].DefaultView;
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SortedFields.Add(new FieldSortDescription("stt", System.ComponentModel.ListSortDirection.Ascending, false));
            }), System.Windows.Threading.DispatcherPriority.Background);
            oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (index >= oBrowse.frmBrw.oBrowse.Records.Count)
                    index = oBrowse.frmBrw.oBrowse.Records.Count - 1;
                if (index >= 0)
                    oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[index];
            }), System.Windows.Threading.DispatcherPriority.Background);
        }
        #endregion
        #region Utilities
        /// <summary>
        /// Loads the command info for Menu_Id and the stored options; Run calls this before
        /// GetLocWin, which needs Cmd.Bar.
        /// </summary>
        void LoadOption()
        {
            Cmd.Info = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            Options.Load(SysObj);
        }

        /// <summary>
        /// Title is assigned twice; the second assignment, passed through SysFunc.Cat_Dau, is the
        /// one shown.
        /// </summary>
        GlctpbLoc GetLocWin()
        {
            var frm = new GlctpbLoc();
            frm.Title = Cmd.Bar;
            frm.DisplayLanguage = M_LAN;
            frm.BindingSysObj = SysObj;
            frm.Title = SysFunc.Cat_Dau(Cmd.Bar);
            SysFunc.LoadIcon(frm);
            return frm;
        }

        /// <summary>
        /// Hides the default buttons of the tbReport toolbar and adds five buttons that call the
        /// same actions as F3, F4, F6, F8 and F7 in frmBrw_PreviewKeyUp. If tbReport is missing,
        /// the window keeps its default buttons.
        /// </summary>
        void ModifyToolBar()
        {
            var tbReport = oBrowse.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
            if (tbReport == null)
                return;

            // Xóa bỏ các button mặc định
            (tbReport.FindName("btnEdit") as ToolBarButton).Visibility = Visibility.Collapsed;
            (tbReport.FindName("btnDetail") as ToolBarButton).Visibility = Visibility.Collapsed;
            (tbReport.FindName("btnExport") as ToolBarButton).Visibility = Visibility.Collapsed;
            (tbReport.FindName("btnPrint") as ToolBarButton).Visibility = Visibility.Collapsed;
            (tbReport.FindName("btnOption") as Button).Visibility = Visibility.Collapsed;

            // Thêm nút
            var btnEdit = new ToolBarButton();
            btnEdit.Text = "Nhập tiền kết chuyển";
            btnEdit.Name = "btnSua";
            btnEdit.ToolTip = "F3";
            btnEdit.ImagePath = "Images\\Edit.png";
            btnEdit.BorderBrush = null;
            btnEdit.Click += bSua_Click;

            var btnAdd = new ToolBarButton();
            btnAdd.Text = "Tạo kết chuyển";
            btnAdd.Name = "btnMoi";
            btnAdd.ToolTip = "F4";
            btnAdd.ImagePath = "Images\\AddNew.png";
            btnAdd.BorderBrush = null;
            btnAdd.Click += bMoi_Click;

            var btnCal = new ToolBarButton();
            btnCal.Text = "Tính hệ số";
            btnCal.Name = "btnTinh";
            btnCal.ToolTip = "F6";
            btnCal.ImagePath = "Images\\Preview.png";
            btnCal.BorderBrush = null;
            btnCal.Click += bTinh_Click;

            var btnDel = new ToolBarButton();
            btnDel.Text = "Xóa kết chuyển";
            btnDel.Name = "btnXoa";
            btnDel.ToolTip = "F8";
            btnDel.ImagePath = "Images\\Delete.png";
            btnDel.BorderBrush = null;
            btnDel.Click += bXoa_Click;

            var btnPrint = new ToolBarButton();
            btnPrint.Text = "In";
            btnPrint.Name = "btnIn";
            btnPrint.ToolTip = "F7";
            btnPrint.ImagePath = "Images\\Printer.png";
            btnPrint.BorderBrush = null;
            btnPrint.Click += bIn_Click;

            // Thêm vào toolbar
            tbReport.Items.Add(btnEdit);
            tbReport.Items.Add(btnAdd);
            tbReport.Items.Add(btnCal);
            tbReport.Items.Add(btnDel);
            tbReport.Items.Add(btnPrint);
        }

        #endregion
        #region Các event

        /// <summary>
        /// Window-level shortcuts: Escape closes the window, Ctrl+A ticks all rows, Ctrl+U unticks
        /// all, and the plain function keys run the same actions as the toolbar buttons. F5 is
        /// caught and does nothing.
        /// </summary>
        private void frmBrw_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                (sender as Window).Close();
            }
            else if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.A)
                    SelectAll(true);
                else if (e.Key == Key.U)
                    SelectAll(false);
            }
            else if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.F5:
                        break;
                    case Key.Space:
                        {
                            var activeCell = oBrowse.frmBrw.oBrowse.ActiveCell;
                            // Space toggles the tag only when the active cell is not the tag cell,
                            // leaving a space typed in that cell to its check editor.
                            if (activeCell == null || !activeCell.Field.Name.Equals("tag"))
                                SelectEntry();
                        }
                        break;
                    case Key.F3:
                        OnEdit();
                        break;
                    case Key.F4:
                        OnNew();
                        break;
                    case Key.F6:
                        OnTinhHs();
                        break;
                    case Key.F7:
                        OnPrint();
                        break;
                    case Key.F8:
                        OnDel();
                        break;
                }
            }
        }

        /// <summary>
        /// Gives every heso01–heso12 and sosanh01–sosanh12 detail field a HesoBox editor style. The
        /// mask takes a signed number with up to 16 integer digits and 2 decimals, formatted in the
        /// current thread culture. Empty positions show as spaces. A missing field throws; the
        /// error is logged and the remaining fields keep their default editor.
        /// </summary>
        private void oBrowseCt_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            try
            {
                var view = sender as XamDataGrid;
                var mask = "{double:-16.2}";
                var style = new Style(typeof(HesoBox));
                var styleMask = new Setter(XamMaskedEditor.MaskProperty, mask);
                var cultureInfo = new Setter(ValueEditor.FormatProviderProperty, System.Threading.Thread.CurrentThread.CurrentCulture);
                var styleEmpty = new Setter(XamMaskedEditor.PromptCharProperty, ' ');

                style.Setters.Add(styleMask);
                style.Setters.Add(cultureInfo);
                style.Setters.Add(styleEmpty);

                for (int i = 1; i <= 12; i++)
                {
                    view.FieldLayouts[0].Fields[string.Format("heso{0:00}", i)].Settings.EditorStyle = style;
                    view.FieldLayouts[0].Fields[string.Format("sosanh{0:00}", i)].Settings.EditorStyle = style;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Makes tag an editable check box. Field 7, chosen by position, and so_ct01–so_ct12 get a
        /// CustomTextBox editor, which is the editor type oBrowse_EditModeEnded saves to the
        /// database.
        /// </summary>
        private void oBrowse_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            try
            {
                // Dung editor cho checkbox
                var view = sender as XamDataGrid;
                var field = view.FieldLayouts[0].Fields["tag"];
                field.Settings.EditAsType = typeof(bool);
                field.Settings.EditorType = typeof(XamCheckEditor);
                field.Settings.AllowEdit = true;
                view.FieldLayouts[0].Fields[7].Settings.EditorType = typeof(CustomTextBox);
                view.FieldLayouts[0].Fields["so_ct01"].Settings.EditorType = typeof(CustomTextBox);
                view.FieldLayouts[0].Fields["so_ct02"].Settings.EditorType = typeof(CustomTextBox);
                view.FieldLayouts[0].Fields["so_ct03"].Settings.EditorType = typeof(CustomTextBox);
                view.FieldLayouts[0].Fields["so_ct04"].Settings.EditorType = typeof(CustomTextBox);
                view.FieldLayouts[0].Fields["so_ct05"].Settings.EditorType = typeof(CustomTextBox);
                view.FieldLayouts[0].Fields["so_ct06"].Settings.EditorType = typeof(CustomTextBox);
                view.FieldLayouts[0].Fields["so_ct07"].Settings.EditorType = typeof(CustomTextBox);
                view.FieldLayouts[0].Fields["so_ct08"].Settings.EditorType = typeof(CustomTextBox);
                view.FieldLayouts[0].Fields["so_ct09"].Settings.EditorType = typeof(CustomTextBox);
                view.FieldLayouts[0].Fields["so_ct10"].Settings.EditorType = typeof(CustomTextBox);
                view.FieldLayouts[0].Fields["so_ct11"].Settings.EditorType = typeof(CustomTextBox);
                view.FieldLayouts[0].Fields["so_ct12"].Settings.EditorType = typeof(CustomTextBox);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Passes the newly active master record's cells to dp.SavePhMemvar; rows that are not data
        /// records are skipped.
        /// </summary>
        private void oBrowse_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            if (e.Record == null || e.Record is DataRecord == false) return;
            dp.SavePhMemvar((e.Record as DataRecord).Cells);
        }

        /// <summary>
        /// Before the master row changes, reports its cells to dp, and also the detail grid's
        /// active record when there is one.
        /// </summary>
        private void oBrowse_RecordDeactivating(object sender, RecordDeactivatingEventArgs e)
        {
            if (e.Record == null || e.Record is DataRecord == false) return;
            dp.UpdatePhChanged((e.Record as DataRecord).Cells);
            if (oBrowse.frmBrw.oBrowseCt.ActiveRecord == null) return;
            dp.UpdateCtChanged((oBrowse.frmBrw.oBrowseCt.ActiveRecord as DataRecord).Cells);
        }

        /// <summary>
        /// Passes the newly active detail record's cells to dp.SaveCtMemvar, matching the master
        /// handler above.
        /// </summary>
        private void oBrowseCt_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            if (e.Record == null || e.Record is DataRecord == false) return;
            dp.SaveCtMemvar((e.Record as DataRecord).Cells);
        }

        private void oBrowseCt_RecordDeactivating(object sender, RecordDeactivatingEventArgs e)
        {
            if (e.Record == null || e.Record is DataRecord == false) return;
            dp.UpdateCtChanged((e.Record as DataRecord).Cells);
        }

        /// <summary>
        /// The toolbar buttons added in ModifyToolBar call the same methods as the function keys.
        /// </summary>
        private void bIn_Click(object sender, RoutedEventArgs oRoutedEventArgs) { OnPrint(); }
        private void bXoa_Click(object sender, RoutedEventArgs oRoutedEventArgs) { OnDel(); }
        private void bSua_Click(object sender, RoutedEventArgs oRoutedEventArgs) { OnEdit(); }
        private void bTinh_Click(object sender, RoutedEventArgs oRoutedEventArgs) { OnTinhHs(); }
        private void bMoi_Click(object sender, RoutedEventArgs oRoutedEventArgs) { OnNew(); }

        #endregion
    }
}
