/*
 * Manages a browse grid of customers set up for electronic invoices, and pushes the rows the user
 * ticks to an e-invoice service. Run calls Show, which reads the command settings, loads the
 * e-invoice connection data and then calls CallReport(true) to build the FormBrowse3 browse over a
 * reload of the view and wire its keys and toolbar buttons. The add, edit, copy, view and delete
 * actions share the static currActionTask as a guard: each starts only when it is None. Add, edit,
 * copy and view open a modal dialog through showWindow and then reload through CallReport(false).
 * The boolean "tag" column marks rows for delete and upload. UploadEI groups the tagged rows by
 * unit, sends each group to EInvoice.EIUpdateCustomer and, on success, has updatestatus set their
 * status to 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Data.SqlClient;
using JalroTra;
using System.Data;
using Britevex.Windows;
using SmErrorLib;
using SmDefine;
using LordeVik;
using System.Windows;
using System.Diagnostics;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;
using Infragistics.Controls.Menus;
using Infragistics.Windows.DockManager;
using Infragistics.Windows.DataPresenter.Events;
using System.Windows.Input;
using System.Windows.Media;
using System.Text;
using Infragistics.Windows.Editors;
using FA11Einvoice;
using LorlaNor;
using LorlaNor.SM.FormBrowse3;
using SysLib;

namespace Jalveno
{
    /// <summary>
    /// Nearly all state is static, so it lasts for the process and other classes in the assembly
    /// can read and set it, while oBrowse and the toolbar reference belong to the instance.
    /// </summary>
    public class StartUp : StartupBase
    {

        /// <summary>
        /// Deletes and status updates write to this table, while the grid itself is filled from
        /// sqlTableView.
        /// </summary>
        public static string sqlTableUpdateName = "khhddt";
        /// <summary>
        /// Sua counts this table's columns in INFORMATION_SCHEMA to decide how many columns it
        /// compares after an edit.
        /// </summary>
        public static string sqlTableName = "khhddt";
        public static string sqlTableView = "v_khhddt";

        /// <summary>
        /// GetRow splits this on ';' and pairs each column, by position, with the matching part of
        /// currSqlTableKey, so a composite key would need both strings in the same order.
        /// </summary>
        public static string SqlTableKey = "ma_kh";
        public static string SqlTableObjectName = "ten_kh";
        public static string TableName = "khách hàng sử dụng hóa đơn điện tử";
        /// <summary>
        /// Used with TableName and TableName_CatDau2 to build the dialog titles, chosen by whether
        /// M_LAN is "V".
        /// </summary>
        public static string TableName_CatDau = "khach hang su dung hoa don dien tu";
        public static string TableName_CatDau2 = "customer use electronic invoice";
        /// <summary>
        /// Read in Show. When it equals "0", EIUpdateCustomer receives false for its token
        /// argument, and any other value passes true.
        /// </summary>
        private static string M_SD_TOKEN = string.Empty;
        /// <summary>
        /// Row of command settings for Menu_Id. Show treats null as missing configuration, and
        /// GetTableShow and CallReport read column-layout and title columns from it.
        /// </summary>
        public static DataRow CommandInfo;
        /// <summary>
        /// CallReport and UploadEI each replace this with a fresh command before use, so no
        /// parameters carry over between calls.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        public static int KindStyleReport = 1;
        FormBrowse3 oBrowse;
        private System.Windows.Controls.ToolBar tb;
        /// <summary>
        /// Guard shared by every action: a handler does nothing unless this is None. Xoa sets it
        /// back to None itself. The add, edit, copy and view paths here reset it only when a
        /// permission check fails.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        /// <summary>
        /// Key of the record an action works on. Xoa takes it from the single tagged row, while the
        /// other actions take it from the grid's active record.
        /// </summary>
        public static string currSqlTableKey = string.Empty;
        public static string titleWindow = string.Empty;
        public static bool IsLoadFromLookUp = false;
        public static DataSet DsTrans;
        /// <summary>
        /// Extend_oBrowse_Command clears this and then returns whatever it holds after the dialog.
        /// Sua compares it with the pre-edit grid row when it is not null.
        /// </summary>
        public static DataTable LastEditTable = null;
        public static String M_DVCS = string.Empty;
        public static string Parameter = "";
        /// <summary>
        /// Sized on the first activation to that record's cell count, then refilled on every
        /// activation.
        /// </summary>
        static object[] arraySeletedCells;
        /// <summary>
        /// Key that CallReport(false) uses to reselect a row after a reload, and that Sua and Them
        /// use to find the row to tag before an upload.
        /// </summary>
        public static string _valrec = "";

        /// <summary>
        /// Show runs before the try block. The option and command reads below therefore happen only
        /// after Show returns, which is after CallReport(true) has returned from
        /// oBrowse.ShowDialog.
        /// </summary>
        public override void Run()
        {
            Namespace = "Jalveno";
            Show(Menu_Id);
            try
            {
                M_LAN = SysObj.GetOption("M_LAN").ToString();
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                Parameter = CommandInfo["parameter"].ToString().Trim();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Cache for Dich_vu_hddt. The empty string means it has not been loaded yet.
        /// </summary>
        private string _dich_vu_hddt = "";

        /// <summary>
        /// Loaded lazily on first read for the unit in SysObj.M_ma_dvcs. When no row matches it
        /// stores "NONE", so the query runs only once. A database value that trims to empty would
        /// leave the cache empty and repeat the query on every read. Xoa compares it against "4".
        /// </summary>
        private string Dich_vu_hddt
        {
            get
            {
                if (_dich_vu_hddt != "") return _dich_vu_hddt;

                string strSql = "SELECT b.dich_vu_hddt FROM tkhddtdv a JOIN tkhddt b ON a.ma_kn = b.ma_kn WHERE ma_dvcs = @ma_dvcs";
                SqlCommand cmd = new SqlCommand(strSql);
                cmd.Parameters.Add("@ma_dvcs", SqlDbType.Char).Value = SysObj.M_ma_dvcs.ToString();
                DataSet ds = SysObj.ExcuteReader(cmd);

                if (ds.Tables[0].Rows.Count > 0)
                    _dich_vu_hddt = ds.Tables[0].Rows[0]["dich_vu_hddt"].ToString().Trim();
                else
                    _dich_vu_hddt = "NONE";
                return _dich_vu_hddt;
            }
        }

        private void Show(string Menu_Id)
        {
            // Read before anything else so UploadEI can use the token flag.
            M_SD_TOKEN = SysObj.GetOption("M_SD_TOKEN").ToString().Trim();
            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            // Without command settings the module cannot build its browse; it closes the
            // application unless it runs inside ZalnoVel.
            if (CommandInfo == null)
            {
                JalroTra.ExMessageBox.Show(1090, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    System.Windows.Application.Current.Shutdown();
            }
            else
            {
                // Loaded before the browse is built, because CallReport reads EInfo.Partner to
                // decide whether the update button is shown.
                LoadEinvInfo();
                CallReport(true);
            }
        }

        /// <summary>
        /// Uses the unit from the first row of DmdvcsInfo. If the procedure's first table is empty,
        /// EInfo.Load is skipped and EInfo keeps its earlier contents.
        /// </summary>
        private static void LoadEinvInfo()
        {
            M_DVCS = SysObj.DmdvcsInfo.Rows[0]["ma_dvcs"].ToString();

            DataSet ds = new DataSet();
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "EXEC inforConnectService @ma_dvcs";
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.Char).Value = M_DVCS;
            ds = SysObj.ExcuteReader(cmd);
            if (ds.Tables[0].Rows.Count == 0)
                return;

            EInfo.Load(ds);
        }

        /// <summary>
        /// Depth-first search of the visual tree. It tests the node itself first, then each child
        /// in order, and returns the first XamDataGrid found, or null.
        /// </summary>
        private XamDataGrid FindDataGrid(DependencyObject parent)
        {
            if (parent == null) return null;

            if (parent is XamDataGrid)
                return parent as XamDataGrid;

            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                DependencyObject result = FindDataGrid(child);
                if (result != null && result is XamDataGrid)
                    return result as XamDataGrid;
            }
            return null;
        }

        void oBrowse_Ctrl_F4(object sender, EventArgs e)
        {
            Copy();
        }
        /// <summary>
        /// Opens the active record read-only. Nothing is reloaded afterwards.
        /// </summary>
        void oBrowse_F2(object sender, EventArgs e)
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null)
                return;
            currActionTask = ActionTask.View; currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            titleWindow = (M_LAN.Equals("V") ? "Xem " + TableName_CatDau : "View " + TableName_CatDau2);
            showWindow();
        }
        void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }
        /// <summary>
        /// Edits the active record in the dialog. If the dialog filled LastEditTable, a changed
        /// column triggers checkUpdateStatusHDDT. The method then reloads the grid and reselects
        /// the row. When EInfo.Partner is 4, it tags that row and uploads it at once.
        /// </summary>
        private void Sua()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null)
                return;
            currActionTask = ActionTask.Edit; currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            titleWindow = (M_LAN.Equals("V") ? "Sửa " + TableName : "Edit " + TableName_CatDau2);
            showWindow();
            if (LastEditTable != null)
            {
                // DsTrans still holds the data loaded before the dialog opened, so this filtered
                // copy is the pre-edit row for the key.
                DataTable xxxTable = DsTrans.Tables[0].Copy();
                xxxTable.DefaultView.RowFilter = "ma_kh='" + currSqlTableKey + "'";
                xxxTable = xxxTable.DefaultView.ToTable();
                bool c = false;
                // The loop compares column indexes 1 through count-9, by position. A table with 20
                // columns gives countCol 12 and compares indexes 1 to 11. Column 0 and the
                // trailing columns are skipped, and both tables must keep the same column order
                // for these indexes.
                SqlCommand cmd = new SqlCommand(string.Format("SELECT Count(*)-8 FROM INFORMATION_SCHEMA.Columns where TABLE_NAME = '{0}'", sqlTableName));
                int countCol = (int)SysObj.ExcuteScalar(cmd);
                for (int i = 1; i < countCol; i++)
                {
                    if (xxxTable.Rows[0][i].ToString().Trim() != LastEditTable.Rows[0][i].ToString().Trim()) c = true;
                }
                if (c == true)
                {
                    // Runs only when at least one compared value differs after trimming, passing
                    // the trimmed key.
                    SqlCommand cmd1 = new SqlCommand("exec dbo.checkUpdateStatusHDDT @ma_kh");
                    cmd1.Parameters.Add("@ma_kh", SqlDbType.Char).Value = currSqlTableKey.Trim();
                    SysObj.ExcuteNonQuery(cmd1);
                }
            }
            // Set before the reload so CallReport(false) activates the edited row again.
            _valrec = currSqlTableKey;
            CallReport(false);
            if (EInfo.Partner == 4)
            {
                int i = 0;
                if (DsTrans.Tables[0].Rows.Count > 0)
                {
                    while (!DsTrans.Tables[0].Rows[i][SqlTableKey].ToString().Trim().Equals(_valrec.Trim())) i++;
                    DsTrans.Tables[0].Rows[i]["tag"] = 1;
                }
                UploadEI();
            }
        }
        void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }
        /// <summary>
        /// Opens the add dialog. The active record's key, when there is one, is left in
        /// currSqlTableKey for the dialog to use. The method then reloads the grid.
        /// </summary>
        private void Them()
        {
            if (!(currActionTask == ActionTask.None))
                return;
            currActionTask = ActionTask.Add;
            if (oBrowse.ActiveRecord != null)
            {
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            }
            titleWindow = (M_LAN.Equals("V") ? "Thêm " + TableName : "Add " + TableName_CatDau2);
            showWindow();
            CallReport(false);
            // Uploads only when the dialog reported a change through newForm.isChange. The row it
            // tags is the one matching _valrec, which Them itself does not set.
            if (EInfo.Partner == 4 && newForm.isChange)
            {
                int i = 0;
                if (DsTrans.Tables[0].Rows.Count > 0)
                {
                    while (!DsTrans.Tables[0].Rows[i][SqlTableKey].ToString().Trim().Equals(_valrec.Trim())) i++;
                    DsTrans.Tables[0].Rows[i]["tag"] = 1;
                }
                UploadEI();
            }
        }
        /// <summary>
        /// Same flow as Them, but it needs an active record as the source and never uploads
        /// afterwards.
        /// </summary>
        private void Copy()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null)
                return;
            currActionTask = ActionTask.Copy; currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            titleWindow = (M_LAN.Equals("V") ? "Thêm " + TableName : "Add " + TableName_CatDau2);
            showWindow();
            CallReport(false);
        }
        void oBrowse_CTRl_S(object sender, EventArgs e)
        {
            exp();
        }
        /// <summary>
        /// Sends a Ctrl+S keystroke through WinAPISenkey instead of calling an export method
        /// directly.
        /// </summary>
        private void exp()
        {
            WinAPISenkey.SenKey(ModifierKeys.Control, Key.S);
        }
        void oBrowse_Shift_U(object sender, EventArgs e)
        {
            UploadEI();
        }

        void oBrowse_add_all(object sender, EventArgs e)
        {
            Them2();
        }
        /// <summary>
        /// Opens the frmDsKH list dialog to add several customers at once. It needs no active
        /// record and reloads the grid afterwards.
        /// </summary>
        private void Them2()
        {
            if (!(currActionTask == ActionTask.None))
                return;
            currActionTask = ActionTask.Add;
            titleWindow = (M_LAN.Equals("V") ? "Thêm " + TableName : "Add " + TableName_CatDau2);
            showWindow2();
            CallReport(false);
        }
        void oBrowse_F7(object sender, EventArgs e)
        {
            In();
        }
        private void In()
        {

        }
        void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }
        /// <summary>
        /// Deletes the single row whose tag is ticked, not the active record, although the guard
        /// still requires an active record.
        /// </summary>
        private void Xoa()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null)
                return;
            // Commits a pending cell edit and the active record so a checkbox just clicked reaches
            // DsTrans before the tag filter runs.
            if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null) (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();

            DataTable tbinsert = null;
            DataRow[] rowsinsert = null;

            tbinsert = DsTrans.Tables[0].Copy();
            // Works on a filtered copy, so the selection is read without changing the grid's own
            // view.
            tbinsert.DefaultView.RowFilter = "tag=1";
            tbinsert = tbinsert.DefaultView.ToTable();

            rowsinsert = tbinsert.Select();

            if (rowsinsert.Count() == 0)
            {
                ExMessageBox.Show(3070, SysObj, "Chọn khách hàng trước khi xóa!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (rowsinsert.Count() > 1)
            {
                ExMessageBox.Show(3075, SysObj, "Xóa khách hàng hóa đơn điện tử mỗi lần chỉ được chọn 1 bản ghi!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // A status other than "0" blocks the delete unless Dich_vu_hddt is "4".
            if (!tbinsert.Rows[0]["status"].ToString().Equals("0"))
            {
                if (Dich_vu_hddt != "4")
                {
                    ExMessageBox.Show(1801, SysObj, "Đã có phát sinh không được xóa!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
            }

            currSqlTableKey = tbinsert.Rows[0]["ma_kh"].ToString();
            // Set before the permission check, because CheckPermission is given currActionTask and
            // GetRow builds its WHERE clause from it.
            currActionTask = ActionTask.Delete;
            if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                try
                {
                    if (ExMessageBox.Show(1810, SysObj, "Có chắc chắn xóa không?", "Xac nhan nhap lieu",
                        MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        // Runs only after the user answers Yes. The confirmation's default button
                        // is No.
                        deleteRowByKey(sqlTableUpdateName);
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
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
            // Reached on every path after the key was taken, including denied permission, a No
            // answer or a caught SqlException.
            currActionTask = ActionTask.None;
        }
        /// <summary>
        /// Reads the row by key so ListFunc has the full row to delete from the database. It then
        /// removes the same key from the in-memory table instead of reloading. If GetRow returns
        /// null or no rows, nothing is deleted.
        /// </summary>
        private void deleteRowByKey(string tableName)
        {
            DataTable dt = GetRow(tableName);
            if (dt != null && dt.Rows.Count > 0)
            {
                ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey, dt.Rows[0], SysObj);
                try
                {
                    if (DsTrans.Tables[0].DefaultView.Count > 0)
                    {
                        DataRow[] foundRows;
                        foundRows = DsTrans.Tables[0].Select("ma_kh='" + currSqlTableKey + "'");
                        foreach (DataRow rows in foundRows)
                            DsTrans.Tables[0].Rows.Remove(rows);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.CatchMessage(ex);
                }

            }
        }
        /// <summary>
        /// Entry point for opening the dialog from a lookup. It installs the caller's SysObj, opens
        /// the form for the given key and mode, and returns LastEditTable. That table was cleared
        /// on entry, so it is null unless it was set while the dialog was open. A mode other than
        /// the four handled here does nothing.
        /// </summary>
        public DataTable Extend_oBrowse_Command(SysObject SysObj, ActionTask Mode, string Current_Ma_kh)
        {
            currActionTask = Mode;
            LastEditTable = null;
            if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                // Set for the duration of the process. Nothing in this class clears it again.
                IsLoadFromLookUp = true;
                switch (Mode)
                {

                    case ActionTask.Add:
                        try
                        {
                            JalroTra.StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_kh;
                            titleWindow = (M_LAN.Equals("V") ? "Thêm " + TableName : "Add " + TableName_CatDau2);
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
                            JalroTra.StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_kh;
                            titleWindow = (M_LAN.Equals("V") ? "Thêm " + TableName : "Add " + TableName_CatDau2);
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
                            JalroTra.StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_kh;
                            titleWindow = (M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName_CatDau2 + " information");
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
                            JalroTra.StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_kh;
                            titleWindow = (M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName_CatDau2 + " information");
                            showWindow();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                            currActionTask = ActionTask.None;
                        }
                        break;
                }
            }
            else
            {
                // titleWindow has not been set for this call yet, so the message shows the title
                // from the previous action.
                ExMessageBox.Show(1825, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                currActionTask = ActionTask.None;
            }
            return LastEditTable;
        }
        /// <summary>
        /// Opens newForm modally. View makes it read-only, and Add, Edit and Copy make it editable.
        /// For any other mode EnableEditMode is not called. Permission is checked again here even
        /// when a caller already checked it.
        /// </summary>
        void showWindow()
        {
            if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                newForm openForm = new newForm();

                switch (currActionTask)
                {
                    case ActionTask.View:
                        {
                            openForm.EnableEditMode(false);
                            break;
                        }
                    case ActionTask.Edit:
                        {
                            openForm.EnableEditMode(true);

                            break;
                        }
                    case ActionTask.Copy:
                        {
                            openForm.EnableEditMode(true);
                            break;
                        }
                    case ActionTask.Add:
                        {
                            openForm.EnableEditMode(true);
                            break;
                        }
                }
                ((JalroTra.Form)openForm).ShowDialog();
                if (currActionTask == ActionTask.View)
                    return;
            }
            else
            {
                ExMessageBox.Show(1830, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                currActionTask = ActionTask.None;
            }
        }

        /// <summary>
        /// Same flow as showWindow, but it opens the multi-customer frmDsKH dialog.
        /// </summary>
        void showWindow2()
        {
            if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                frmDsKH openForm = new frmDsKH();

                switch (currActionTask)
                {
                    case ActionTask.View:
                        {
                            openForm.EnableEditMode(false);
                            break;
                        }
                    case ActionTask.Edit:
                        {
                            openForm.EnableEditMode(true);

                            break;
                        }
                    case ActionTask.Copy:
                        {
                            openForm.EnableEditMode(true);
                            break;
                        }
                    case ActionTask.Add:
                        {
                            openForm.EnableEditMode(true);
                            break;
                        }
                }
                openForm.ShowDialog();
                if (currActionTask == ActionTask.View)
                    return;
            }
            else
            {
                ExMessageBox.Show(1830, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                currActionTask = ActionTask.None;
            }
        }

        public static DataTable GetRow(string sqlTableName)
        {
            DataTable dt = null;
            SqlCommand cmd = new SqlCommand();

            try
            {
                string strSql = "select * from " + sqlTableName + " where ";
                if (currActionTask == ActionTask.Add)
                {
                    strSql += "1=0";
                }
                else
                {
                    DataTable dt_structure = ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);
                    string[] keys = currSqlTableKey.Split(';');
                    string[] sqlKeys = SqlTableKey.Split(';');
                    for (var i = 0; i < sqlKeys.Count(); i++)
                    {

                        if (i > 0) strSql += " and";
                        // The key column's data type comes from the table's field list, so that
                        // row must exist for dr[0] to be read.
                        DataRow[] dr = dt_structure.Select("name='" + sqlKeys[i] + "'");
                        strSql += " " + sqlKeys[i] + "=@" + sqlKeys[i]; ;
                        cmd.Parameters.Add("@" + sqlKeys[i], ListFunc.GetSqlDBType(dr[0]["datatype"].ToString())).Value = keys[i];
                    }
                }

                cmd.CommandText = strSql;
                dt = SysObj.ExcuteReader(cmd).Tables[0];
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }

            return dt;
        }

        /// <summary>
        /// Builds rows only in Add mode. In any other mode the query is never run and null is
        /// returned. The codes in makh are parsed by SplitCodeList and bound as one parameter each
        /// inside an IN list.
        /// </summary>
        public static DataTable GetDSkh(string sqlTableName, string makh)
        {
            DataTable dt = null;
            SqlCommand cmd = new SqlCommand();

            try
            {
                string strSql = "select * from " + sqlTableName + " where ";
                if (currActionTask == ActionTask.Add)
                {
                    // An empty input becomes "''", which parses to a single empty code, so the IN
                    // list is never empty.
                    if (makh == string.Empty)
                        makh = "''";
                    List<string> codes = SplitCodeList(makh);
                    string[] names = new string[codes.Count];
                    for (int i = 0; i < codes.Count; i++)
                    {
                        names[i] = "@ma_kh" + i;
                        cmd.Parameters.Add(names[i], SqlDbType.Char).Value = codes[i];
                    }
                    strSql = strSql + "ma_kh in (" + string.Join(",", names) + ")";
                    cmd.CommandText = strSql;
                    dt = SysObj.ExcuteReader(cmd).Tables[0];
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Rows are returned as new: status 0, and loai_kh 1 when a tax code is
                        // present, else 0.
                        dr["status"] = 0;
                        dr["loai_kh"] = string.IsNullOrEmpty(dr["ma_so_thue"].ToString()) ? 0 : 1;
                    }
                }
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }

            return dt;
        }

        /// <summary>
        /// Splits a comma-separated list in which codes may be quoted, and a doubled quote inside
        /// quotes stands for one quote. "'A''B', C" gives "A'B" and "C". Unquoted codes are
        /// trimmed, while quoted ones keep their inner spaces. An input with no codes yields one
        /// empty string.
        /// </summary>
        private static List<string> SplitCodeList(string list)
        {
            List<string> codes = new List<string>();
            int i = 0;
            while (i < list.Length)
            {
                char ch = list[i];
                if (ch == ',' || char.IsWhiteSpace(ch)) { i++; continue; }
                StringBuilder sb = new StringBuilder();
                if (ch == '\'')
                {
                    i++;
                    while (i < list.Length)
                    {
                        if (list[i] == '\'')
                        {
                            if (i + 1 < list.Length && list[i + 1] == '\'') { sb.Append('\''); i += 2; continue; }
                            i++;
                            break;
                        }
                        sb.Append(list[i++]);
                    }
                    codes.Add(sb.ToString());
                }
                else
                {
                    while (i < list.Length && list[i] != ',') sb.Append(list[i++]);
                    codes.Add(sb.ToString().Trim());
                }
            }
            if (codes.Count == 0) codes.Add(string.Empty);
            return codes;
        }

        /// <summary>
        /// Splits a bilingual text on "*|". M_LAN "V" takes the first part and any other value
        /// takes the second, so "X*|Y" gives "X" or "Y". Input that trims to empty returns an empty
        /// string.
        /// </summary>
        public static string CatChuoi(string lstString, string M_LAN)
        {
            string mystring = string.Empty;
            string[] stringseparators = new string[] { "*|" };
            if (!string.IsNullOrEmpty(lstString.Trim()))
                if (M_LAN.ToUpper().Trim().Equals("V"))
                {
                    mystring = lstString.Split(stringseparators, StringSplitOptions.None)[0];

                }
                else
                {
                    mystring = lstString.Split(stringseparators, StringSplitOptions.None)[1];
                }

            return mystring;
        }

        void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            Infragistics.Windows.DataPresenter.Field fld = oBrowse.DataGrid.FieldLayouts[0].Fields["tag"];
            fld.Settings.EditAsType = typeof(bool);
            fld.Settings.EditorType = typeof(XamCheckEditor);
            fld.Settings.AllowEdit = true;
        }
        /// <summary>
        /// Toggles the active row's tag. A null or DBNull value becomes false rather than true, and
        /// a true or false value is inverted.
        /// </summary>
        private void SelectEntry()
        {
            DataRecord record = oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (record == null || record.RecordType != RecordType.DataRecord) return;
            Cell cell = record.Cells["tag"];
            if (cell.Value == null || cell.Value is DBNull) cell.Value = false;
            else cell.Value = ((bool)cell.Value ? 1 : 0) == 0;
        }
        /// <summary>
        /// Sets every top-level record's tag and commits each one so the value reaches DsTrans,
        /// which the tag=1 filters in Xoa and UploadEI then read.
        /// </summary>
        private void SelectAll(bool tag)
        {
            DataRecord record;
            for (int i = 0; i < oBrowse.DataGrid.Records.Count; i++)
            {
                record = oBrowse.DataGrid.Records[i] as DataRecord;
                record.Cells["tag"].Value = tag;
                record.Cells["tag"].EndEditMode();
                record.Update();
            }
        }

        /// <summary>
        /// Reloads the whole view on each call. The first call builds the browse, wires the keys,
        /// toolbar and grid events, adds two buttons and finally shows it. Later calls rebind the
        /// grid to the new table and reactivate the row whose key is _valrec. Exceptions are logged
        /// and not rethrown.
        /// </summary>
        public void CallReport(bool isFirstLoad)
        {
            try
            {
                cmd = new SqlCommand();
                cmd.CommandText = "SELECT * FROM " + sqlTableView;
                DsTrans = SysObj.ExcuteReader(cmd);

                int numRecord = DsTrans.Tables[0].Rows.Count;
                if (isFirstLoad)
                {
                    oBrowse = new FormBrowse3(SysObj, DsTrans.Tables[0].DefaultView, GetTableShow());
                    oBrowse.DataGrid.RecordActivated += new EventHandler<RecordActivatedEventArgs>(this.DataGrid_RecordActivated);
                    oBrowse.DataGrid.FieldLayoutInitialized += new EventHandler<FieldLayoutInitializedEventArgs>(DataGrid_FieldLayoutInitialized);
                    oBrowse.F2 += new FormBrowse3.GridKeyUp_F2(oBrowse_F2);
                    oBrowse.F3 += new FormBrowse3.GridKeyUp_F3(oBrowse_F3);
                    oBrowse.F4 += new FormBrowse3.GridKeyUp_F4(oBrowse_F4);
                    oBrowse.F7 += new FormBrowse3.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.F8 += new FormBrowse3.GridKeyUp_F8(oBrowse_F8);
                    oBrowse.CTRL_R += new FormBrowse3.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.frmBrw.ToolBar.Cm_Moi += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Moi);
                    oBrowse.frmBrw.ToolBar.Cm_Sua += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Sua);
                    oBrowse.frmBrw.ToolBar.Cm_Xoa += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Xoa);
                    oBrowse.frmBrw.ToolBar.Cm_Copy += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Copy);
                    oBrowse.frmBrw.ShowInTaskbar = true;
                    oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    // The title comes from column "bar" for language "V" and "bar2" otherwise.
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo[(M_LAN.Equals("V") ? "bar" : "bar2")].ToString());

                    object obj = oBrowse.frmBrw.ToolBar.FindName("tbList");
                    if (obj != null)
                    {
                        tb = obj as System.Windows.Controls.ToolBar;
                        JalroTra.ToolBarButton tbModify;

                        int index = 4;
                        tbModify = new JalroTra.ToolBarButton();
                        tbModify.Name = "btnUpdate";
                        tbModify.ImagePath = "Images\\favorites-icon.png";
                        tbModify.Text = (M_LAN.Equals("V") ? "Cập nhật khách hàng HĐĐT" : "Update customers EI");
                        tbModify.ToolTip = "Shift+U";
                        tbModify.BorderBrush = null;
                        tbModify.Click += new RoutedEventHandler(oBrowse_Shift_U);
                        tb.Items.Insert(index, tbModify);
                        // When EInfo.Partner is 4 the update button is hidden, and uploads then
                        // run from Sua and Them after an edit.
                        if (EInfo.Partner == 4)
                            (tb.Items[index] as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
                        index++;

                        tbModify = new JalroTra.ToolBarButton();
                        tbModify.Name = "btnAddMulti";
                        tbModify.ImagePath = "Images\\AddNew.png";
                        tbModify.Text = (M_LAN.Equals("V") ? "Khai báo danh sách khách hàng" : "Declare list");
                        tbModify.BorderBrush = null;
                        tbModify.Click += new RoutedEventHandler(oBrowse_add_all);
                        tb.Items.Insert(index, tbModify);
                    }
                }
                else
                {
                    // The summaries are cleared and rebuilt because the grid now points at a new
                    // DataView.
                    oBrowse.frmBrw.oBrowse.DataSource = DsTrans.Tables[0].DefaultView;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    int i = 0;
                    if (numRecord > 0)
                    {
                        try
                        {
                            while (!DsTrans.Tables[0].Rows[i][SqlTableKey].ToString().Trim().Equals(_valrec.Trim())) i++;
                            if (i > DsTrans.Tables[0].Rows.Count)
                                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0] as DataRecord;
                            else
                                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[i] as DataRecord;
                        }
                        catch
                        {
                            oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0] as DataRecord;
                        }
                        oBrowse.DataGrid.Focus();
                    }
                }

                // The update button is enabled only while the view returns at least one row.
                if (tb != null)
                {
                    if (numRecord == 0)
                        (tb.Items[4] as JalroTra.ToolBarButton).IsEnabled = false;
                    else
                        (tb.Items[4] as JalroTra.ToolBarButton).IsEnabled = true;
                }

                // Shown last, after all handlers and buttons are in place.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "Jalveno_0";
                    oBrowse.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        void ToolBar_Cm_Moi()
        {
            Them();
        }
        void ToolBar_Cm_Xoa()
        {
            Xoa();
        }
        void ToolBar_Cm_Copy()
        {
            Copy();
        }
        void ToolBar_Cm_Sua()
        {
            Sua();
        }
        /// <summary>
        /// Reads M_LAN fresh from the options and upper-cases it. This local value hides the
        /// inherited field. "V" selects the Vbrowse1 layout and anything else selects Ebrowse1.
        /// </summary>
        private string GetTableShow()
        {
            string M_LAN = SysObj.GetOption("M_LAN").ToString().ToUpper();
            string Tbrow = string.Empty;
            switch (M_LAN)
            {
                case "V":
                    Tbrow = CommandInfo["Vbrowse1"].ToString();
                    break;
                default:
                    Tbrow = CommandInfo["Ebrowse1"].ToString();
                    break;
            }
            return Tbrow;
        }

        /// <summary>
        /// Snapshots the activated record's cell values. The array is sized once, from the first
        /// record activated.
        /// </summary>
        void DataGrid_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            DataRecord record = e.Record as DataRecord;
            if (arraySeletedCells == null) arraySeletedCells = new object[record.Cells.Count];
            for (int i = 0; i < arraySeletedCells.Length; i++) arraySeletedCells[i] = record.Cells[i].Value;
        }
        /// <summary>
        /// Keys are read from Keyboard state rather than e.Key: Ctrl+A ticks all rows, Ctrl+U
        /// clears them, Ctrl+F4 copies, Ctrl+N adds, Shift+U uploads and a plain Space toggles the
        /// active row. The event is never marked handled, so the key still reaches the grid.
        /// </summary>
        void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (Keyboard.IsKeyDown(Key.A)) SelectAll(true);
                if (Keyboard.IsKeyDown(Key.U)) SelectAll(false);
                if (Keyboard.IsKeyDown(Key.F4)) Copy();
                if (Keyboard.IsKeyDown(Key.N)) Them();
            }
            if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                if (Keyboard.IsKeyDown(Key.U)) UploadEI();
            }
            if (Keyboard.Modifiers == ModifierKeys.None)
                if (Keyboard.IsKeyDown(Key.Space)) SelectEntry();
        }
        void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallReport(false);
        }
        /// <summary>
        /// Set true only by updatestatus and false by the failure paths. UploadEI does not reset it
        /// on entry, so the closing message depends on the last value any earlier step set.
        /// </summary>
        private bool stUpload;
        /// <summary>
        /// Uploads the tagged rows to the e-invoice service, one call per unit account returned by
        /// inforConnectService. It stops at the first failure and clears all tags.
        /// </summary>
        private void UploadEI()
        {
            try
            {
                if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell.EndEditMode();
                if (oBrowse.DataGrid.ActiveRecord != null) (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();

                DataTable tbinsert = null;
                DataRow[] rowsinsert = null;


                tbinsert = DsTrans.Tables[0].Copy();
                tbinsert.DefaultView.RowFilter = "tag=1";
                tbinsert = tbinsert.DefaultView.ToTable();

                rowsinsert = tbinsert.Select();

                // The value of option M_PROXY_SERVER is passed to EIUpdateCustomer as its user
                // argument.
                string user = SysObj.GetOption("M_PROXY_SERVER").ToString().Trim();
                if (rowsinsert.Count() == 0)
                {
                    stUpload = false;
                    ExMessageBox.Show(3050, SysObj, "Chọn khách hàng trước khi cập nhật!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    // With exactly one tagged row its key becomes _valrec, so the dmkh check below
                    // and the later reload both target it. With several, _valrec keeps its earlier
                    // value.
                    if (rowsinsert.Count() == 1)
                        _valrec = rowsinsert[0][SqlTableKey].ToString();

                    DataSet ds = new DataSet();
                    cmd = new SqlCommand();
                    cmd.CommandText = "EXEC inforConnectService @ma_dvcs";
                    cmd.Parameters.Add("@ma_dvcs", SqlDbType.Char).Value = SysObj.M_ma_dvcs.ToString();
                    ds = SysObj.ExcuteReader(cmd);
                    // The procedure's second table must have rows before anything is sent. Its
                    // first table supplies one account row per unit.
                    if (ds.Tables[1].Rows.Count == 0)
                    {
                        ExMessageBox.Show(3011, SysObj, "Chưa có khai báo tài khoản HĐĐT với đơn vị truy cập!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Information);
                        SelectAll(false);
                        return;
                    }

                    // Only the _valrec key is checked against dmkh, not every tagged row.
                    if (!string.IsNullOrEmpty(_valrec))
                    {
                        cmd = new SqlCommand();
                        cmd.CommandText = "SELECT * FROM dmkh WHERE ma_kh = @ma_kh";
                        cmd.Parameters.Add("@ma_kh", SqlDbType.Char).Value = _valrec;
                        DataSet dst = SysObj.ExcuteReader(cmd);
                        if (dst.Tables[0].Rows.Count == 0)
                        {
                            ExMessageBox.Show(1211, SysObj, "Mã khách hàng chưa được khai báo trong danh mục khách hàng!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Information);
                            SelectAll(false);
                            return;
                        }
                    }

                    int numofrow = ds.Tables[0].Rows.Count;

                    // Each unit row gets only the tagged rows whose ma_dvcs equals its n_ma_dvcs.
                    // If the procedure returns units A and B and all tagged rows belong to A, only
                    // A's call is made.
                    for (int i = 0; i < numofrow; i++)
                    {
                        // tbinsert was copied before the loop, so updatestatus reloading DsTrans
                        // does not change which rows later units send.
                        DataTable tblDvcs = tbinsert.Copy();
                        tblDvcs.DefaultView.RowFilter = "ma_dvcs='" + ds.Tables[0].Rows[i]["n_ma_dvcs"].ToString() + "'";
                        tblDvcs.DefaultView.RowFilter += " AND tag=1";
                        tblDvcs = tblDvcs.DefaultView.ToTable();
                        DataRow dtr = ds.Tables[0].Rows[i];
                        if (tblDvcs.Rows.Count > 0)
                        {
                            String lin_addr = SysObj.GetSysVar("M_LINK_HDDT").ToString().Trim();
                            string user_login = dtr["ten_tk"].ToString();
                            string password_login = dtr["mk_tk"].ToString();
                            // A non-numeric service value makes int.Parse throw, and the outer
                            // catch only logs it.
                            int Partner = int.Parse(dtr["dich_vu_hddt"].ToString());
                            string user_adm = dtr["ten_tk_hddt"].ToString();
                            string password_adm = dtr["mk_tk_hddt"].ToString();
                            string url1 = dtr["url_hddt1"].ToString();
                            string url2 = dtr["url_hddt2"].ToString();
                            string url3 = dtr["url_hddt3"].ToString();
                            string User_BKHD = dtr["user_hddt"].ToString();
                            string PassWord_BKHD = dtr["pass_hddt"].ToString();

                            int Invoice_Form = 0;
                            string LanguageID = M_LAN;

                            DataSet DsDVCS = new DataSet();

                            DataTable dt = new DataTable();

                            dt.Columns.Add(new DataColumn("ten_kh", typeof(System.String)));
                            dt.Columns.Add(new DataColumn("ma_kh", typeof(System.String)));
                            dt.Columns.Add(new DataColumn("tk_kh_dn", typeof(System.String)));
                            dt.Columns.Add(new DataColumn("ma_so_thue", typeof(System.String)));
                            dt.Columns.Add(new DataColumn("dia_chi", typeof(System.String)));
                            dt.Columns.Add(new DataColumn("ten_tk_nh", typeof(System.String)));
                            dt.Columns.Add(new DataColumn("ngan_hang", typeof(System.String)));
                            dt.Columns.Add(new DataColumn("so_tk_nh", typeof(System.String)));
                            dt.Columns.Add(new DataColumn("e_mail", typeof(System.String)));
                            dt.Columns.Add(new DataColumn("Fax", typeof(System.String)));
                            dt.Columns.Add(new DataColumn("dien_thoai", typeof(System.String)));
                            dt.Columns.Add(new DataColumn("nguoi_lien_he", typeof(System.String)));
                            dt.Columns.Add(new DataColumn("nguoi_dai_dien", typeof(System.String)));
                            dt.Columns.Add(new DataColumn("loai_kh", typeof(System.String)));
                            dt.Columns.Add(new DataColumn("is_mail", typeof(System.String)));

                            int numofrow1 = tblDvcs.Rows.Count;
                            for (int j = 0; j < numofrow1; j++)
                            {
                                DataRow dtr1 = dt.NewRow();
                                dtr1["ma_kh"] = tblDvcs.Rows[j]["ma_kh"];
                                dtr1["ten_kh"] = tblDvcs.Rows[j]["ten_kh"];
                                dtr1["tk_kh_dn"] = tblDvcs.Rows[j]["ten_tk_hddt"];
                                // A tax code of "-" is sent as empty.
                                if (tblDvcs.Rows[j]["ma_so_thue"].ToString().Trim() != "-") dtr1["ma_so_thue"] = tblDvcs.Rows[j]["ma_so_thue"];
                                else dtr1["ma_so_thue"] = string.Empty;
                                dtr1["dia_chi"] = tblDvcs.Rows[j]["dia_chi"];
                                dtr1["ten_tk_nh"] = tblDvcs.Rows[j]["ten_tk_nh"];
                                dtr1["ngan_hang"] = tblDvcs.Rows[j]["ngan_hang"];
                                dtr1["so_tk_nh"] = tblDvcs.Rows[j]["so_tk_nh"];
                                // The column was added as "Fax". DataTable column lookup falls
                                // back to a case-insensitive match, so "fax" reaches it.
                                dtr1["fax"] = tblDvcs.Rows[j]["fax"];
                                dtr1["dien_thoai"] = tblDvcs.Rows[j]["dien_thoai"];
                                dtr1["nguoi_lien_he"] = tblDvcs.Rows[j]["nguoi_lien_he"];
                                dtr1["nguoi_dai_dien"] = tblDvcs.Rows[j]["nguoi_dai_dien"];
                                dtr1["e_mail"] = tblDvcs.Rows[j]["e_mail"];
                                dtr1["loai_kh"] = tblDvcs.Rows[j]["loai_kh"];
                                // "1" when the e-mail trims to non-empty, else "0".
                                dtr1["is_mail"] = string.IsNullOrEmpty(tblDvcs.Rows[j]["e_mail"].ToString().Trim()) ? "0" : "1";
                                dt.Rows.Add(dtr1);
                            }
                            DsDVCS.Tables.Add(dt);

                            DataSet xmlInvoiceXML = new DataSet();
                            try
                            {
                                xmlInvoiceXML = EInvoice.EIUpdateCustomer(Partner, user, url1, url2, url3, user_adm, password_adm, User_BKHD, PassWord_BKHD, DsDVCS, Invoice_Form, LanguageID, (M_SD_TOKEN.Equals("0") ? false : true), lin_addr, user_login, password_login);
                            }
                            catch (Exception ex)
                            {
                                ExMessageBox.Show(4003, SysObj, "[" + ex.Message + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Information);
                                SelectAll(false);
                                stUpload = false;
                                return;
                            }

                            // An empty first table is treated as success. Otherwise column 1 of
                            // its first row is shown, and the remaining units are skipped.
                            if (xmlInvoiceXML.Tables[0].Rows.Count.Equals(0))
                            {
                                updatestatus(dt);
                            }
                            else
                            {
                                SelectAll(false);
                                stUpload = false;
                                ExMessageBox.Show(4000, SysObj, "[" + xmlInvoiceXML.Tables[0].Rows[0][1].ToString() + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Information);
                                return;
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            // The success message is suppressed when EInfo.Partner is 4, where uploads follow an
            // edit without a prompt.
            if (stUpload == true && EInfo.Partner != 4)
                ExMessageBox.Show(3090, SysObj, "Cập nhật khách hàng thành công!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void updatestatus(DataTable tbinsert)
        {
            string wList = "";
            SqlCommand cSqlCmd = new SqlCommand();
            int numofrow = tbinsert.Rows.Count;
            for (int i = 0; i < numofrow; i++)
            {
                wList = wList + "@ma_kh" + i + ",";
                cSqlCmd.Parameters.Add("@ma_kh" + i, SqlDbType.Char).Value = tbinsert.Rows[i]["ma_kh"].ToString().Trim();
            }
            cSqlCmd.CommandText = string.Format("UPDATE {0} SET {1} = 1 WHERE {2} in ({3})", sqlTableUpdateName, "status", "ma_kh", wList.Remove(wList.Length - 1));
            SysObj.ExcuteNonQuery(cSqlCmd);


            // Reloads so the new status shows, then clears the tags so the same rows are not sent
            // again.
            CallReport(false);
            SelectAll(false);

            stUpload = true;
        }

    }
}
