/*
 * Runs the lot group catalogue over table dmnhlot. A filter dialog first picks a loai_nh value,
 * then a browse lists the matching rows and routes function keys and toolbar buttons to view, add,
 * edit, copy, delete and print actions. Each action stores its kind in currActionTask and the
 * selected row's key in currSqlTableKey before showWindow checks permission and opens FrmNhlot, so
 * these statics must be set first. GetRow reads the same statics to load a record, which
 * deleteRowByKey relies on. Extend_oBrowse_Command lets a lookup open the same dialog without Run,
 * setting the statics from its arguments.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using LordeVik;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using SysLib;

namespace Innhlot
{
    public class StartUp : StartupBase
    {
        public static DataRow CommandInfo;
        public static LorlaNor.SM.FrameBrowse.FrameBrowse oBrowse;
        public static int M_User_Id;
        public static string loai_nh;

        /// <summary>
        /// SqlTableKey fixes the key column order that strKeyValue builds and GetRow splits
        /// currSqlTableKey by, so a key value such as "1;A01" must follow loai_nh;ma_nh.
        /// </summary>
        public static string SqlTableName = "dmnhlot";
        public static string sqlTableView = "v_dmnhlot";
        public static string SqlTableKey = "loai_nh;ma_nh";
        public static string TableName = string.Empty;
        /// <summary>
        /// Static shared state read by showWindow, GetRow and the permission checks; Xoa and
        /// Extend_oBrowse_Command set it back to None when they finish.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        public static string currSqlTableKey = string.Empty;
        public static string titleWindow = string.Empty;
        public static bool IsLoadFromLookUp = false;
        /// <summary>
        /// When set, LastEditRow is the row showWindow reloads the browse onto after a non-view
        /// dialog closes; LastEditTable is what Extend_oBrowse_Command hands back to its caller.
        /// </summary>
        public static DataRow LastEditRow = null;
        public static DataTable LastEditTable = null;

        public StartUp()
        {
        }

        public override void Run()
        {
            Namespace = "Innhlot";
            try
            {
                // The user id comes from the first row of UserInfo; a non-numeric value throws and
                // is logged by the handler below.
                M_User_Id = int.Parse(SysObj.UserInfo.Rows[0]["user_id"].ToString());
                oBrowse = new LorlaNor.SM.FrameBrowse.FrameBrowse(SysObj, SqlTableName);
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

                // isClose stays true unless OK was pressed, so closing the filter window any other
                // way also ends Run here.
                InnhlotLoc filter = new InnhlotLoc();
                filter.Title = SysFunc.Cat_Dau(CommandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString());
                filter.ShowDialog();
                if (filter.isClose)
                    return;

                // Reading txtloai after ShowDialog works because OK hides the dialog instead of
                // closing it; single quotes are doubled, so O'B becomes O''B inside the filter
                // string.
                loai_nh = filter.txtloai.Value.ToString().Trim();
                oBrowse = new LorlaNor.SM.FrameBrowse.FrameBrowse(SysObj, SqlTableName, "loai_nh = '" + loai_nh.Replace("'", "''") + "'");
                TableName = M_LAN.Equals("V") ? "nhóm lô" : "lot group";
                oBrowse.frmBrw.Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

                // Keys and toolbar commands share the same action methods: F4 and Cm_Moi both call
                // Them, Ctrl+F4 and Cm_Copy both call Copy, F8 and Cm_Xoa both call Xoa.
                oBrowse.F2 += oBrowse_F2;
                oBrowse.F3 += oBrowse_F3;
                oBrowse.F4 += oBrowse_F4;
                oBrowse.Ctrl_F4 += oBrowse_Ctrl_F4;
                oBrowse.F6 += oBrowse_F6;
                oBrowse.F7 += oBrowse_F7;
                oBrowse.F8 += oBrowse_F8;

                oBrowse.frmBrw.ToolBar.Cm_Moi += ToolBar_Cm_Moi;
                oBrowse.frmBrw.ToolBar.Cm_Sua += ToolBar_Cm_Sua;
                oBrowse.frmBrw.ToolBar.Cm_Xoa += ToolBar_Cm_Xoa;
                oBrowse.frmBrw.ToolBar.Cm_Copy += ToolBar_Cm_Copy;
                oBrowse.frmBrw.ToolBar.Cm_DoiMa += ToolBar_Cm_DoiMa;
                oBrowse.frmBrw.ToolBar.Cm_In += ToolBar_Cm_In;

                // Ctrl+F6 is caught in PreviewKeyDown and opens the same FrmDMPhanNhom form that
                // the relabelled btnChange button opens through Cm_DoiMa.
                oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;
                oBrowse.frmBrw.Loaded += frmBrw_Loaded;
                oBrowse.frmBrw.LanguageID = "Innhlot_browse";
                oBrowse.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void oBrowse_Ctrl_F4(object sender, EventArgs e)
        {
            Copy();
        }

        private void ToolBar_Cm_Copy()
        {
            Copy();
        }

        private void frmBrw_Loaded(object sender, RoutedEventArgs e)
        {
            // The button is found by name after the browse loads; if it is not found the toolbar
            // is left unchanged.
            ToolBarButton button = SysFunc.FindChild<ToolBarButton>(oBrowse.frmBrw, "btnChange");
            if (button != null)
            {
                button.Text = "Phân nhóm";
                button.ToolTip = "Ctrl-F6";
            }
        }

        private void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F6 && Keyboard.Modifiers == ModifierKeys.Control)
            {
                FrmDMPhanNhom form = new FrmDMPhanNhom();
                form.ShowDialog();
            }
        }

        private void ToolBar_Cm_Moi()
        {
            Them();
        }

        private void ToolBar_Cm_Sua()
        {
            Sua();
        }

        private void ToolBar_Cm_Xoa()
        {
            Xoa();
        }

        private void ToolBar_Cm_DoiMa()
        {
            PhanNhom();
        }

        private void ToolBar_Cm_In()
        {
            In();
        }

        private void oBrowse_F2(object sender, EventArgs e)
        {
            // Viewing needs a selected row; without one nothing opens.
            if (oBrowse.ActiveRecord == null)
                return;

            currActionTask = ActionTask.View;
            currSqlTableKey = strKeyValue();
            titleWindow = M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information";
            showWindow();
        }

        private void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }

        private void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }

        private void oBrowse_F6(object sender, EventArgs e)
        {
        }

        private void oBrowse_F7(object sender, EventArgs e)
        {
            In();
        }

        private void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }

        private void Them()
        {
            currActionTask = ActionTask.Add;
            // Add still records a key, which is ";;" when no row is selected; GetRow ignores it
            // for Add and queries with 1=0 to get an empty table with the columns.
            currSqlTableKey = strKeyValue();
            titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName;
            showWindow();
        }

        private void Sua()
        {
            if (oBrowse.ActiveRecord == null)
                return;

            currActionTask = ActionTask.Edit;
            currSqlTableKey = strKeyValue();
            titleWindow = M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information";
            showWindow();
        }

        private void Xoa()
        {
            if (oBrowse.ActiveRecord == null)
                return;

            // The key is read later by GetRow inside deleteRowByKey, and the task must be Delete
            // so GetRow looks up the real row rather than using the Add query and so
            // CheckPermission tests delete rights.
            currSqlTableKey = strKeyValue();
            currActionTask = ActionTask.Delete;
            // A group still referenced in dmlot blocks deletion, and the task is reset before
            // returning.
            if (checkNhVtCoPS())
            {
                ExMessageBox.Show(1690, SysObj, "Đã có phát sinh không được xóa!", "Accounting Suite 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
                return;
            }

            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                if (ExMessageBox.Show(1695, SysObj, "Có chắc chắn xóa không?", "Accounting Suite 11 .NET", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    deleteRowByKey(SqlTableName);
                    oBrowse.frmBrw.ReloadData();
                    // If the deletion emptied the grid, the browse is reloaded onto the table's
                    // last row by loai_nh then ma_nh descending.
                    if (oBrowse.frmBrw.dt.Rows.Count == 0)
                    {
                        DataTable lastRow = GetLastRow(SqlTableName);
                        if (lastRow.Rows.Count > 0)
                            oBrowse.frmBrw.ReloadData(lastRow.Rows[0]);
                    }
                }
            }
            else
            {
                ExMessageBox.Show(1700, SysObj, "Không có quyền xóa!", "Accounting Suite 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            currActionTask = ActionTask.None;
        }

        private void Copy()
        {
            if (oBrowse.ActiveRecord == null)
                return;

            // Copy opens the dialog in edit mode with the selected row's key, under the same title
            // as Add.
            currActionTask = ActionTask.Copy;
            currSqlTableKey = strKeyValue();
            titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName;
            showWindow();
        }

        private void PhanNhom()
        {
            FrmDMPhanNhom form = new FrmDMPhanNhom();
            form.ShowDialog();
        }

        private void In()
        {
            // The report reads the browse's full field list from the view, sorted by loai_nh then
            // ma_nh, and the grid's data is passed with this dataset to DSCopyWithFilter before
            // the preview.
            SqlCommand command = new SqlCommand("select " + SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()) + " from " + sqlTableView);
            DataSet data = SysObj.ExcuteReader(command);
            data.Tables[0].DefaultView.Sort = "loai_nh ASC, ma_nh ASC";
            SmReport.ReportManager report = new SmReport.ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.GetAllData(), ref data, 0);
            report.Preview(data);
        }

        private string strKeyValue()
        {
            // Builds the selected row's key in SqlTableKey order, joining values with ';' and
            // trimming only the last one: loai_nh 1 and ma_nh "A01  " give "1;A01". With no
            // selected row each key adds a ';', giving ";;".
            string[] keys = SqlTableKey.Split(';');
            string result = string.Empty;
            for (int i = 0; i < keys.Length; i++)
            {
                string field = keys[i];
                if (oBrowse.ActiveRecord != null)
                {
                    if (i == keys.Length - 1)
                        result += oBrowse.ActiveRecord.Cells[field].Value.ToString().Trim();
                    else
                        result = result + oBrowse.ActiveRecord.Cells[field].Value.ToString() + ";";
                }
                else
                {
                    result += ";";
                }
            }
            return result;
        }

        public bool checkNhVtCoPS()
        {
            int count = 0;
            string[] parts = strKeyValue().Split(';');
            // The first key part chooses which dmlot column is counted: 1 checks nh_lot1, 2 checks
            // nh_lot2, 3 checks nh_lot3. For any other value no command text is set; an exception
            // from the query is logged and count stays zero, so the method returns false.
            int groupType = int.Parse(parts[0]);
            string groupCode = parts[1].Trim();
            try
            {
                SqlCommand command = new SqlCommand();
                if (groupType == 1)
                {
                    command.CommandText = "select count(ma_vt) from dmlot where nh_lot1 = @ma_nh";
                    command.Parameters.Add("@ma_nh", SqlDbType.VarChar).Value = groupCode;
                }
                if (groupType == 2)
                {
                    command.CommandText = "select count(ma_vt) from dmlot where nh_lot2 = @ma_nh";
                    command.Parameters.Add("@ma_nh", SqlDbType.VarChar).Value = groupCode;
                }
                if (groupType == 3)
                {
                    command.CommandText = "select count(ma_vt) from dmlot where nh_lot3 = @ma_nh";
                    command.Parameters.Add("@ma_nh", SqlDbType.VarChar).Value = groupCode;
                }
                count = int.Parse(SysObj.ExcuteScalar(command).ToString());
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return count > 0;
        }

        public void deleteRowByKey(string tableName)
        {
            // GetRow loads the row for currSqlTableKey; when it returns null or no rows, nothing
            // is deleted.
            DataTable row = GetRow(tableName);
            if (row != null && row.Rows.Count > 0)
                ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey, row.Rows[0], SysObj);
        }

        public void Extend_oBrowse_SetProperties(SysObject SysObj, ActionTask Mode, string properties)
        {
            // Parses name=value entries separated by ';' and keeps only loai_nh, so
            // "loai_nh=2;x=5" sets loai_nh to "2"; empty entries and entries without '=' are
            // skipped.
            if (string.IsNullOrEmpty(properties))
                return;

            foreach (string property in properties.Split(';'))
            {
                if (string.IsNullOrEmpty(property))
                    continue;

                string[] pair = property.Split('=');
                if (pair.Length < 2)
                    continue;

                if (pair[0] == "loai_nh")
                    loai_nh = pair[1];
            }
        }

        public DataTable Extend_oBrowse_Command(SysObject SysObj, ActionTask Mode, string curr_ma_nhvt)
        {
            // The requested mode becomes the current task so both permission checks, here and in
            // showWindow, test that mode.
            currActionTask = Mode;
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                TableName = M_LAN.Equals("V") ? "nhom lo" : "lot group";
                IsLoadFromLookUp = true;
                // For Edit and View curr_ma_nhvt becomes currSqlTableKey directly, so it must be
                // in loai_nh;ma_nh order as GetRow splits it; Add keeps whatever key was stored
                // before. Other modes only fall through to the return.
                switch (Mode)
                {
                    case ActionTask.Add:
                        try
                        {
                            // The passed SysObj replaces the shared static one that showWindow and
                            // GetRow then use.
                            StartupBase.SysObj = SysObj;
                            titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName;
                            showWindow();
                            currActionTask = ActionTask.None;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                        }
                        break;
                    case ActionTask.Edit:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            currSqlTableKey = curr_ma_nhvt;
                            titleWindow = M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information";
                            showWindow();
                            currActionTask = ActionTask.None;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                        }
                        break;
                    case ActionTask.View:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            currSqlTableKey = curr_ma_nhvt;
                            titleWindow = M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information";
                            showWindow();
                            currActionTask = ActionTask.None;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                        }
                        break;
                }
            }
            else
            {
                ExMessageBox.Show(1705, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Accounting Suite 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
            // LastEditTable is returned whether or not a dialog was shown.
            return LastEditTable;
        }

        private void showWindow()
        {
            // Permission is checked against currActionTask, so callers must set it before calling.
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                FrmNhlot form = new FrmNhlot();
                switch (currActionTask)
                {
                    case ActionTask.View:
                        form.EnableEditMode(false);
                        break;
                    case ActionTask.Edit:
                        form.EnableEditMode(true);
                        break;
                    case ActionTask.Copy:
                        form.EnableEditMode(true);
                        break;
                    case ActionTask.Add:
                        form.EnableEditMode(true);
                        break;
                }
                form.ShowDialog();

                // After View nothing was changed, so there is no reload; oBrowse stays null if Run
                // never created one, as in the lookup path.
                if (currActionTask == ActionTask.View)
                    return;

                if (LastEditRow != null && oBrowse != null)
                    oBrowse.frmBrw.ReloadData(LastEditRow);
            }
            else
            {
                ExMessageBox.Show(1650, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
        }

        public static DataTable GetRow(string sqlTableName)
        {
            DataTable result = null;
            SqlCommand command = new SqlCommand();
            try
            {
                // For Add the clause is 1=0, returning no rows but the table's columns. Otherwise
                // one parameter per key column is added, giving "where loai_nh=@loai_nh and
                // ma_nh=@ma_nh" with values taken in order from currSqlTableKey.
                string sql = "select * from " + sqlTableName + " where ";
                if (currActionTask == ActionTask.Add)
                {
                    sql += "1=0";
                    command.CommandText = sql;
                    result = SysObj.ExcuteReader(command).Tables[0];
                }
                else
                {
                    DataTable fieldList = ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);
                    string[] values = currSqlTableKey.Split(';');
                    string[] keys = SqlTableKey.Split(';');
                    for (int i = 0; i < keys.Length; i++)
                    {
                        if (i > 0)
                            sql += " and";
                        DataRow[] fieldRows = fieldList.Select("name='" + keys[i] + "'");
                        sql = sql + " " + keys[i] + "=@" + keys[i];
                        // Each parameter's SQL type comes from the field list row whose name
                        // matches the key column.
                        command.Parameters.Add("@" + keys[i], ListFunc.GetSqlDBType(fieldRows[0]["datatype"].ToString())).Value = values[i];
                    }
                }
                command.CommandText = sql;
                result = SysObj.ExcuteReader(command).Tables[0];
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            // Returns null when a SqlException was logged, which deleteRowByKey checks for.
            return result;
        }

        public static DataTable GetLastRow(string sqlTableName)
        {
            DataTable result = null;
            try
            {
                // Orders by both key columns descending, so the row with the highest loai_nh, then
                // highest ma_nh, is returned; result is null on a SqlException.
                string sql = "select top 1 * from " + sqlTableName + " order by loai_nh DESC, ma_nh DESC ";
                using (SqlCommand command = new SqlCommand())
                {
                    command.CommandText = sql;
                    result = SysObj.ExcuteReader(command).Tables[0];
                }
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return result;
        }

        public void frm_Closed(object sender, EventArgs e)
        {
            // Resets the shared task so later GetRow calls or permission checks do not see a stale
            // mode.
            currActionTask = ActionTask.None;
        }
    }
}
