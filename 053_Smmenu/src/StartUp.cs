/*
 * Runs a browse screen over the menu table. Run reads the command's settings, builds a
 * FrameBrowse, routes grid keys and toolbar commands to handlers, then shows it modally. The view,
 * edit, add and copy paths write the shared static fields currActionTask, currSqlTableKey and
 * titleWindow, then call showWindow. showWindow opens newForm and, after it closes, reloads the
 * grid from LastEditTable. The handlers refuse to start while currActionTask is anything but None,
 * so only one action runs at a time. Deletion works on the rows ticked in the "chon" column or, if
 * none are ticked, on the active row. GetRow builds parameterised selects from a ';'-joined list
 * of key fields and a matching ';'-joined list of values.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using DalnoLio;
using ZalsaNex;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FrameBrowse;
using SmReport4;
using SysLib;
using Sql = DalnoLio.Sql;
using ListFunc = LordeVik.ListFunc;

namespace Smmenu
{
    /// <summary>
    /// The static fields persist across calls and are shared by every handler, by GetRow and,
    /// through Extend_oBrowse_Command, by lookups.
    /// </summary>
    public class StartUp : StartupBase
    {
        #region "Khai bao bien"
        public static string sqlTableUpdateName = "dmmenu";
        public static string sqlTableName = "dmmenu";
        public static string sqlTableView = "v_dmmenu";
        /// <summary>
        /// GetRow(string) splits this on ';', so it may list several key fields, with
        /// currSqlTableKey holding their values in the same order.
        /// </summary>
        public static string SqlTableKey ="ma_menu" ;
        public static string SqlTableObjectName = "ten_menu";

        public static string TableName = "menu";
        public static string TableName_CatDau = "menu";

        public static string TableName_CatDau2 = "menu" ;

        /// <summary>
        /// None means idle. Each action entry point returns early unless it finds None, and sets
        /// its own mode before opening the form.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        /// <summary>
        /// Key value of the record the next form works on. GetRow(string) reads it unless the mode
        /// is Add.
        /// </summary>
        public static string currSqlTableKey = string.Empty;
        public static string titleWindow = string.Empty;

        /// <summary>
        /// Only Extend_oBrowse_Command sets this to true, and nothing here sets it back.
        /// </summary>
        public static bool IsLoadFromLookUp = false;
        /// <summary>
        /// After a dialog that is neither cancelled nor view-only, showWindow reloads the grid from
        /// its first row. Extend_oBrowse_Command returns it as its result.
        /// </summary>
        public static DataTable LastEditTable = null;
        #endregion
        /// <summary>
        /// Holds the first ';'-separated segment of the command parameter. Extend_oBrowse_Command
        /// overwrites it with "1".
        /// </summary>
        public static string Parameter = "";
        public static DataRow CommandInfo;

        public static FrameBrowse oBrowse;

        #region Run Application
        public override void Run()
        {
            StartupBase.Namespace = "Smmenu";

            try
            {
                // This row supplies the title columns, the parameter and the "rep_file" that In
                // uses. A missing column throws and is caught below.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, StartupBase.Menu_Id);
                string parameter = CommandInfo["parameter"].ToString().Trim();
                // For example, "abc;def" gives Parameter "abc". A string with no ';' gives the
                // whole string.
                string[] split = parameter.Split(';');
                Parameter = split[0];

                #region "Mo form browse"

                oBrowse = new FrameBrowse(SysObj, sqlTableName);

                // The title comes from "bar" when M_LAN is "V" and from "bar2" otherwise, passed
                // through Cat_Dau.
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau((M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString()));

                // Both branches yield "menu".
                TableName = M_LAN.Equals("V") ? "menu" : "menu";

                // F2 opens the form read-only, F3 runs Sua, F4 runs Them, Ctrl+F4 runs Copy, F6
                // runs DoiMa and F8 runs Xoa. The toolbar commands below reach the same methods,
                // so keys and toolbar share the same guards.
                oBrowse.F2 += new FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                oBrowse.F4 += new FrameBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.Ctrl_F4 += new FrameBrowse.GridKeyUp_Ctrl_F4(oBrowse_Ctrl_F4);
                oBrowse.F6 += new FrameBrowse.GridKeyUp_F6(oBrowse_F6);
                oBrowse.F8 += new FrameBrowse.GridKeyUp_F8(oBrowse_F8);
                oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(ToolBar_Cm_Moi);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(ToolBar_Cm_Sua);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(ToolBar_Cm_Xoa);
                oBrowse.frmBrw.ToolBar.Cm_Copy += new ListToolBar.Execute(ToolBar_Cm_Copy);
                oBrowse.frmBrw.ToolBar.Cm_DoiMa += new ListToolBar.Execute(ToolBar_Cm_DoiMa);
                // Dua thong tin ngon ngu man hinh vao form de cap nhat neu thay doi ngon ngu
                ((JalroTra.Form)oBrowse.frmBrw).LanguageID = "Smmenu_1";
                // The check keeps Fields["chon"] from being indexed when the layout has no such
                // column. The column is pinned to the left only when it exists.
                if (oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields.Any(x => x.Name == "chon"))
                              ((Field)oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields["chon"]).FixedLocation = FixedFieldLocation.FixedToLeft;
                // PreviewKeyDown sees keys before the grid handles them. This supplies the tick
                // shortcuts: Ctrl+A, Ctrl+U and Space.
                oBrowse.frmBrw.oBrowse.PreviewKeyDown += new KeyEventHandler(oBrowse_PreviewKeyDown);
                // Blocks until the browse window closes, so Run returns only then.
                oBrowse.ShowDialog();
                #endregion
            }
            catch (Exception ex)
            {
                // Any failure during setup is logged and Run returns without showing the window.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Modifiers must equal Control exactly, so Ctrl+Shift+A does nothing. Space toggles the
        /// active row only when no modifier is held.
        /// </summary>
        void oBrowse_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Check Ctrl + A
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.A)
                    SelectAll(true);
                if (e.Key == Key.U)
                    SelectAll(false);
            }
            if (Keyboard.Modifiers == ModifierKeys.None
              && e.Key == Key.Space)
            {
                SelectEntry();
                return;
            }
            
        }

        /// <summary>
        /// Writes tag into "chon" for every record, ends the cell edit and calls Update so the
        /// value reaches the bound row that Xoa reads.
        /// </summary>
        void SelectAll(bool tag)
        {
            for (int i = 0; i < oBrowse.frmBrw.oBrowse.Records.Count; i++)
            {
                DataRecord record = oBrowse.frmBrw.oBrowse.Records[i] as DataRecord;
                record.Cells["chon"].Value = tag;
                record.Cells["chon"].EndEditMode();
                record.Update();
            }
        }


        /// <summary>
        /// Toggles "chon" on the active data record and ignores other record types. Traced: null or
        /// DBNull becomes false, false becomes true, and true becomes false. The first Space on an
        /// unset cell therefore leaves it unticked.
        /// </summary>
        void SelectEntry()
        {
            DataRecord activerecord = oBrowse.frmBrw.oBrowse.ActiveRecord  as DataRecord;
            if (activerecord == null || activerecord.RecordType != RecordType.DataRecord) return;
            Cell cell = activerecord.Cells["chon"];
            if (cell.Value == null || cell.Value is DBNull)
                cell.Value = false;
            else
                cell.Value = ((bool)cell.Value) == false ? true : false;
        }

        private void oBrowse_Ctrl_F4(object sender, EventArgs e)
        {
            Copy();
        }

        private void ToolBar_Cm_DoiMa()
        {
            DoiMa();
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

        /// <summary>
        /// Opens the form read-only: View mode makes showWindow disable editing and skip the reload
        /// afterwards.
        /// </summary>
        private void oBrowse_F2(object sender, System.EventArgs e)
        {
            if (currActionTask != ActionTask.None) return;
            if (oBrowse.ActiveRecord == null) return;

            currActionTask = ActionTask.View;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            titleWindow = (M_LAN.Equals("V")) ? @"Xem thông tin " + TableName_CatDau : @"View " + TableName_CatDau2 + " information";
            showWindow();
        }

        private void oBrowse_F3(object sender, System.EventArgs e)
        {
            Sua();
        }

        /// <summary>
        /// Needs an active row. Its key lets GetRow(string) load that row for editing.
        /// </summary>
        private void Sua()
        {
            if (currActionTask != ActionTask.None) return;

            if (oBrowse.ActiveRecord == null) return;
            currActionTask = ActionTask.Edit;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            titleWindow = (M_LAN.Equals("V")) ? @"Sửa thông tin " + TableName_CatDau : @"Edit " + TableName_CatDau2 + " information";
            showWindow();
        }

        private void oBrowse_F4(object sender, System.EventArgs e)
        {
            Them();
        }

        /// <summary>
        /// The active row is optional here. In Add mode GetRow ignores the key and selects "where
        /// 1=0", which returns an empty table that still has the columns.
        /// </summary>
        private void Them()
        {
            if (currActionTask != ActionTask.None) return;
            currActionTask = ActionTask.Add;

            if (oBrowse.ActiveRecord != null)
            {
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            }
            titleWindow = (M_LAN.Equals("V")) ? @"Thêm " + TableName : @"Add new customer";
            showWindow();
        }

        /// <summary>
        /// Needs an active row. Because the mode is Copy and not Add, GetRow(string) loads the
        /// source row by its trimmed key.
        /// </summary>
        private void Copy()
        {
            if (currActionTask != ActionTask.None) return;

            if (oBrowse.ActiveRecord == null) return;
            currActionTask = ActionTask.Copy;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            titleWindow = (M_LAN.Equals("V")) ? @"Thêm " + TableName : @"Add accumulative amount";
            showWindow();
        }

        private void oBrowse_F6(object sender, System.EventArgs e)
        {
            DoiMa();
        }

        /// <summary>
        /// Unlike the other actions this does not set currActionTask, so it does not block later
        /// actions.
        /// </summary>
        private void DoiMa()
        {
            if (currActionTask != ActionTask.None) return;

            if (oBrowse.ActiveRecord == null) return;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();

            // The first entry is the caption text and the second is the name column, each chosen
            // by language.
            string[] fields = new string[] { M_LAN.Equals("V") ? "Đổi/Gộp mã menu" : "Change/Combine menu",
                                             M_LAN.Equals("V") ? "ten_menu" : "ten_menu2" };
            DataRecord activeRecord = oBrowse.ActiveRecord;
            // The active cell's key is trimmed in place before oBrowse is handed to ChangeListID.
            activeRecord.Cells[SqlTableKey].Value = activeRecord.Cells[SqlTableKey].Value.ToString().Trim();
            SysFunc.ChangeListID(SysObj, sqlTableUpdateName, oBrowse, SqlTableKey, fields);
        }

        private void oBrowse_F7(object sender, System.EventArgs e)
        {
            In();
        }

        /// <summary>
        /// Selects the browse's columns from the view, passes the result and the grid's data to
        /// DSCopyWithFilter, then previews it with the report file named in CommandInfo.
        /// </summary>
        private void In()
        {

            SqlCommand cmd = new SqlCommand("select " + SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString())
                + " from " + sqlTableView);

            DataSet table = Sql.ExcuteReader(cmd);

            ReportManager report = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.GetAllData(), ref table, 0);
            report.Preview(table);
        }

        private void oBrowse_F8(object sender, System.EventArgs e)
        {
            Xoa();
        }

        /// <summary>
        /// Deletes by the four-part key ma_phan_he;ma_nh_nvu;ma_chuc_nang;ma_menu. A local
        /// currSqlTableKey shadows the static field, so the shared key is left untouched.
        /// </summary>
        private void Xoa()
        {
            if (currActionTask != ActionTask.None) return;
            if (oBrowse.ActiveRecord == null) return;

            bool isCheck = false;
            string currSqlTableKey = string.Empty;
            // Commits any pending cell edit, so a tick just made is already in the bound rows when
            // they are filtered on the next line.
            oBrowse.frmBrw.oBrowse.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            // Only rows whose "chon" holds true are taken; an unset value counts as not ticked.
            DataRecord[]selectRow = oBrowse.frmBrw.oBrowse.Records.Select( a => a as DataRecord ).Where( b => true.Equals((b.DataItem as DataRowView)["chon"])) .ToArray();
            DataRecord activeRecord = oBrowse.ActiveRecord;

            // When any row is ticked, only the ticked rows are deleted and the active row is
            // ignored unless it is ticked itself.
            if(selectRow.Length > 0) isCheck = true;

            // The values join in the same order as the field list passed to deleteRowByKey. For
            // example, "AR;01;F1;M01" pairs with "ma_phan_he;ma_nh_nvu;ma_chuc_nang;ma_menu".
            if(!isCheck)
                currSqlTableKey = activeRecord.Cells["ma_phan_he"].Value.ToString().Trim() + ";" +
                                    activeRecord.Cells["ma_nh_nvu"].Value.ToString().Trim() + ";" +
                                    activeRecord.Cells["ma_chuc_nang"].Value.ToString().Trim()+  ";" +
                activeRecord.Cells["ma_menu"].Value.ToString().Trim();

            // Setting Delete here matters twice. CheckPermission tests the delete right, and
            // GetRow filters by key only when the mode is not Add.
            currActionTask = ActionTask.Delete;

            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                try
                {
                    // Nothing is deleted unless the answer is Yes, and the default button is No.
                    MessageBoxResult msg = ExMessageBox.Show(1810, SysObj, "Có chắc chắn xóa không?", "Xac nhan nhap lieu",
                                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                    if (msg == MessageBoxResult.Yes)
                    {
                        if(!isCheck)
                            deleteRowByKey(sqlTableUpdateName, "ma_phan_he;ma_nh_nvu;ma_chuc_nang;ma_menu", currSqlTableKey);
                        else
                        {
                            // Each ticked row gets its own key and its own delete. A SqlException
                            // leaves the loop, and rows deleted before it stay deleted.
                            foreach (DataRecord item in selectRow)
                            {
                                currSqlTableKey = item.Cells["ma_phan_he"].Value.ToString().Trim() + ";" +
                                        item.Cells["ma_nh_nvu"].Value.ToString().Trim() +";" +
                                        item.Cells["ma_chuc_nang"].Value.ToString().Trim() +";" +
                                        item.Cells["ma_menu"].Value.ToString().Trim() ;
                                deleteRowByKey(sqlTableUpdateName, "ma_phan_he;ma_nh_nvu;ma_chuc_nang;ma_menu", currSqlTableKey);
                            }
                        }
                    }
                }
                catch (SqlException ex)
                {
                    ErrorLog.CatchMessage(ex);
                }

            }
            else
            {
                ExMessageBox.Show(1820, SysObj, "Không có quyền xóa [" + TableName + "]!", "Xac nhan nhap lieu",
                                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            // Runs on every path, including refusal and No, so the screen returns to idle and
            // shows current data.
            currActionTask = ActionTask.None;
            oBrowse.frmBrw.ReloadData();
        }

        /// <summary>
        /// Looks up the row with GetRow and passes its first row to the delete. If no row matches,
        /// or the query failed and returned null, nothing is deleted.
        /// </summary>
        private void deleteRowByKey(string tableName, string sqltableKey, string currsqltableKey)
        {
            DataTable dt = GetRow(tableName, sqltableKey, currsqltableKey);//HÃ m nÃ y tra ra DataTable lÃ  dÃ²ng dá»¯ liá»‡u cáº§n xoÃ¡
            if (dt != null && dt.Rows.Count > 0)
                ListFunc.deleteRowInDatabaseByKey(tableName, sqltableKey, dt.Rows[0], SysObj);//HÃ m nÃ y dÃ¹ng Ä‘á»ƒ xoÃ¡ dÃ²ng trong CSDL
        }

        /// <summary>
        /// Called from a lookup rather than from the grid. It returns LastEditTable as it is when
        /// the dialog closes. It is cleared on entry, so it is null when permission is refused
        /// or the mode is not one of the four handled.
        /// </summary>
        public DataTable Extend_oBrowse_Command(SysObject SysObj,ActionTask Mode ,string Current_Ma_kh )
        {
            // Called from a lookup, so the browse setup in Run may not have happened. oBrowse can
            // be null, and showWindow checks for that.
            Parameter = "1";
            currActionTask = Mode;
            LastEditTable = null;
            #region "Kiem tra quyen"
            // On refusal the method returns null, because LastEditTable was just cleared.
            if (!SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                ExMessageBox.Show(1825, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu",
                                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;

                return LastEditTable;
            }

            #endregion
            IsLoadFromLookUp = true;
            switch (Mode)
            {
                case ActionTask.Add:

                    try
                    {
                        // Copies the caller's SysObj into the static field so that GetRow and
                        // showWindow query with it.
                        StartUp.SysObj = SysObj;
                        currSqlTableKey = Current_Ma_kh;
                        titleWindow = (M_LAN.Equals("V")) ? @"Thêm " + TableName : @"Add " + TableName_CatDau2;

                        // showWindow checks permission again and clears the mode itself on
                        // refusal.
                        showWindow();

                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                        currActionTask = ActionTask.None;
                    }
                    break;
                case ActionTask.Copy:

                    try
                    {
                        StartUp.SysObj = SysObj;
                        currSqlTableKey = Current_Ma_kh;
                        titleWindow = (M_LAN.Equals("V")) ? @"Thêm " + TableName : @"Add " + TableName_CatDau2;
                        showWindow();

                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                        currActionTask = ActionTask.None;
                    }

                    break;

                case ActionTask.Edit:

                    try
                    {
                        StartUp.SysObj = SysObj;
                        currSqlTableKey = Current_Ma_kh;
                        titleWindow = (M_LAN.Equals("V")) ? @"Sửa thông tin " + TableName : @"Edit " + TableName_CatDau2 + " information";
                        showWindow();
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                        currActionTask = ActionTask.None;
                    }
                    break;

                case ActionTask.View:
                    try
                    {
                        StartUp.SysObj = SysObj;
                        currSqlTableKey = Current_Ma_kh;
                        titleWindow = (M_LAN.Equals("V")) ? @"Xem thông tin " + TableName : @"View " + TableName_CatDau2 + " information";
                        showWindow();
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                        currActionTask = ActionTask.None;
                    }
                    break;
            }

            return LastEditTable;
        }

        /// <summary>
        /// Edit, Copy and Add open newForm editable, and View opens it read-only. After the dialog
        /// closes, View returns at once. Other modes reload the grid from LastEditTable's first
        /// row, but only if the form was not cancelled and a browse exists.
        /// </summary>
        private void showWindow()
        {
                if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                var frmNew = new newForm();

                switch (currActionTask)
                {
                    case ActionTask.View:
                        frmNew.EnableEditMode(false);
                        break;
                    case ActionTask.Edit:
                        frmNew.EnableEditMode(true);
                        break;
                    case ActionTask.Copy:
                        frmNew.EnableEditMode(true);
                        break;
                    case ActionTask.Add:
                        frmNew.EnableEditMode(true);
                        break;
                }
                frmNew.ShowDialog();

                if (currActionTask == ActionTask.View) return;
                if (!frmNew.IsCancel && LastEditTable != null && oBrowse != null)
                    oBrowse.frmBrw.ReloadData(LastEditTable.Rows[0]);
            }
            else
            {
                ExMessageBox.Show(1830, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu",
                                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // Clears the mode on refusal so the next action can start.
                currActionTask = ActionTask.None;
            }
        }
        #endregion

        #region Function

        public static DataTable GetRow(string sqlTableName)
        {
            DataTable result = null;
            SqlCommand cmd;

            try
            {
                string sql = "select * from " + sqlTableName + " where ";
                cmd = new SqlCommand();

                // In Add mode "1=0" returns no rows but keeps the table's columns.
                if (StartUp.currActionTask == ActionTask.Add)
                    sql += "1=0";
                else
                {
                    DataTable FieldList = ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);

                    // Values pair with fields by position. There must be at least as many values
                    // as fields, or indexing keyValue throws.
                    string[] keyValue = StartUp.currSqlTableKey.Split(';');
                    string[] keyField = SqlTableKey.Split(';');

                    for (int i = 0; i < keyField.Count(); i++)
                    {
                        if (i > 0) sql += " and";
                        // The parameter's SQL type comes from the field list row with a matching
                        // name, so every key field must be a column of the table.
                        DataRow[] fieldInfo = FieldList.Select("name='" + keyField[i] + "'");
                        sql += " " + keyField[i] + "=@" + keyField[i];
                        cmd.Parameters.Add("@" + keyField[i], ListFunc.GetSqlDBType(fieldInfo[0]["datatype"].ToString())).Value = keyValue[i];
                    }
                }

                cmd.CommandText = sql;
                result = Sql.ExcuteReader(cmd).Tables[0];
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex); 
            }

            return result;
        }
        /// <summary>
        /// Same query as GetRow(string), but the key fields and values are passed in. Xoa uses it
        /// with four fields, which are joined with " and".
        /// </summary>
        public static DataTable GetRow(string sqlTableName, string sqltableKey, string currsqltableKey)
        {
            DataTable result = null;
            SqlCommand cmd;

            try
            {
                string sql = "select * from " + sqlTableName + " where ";
                cmd = new SqlCommand();

                if (StartUp.currActionTask == ActionTask.Add)
                    sql += "1=0";
                else
                {
                    DataTable FieldList = ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);

                    string[] keyValue = currsqltableKey.Split(';');
                    string[] keyField = sqltableKey.Split(';');
                    for (int i = 0; i < keyField.Count(); i++)
                    {
                        if (i > 0) sql += " and";
                        DataRow[] fieldInfo = FieldList.Select("name='" + keyField[i] + "'");
                        sql += " " + keyField[i] + "=@" + keyField[i];
                        cmd.Parameters.Add("@" + keyField[i], ListFunc.GetSqlDBType(fieldInfo[0]["datatype"].ToString())).Value = keyValue[i];
                    }
                }
                cmd.CommandText = sql;
                result = Sql.ExcuteReader(cmd).Tables[0];
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }

            return result;
        }

        /// <summary>
        /// Splits on "*|". With "A*|B", a language of "V" gives "A" and any other gives "B". A
        /// blank or whitespace string gives an empty result. The language is compared trimmed and
        /// case-insensitively, and the returned part is not trimmed.
        /// </summary>
        public static string CatChuoi(string lstString, string M_LAN)
        {
            string stFilter = string.Empty;
            string[] split = new string[] { "*|" };
            if (!string.IsNullOrEmpty(lstString.Trim()))
                if (M_LAN.ToUpper().Trim().Equals("V"))
                    stFilter = lstString.Split(split, StringSplitOptions.None)[0];
                else
                    stFilter = lstString.Split(split, StringSplitOptions.None)[1];

            return stFilter;
        }

        #endregion
    }
}
