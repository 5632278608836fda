/*
 * Runs a modal list screen over one database table whose rows carry a "chon" checkbox column, and
 * routes its keys and toolbar commands to view, edit, add, copy, change-key, print and delete
 * actions. Run loads the command's settings, builds the FrameBrowse grid, wires the handlers and
 * shows it; each action fills the shared static fields currActionTask, currSqlTableKey and
 * titleWindow before calling showWindow or deleting. currActionTask works as a busy flag: every
 * action except printing returns at once unless it is None. Other forms can open the same editor
 * through Extend_oBrowse_Command without a grid, and get back the saved rows.
 */
namespace Smbac
{
    using DalnoLio;
    using SysLib;
    using SmErrorLib;
    using System;
    using System.Data;
    using System.Windows;
    using SmDefine;
    using ZalsaNex;
    using SmReport4;
    using System.Data.SqlClient;
    using System.Linq;
    using LorlaNor;
    using Infragistics.Windows.DataPresenter;
    using LorlaNor.SM.FrameBrowse;
    using Sql = DalnoLio.Sql;
    using ListFunc = LordeVik.ListFunc;
    using System.Windows.Input;

    public class StartUp : StartupBase
    {
        #region "Khai báo biến"
        /// <summary>
        /// Table written to by deletes and by the key-change call in DoiMa; sqlTableName feeds the
        /// grid and sqlTableView the print query.
        /// </summary>
        public static string sqlTableUpdateName = "dmbac";
        public static string sqlTableName = "dmbac";
        public static string sqlTableView = "v_dmbac";
        /// <summary>
        /// Key column name; GetRow splits it on ';' so a compound key can be listed, matched
        /// position by position with currSqlTableKey.
        /// </summary>
        public static string SqlTableKey = "ma_bac";
        public static string SqlTableObjectName = "ten_bac";
        /// <summary>
        /// Overwritten in Run by language; the View and Edit titles use TableName_CatDau or
        /// TableName_CatDau2 instead.
        /// </summary>
        public static string TableName = "bậc";
        public static string TableName_CatDau = "bac";
        public static string TableName_CatDau2 = "rank";

        /// <summary>
        /// Shared state read by GetRow and showWindow, so it must be set before either is called.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        /// <summary>
        /// Key value or values of the row being acted on, split on ';' in the same order as
        /// SqlTableKey.
        /// </summary>
        public static string currSqlTableKey = string.Empty;
        public static string titleWindow = string.Empty;
        /// <summary>
        /// Set to true only by Extend_oBrowse_Command.
        /// </summary>
        public static bool IsLoadFromLookUp = false;
        public static DataTable LastEditTable = null; //Lưu lại bảng sau khi cập nhập
        /// <summary>
        /// Command row loaded in Run; the window title, the parameter string and the report file
        /// name all come from it.
        /// </summary>
        public static DataRow CommandInfo;
        public static FrameBrowse oBrowse;

        /// <summary>
        /// First ';'-separated part of the command's "parameter" field when opened through Run, or
        /// "1" when opened through Extend_oBrowse_Command.
        /// </summary>
        public static string Parameter = "";
        #endregion

