/*
 * Runs a lot list browser and routes its keys and toolbar buttons to view, edit, add, copy, print,
 * delete and automatic-lot actions. The actions share static fields: currActionTask is a
 * one-action-at-a-time guard, currSqlTableKey carries the "ma_vt;ma_lot" key, and titleWindow
 * holds the dialog title. showWindow checks permission, opens newForm and then refreshes the
 * browse from LastEditTable. Extend_oBrowse_Command opens the same dialog for an outside caller,
 * taking the item and lot from the active record of a grid in any open FormTrans window.
 * CreateAutoLot takes either such a window and its grid, or nulls when called from the browse.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using SmVoucherLib;
using SmErrorLib;

namespace Inlot
{
    public class StartUp : JalroTra.StartupBase
    {
        static public string sqlTableName = "dmlot";
        /// <summary>
        /// Passed to the browse constructor in Run.
        /// </summary>
        static public string ma_dm = "dmlot0";
        /// <summary>
        /// View that the print query in In selects from.
        /// </summary>
        static public string sqlTableView = "v_dmlot";
        static public string SqlTableKey = "ma_lot";
        static public string SqlTableObjectName = "ten_lot";
        /// <summary>
        /// Filled by Extend_oBrowse_Command from a voucher grid. ma_lot is cleared at the start of
        /// each call, but ma_vt keeps its value from the previous call. Xoa declares locals with
        /// the same names.
        /// </summary>
        static public string ma_vt = "", ma_lot = "";
        /// <summary>
        /// Document date taken from the first row of the voucher's table 0 whenever a grid record
        /// is active.
        /// </summary>
        static public DateTime ngay_ct = new DateTime();
        static public DataRow CommandInfo;
        /// <summary>
        /// Action in progress. The browse handlers return early unless it is None, so only one
        /// action runs at a time. In this file it goes back to None in Xoa and when a permission
        /// check refuses.
        /// </summary>
        static public SmDefine.ActionTask currActionTask = SmDefine.ActionTask.None;
        /// <summary>
        /// Key of the record being worked on: trimmed ma_vt and ma_lot joined by ';', e.g.
        /// "VT01;L01". GetRow splits it back in that order.
        /// </summary>
        static public string currSqlTableKey = string.Empty;
        static public string titleWindow = string.Empty;
        /// <summary>
        /// Table handed back by the dialog after a save. In this file it is only cleared, in
        /// Extend_oBrowse_Command, and read in showWindow.
        /// </summary>
        static public DataTable LastEditTable = null;
        static public LorlaNor.SM.FrameBrowse.FrameBrowse oBrowse;

        /// <summary>
        /// Loads the command row for Menu_Id, builds the browse, wires the handlers and blocks in
        /// ShowDialog until the browse closes. Any exception is logged and Run returns, after which
        /// App shuts down.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "Inlot";
            try
            {
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
                oBrowse = new LorlaNor.SM.FrameBrowse.FrameBrowse(SysObj, ma_dm);
                // The title comes from the "bar" column when M_LAN is "V" and from "bar2"
                // otherwise, passed through Cat_Dau.
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau((CommandInfo[(M_LAN.Equals("V")) ? "bar" : "bar2"]).ToString());
                // Keys: F2 view, F3 edit, F4 add, Ctrl+F4 copy, F6 automatic lot, F7 print, F8
                // delete. The toolbar buttons below reach the same methods.
                oBrowse.F2 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                oBrowse.F4 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.Ctrl_F4 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_Ctrl_F4(oBrowse_Ctrl_F4);
                oBrowse.F6 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F6(oBrowse_F6);
                oBrowse.F7 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.F8 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F8(oBrowse_F8);

                oBrowse.frmBrw.ToolBar.Cm_Moi += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Moi);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Sua);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Xoa);
                oBrowse.frmBrw.ToolBar.Cm_In += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_In);
                oBrowse.frmBrw.ToolBar.Cm_Copy += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Copy);
                oBrowse.frmBrw.LanguageID = "InlotBrowse";
                oBrowse.ShowDialog();
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }
        private void oBrowse_F6(object sender, EventArgs e)
        {
            // Called with no voucher form and no grid, so only the dialog is shown and no cell is
            // filled afterwards.
            CreateAutoLot(null, null);
        }
        private void oBrowse_Ctrl_F4(object sender, EventArgs e)
        {
            Copy();

        }
        private void ToolBar_Cm_Copy()
        {
            Copy();
        }
        private void ToolBar_Cm_In()
        {
            In();
        }
        private void ToolBar_Cm_Xoa()
        {
            Xoa();
        }
        private void ToolBar_Cm_Sua()
        {
            Sua();
        }
        private void ToolBar_Cm_Moi()
        {
            Them();
        }
        private void oBrowse_F2(object sender, EventArgs e)
        {
            // Same guard as Sua and Copy: no action may be running and a record must be active.
            if (currActionTask != SmDefine.ActionTask.None)
                return;
            if (oBrowse.ActiveRecord == null)
                return;
            currActionTask = SmDefine.ActionTask.View;
            currSqlTableKey = oBrowse.ActiveRecord.Cells["ma_vt"].Value.ToString().Trim() + ";" + oBrowse.ActiveRecord.Cells["ma_lot"].Value.ToString().Trim();
            titleWindow = (M_LAN.Equals("V")) ? "Xem thong tin lo" : "View lot information";
            showWindow();

        }
        private void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }
        private void Sua()
        {
            if (currActionTask != SmDefine.ActionTask.None)
                return;
            if (oBrowse.ActiveRecord == null)
                return;
            currActionTask = SmDefine.ActionTask.Edit;
            currSqlTableKey = oBrowse.ActiveRecord.Cells["ma_vt"].Value.ToString().Trim() + ";" + oBrowse.ActiveRecord.Cells["ma_lot"].Value.ToString().Trim();
            titleWindow = (M_LAN.Equals("V")) ? "Sua thong tin lo" : "Edit lot information";
            showWindow();

        }
        private void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }
        private void Them()
        {
            // Unlike the other actions, add works with no active record. The key is filled only
            // when the active record is a data record and is empty otherwise; GetRow ignores the
            // key in Add mode.
            if (currActionTask == SmDefine.ActionTask.None)
            {
                currActionTask = SmDefine.ActionTask.Add;
                currSqlTableKey = oBrowse.ActiveRecord != null && ((DataRecord)oBrowse.ActiveRecord).RecordType == RecordType.DataRecord ? oBrowse.ActiveRecord.Cells["ma_vt"].Value.ToString().Trim() + ";" + oBrowse.ActiveRecord.Cells["ma_lot"].Value.ToString().Trim() : "";
                titleWindow = (M_LAN.Equals("V")) ? "Them lo" : "Add lot";
                showWindow();
            }
        }
        private void Copy()
        {
            if (currActionTask != SmDefine.ActionTask.None)
                return;
            if (oBrowse.ActiveRecord == null)
                return;
            // Copy opens the dialog editable with the source record's key and uses the add title.
            currActionTask = SmDefine.ActionTask.Copy;
            currSqlTableKey = oBrowse.ActiveRecord.Cells["ma_vt"].Value.ToString().Trim() + ";" + oBrowse.ActiveRecord.Cells["ma_lot"].Value.ToString().Trim();
            titleWindow = (M_LAN.Equals("V")) ? "Them lo" : "Add lot";
            showWindow();

        }
        private void oBrowse_F7(object sender, EventArgs e)
        {
            In();
        }
        private void In()
        {
            // The column list comes from the browse's full_field setting, and the query has no
            // filter of its own.
            string sql = "select " + LorlaNor.SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()) + " from " + sqlTableView;
            SqlCommand command = new SqlCommand(sql);
            DataSet ds = SysObj.ExcuteReader(command);
            SmReport.ReportManager rpMana = new SmReport.ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            // The browse's loaded rows and ds (by reference) go through DSCopyWithFilter before
            // the preview, so the report uses ds as that call leaves it.
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.GetAllData(), ref ds, 0);
            rpMana.Preview(ds);
        }
        private void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }
        /// <summary>
        /// Deletes the active lot after a permission check, a server-side check and a confirmation.
        /// On every path that returns normally, it clears currActionTask and reloads the browse.
        /// </summary>
        private void Xoa()
        {
            if (currActionTask != SmDefine.ActionTask.None)
                return;
            if (oBrowse.ActiveRecord == null) return;
            string ma_vt = oBrowse.ActiveRecord.Cells["ma_vt"].Value.ToString().Trim();
            string ma_lot = oBrowse.ActiveRecord.Cells["ma_lot"].Value.ToString().Trim();
            // Key and mode must both be set before deleteRowByKey, because GetRow reads them to
            // build its where clause.
            currSqlTableKey = ma_vt + ";" + ma_lot;
            currActionTask = SmDefine.ActionTask.Delete;
            if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                try
                {

                    SqlCommand command = new SqlCommand("exec dbo.CheckDeleteLotId @ma_dm, @ma_vt, @ma_lot");
                    command.Parameters.Add("@ma_dm", SqlDbType.VarChar).Value = (object)StartUp.sqlTableName;
                    command.Parameters.Add("@ma_vt", SqlDbType.VarChar).Value = (object)ma_vt;
                    command.Parameters.Add("@ma_lot", SqlDbType.VarChar).Value = (object)ma_lot;
                    // CheckDeleteLotId returns a count. Above zero, the lot is deleted after a
                    // Yes; any other value shows the OK-only refusal message instead.
                    int num = (int)SysObj.ExcuteScalar(command);
                    if (num > 0)
                    {
                        if (JalroTra.ExMessageBox.Show(3675,
                                                                 SysObj, "Có chắc chắn xóa không?",
                                                                 "Xac nhan nhap lieu",
                                                                 MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                            deleteRowByKey(sqlTableName);
                    }
                    else
                        JalroTra.ExMessageBox.Show(3680,
                            SysObj, "Đã có phát sinh không được xóa!",
                            "Xac nhan nhap lieu",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }

                catch (SqlException ex) { ErrorLog.CatchMessage(ex); }
            }
            else
            {
                JalroTra.ExMessageBox.Show(3685,
                    SysObj, "Không có quyền xóa lô!",
                    "Xac nhan nhap lieu",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);

            }
            currActionTask = SmDefine.ActionTask.None;
            oBrowse.frmBrw.ReloadData();
        }
        /// <summary>
        /// Reads the current row through GetRow and deletes it by its ma_vt and ma_lot columns. A
        /// null or empty result deletes nothing.
        /// </summary>
        private void deleteRowByKey(string tableName)
        {
            DataTable dt = GetRow(tableName);
            if (dt != null && dt.Rows.Count > 0)
                LordeVik.ListFunc.deleteRowInDatabaseByKey(tableName, "ma_vt;ma_lot", dt.Rows[0], SysObj);
        }
        /// <summary>
        /// Opens the lot dialog for an outside caller in the given mode and returns LastEditTable.
        /// First it fills ma_vt, ngay_ct and ma_lot from any open FormTrans window that has a tab
        /// grid with a ma_vt field.
        /// </summary>
        public DataTable Extend_oBrowse_Command(SysLib.SysObject SysObj, SmDefine.ActionTask Mode, string Current_Key)
        {
            ma_lot = "";
            // Every matching grid is visited, so when several tabs qualify, the last one with an
            // active record sets the values.
            foreach (Window window in Application.Current.Windows)
            {

                if (window is SmVoucherLib.FormTrans)
                {
                    UIElement container = (UIElement)LorlaNor.SysFunc.FindChild<System.Windows.Controls.TabControl>(((UIElement)window.Content), null);
                    if (container != null)
                    {
                        foreach (System.Windows.Controls.TabItem tabItem in (container as System.Windows.Controls.TabControl).Items)
                        {
                            XamDataGrid grid = (XamDataGrid)LorlaNor.SysFunc.FindChild<XamDataGrid>((UIElement)tabItem.Content, null);
                            // Only the first field layout of each grid is checked for the ma_vt
                            // and lot_nbr fields.
                            if (grid != null && grid.FieldLayouts[0].Fields.Any(x => x.Name == "ma_vt"))
                            {
                                if (grid.ActiveRecord != null)
                                {
                                    ma_vt = ((grid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).Cells["ma_vt"].Value).ToString();
                                    // Requires at least one row in the default view of the
                                    // voucher's table 0.
                                    ngay_ct = (DateTime)((SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]))["ngay_ct"];
                                }

                                // The lot comes from lot_nbr only when the grid has that field;
                                // otherwise ma_lot stays empty.
                                if (grid.FieldLayouts[0].Fields.Any(x => x.Name == "lot_nbr"))
                                {
                                    if (grid.ActiveRecord != null)
                                        ma_lot = ((grid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).Cells["lot_nbr"].Value).ToString();
                                }
                            }


                        }
                    }
                }
            }


            currActionTask = Mode;
            LastEditTable = null;
            if (LorlaNor.SysFunc.CheckPermission(StartupBase.SysObj, currActionTask, StartupBase.Menu_Id))
            {
                try
                {
                    currSqlTableKey = Current_Key.Trim();
                    // A bare lot code gets the grid's item as prefix. For example, Current_Key "
                    // L01 " with ma_vt "VT01" becomes "VT01;L01". A key that already holds ';' is
                    // used as given.
                    if (!currSqlTableKey.Contains(";"))
                        currSqlTableKey = ma_vt + ";" + currSqlTableKey;
                    // Only Add, Edit and View set a title; any other mode keeps the previous
                    // titleWindow.
                    switch (currActionTask)
                    {
                        case SmDefine.ActionTask.Add:
                            titleWindow = (M_LAN.Equals("V")) ? "Them lo" : "Add lot";
                            break;
                        case SmDefine.ActionTask.Edit:
                            titleWindow = (M_LAN.Equals("V")) ? "Sua thong tin lo" : "Edit lot information";
                            break;
                        case SmDefine.ActionTask.View:
                            titleWindow = (M_LAN.Equals("V")) ? "Xem thong tin lo" : "View lot information";
                            break;
                    }

                    // showWindow repeats the permission check and refreshes the browse only when
                    // Run has created oBrowse.
                    showWindow();
                }
                catch (Exception e)
                {
                    ErrorLog.CatchMessage(e);
                }
            }
            else
            {
                // The refusal text uses titleWindow as the previous action left it, since the
                // title is only set after permission is granted.
                JalroTra.ExMessageBox.Show(3690, StartupBase.SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = SmDefine.ActionTask.None;
            }
            // Returns the table the dialog saved, or null when nothing was saved.
            return LastEditTable;
        }
        /// <summary>
        /// Opens newForm for the current mode after a permission check. Afterwards it updates the
        /// browse from LastEditTable, unless the dialog was cancelled or the mode was View.
        /// </summary>
        private void showWindow()
        {
            // Saved before the dialog so the branches after it use the mode the dialog was opened
            // with.
            SmDefine.ActionTask old = currActionTask;
            if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                newForm window = new newForm();
                switch (currActionTask)
                {
                    case SmDefine.ActionTask.View:
                        // View opens read-only; Edit, Copy and Add open editable. Any other mode
                        // calls neither.
                        window.EnableEditMode(false);
                        break;
                    case SmDefine.ActionTask.Edit:
                        window.EnableEditMode(true);
                        break;
                    case SmDefine.ActionTask.Copy:
                        window.EnableEditMode(true);
                        break;
                    case SmDefine.ActionTask.Add:
                        window.EnableEditMode(true);
                        break;
                }
                window.ShowDialog();
                if (old == SmDefine.ActionTask.View)
                    return;
                // Needs a dialog that was not cancelled and a non-null LastEditTable. A browse
                // that was never built is skipped.
                if (!window.IsCancel)
                    if (LastEditTable != null && oBrowse != null)
                    {
                        if (old == SmDefine.ActionTask.Edit && window.OldTable != null)
                        {
                            string old_ma_vt = window.OldTable.Rows[0]["ma_vt"].ToString().Trim();
                            string old_ma_lot = window.OldTable.Rows[0]["ma_lot"].ToString().Trim();

                            string new_ma_vt = LastEditTable.Rows[0]["ma_vt"].ToString().Trim();
                            string new_ma_lot = LastEditTable.Rows[0]["ma_lot"].ToString().Trim();
                            // When an edit kept the same item and lot, the active browse row is
                            // updated in place. Otherwise, and for Add and Copy, the browse
                            // reloads around the saved row.
                            if (old_ma_vt == new_ma_vt && old_ma_lot == new_ma_lot)
                            {
                                oBrowse.frmBrw.oBrowse.ActiveCell = null;
                                DataRowView row_new = (DataRowView)oBrowse.ActiveRecord.DataItem;
                                row_new.BeginEdit();
                                // Only columns present in both the browse row and LastEditTable
                                // are copied; all others keep their values.
                                foreach (DataColumn col in row_new.DataView.Table.Columns)
                                {
                                    if (LastEditTable.Columns.Contains(col.ColumnName))
                                    {
                                        row_new[col.ColumnName] = LastEditTable.Rows[0][col.ColumnName];
                                    }
                                }
                                row_new.EndEdit();
                                // AcceptChanges on the whole table commits every pending change in
                                // it, so the copied values become the rows' unmodified state.
                                row_new.DataView.Table.AcceptChanges();
                            }
                            else oBrowse.frmBrw.ReloadData(LastEditTable.Rows[0]);
                        }
                        else
                            oBrowse.frmBrw.ReloadData(LastEditTable.Rows[0]);
                    }
            }
            else
            {
                JalroTra.ExMessageBox.Show(3695, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = SmDefine.ActionTask.None;
            }
        }
        /// <summary>
        /// Returns the row named by currSqlTableKey from the given table. In Add mode it uses a
        /// where of 1=0, giving an empty table that still has its columns. Returns null when the
        /// query raises a SqlException.
        /// </summary>
        public static DataTable GetRow(string sqlTableName)
        {
            DataTable dt = null;
            SqlCommand command = new SqlCommand();
            try
            {
                //SelectSql
                string selectSql = "select * from " + sqlTableName + " where ";
                if (currActionTask == SmDefine.ActionTask.Add)
                {
                    selectSql += "1=0";
                }
                else
                {
                    // Each key parameter gets the SQL type of its column, looked up by name in the
                    // table's field list.
                    DataTable dt_table = LordeVik.ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);
                    // The key must hold at least two ';'-separated parts: keys[0] goes to ma_vt
                    // and keys[1] to ma_lot. For example, "VT01;L01" yields "ma_vt=@ma_vt and
                    // ma_lot=@ma_lot" with those values.
                    string[] keys = currSqlTableKey.Split(';');
                    string[] fields = "ma_vt;ma_lot".Split(';');
                    for (int idx = 0; idx < fields.Count(); idx++)
                    {
                        if (idx > 0) selectSql += " and";
                        DataRow[] r = dt_table.Select("name='" + fields[idx] + "'");
                        selectSql += " " + fields[idx] + "=@" + fields[idx];
                        command.Parameters.Add("@" + fields[idx], LordeVik.ListFunc.GetSqlDBType(r[0]["datatype"].ToString())).Value = keys[idx];
                    }
                }
                command.CommandText = selectSql;
                dt = SysObj.ExcuteReader(command).Tables[0];
            }
            catch (SqlException ex) { ErrorLog.CatchMessage(ex); }
            return dt;
        }

        /// <summary>
        /// Shows the automatic-lot dialog. Given a voucher form, it first loads the voucher's
        /// header and detail tables into the dialog. Given a grid whose active cell is lot_nbr, it
        /// also refreshes that cell afterwards.
        /// </summary>
        public static void CreateAutoLot(SmVoucherLib.FormTrans frm, Infragistics.Windows.DataPresenter.XamDataGrid grid)
        {
            try
            {
                FrmAutoNew f = new FrmAutoNew();
                if (frm != null)
                {
                    if (StartUpTrans.DsTrans != null)
                    {
                        if (StartUpTrans.DsTrans.Tables.Count > 0)
                            f.LoadDataPh(StartUpTrans.DsTrans.Tables[0]);
                        if (StartUpTrans.DsTrans.Tables.Count > 1)
                            f.LoadDataCt(StartUpTrans.DsTrans.Tables[1]);
                    }
                }

                Cell lot = null;
                if (grid != null && grid.ActiveCell != null)
                    if (grid.ActiveCell.Field.Name == "lot_nbr")
                        lot = grid.ActiveCell;

                JalroTra.AutoCompleteTextBox autoCompleteMa_lot = null;
                CellValuePresenter cvp = null;
                if (lot != null)
                    cvp = CellValuePresenter.FromCell(lot);

                if (cvp != null)
                    autoCompleteMa_lot = JalroTra.ControlLib.ControlFunction.GetAutoCompleteControl((cvp.Editor) as JalroTra.ControlHostEditor);

                bool allowempty = false;
                // AllowEmty is raised so pending edits can be accepted even with an empty lot
                // value. Clearing the active cell and restoring the old AllowEmty are queued at
                // Background priority, so they run after pending higher-priority dispatcher work.
                if (autoCompleteMa_lot != null)
                {
                    allowempty = autoCompleteMa_lot.AllowEmty;
                    autoCompleteMa_lot.AllowEmty = true;


                    grid.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                    grid.Dispatcher.BeginInvoke(new Action(
                        delegate()
                        {
                            grid.ActiveCell = null;
                            autoCompleteMa_lot.AllowEmty = allowempty;
                        }
                        ), System.Windows.Threading.DispatcherPriority.Background);
                }


                bool? result = f.ShowDialog();
                // Only a confirmed dialog with a lot cell bound to a data row goes on; otherwise
                // nothing is written back.
                if (result == true)
                {
                    if (lot == null)
                        return;
                    if (lot.Record.DataItem == null)
                        return;

                    grid.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                    // At Background priority, the row's current lot_nbr value is copied into the
                    // editor text and the cell is made active again. Without an editor control
                    // nothing changes.
                    grid.Dispatcher.BeginInvoke(new Action(
                        delegate()
                        {
                            DataRowView row = lot.Record.DataItem as DataRowView;
                            if (autoCompleteMa_lot != null)
                            {
                                autoCompleteMa_lot.Text = row[lot.Field.Name].ToString();
                                grid.ActiveCell = lot;
                            }
                        }
                        ), System.Windows.Threading.DispatcherPriority.Background);

                }
            }
            catch (Exception ex)
            {
                // Any failure is shown in a plain message box instead of going to ErrorLog.
                System.Windows.MessageBox.Show(ex.Message);
            }       
        }
    }
}
