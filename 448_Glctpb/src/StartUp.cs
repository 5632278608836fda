/*
 * Runs a year-filtered two-grid browser: Run reads the table field list and command options, asks
 * for a year in GlctpbLoc, loads master (Ph) and detail (Ct) data through DataProvider, and Show
 * opens a FormBrowse2 over both views. Edits are written straight back to the database:
 * CustomTextBox columns of the master grid go to dmpb and HesoBox columns of the detail grid go to
 * dmpb1. Record activation and deactivation pass cells to dp so it can track row changes. Toolbar
 * buttons and F-keys collect the tagged stt_rec values and run dp.Execute in a chosen mode. Arrow
 * keys move the active cell and reopen edit mode.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using JalroTra;
using LorlaNor.SM.FormBrowse2;
using LorlaNor;
using SmReport;
using Cell = Infragistics.Windows.DataPresenter.Cell;

namespace Glctpb
{
    /// <summary>
    /// Holds the data provider and the browse form for one session; every handler below reaches the
    /// grids through oBrowse.frmBrw, so they run only after Show has built it.
    /// </summary>
    class StartUp : StartupBase
    {
        /// <summary>
        /// Shared by all handlers: its Year is fixed by the dialog in Run and used in the dmpb
        /// UPDATE and the stored procedure call, and its Ph and Ct tables feed the two grids.
        /// </summary>
        DataProvider   dp;
        FormBrowse2    oBrowse;
        /// <summary>
        /// Filled from the field list of table dmpb on each Run; being public static, it is
        /// readable without an instance and is overwritten by the next Run.
        /// </summary>
        public static DataTable TableFields;

        /// <summary>
        /// Order matters: dp exists before options load, and dp.GetList runs only after Year is
        /// copied from the dialog; any dialog result other than true ends Run with no data loaded
        /// and no browser shown.
        /// </summary>
        public override void Run()
        {
            Namespace = "Glctpb";
            dp = new DataProvider();
            TableFields = LordeVik.ListFunc.GetSqlTableFieldList(SysObj, "dmpb");
            LoadOption();
            GlctpbLoc win = GetLocWin();
            if (win.ShowDialog() != true) return;
            dp.Year = (int)win.txtYear.nValue;
            dp.GetList();
            Show();
        }

        /// <summary>
        /// Maps null and DBNull to 0; any other value must already be a boxed decimal, because the
        /// unboxing cast throws for a boxed int or double. Example: ToDec(DBNull.Value) gives 0,
        /// ToDec(12.5m) gives 12.5.
        /// </summary>
        public static decimal ToDec (object value)
        { 
            if (value == null || value is DBNull) return 0;
            return (decimal)value;
        }

        #region Browser Form
        /// <summary>
        /// Builds the browser only when dp is valid, Cmd.Fields has at least two entries and
        /// Utl.Verify accepts the first for Ph and the second for Ct; otherwise it returns without
        /// a message. All handlers are attached before ShowDialog, which blocks until the window
        /// closes.
        /// </summary>
        void Show()
        {
            if (!dp.IsValid) return;
            if (Cmd.Fields.Length < 2) return;
            if (!Utl.Verify(dp.Ph, Cmd.Fields[0]) || !Utl.Verify(dp.Ct, Cmd.Fields[1])) return;
            // DataTable.DefaultView returns the same DataView each time, so the Sort and RowFilter
            // that OnTinhHs sets on dp.Ct.DefaultView act on the view passed here.
            oBrowse = new FormBrowse2(SysObj, dp.Ph.DefaultView, dp.Ct.DefaultView, Cmd.Fields[0], Cmd.Fields[1], "stt_rec"); 
            oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(Cmd.Bar);
            //EventHandler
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

            // Sorts the master grid by stt ascending; Refresh adds the same sort again after it
            // replaces the data sources.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SortedFields.Add(new FieldSortDescription("stt", System.ComponentModel.ListSortDirection.Ascending, false));
            
            // Must follow the FormBrowse2 construction, since it looks up tbReport inside
            // frmBrw.ToolBar.
            ModifyToolBar();
            oBrowse.frmBrw.LanguageID = "GlctpbBrowse";
            oBrowse.ShowDialog();
        }

        /// <summary>
        /// Writes one detail cell straight to dmpb1 once a HesoBox editor ends with a changed
        /// value. The grid field name is used as the column name, so each such field must share its
        /// name with a dmpb1 column. The row is matched on the pair stt_rec and stt_rec0; a missing
        /// key value is sent as DBNull.
        /// </summary>
        void oBrowseCt_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            if (!(e.Editor is HesoBox)) return;
            if (!e.Cell.IsDataChanged) return; 
            string sql = "UPDATE dmpb1 SET {0} = @Value WHERE stt_rec = @Stt_rec AND stt_rec0 = @Stt_rec0";
            sql = string.Format(sql, e.Cell.Field.Name);
            Debug.WriteLine( sql );
            SqlCommand cmd = new SqlCommand(sql);
            // Sent as Decimal, matching the numeric mask that oBrowseCt_FieldLayoutInitialized
            // gives the HesoBox style.
            cmd.Parameters.Add("@Value", SqlDbType.Decimal).Value = e.Editor.Value;
            cmd.Parameters.AddWithValue("@Stt_rec", e.Cell.Record.Cells["stt_rec"].Value ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@Stt_rec0", e.Cell.Record.Cells["stt_rec0"].Value ?? DBNull.Value);
            SysObj.ExcuteNonQuery(cmd);
        }

        /// <summary>
        /// Same pattern for the master grid: only CustomTextBox editors, which
        /// oBrowse_FieldLayoutInitialized assigns to so_ct01 to so_ct12, trigger a write to dmpb,
        /// matched on the year and the row's stt.
        /// </summary>
        void oBrowse_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            if (!(e.Editor is CustomTextBox)) return;
            if (!e.Cell.IsDataChanged) return;
            string sql = "UPDATE dmpb SET {0} = @Value WHERE nam = {1} AND stt = @Stt";
            // dp.Year is formatted into the SQL text as an integer literal, while the new value
            // and the stt key go in as parameters.
            sql = string.Format(sql, e.Cell.Field.Name, dp.Year);
            Debug.WriteLine( sql );
            SqlCommand cmd = new SqlCommand(sql);
            cmd.Parameters.Add("@Value", SqlDbType.VarChar).Value = e.Editor.Value;
            cmd.Parameters.AddWithValue("@Stt", e.Cell.Record.Cells["stt"].Value ?? DBNull.Value);
            SysObj.ExcuteNonQuery(cmd);
        }

        /// <summary>
        /// Arrow keys are marked handled in the preview phase so the grid's own arrow navigation
        /// does not also run; Moving then takes the step and reopens edit mode.
        /// </summary>
        void oBrowse_PreviewKeyDown (object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right)
            {
                e.Handled = true;
                Moving(sender as XamDataGrid, e.Key);
            }
        }

        /// <summary>
        /// Same arrow handling for the detail grid; sender is whichever grid raised the event, so
        /// one Moving serves both.
        /// </summary>
        void oBrowseCt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right)
            {
                e.Handled = true;
                Moving(sender as XamDataGrid, e.Key);
            }
        }

        /// <summary>
        /// Keys other than the four arrows fall through the switch with no effect.
        /// </summary>
        void Moving (XamDataGrid view, Key key)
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
        /// With no active cell the whole record moves; with one, the cell at the same field index
        /// in the previous record becomes active, so the column is kept. Index 0 is the first
        /// record and stops the move. Edit mode is started after each move.
        /// </summary>
        void MoveUp(XamDataGrid view)
        {
            if (view.ActiveRecord == null) return;
            if (view.ActiveRecord.Index <= 0) return;
            if (view.ActiveCell == null)  view.ActiveRecord = view.Records[view.ActiveRecord.Index - 1];
            else  view.ActiveCell = (view.Records[view.ActiveRecord.Index - 1] as DataRecord).Cells[view.ActiveCell.Field.Index];
            view.ExecuteCommand(DataPresenterCommands.StartEditMode);
        }

        /// <summary>
        /// Stops at Records.Count - 1; for example with 10 records an active index of 9 does
        /// nothing, while index 4 moves to record 5 in the same column.
        /// </summary>
        void MoveDown(XamDataGrid view)
        {
            if (view.ActiveRecord == null) return;
            if (view.ActiveRecord.Index >= view.Records.Count - 1) return;
            if (view.ActiveCell == null) view.ActiveRecord = view.Records[view.ActiveRecord.Index + 1];
            else view.ActiveCell = (view.Records[view.ActiveRecord.Index + 1] as DataRecord).Cells[view.ActiveCell.Field.Index];
            view.ExecuteCommand(DataPresenterCommands.StartEditMode);
        }

        /// <summary>
        /// Needs an active cell; field index 0 is the leftmost and stops the move, otherwise the
        /// cell one field to the left in the same record becomes active.
        /// </summary>
        void MoveLeft(XamDataGrid view)
        {
            if (view.ActiveRecord == null) return;
            if (view.ActiveCell == null || view.ActiveCell.Field.Index <= 0) return;
            view.ActiveCell = (view.ActiveRecord as DataRecord).Cells[view.ActiveCell.Field.Index - 1];
            view.ExecuteCommand(DataPresenterCommands.StartEditMode);
        }

        /// <summary>
        /// The upper bound is the field count of the first layout minus one; for example with 14
        /// fields a move right is possible up to index 13.
        /// </summary>
        void MoveRight(XamDataGrid view)
        {
            if (view.ActiveRecord == null) return;
            if (view.ActiveCell == null || view.ActiveCell.Field.Index >= view.FieldLayouts[0].Fields.Count - 1) return;
            view.ActiveCell = (view.ActiveRecord as DataRecord).Cells[view.ActiveCell.Field.Index + 1];
            view.ExecuteCommand(DataPresenterCommands.StartEditMode);
        }

        /// <summary>
        /// Enter with no modifier moves to the next cell and opens it for editing; it acts on key
        /// up, after the key down has already reached the grid.
        /// </summary>
        void oBrowse_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e) 
        {
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                if (e.Key == Key.Enter)
                {
                    oBrowse.frmBrw.oBrowse.ExecuteCommand(DataPresenterCommands.CellNext);
                    oBrowse.frmBrw.oBrowse.ExecuteCommand(DataPresenterCommands.StartEditMode);
                }
            }
        }

        /// <summary>
        /// Same Enter handling for the detail grid; Enter with Shift, Ctrl or Alt is ignored.
        /// </summary>
        void oBrowseCt_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch(e.Key)
                {
                    case Key.Enter:
                        oBrowse.frmBrw.oBrowseCt.ExecuteCommand(DataPresenterCommands.CellNext);
                        oBrowse.frmBrw.oBrowseCt.ExecuteCommand(DataPresenterCommands.StartEditMode);
                        break;
                }
            }
        }

        /// <summary>
        /// Toggles the tag cell of the active master row, the value GetSelectedEntries reads;
        /// records whose RecordType is not DataRecord are ignored. A stored bool is negated, and a
        /// null or DBNull tag is set to false.
        /// </summary>
        private void SelectEntry()
        {
            DataRecord row = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            if (row == null) return; if (row.RecordType != RecordType.DataRecord) return;

            Cell tag = row.Cells["tag"];
            if (tag.Value == null || tag.Value is System.DBNull) tag.Value = false;
            else tag.Value = !(bool)tag.Value;
        }

        /// <summary>
        /// Sets tag on every top-level record of the master grid, ends edit mode on each tag cell
        /// and calls Update so the value reaches the bound row. Called with false after actions to
        /// clear the selection, and by Ctrl+A and Ctrl+U.
        /// </summary>
        private void SelectAll(bool tag)
        {
            DataRecord row;
            for (int index = 0; index < oBrowse.frmBrw.oBrowse.Records.Count; index++)
            {
                row = oBrowse.frmBrw.oBrowse.Records[index] as DataRecord;
                row.Cells["tag"].Value = tag;
                row.Cells["tag"].EndEditMode();
                row.Update();
            }
        }

        /// <summary>
        /// First commits pending edits in both grids (end edit mode, Update, then
        /// dp.UpdatePhChanged or UpdateCtChanged) so dp sees the latest values before the action.
        /// Then joins the stt_rec of tagged rows: tags on rows A1 and B2 build ",A1,B2", and
        /// Substring(1) drops the leading comma to give "A1,B2". With nothing tagged it shows one
        /// message for Rate mode, another for every other mode, and returns null.
        /// </summary>
        private string GetSelectedEntries(Modes mode)
        {
            if (oBrowse.frmBrw.oBrowse.ActiveCell != null) oBrowse.frmBrw.oBrowse.ActiveCell.EndEditMode();
            if (oBrowse.frmBrw.oBrowse.ActiveRecord != null)
            {
                (oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord).Update();
                dp.UpdatePhChanged((oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord).Cells);
            }

            if (oBrowse.frmBrw.oBrowseCt.ActiveCell != null) oBrowse.frmBrw.oBrowseCt.ActiveCell.EndEditMode();
            if (oBrowse.frmBrw.oBrowseCt.ActiveRecord != null)
            {
                (oBrowse.frmBrw.oBrowseCt.ActiveRecord as DataRecord).Update();
                dp.UpdateCtChanged((oBrowse.frmBrw.oBrowseCt.ActiveRecord as DataRecord).Cells);
            }

            string result = "";
            object tagValue;
            foreach (DataRecord row in oBrowse.DataGrid.Records)
            {
                // The tag is read from the cell value, so rows scrolled out of view are included.
                // A null, DBNull or non-bool value counts as untagged.
                tagValue = row.Cells["tag"].Value;
                if (tagValue is bool && (bool)tagValue)
                    result = result + "," + row.Cells["stt_rec"].Value;
            }

            if (result == "")
            {
                if (mode == Modes.Rate)
                    ExMessageBox.Show(385, SysObj, "Chưa chọn danh sách để tính hệ số!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                else
                    ExMessageBox.Show(386, SysObj, "Chưa chọn các bút toán phân bổ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                // Each caller hands the result, null included, straight to dp.Execute.
                return null;
            }
            else
                return result.Substring(1);

        }

        /// <summary>
        /// Runs Post mode on the tagged entries; the completion message and the clearing of tags
        /// happen only when dp.Execute returns true.
        /// </summary>
        private void OnNew()
        {
            if (dp.Execute(Modes.Post, GetSelectedEntries(Modes.Post)))
            {
                ExMessageBox.Show(390, SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                SelectAll(false);
            }
        }

        /// <summary>
        /// Opens GlctpbF3 for the active master row to edit tien and tien_nt, but only when loai_tk
        /// reads "1"; any other value, DBNull included, shows a message instead. The row's current
        /// values seed the dialog and are written back only when it returns true.
        /// </summary>
        private void OnEdit()
        {
            if (oBrowse.frmBrw.oBrowse.ActiveRecord == null) return;

            DataRecord record = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            if (record.DataItem == null) return;

            DataRow row = (record.DataItem as DataRowView).Row;
            if (row["loai_tk"].ToString() != "1")
            {
                ExMessageBox.Show(395, SysObj, "Tài khoản phân bổ không phải tài khoản chi tiết!", "", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                GlctpbF3 win = new GlctpbF3();
                win.DisplayLanguage = M_LAN;
                win.BindingSysObj = SysObj;
                win.Title = LorlaNor.SysFunc.Cat_Dau("Tiền phân bổ");
                JalroTra.Form.LoadIcon(win);
                win.Tien = row["tien"];
                win.Tien_nt = row["tien_nt"];
                if (win.ShowDialog() != true) return;
                row["tien"] = win.Tien;
                row["tien_nt"] = win.Tien_nt;
                // AcceptChanges clears the pending state of every row in the Ph table, not only
                // this one; dp.UpdatePhChanged then receives this record's cells.
                row.Table.AcceptChanges();
                dp.UpdatePhChanged(record.Cells);
            }
        }

        private void OnTinhHs()
        {
            string stt_recs = GetSelectedEntries(Modes.Rate);
            if (!dp.Execute(Modes.Rate, stt_recs)) return;
            SelectAll(false);
            SqlCommand cmd = new SqlCommand(Cmd.Store_proc);
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters.Add("@Year", System.Data.SqlDbType.Int).Value = dp.Year;
            cmd.Parameters.Add("@Type", System.Data.SqlDbType.VarChar).Value = "GET";
            cmd.Parameters.Add("@Stt_recs", System.Data.SqlDbType.VarChar).Value = stt_recs;
            DataSet result = SysObj.ExcuteReader(cmd);
            if (result.Tables.Count < 2) return;
            // DataView.FindRows searches on the view's sort key, so the view is sorted on the two
            // key columns; the user's row filter is saved and cleared so rows hidden by it can
            // still be found, then restored after the copy.
            DataView constants = dp.Ct.DefaultView;
            constants.Sort = "stt_rec, stt_rec0";
            string note = constants.RowFilter;
            constants.RowFilter = "";
            DataRowView[] subrows;
            string heso;
            foreach (DataRow row in result.Tables[1].Rows)
            {
                subrows = constants.FindRows(new object[] { row["stt_rec"], row["stt_rec0"] });
                if (subrows != null)
                {
                    // Copies only values k from dp.Ky1 to dp.Ky2; for example Ky1 = 3 and Ky2 = 5
                    // copy heso03, heso04 and heso05, as {0:00} pads k to two digits. These writes
                    // go through DataRowView, not an editor, so oBrowseCt_EditModeEnded does not
                    // send them to dmpb1.
                    for (int k = dp.Ky1; k <= dp.Ky2; k++)
                    {
                        heso = string.Format("heso{0:00}", k);
                        foreach (DataRowView subrow in subrows) subrow[heso] = row[heso];
                    }
                }
            }
            constants.RowFilter = note;
        }

        /// <summary>
        /// Runs Delete mode; unlike OnNew, tags are cleared whether or not dp.Execute succeeds.
        /// </summary>
        private void OnDel()
        {
            if (dp.Execute(Modes.Delete, GetSelectedEntries(Modes.Delete)))
                ExMessageBox.Show(400, SysObj, "Chương trình đã thực hiện xong!", "", MessageBoxButton.OK, MessageBoxImage.Information);
            SelectAll(false);
        }

        /// <summary>
        /// Prints dp.DataPrint and clears tags only when dp.Execute succeeds; on failure the tags
        /// stay set.
        /// </summary>
        private void OnPrint()
        {
            if (!dp.Execute(Modes.Print, GetSelectedEntries(Modes.Print))) return;
            Print(dp.DataPrint);
            SelectAll(false);
        }

        /// <summary>
        /// Adds a copy of dp.Info to the print dataset, since DataTableCollection.Add rejects a
        /// table that already belongs to another DataSet; the report is then previewed with all
        /// tables.
        /// </summary>
        void Print(DataSet ds)
        {
            ReportManager reportManager = new ReportManager(SysObj, Cmd.Rep_file);
            DataTable table = dp.Info.Copy(); ds.Tables.Add(table);
            reportManager.Preview(ds);
        }
        #endregion
        #region EventHandler

        void oBrowse_CTRL_R(object sender, EventArgs e) { Refresh(); }

        /// <summary>
        /// Commits pending edits in both grids before reloading: end edit mode, Update the records,
        /// then pass their cells to dp, so changes are recorded before dp.GetList replaces the
        /// data.
        /// </summary>
        void Refresh()
        {
            if (oBrowse.frmBrw.oBrowse.ActiveCell != null) oBrowse.frmBrw.oBrowse.ActiveCell.EndEditMode();
            if (oBrowse.frmBrw.oBrowseCt.ActiveCell != null) oBrowse.frmBrw.oBrowseCt.ActiveCell.EndEditMode();

            if (oBrowse.frmBrw.oBrowse.ActiveRecord != null) (oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord).Update();
            if (oBrowse.frmBrw.oBrowseCt.ActiveRecord != null) (oBrowse.frmBrw.oBrowseCt.ActiveRecord as DataRecord).Update();

            if (oBrowse.frmBrw.oBrowse.ActiveRecord != null) dp.UpdatePhChanged((oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord).Cells);
            if (oBrowse.frmBrw.oBrowseCt.ActiveRecord != null) dp.UpdateCtChanged((oBrowse.frmBrw.oBrowseCt.ActiveRecord as DataRecord).Cells);

            // index is shared by the two queued actions; both go to the master grid's dispatcher
            // at Background priority, so they run in order after this method returns and after
            // higher-priority work such as layout.
            int index = -1;
            oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(
                new Action(() => {
                    dp.GetList();
                    // If the reload yields no tables, the grids keep their old sources and index
                    // stays -1, so the second action selects nothing.
                    if (dp.Data == null || dp.Data.Tables.Count == 0) return;
                    if (oBrowse.frmBrw.oBrowse.ActiveRecord != null)
                        index = (oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord).Index;
                    // index was read before the new source is assigned, so it holds the old
                    // position of the active record.
                    oBrowse.frmBrw.oBrowse.DataSource = dp.Data.Tables[0].DefaultView;
                    oBrowse.frmBrw.oBrowseCt.DataSource = dp.Data.Tables[1].DefaultView;
                    // The stt sort is added again after the source is replaced, matching the one
                    // set in Show.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SortedFields.Add(new FieldSortDescription("stt", System.ComponentModel.ListSortDirection.Ascending, false));
                }),
                System.Windows.Threading.DispatcherPriority.Background );
            oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    // Clamps to the last record when the reloaded list is shorter; for example old
                    // index 7 with 5 records becomes 4, and an empty list gives -1 and no
                    // selection.
                    if (index >= oBrowse.frmBrw.oBrowse.Records.Count) index = oBrowse.frmBrw.oBrowse.Records.Count - 1;
                    if (index >= 0)
                        oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[index];
                }),
                System.Windows.Threading.DispatcherPriority.Background);
        }
        #endregion


        #region Helper Functions
        /// <summary>
        /// Run calls this before GetLocWin, which reads Cmd.Bar for the dialog title.
        /// </summary>
        void LoadOption()
        {
            Cmd.Info = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
            Options.Load(SysObj);
        }

        /// <summary>
        /// Builds the year dialog with the session language and SysObj binding; Run reads txtYear
        /// from it after ShowDialog returns true.
        /// </summary>
        GlctpbLoc GetLocWin()
        {
            GlctpbLoc win = new GlctpbLoc();
            win.Title = Cmd.Bar;
            win.DisplayLanguage = M_LAN;
            win.BindingSysObj = SysObj;
            win.Title = LorlaNor.SysFunc.Cat_Dau(Cmd.Bar);
            JalroTra.Form.LoadIcon(win);
            return win;
        }

        /// <summary>
        /// Hides four stock buttons of the tbReport toolbar and inserts five new ones. Their
        /// tooltips name the keys frmBrw_PreviewKeyUp handles: F3 OnEdit, F4 OnNew, F6 OnTinhHs, F8
        /// OnDel, F7 OnPrint. If tbReport is not found, nothing is added and only the keys work.
        /// </summary>
        void ModifyToolBar()
        {
            ToolBar toolBar = oBrowse.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
            if (toolBar == null) return;
            (toolBar.FindName("btnEdit") as ToolBarButton).Visibility = Visibility.Collapsed;
            (toolBar.FindName("btnDetail") as ToolBarButton).Visibility = Visibility.Collapsed;
            (toolBar.FindName("btnPrint") as ToolBarButton).Visibility = Visibility.Collapsed;
            (toolBar.FindName("btnOption") as Button).Visibility = Visibility.Collapsed;

            ToolBarButton btnSua = new ToolBarButton();
            btnSua.Text = "Nhập tiền phân bổ"; btnSua.Name = "btnSua"; btnSua.ToolTip = "F3";
            btnSua.ImagePath = "Images\\Edit.png"; btnSua.BorderBrush = null;
            btnSua.Click += new RoutedEventHandler(bSua_Click);
            
            ToolBarButton btnMoi = new ToolBarButton();
            btnMoi.Text = "Tạo phân bổ"; btnMoi.Name = "btnMoi"; btnMoi.ToolTip = "F4";
            btnMoi.ImagePath = "Images\\AddNew.png"; btnMoi.BorderBrush = null;
            btnMoi.Click +=new RoutedEventHandler(bMoi_Click);

            ToolBarButton btnTinh = new ToolBarButton();
            btnTinh.Text = "Tính hệ số"; btnTinh.Name = "btnTinh"; btnTinh.ToolTip = "F6";
            btnTinh.ImagePath = "Images\\Preview.png"; btnTinh.BorderBrush = null;
            btnTinh.Click +=new RoutedEventHandler(bTinh_Click);

            ToolBarButton btnXoa = new ToolBarButton();
            btnXoa.Text = "Xóa phân bổ"; btnXoa.Name = "btnXoa"; btnXoa.ToolTip = "F8";
            btnXoa.ImagePath = "Images\\Delete.png"; btnXoa.BorderBrush = null;
            btnXoa.Click += new RoutedEventHandler(bXoa_Click);

            ToolBarButton btnIn = new ToolBarButton();
            btnIn.Text = "In"; btnIn.Name = "btnIn"; btnIn.ToolTip = "F7";
            btnIn.ImagePath = "Images\\Printer.png"; btnIn.BorderBrush = null;
            btnIn.Click += new RoutedEventHandler(bIn_Click);

            // Inserting at positions 1 to 5 keeps item 0 first and places btnSua, btnMoi, btnTinh,
            // btnXoa and btnIn after it in that order.
            toolBar.Items.Insert(1, btnSua);
            toolBar.Items.Insert(2, btnMoi);
            toolBar.Items.Insert(3, btnTinh);
            toolBar.Items.Insert(4, btnXoa);
            toolBar.Items.Insert(5, btnIn);
        }
        #endregion

        #region Key Hander
        /// <summary>
        /// Window-level keys: Escape closes the browser; Ctrl+A and Ctrl+U set or clear all tags;
        /// with no modifier, Space toggles the active row and the F-keys run the same actions as
        /// the toolbar buttons. F5 is caught and does nothing.
        /// </summary>
        void frmBrw_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) { e.Handled = true; (sender as Window).Close(); }
            else
            {
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    if (e.Key == Key.A) SelectAll(true);
                    if (e.Key == Key.U) SelectAll(false);
                }
                if (Keyboard.Modifiers == ModifierKeys.None)
                {
                    switch(e.Key)
                    {
                        case Key.Space:
                            SelectEntry();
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

                        case Key.F5:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// One Style instance is shared by heso01 to heso12, giving each a HesoBox with the mask,
        /// the current thread culture as format provider and a space as prompt character. All
        /// twelve fields must exist in the detail layout, since the Fields indexer is used
        /// directly. Because oBrowseCt_EditModeEnded reacts only to HesoBox editors, edits to these
        /// columns are the detail edits written back to dmpb1.
        /// </summary>
        void oBrowseCt_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            XamDataGrid grid = sender as XamDataGrid;
            string maskHeso = "{double:-16.2}";

            Style styleHeso = new Style(typeof(HesoBox));
            Setter setMask = new Setter(XamMaskedEditor.MaskProperty, maskHeso);
            Setter setFormatProvider = new Setter(ValueEditor.FormatProviderProperty, System.Threading.Thread.CurrentThread.CurrentCulture);
            Setter setPromptChar = new Setter(XamMaskedEditor.PromptCharProperty, ' ');
            styleHeso.Setters.Add(setMask);
            styleHeso.Setters.Add(setFormatProvider);
            styleHeso.Setters.Add(setPromptChar);

            grid.FieldLayouts[0].Fields["heso01"].Settings.EditorStyle = styleHeso;
            grid.FieldLayouts[0].Fields["heso02"].Settings.EditorStyle = styleHeso;
            grid.FieldLayouts[0].Fields["heso03"].Settings.EditorStyle = styleHeso;
            grid.FieldLayouts[0].Fields["heso04"].Settings.EditorStyle = styleHeso;
            grid.FieldLayouts[0].Fields["heso05"].Settings.EditorStyle = styleHeso;
            grid.FieldLayouts[0].Fields["heso06"].Settings.EditorStyle = styleHeso;
            grid.FieldLayouts[0].Fields["heso07"].Settings.EditorStyle = styleHeso;
            grid.FieldLayouts[0].Fields["heso08"].Settings.EditorStyle = styleHeso;
            grid.FieldLayouts[0].Fields["heso09"].Settings.EditorStyle = styleHeso;
            grid.FieldLayouts[0].Fields["heso10"].Settings.EditorStyle = styleHeso;
            grid.FieldLayouts[0].Fields["heso11"].Settings.EditorStyle = styleHeso;
            grid.FieldLayouts[0].Fields["heso12"].Settings.EditorStyle = styleHeso;
        }

        /// <summary>
        /// Makes tag an editable checkbox column and gives so_ct01 to so_ct12 the CustomTextBox
        /// editor; all these fields must exist in the master layout.
        /// </summary>
        void oBrowse_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            XamDataGrid grid = sender as XamDataGrid;

            Field field = grid.FieldLayouts[0].Fields["tag"];
            // The tag column is edited as a bool checkbox, which is the value GetSelectedEntries
            // reads from each cell.
            field.Settings.EditAsType = typeof(bool);
            field.Settings.EditorType = typeof(XamCheckEditor);
            field.Settings.AllowEdit = true;

            // Giving these columns CustomTextBox is what makes their edits reach dmpb through
            // oBrowse_EditModeEnded.
            grid.FieldLayouts[0].Fields["so_ct01"].Settings.EditorType = typeof(CustomTextBox);
            grid.FieldLayouts[0].Fields["so_ct02"].Settings.EditorType = typeof(CustomTextBox);
            grid.FieldLayouts[0].Fields["so_ct03"].Settings.EditorType = typeof(CustomTextBox);
            grid.FieldLayouts[0].Fields["so_ct04"].Settings.EditorType = typeof(CustomTextBox);
            grid.FieldLayouts[0].Fields["so_ct05"].Settings.EditorType = typeof(CustomTextBox);
            grid.FieldLayouts[0].Fields["so_ct06"].Settings.EditorType = typeof(CustomTextBox);
            grid.FieldLayouts[0].Fields["so_ct07"].Settings.EditorType = typeof(CustomTextBox);
            grid.FieldLayouts[0].Fields["so_ct08"].Settings.EditorType = typeof(CustomTextBox);
            grid.FieldLayouts[0].Fields["so_ct09"].Settings.EditorType = typeof(CustomTextBox);
            grid.FieldLayouts[0].Fields["so_ct10"].Settings.EditorType = typeof(CustomTextBox);
            grid.FieldLayouts[0].Fields["so_ct11"].Settings.EditorType = typeof(CustomTextBox);
            grid.FieldLayouts[0].Fields["so_ct12"].Settings.EditorType = typeof(CustomTextBox);
        }

        /// <summary>
        /// Activation hands the master record's cells to dp.SavePhMemvar and deactivation hands
        /// them to dp.UpdatePhChanged, bracketing each visit to a master row; non-data records are
        /// skipped.
        /// </summary>
        void oBrowse_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            if (e.Record == null || !(e.Record is DataRecord)) return;
            dp.SavePhMemvar((e.Record as DataRecord).Cells);
        }

        /// <summary>
        /// Leaving a master row also passes the active detail record, if there is one, to
        /// dp.UpdateCtChanged.
        /// </summary>
        void oBrowse_RecordDeactivating(object sender, RecordDeactivatingEventArgs e)
        {
            if (e.Record == null || !(e.Record is DataRecord)) return;
            dp.UpdatePhChanged((e.Record as DataRecord).Cells);
            if (oBrowse.frmBrw.oBrowseCt.ActiveRecord == null) return;
            dp.UpdateCtChanged((oBrowse.frmBrw.oBrowseCt.ActiveRecord as DataRecord).Cells);
        }

        /// <summary>
        /// Same bracketing for the detail grid: activation hands the cells to dp.SaveCtMemvar.
        /// </summary>
        void oBrowseCt_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            if (e.Record == null || !(e.Record is DataRecord)) return;
            dp.SaveCtMemvar((e.Record as DataRecord).Cells);
        }

        /// <summary>
        /// Deactivation hands the detail record's cells to dp.UpdateCtChanged.
        /// </summary>
        void oBrowseCt_RecordDeactivating(object sender, RecordDeactivatingEventArgs e)
        {
            if (e.Record == null || !(e.Record is DataRecord)) return;
            dp.UpdateCtChanged((e.Record as DataRecord).Cells);
        }
        #endregion

        #region ToolBar event
        /// <summary>
        /// Toolbar clicks call the same On* methods as the F-keys, so both paths behave alike.
        /// </summary>
        void bIn_Click(object sender, RoutedEventArgs e) { OnPrint(); }
        void bXoa_Click(object sender, RoutedEventArgs e) { OnDel(); }
        void bSua_Click(object sender, RoutedEventArgs e) { OnEdit(); }
        void bTinh_Click(object sender, RoutedEventArgs e) { OnTinhHs(); }
        void bMoi_Click(object sender, RoutedEventArgs e) { OnNew(); }
        #endregion
    }
}