        /// <summary>
        /// Everything runs inside one try, so a failure at any step is logged and the grid is not
        /// shown.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "Smbac";
            try
            {
                //get information of a command
                CommandInfo = SysFunc.GetCommandInfo(SysObj, StartupBase.Menu_Id);
                #region "Lấy các tham số"
              
                // For a parameter field of "1;x" the first part is "1"; an empty field yields a
                // single empty string, so index 0 always exists.
                string[] lstParameter = CommandInfo["parameter"].ToString().Trim().Split(';');
                Parameter = lstParameter[0];
                #endregion
                //Create Browse
                oBrowse = new FrameBrowse(SysObj, sqlTableName);
                ((Window)oBrowse.frmBrw).Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                // Any language code other than "V" gives the English word.
                TableName = M_LAN.Equals("V") ? "bậc" : "rank";
                //Event của Browse
                oBrowse.F2 += new FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                // F2 views, F3 edits, F4 adds, Ctrl+F4 copies, F6 changes the key and F8 deletes;
                // F7 printing is not wired here.
                oBrowse.F3 += new FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                oBrowse.F4 += new FrameBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.Ctrl_F4 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_Ctrl_F4(oBrowse_Ctrl_F4);
                oBrowse.F6 += new FrameBrowse.GridKeyUp_F6(oBrowse_F6);
                oBrowse.F8 += new FrameBrowse.GridKeyUp_F8(oBrowse_F8);
                //Events ToolBar
                oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(this.ToolBar_Cm_Moi);
                // The toolbar buttons call the same action methods as the keys, so both paths
                // share the busy check.
                oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(this.ToolBar_Cm_Sua);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(this.ToolBar_Cm_Xoa);
                oBrowse.frmBrw.ToolBar.Cm_Copy += new ListToolBar.Execute(this.ToolBar_Cm_Copy);
                oBrowse.frmBrw.ToolBar.Cm_DoiMa += new ListToolBar.Execute(this.ToolBar_Cm_DoiMa);
                //Form language
                ((JalroTra.Form)oBrowse.frmBrw).LanguageID = "Smbac_1";
                //Show Form Browse.For modal, use ShowDialog()
                if (oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields.Any(x => x.Name == "chon")) oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields["chon"].FixedLocation = FixedFieldLocation.FixedToNearEdge;
                ((UIElement)oBrowse.frmBrw.oBrowse).PreviewKeyDown += oBrowse_PreviewKeyDown;

                // Blocks until the grid window closes, keeping the static fields in use for the
                // whole session.
                oBrowse.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Modifiers must match exactly, so Ctrl+Shift+A does nothing; Ctrl+A checks every row,
        /// Ctrl+U clears them and a bare Space toggles the active row.
        /// </summary>
        private void oBrowse_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.A) SelectAll(true);
                if (e.Key == Key.U) SelectAll(false);
            }
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                if (e.Key == Key.Space) SelectEntry();
            }
        }

        /// <summary>
        /// Each cell leaves edit mode and its record is updated so the new checkbox value is
        /// committed, which is what Xoa later reads through the bound DataRowView.
        /// </summary>
        private void SelectAll(bool tag)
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
        /// Only a real data record is toggled; an empty or DBNull cell becomes false, otherwise the
        /// bool is negated.
        /// </summary>
        private void SelectEntry()
        {
            DataRecord record = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            if (record != null && record.RecordType == RecordType.DataRecord)
            {
                Cell cell = record.Cells["chon"];
                if (cell.Value == null || cell.Value is DBNull) cell.Value = false;
                else cell.Value = !(bool)cell.Value ? true : false;
            }
        }


        #region "Event"
        #region "Event của Browse"
        private void oBrowse_Ctrl_F4(object sender, EventArgs e)
        {
            Copy();
        }
        #endregion

        #region "Event của ToolBar"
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

        #endregion
        #endregion

        #region "Hàm liên quan đến ToolBar và Form"
        #region "Sự kiện xem/thêm/sửa/copy/đổi mã/in/xóa được gọi từ Browse"
        /// <summary>
        /// View needs a selected row; the key is taken untrimmed, unlike Them and Copy.
        /// </summary>
        private void oBrowse_F2(object sender, EventArgs e)
        {
            if (currActionTask != ActionTask.None) return;
            //get Browse currently active data Row,...
            if (oBrowse.ActiveRecord == null) return;
            currActionTask = ActionTask.View;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            titleWindow = M_LAN.Equals("V") ? "Xem thông tin " + TableName_CatDau : "View " + TableName_CatDau2 + " information";
            showWindow();
        }
        private void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }
        /// <summary>
        /// Shared by F3 and the toolbar; it returns while another action is in progress or when no
        /// row is active.
        /// </summary>
        private void Sua()
        {
            if (currActionTask != ActionTask.None) return;
            //get Browse currently active data Row,...
            if (oBrowse.ActiveRecord == null) return;
            currActionTask = ActionTask.Edit;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            titleWindow = M_LAN.Equals("V") ? "Sửa thông tin " + TableName_CatDau : "Edit " + TableName_CatDau2 + " information";
            showWindow();
        }
        private void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }
        /// <summary>
        /// Adding does not need a selected row; when one exists its trimmed key is passed on, and
        /// when none does currSqlTableKey keeps its previous value.
        /// </summary>
        private void Them()
        {
            if (currActionTask != ActionTask.None) return;
            //get Browse currently active data Row,...
            currActionTask = ActionTask.Add;
            if (oBrowse.ActiveRecord != null)
            {
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            }

            titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add new customer";
            showWindow();
        }
        /// <summary>
        /// Uses ActionTask.Lock, which showWindow opens with editing on, the same as Add.
        /// </summary>
        private void Copy()
        {
            if (currActionTask != ActionTask.None) return;
            //get Browse currently active data Row,...
            if (oBrowse.ActiveRecord == null) return;
            currActionTask = ActionTask.Lock;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add accumulative amount";
            showWindow();
        }

        private void oBrowse_F6(object sender, EventArgs e)
        {
            DoiMa();
        }
        /// <summary>
        /// Does not set currActionTask, so the busy flag stays None while SysFunc.ChangeListID
        /// runs.
        /// </summary>
        private void DoiMa()
        {
            if (currActionTask != ActionTask.None) return;
            //get Browse currently active data Row,..
            if (oBrowse.ActiveRecord == null) return;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            // Holds the dialog title and the name column to show, "ten_bac" or "ten_bac2" by
            // language.
            string[] lstTitle = new string[2] { M_LAN.Equals("V") ? "Đổi/Gộp mã bậc" : "Change/Combine rank", M_LAN.Equals("V") ? "ten_bac" : "ten_bac2" };
            // The key is trimmed in the grid cell itself before the grid is handed to
            // ChangeListID.
            oBrowse.ActiveRecord.Cells[SqlTableKey].Value = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            SysFunc.ChangeListID(SysObj, sqlTableUpdateName, oBrowse, SqlTableKey, lstTitle);
        }
        private void oBrowse_F7(object sender, EventArgs e)
        {
            In();
        }

        /// <summary>
        /// Selects the grid's field list from the view, copies the grid's full data into the result
        /// at table index 0 through SysFunc.DSCopyWithFilter, then previews the report file named
        /// in CommandInfo.
        /// </summary>
        private void In()
        {
            SqlCommand lstSql = new SqlCommand("select " + SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()) + " from " + sqlTableView);
            DataSet dsData = Sql.ExcuteReader(lstSql);
            ReportManager rptmRpt = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.GetAllData(), ref dsData, 0);
            rptmRpt.Preview(dsData);
        }

        private void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }


        /// <summary>
        /// Deletes either every checked row or, when none are checked, the active row, after a
        /// permission check and a confirmation.
        /// </summary>
        private void Xoa()
        {
            if (currActionTask != ActionTask.None) return;
            //get Browse currently active data Row,...
            if (oBrowse.ActiveRecord == null) return;
            #region "Kiểm tra checkbox"

            bool isMulti = false;
            // Commits any pending cell edit first so a checkbox just toggled is counted.
            oBrowse.frmBrw.oBrowse.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            // Keeps records whose bound row has "chon" true; the cast reads the value from the
            // underlying DataRowView.
            DataRecord[] records = oBrowse.frmBrw.oBrowse.Records.Select(a => a as DataRecord).Where(b => (bool)(b.DataItem as DataRowView)["chon"]).ToArray();
            if (records.Length != 0) isMulti = true;
            // With no checked rows only the active row's key is used.
            if (!isMulti) currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();

            #endregion
            // Set before deleteRowByKey because GetRow builds a keyed WHERE clause only when the
            // task is not Add.
            currActionTask = ActionTask.Delete;
            if (SysFunc.CheckPermission(SysObj, currActionTask, StartupBase.Menu_Id))
            {
                try
                {
                    // The default button is No, so Enter alone does not delete.
                    if (ExMessageBox.Show(1810, SysObj, "Có chắc chắn xóa không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        if (!isMulti) deleteRowByKey(sqlTableUpdateName);
                        else
                        {
                            foreach (DataRecord record in records)
                            {
                                // GetRow reads currSqlTableKey, so it is overwritten for each
                                // checked record before its delete.
                                currSqlTableKey = record.Cells[SqlTableKey].Value.ToString();
                                deleteRowByKey(sqlTableUpdateName);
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
                ExMessageBox.Show(1820, SysObj, "Không có quyền xóa [" + TableName + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            // Runs whether the user confirmed, declined or lacked permission, so the busy flag is
            // always cleared and the grid reloaded.
            currActionTask = ActionTask.None;
            oBrowse.frmBrw.ReloadData();
        }
        /// <summary>
        /// Reads the row by the current key and passes its first row to
        /// ListFunc.deleteRowInDatabaseByKey; when GetRow returns null or no rows, nothing is
        /// deleted.
        /// </summary>
        private void deleteRowByKey(string tableName)
        {
            DataTable dt = GetRow(tableName);
            if (dt != null && dt.Rows.Count > 0)
                ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey, dt.Rows[0], SysObj);
        }
        #endregion

        #region "Sự kiện thêm/xem/sửa/copy được gọi từ Form khác"
        /// <summary>
        /// This is the entry for other forms. It sets Parameter to "1" and marks the load as coming
        /// from a lookup. It returns LastEditTable, cleared on entry, so it is null unless this
        /// call's form saved. Here oBrowse may be null, so showWindow checks it before reloading.
        /// </summary>
        public DataTable Extend_oBrowse_Command(SysObject SysObj, ActionTask Mode, string Current_Ma_kh)
        {
            // Parameter is fixed to "1" here, replacing any value Run read from the command.
            Parameter = "1";
            currActionTask = Mode;
            LastEditTable = null;
            // This first check uses the SysObj passed in; showWindow checks again with
            // StartupBase.SysObj, which each case sets to the same object first.
            if (SysFunc.CheckPermission(SysObj, currActionTask, StartupBase.Menu_Id))
            {
                IsLoadFromLookUp = true;
                // The four handled modes differ only in the title; any other mode opens nothing,
                // so LastEditTable stays null.
                switch (Mode)
                {
                    case ActionTask.Add:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_kh;
                            titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add " + TableName_CatDau2;
                            showWindow();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                            currActionTask = ActionTask.None;
                        }
                        break;
                    case ActionTask.Lock:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_kh;
                            titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add " + TableName_CatDau2;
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
                            StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_kh;
                            titleWindow = M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName_CatDau2 + " information";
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
                            StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_kh;
                            titleWindow = M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName_CatDau2 + " information";
                            showWindow();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                            currActionTask = ActionTask.None;
                        }
                        break;
                    default:
                        break;
                }
            }
            else
            {
                ExMessageBox.Show(1825, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }

            return LastEditTable;
        }
        #endregion

        #region "Show Form"
        /// <summary>
        /// Permission is checked again here because both the grid and Extend_oBrowse_Command reach
        /// this method.
        /// </summary>
        private void showWindow()
        {
            if (SysFunc.CheckPermission(StartupBase.SysObj, currActionTask, StartupBase.Menu_Id))
            {
                newForm oForm = new newForm();
                // Only View opens read-only; Edit, Lock and Add all enable editing.
                switch (currActionTask)
                {
                    case ActionTask.View:
                        oForm.EnableEditMode(false);
                        break;
                    case ActionTask.Edit:
                        oForm.EnableEditMode(true);
                        break;
                    case ActionTask.Lock:
                        oForm.EnableEditMode(true);
                        break;
                    case ActionTask.Add:
                        oForm.EnableEditMode(true);
                        break;
                    default:
                        break;
                }
                oForm.ShowDialog();
                // Viewing cannot change data, so the grid is not reloaded.
                if (currActionTask == ActionTask.View) return;
                // The reload needs a saved table, a form that was not cancelled and a grid;
                // oBrowse is null when called from another form, and the grid reloads around the
                // first saved row.
                if (!oForm.IsCancel && LastEditTable != null && oBrowse != null) oBrowse.frmBrw.ReloadData(LastEditTable.Rows[0]);
            }
            else
            {
                ExMessageBox.Show(1830, StartupBase.SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
        }
        #endregion
        #endregion

        #region "Functions"
        /// <summary>
        /// Reads the current row for the shared key, or an empty table in Add mode; on a
        /// SqlException it logs and returns null.
        /// </summary>
        public static DataTable GetRow(string sqlTableName)
        {
            DataTable lstdt = null;
            SqlCommand lstSql = new SqlCommand();
            try
            {
                string sqlText = "select * from " + sqlTableName + " where ";
                // In Add mode the clause becomes "where 1=0", which returns the table's columns
                // with no rows.
                if (currActionTask != ActionTask.Add)
                {
                    DataTable dtTable = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, sqlTableName);

                    string[] keyValList = currSqlTableKey.Split(';');
                    string[] keyList = SqlTableKey.Split(';');

                    for (int i = 0; i < keyList.Count(); i++)
                    {
                        if (i > 0) sqlText += " and";
                        // Each key's SQL type comes from the table's field list, so the parameter
                        // matches the column type.
                        DataRow[] rows = dtTable.Select("name='" + keyList[i] + "'");
                        // For key "ma_bac" and value "B01" this gives "select * from dmbac where
                        // ma_bac=@ma_bac" with @ma_bac set to "B01"; more keys are joined with "
                        // and".
                        sqlText += " " + keyList[i] + "=@" + keyList[i];
                        lstSql.Parameters.Add("@" + keyList[i], ListFunc.GetSqlDBType(rows[0]["datatype"].ToString())).Value = keyValList[i];
                    }
                }
                else sqlText += "1=0";

                lstSql.CommandText = sqlText;
                lstdt = Sql.ExcuteReader(lstSql).Tables[0];
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return lstdt;
        }
        /// <summary>
        /// Splits on "*|" and returns the first part when the language is "V" after trimming and
        /// upper-casing, otherwise the second; "Bậc*|Rank" gives "Bậc" for "v" and "Rank" for "E",
        /// and blank input gives an empty string.
        /// </summary>
        public static string CatChuoi(string lstString, string M_LAN)
        {
            string newString = string.Empty;
            string[] lstDelimiters = new string[] { "*|" };
            if (!string.IsNullOrEmpty(lstString.Trim()))
                if (M_LAN.ToUpper().Trim().Equals("V"))
                    newString = lstString.Split(lstDelimiters, StringSplitOptions.None)[0];
                else newString = lstString.Split(lstDelimiters, StringSplitOptions.None)[1];
            return newString;
        }
        #endregion
    }
}
