/*
 * Runs a maintenance screen for voucher books (table dmqs) inside a host framework. Run reads
 * language and system options, builds a FrameBrowse grid, maps keyboard and toolbar events onto
 * view, edit, add, copy, change-code and delete handlers, and then shows the grid modally. Each
 * handler starts only while the shared static currActionTask is None. It then records the selected
 * key in currSqlTableKey and a window title, and calls showWindow, which opens newForm once
 * permission is confirmed. GetRow builds its query from those same static fields, and
 * Extend_oBrowse_Command enters this flow from outside with a caller-supplied mode and key.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using JalroTra;
using SmDefine;
using LordeVik;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FrameBrowse;
using SmReport;
using SysLib;
using Sql = JalroTra.Sql;

namespace SOLVILOR
{
	public class StartUp : JalroTra.StartupBase
	{
		/// <summary>
		/// Menu command row loaded in Run: "bar" or "bar2" gives the grid title by language, and
		/// "rep_file" names the report that In previews.
		/// </summary>
		public static DataRow CommandInfo;
		/// <summary>
		/// Grid host created in Run; showWindow checks it for null before reloading, because
		/// Extend_oBrowse_Command can open the form without Run having built a grid.
		/// </summary>
		public static FrameBrowse oBrowse;
        /// <summary>
        /// Base table used by delete, ChangeListID and the CheckDeleteListId call; reads for DoiMa
        /// and Extend_oBrowse_Command go through the view instead.
        /// </summary>
        public static string sqlTableName = "dmqs";
        public static string M_Ma_dm = "dmqs";
        public static string sqlTableView = "v_dmqs";
        /// <summary>
        /// May list several key columns separated by ';': GetRow splits it and matches each name by
        /// position to the ';'-separated values in currSqlTableKey.
        /// </summary>
        public static string SqlTableKey = "ma_qs";
        public static string SqlTableObjectName = "ten_qs";
        /// <summary>
        /// Display label for messages and captions; Run replaces it according to M_LAN.
        /// </summary>
        public static string TableName = "quyển sổ";
        /// <summary>
        /// Shared mode flag: handlers start only while it is None, and GetRow returns an empty
        /// result shape when it is Add.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        public static string currSqlTableKey = String.Empty;
        public static string titleWindow = String.Empty;
        public static bool IsLoadFromLookUp = false;
		public static DataRow LastEditRow = null;
		/// <summary>
		/// Set to true before each dialog that the grid handlers open.
		/// </summary>
		public static bool IsCancel= true ;
		public static string M_TT_AD_HDDT;
		/// <summary>
		/// Read from system variables in Run, trimmed, and forced to "0" when blank.
		/// </summary>
		public static string M_QS_MAU_TU_IN;

        /// <summary>
        /// M_LAN "V" selects Vietnamese texts throughout; any other value selects English. An
        /// exception anywhere in setup is logged and the grid is not shown.
        /// </summary>
        public override void Run()
        {
            JalroTra.StartupBase.Namespace = "SOLVILOR";
            try
            {
                JalroTra.StartupBase.M_LAN = (SysObj.GetOption("M_LAN")).ToString();
                CommandInfo = SysFunc.GetCommandInfo(SysObj, JalroTra.StartupBase.Menu_Id);
                M_TT_AD_HDDT = (SysObj.GetOption("M_TT_AD_HDDT")).ToString();
                M_QS_MAU_TU_IN = (SysObj.GetSysVar("M_QS_MAU_TU_IN")).ToString().Trim();

                // The browse is created for the "dmqs" list code; CommandInfo must already be
                // loaded because the title line reads it.
                oBrowse = new FrameBrowse(SysObj, M_Ma_dm);
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(JalroTra.StartupBase.M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

                TableName = JalroTra.StartupBase.M_LAN.Equals("V") ? "quyển sổ" : "book no.";
                if (M_QS_MAU_TU_IN == "")
                {
                    M_QS_MAU_TU_IN = "0";
                }
                // Key map: F2 view, F3 edit, F4 add, Ctrl+F4 copy, F6 change code, F8 delete; the
                // toolbar commands route to the same private methods.
                oBrowse.F2 += oBrowse_F2;
                oBrowse.F3 += oBrowse_F3;
                oBrowse.F4 += oBrowse_F4;
                oBrowse.Ctrl_F4 += oBrowse_Ctrl_F4;
                oBrowse.F6 += oBrowse_F6;
                oBrowse.F8 += oBrowse_F8;
                oBrowse.frmBrw.ToolBar.Cm_Moi += ToolBar_Cm_Moi;
                oBrowse.frmBrw.ToolBar.Cm_Sua += ToolBar_Cm_Sua;
                oBrowse.frmBrw.ToolBar.Cm_Xoa += ToolBar_Cm_Xoa;
                oBrowse.frmBrw.ToolBar.Cm_Copy += ToolBar_Cm_Copy;
                oBrowse.frmBrw.ToolBar.Cm_DoiMa += ToolBar_Cm_DoiMa;
                oBrowse.frmBrw.LanguageID = "SOLVILOR_2";
                // Blocks until the grid window closes, so every edit happens inside this call.
                oBrowse.ShowDialog();

            }
            catch (Exception ex)
            { ErrorLog.CatchMessage(ex); }
        }
        private void oBrowse_Ctrl_F4(object sender, EventArgs e)
        { Copy(); }

        private void ToolBar_Cm_Copy()
        { Copy(); }

        /// <summary>
        /// Copies the selected record: the trimmed key of the source row is kept so the form opened
        /// by showWindow can be told which row to copy. Unlike view and edit, no RecordType check
        /// is made here.
        /// </summary>
        private void Copy()
        {
            if (currActionTask == ActionTask.None && oBrowse.ActiveRecord != null)
            {
                currActionTask = ActionTask.Copy;
                currSqlTableKey = (oBrowse.ActiveRecord.Cells[SqlTableKey].Value).ToString().Trim();
                titleWindow = JalroTra.StartupBase.M_LAN.Equals("V") ? "Thêm quyển chứng từ" : "Add new voucher book";
                showWindow();
                // After the dialog closes, the grid is reloaded at LastEditRow whenever it is set,
                // in addition to the reload showWindow may already have done.
                if (LastEditRow != null)
                    oBrowse.frmBrw.ReloadData(LastEditRow);
            }
        }

        private void ToolBar_Cm_DoiMa()
        { DoiMa(); }

        private void ToolBar_Cm_In()
        { In(); }

        private void ToolBar_Cm_Xoa()
        { Xoa(); }

        private void ToolBar_Cm_Sua()
        { Sua(); }

        private void ToolBar_Cm_Moi()
        { Them(); }

        /// <summary>
        /// Opens the selected row read-only; group or filter rows are rejected by the RecordType
        /// check because they have no key cell.
        /// </summary>
        private void oBrowse_F2(object sender, EventArgs e)
        {
            if (currActionTask == ActionTask.None && oBrowse.ActiveRecord != null && oBrowse.ActiveRecord.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord)
            {
                IsCancel = true;
                currActionTask = ActionTask.View;
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
                titleWindow = JalroTra.StartupBase.M_LAN.Equals("V") ? "Xem thông tin quyển chứng từ" : "View voucher book information";
                showWindow();
            }
        }

        private void oBrowse_F3(object sender, EventArgs e)
        { Sua(); }

        /// <summary>
        /// Opens the selected data row for editing, taking its untrimmed key cell as
        /// currSqlTableKey.
        /// </summary>
        private void Sua()
        {
            if (currActionTask == ActionTask.None && oBrowse.ActiveRecord != null && oBrowse.ActiveRecord.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord)
            {
                IsCancel = true;
                currActionTask = ActionTask.Edit;
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
                titleWindow =  JalroTra.StartupBase.M_LAN.Equals("V") ? "Sửa thông tin quyển chứng từ" : "Edit voucher book info";
                showWindow();
            }
        }

        /// <summary>
        /// Re-points user-to-book links from one code to another. Both codes are trimmed, and the
        /// match uses LIKE, so '%' or '_' in oldQs act as wildcards. Errors, including a null
        /// argument, are logged and not rethrown.
        /// </summary>
        public static void UpdateDmuserqs(string newQs, string oldQs)
        {            
            try
            {
                SqlCommand cmd = new SqlCommand("Update dmuserqs set ma_qs = @newQs where ma_qs like @oldQs");
                cmd.Parameters.Add("@newQs", SqlDbType.VarChar).Value = newQs.Trim();
                cmd.Parameters.Add("@oldQs", SqlDbType.VarChar).Value = oldQs.Trim();
                Sql.ExcuteNonQuery(cmd);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void oBrowse_F4(object sender, EventArgs e)
        { Them(); }

        /// <summary>
        /// Adding needs no selected row; the current row's trimmed key, or "" when there is none,
        /// is still stored, while GetRow ignores the key in Add mode.
        /// </summary>
        private void Them()
        {
            if (currActionTask == ActionTask.None)
            {
                IsCancel = true;
                currActionTask = ActionTask.Add;
                currSqlTableKey = (oBrowse.ActiveRecord == null ? "" : oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim());
                titleWindow = JalroTra.StartupBase.M_LAN.Equals("V") ? "Thêm quyển chứng từ" : "Add new voucher book ";
                showWindow();
            }
        }

        private void oBrowse_F6(object sender, EventArgs e)
        { DoiMa(); }

        /// <summary>
        /// Changes the code of the selected book unless the row is a filter row or the book is tied
        /// to invoice management. The row is re-read from the view so that the invoice flags are
        /// current.
        /// </summary>
        private void DoiMa()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null)
                return;

            Infragistics.Windows.DataPresenter.DataRecord activeRow = oBrowse.ActiveRecord;

            if (activeRow is Infragistics.Windows.DataPresenter.FilterRecord)
                return;

            currSqlTableKey = activeRow.Cells[SqlTableKey].Value.ToString();

            DataTable dt = GetRow(sqlTableView);
            bool hasQshddt = false;
            // Example: is_hddt "1" with from_dmqs "1" means an electronic-invoice book is
            // declared, so message 6695 is shown and nothing changes.
            if (dt.Rows[0]["is_hddt"].ToString().Trim().Equals("1") && dt.Rows[0]["from_dmqs"].ToString().Trim().Equals("1"))
            {
                hasQshddt = true;
                ExMessageBox.Show(6695, "Quyển có khai báo quyển hóa đơn điện tử, không đổi mã được!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                return;
            }

            // Example: mau_hd "01GTKT" with is_hddt "2" and from_dmqs "1" is refused with message
            // 6195; is_hddt "3" passes this check.
            if (!String.IsNullOrEmpty(dt.Rows[0]["mau_hd"].ToString().Trim()) && !hasQshddt && !dt.Rows[0]["is_hddt"].ToString().Trim().Equals("3") && dt.Rows[0]["from_dmqs"].ToString().Trim().Equals("1"))
            {
                ExMessageBox.Show(6195, "Ký hiệu thuộc quản lý hóa đơn, không đổi mã được!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                return;
            }

            // Caption and name column for the change-code dialog depend on language: the
            // Vietnamese caption applies Cat_Dau to TableName, and the English one uses ten_qs2 as
            // its name field.
            String caption = JalroTra.StartupBase.M_LAN.Equals("V") ? "Doi ma " + SysFunc.Cat_Dau(TableName) : "Change " + TableName + " code";
            String[] arrFieldEndLabel = { caption, (JalroTra.StartupBase.M_LAN.Equals("V") ? "ten_qs" : "ten_qs2") };
            SysFunc.ChangeListID(SysObj, sqlTableName, oBrowse, SqlTableKey, arrFieldEndLabel);
        }

        private void oBrowse_F7(object sender, EventArgs e)
        { In(); }

        /// <summary>
        /// Prints the list: it selects the browse's full_field columns from the view, passes the
        /// grid's current data and that DataSet to DSCopyWithFilter under table name "Table", and
        /// then previews the report named by rep_file.
        /// </summary>
        private void In()
        {
            SqlCommand cmd = new SqlCommand("select " + SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()) + " from " + sqlTableView);
            DataSet ds = Sql.ExcuteReader(cmd);

            ReportManager rp = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.GetAllData(), ref ds, "Table");
            rp.Preview(ds);
        }

        private void oBrowse_F8(object sender, EventArgs e)
        { Xoa(); }

        /// <summary>
        /// Deletes the selected book after checking the permission and the result of the reference
        /// check. currActionTask is set to Delete only for this call and is reset to None at the
        /// end, whatever the outcome.
        /// </summary>
        private void Xoa()
        {
            if (currActionTask == ActionTask.None && oBrowse.ActiveRecord != null && oBrowse.ActiveRecord.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord)
            {
                IsCancel = true;

                bool isBrowseReload = false;
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
                currActionTask = ActionTask.Delete;

                if (SysFunc.CheckPermission(SysObj, currActionTask, JalroTra.StartupBase.Menu_Id))
                {
                    try
                    {
                        //Kiểm tra ràng buộc dữ liệu
                        SqlCommand cmd = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + SqlTableKey + ", @notvalue");
                        cmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = sqlTableName;
                        cmd.Parameters.Add("@" + SqlTableKey, SqlDbType.Char).Value = currSqlTableKey;
                        cmd.Parameters.Add("@notvalue", SqlDbType.VarChar).Value = "cthhd"; ;
                        int refCount = (int)Sql.ExcuteScalar(cmd);
                        if (refCount > 0)
                        {
                            // The confirmation defaults to No; the grid reload is flagged only
                            // when the user answers Yes.
                            if (ExMessageBox.Show(741, "Có chắc chắn xóa không?", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.Yes)
                            {
                                isBrowseReload = true;
                                deleteRowByKey(sqlTableName);
                            }
                        }
                        else
                        {
                            // A result of zero or less means the book is already used, so it is
                            // kept.
                            ExMessageBox.Show(745, "Đã có phát sinh không được xóa!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                        }
                    }
                    catch (SqlException xcp)
                    {
                        ErrorLog.CatchMessage(xcp);
                    }
                }
                else
                {
                    ExMessageBox.Show(750, "Không có quyền xóa [" + TableName + "]!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                }

                currActionTask = ActionTask.None;
                // Reloading only after an actual delete keeps the selection unchanged when nothing
                // was removed.
                if (isBrowseReload)
                {
                    oBrowse.frmBrw.ReloadData();
                }
            }
        }

        /// <summary>
        /// Renames report file codes in dmbc from ma_file_old to ma_file_new with a LIKE match. The
        /// DataSet from the reader is returned, and null is returned when an exception was logged.
        /// </summary>
        public static DataSet UpdateDmbcFromDmmauhd(string ma_file_old, string ma_file_new, string stt_mau_hd)
        {
            DataSet dt = null;
            try
            {
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "UPDATE dmbc SET ma_file = @ma_file_new WHERE ma_file LIKE @ma_file_old;";
                cmd.Parameters.Add("@ma_file_old", SqlDbType.VarChar, 48).Value = ma_file_old;
                cmd.Parameters.Add("@ma_file_new", SqlDbType.VarChar, 48).Value = ma_file_new;
                dt = Sql.ExcuteReader(cmd);
            }
            catch (Exception xcp)
            {
                ErrorLog.CatchMessage(xcp);
            }
            return dt;
        }

        /// <summary>
        /// Runs Proc_InsertDmbc_FromDmmauhd with trimmed arguments and returns its result set, or
        /// null after a logged failure.
        /// </summary>
        public static DataSet InsertDmbcFromDmmauhd(string ma_file, string stt_mau_hd)
        {
            DataSet dt = null;
            try
            {
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "exec [Proc_InsertDmbc_FromDmmauhd] @ma_file, @stt_mau_hd";
                cmd.Parameters.Add("@ma_file", SqlDbType.VarChar, 64).Value = ma_file.Trim();
                cmd.Parameters.Add("@stt_mau_hd", SqlDbType.VarChar, 128).Value = stt_mau_hd.Trim();
                dt = Sql.ExcuteReader(cmd);
            }
            catch (Exception xcp)
            {
                ErrorLog.CatchMessage(xcp);
            }
            return dt;
        }

        /// <summary>
        /// Removes the current book from the base table, and then removes its dmuserqs links and
        /// cthhd rows in one batch. Nothing happens when GetRow finds no row.
        /// </summary>
        private void deleteRowByKey(string tableName)
        {
            try
            {
                DataTable dt = GetRow(tableName);
                if (dt.Rows.Count > 0)
                {
                    ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey, dt.Rows[0], SysObj);
                    //delete dmuserqs,cthhd
                    SqlCommand cmd1 = new SqlCommand("Delete from dmuserqs where ma_qs = @ma_qs;DELETE FROM cthhd WHERE  ma_qs = @ma_qs");
                    // The ma_qs value comes from the row that was read, not from currSqlTableKey,
                    // so the linked deletes use the stored code.
                    cmd1.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = dt.Rows[0]["ma_qs"].ToString();
                    Sql.ExcuteNonQuery(cmd1);

                }
            }
            catch (Exception xcp)
            {
                ErrorLog.CatchMessage(xcp);
            }
        }

        /// <summary>
        /// Entry point for other modules: it opens the book form in the given mode for
        /// Current_Ma_qs using the caller's SysObj. Permission is checked for the mode before
        /// anything else.
        /// </summary>
        public void Extend_oBrowse_Command(SysLib.SysObject SysObj, ActionTask Mode, string Current_Ma_qs)
        {
            JalroTra.StartupBase.M_LAN = (SysObj.GetOption("M_LAN")).ToString();
            currActionTask = Mode;
            if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, JalroTra.StartupBase.Menu_Id))
            {
                DataTable dt;
                // Edit and View first load the book from the view. A missing book gives message
                // 6395, and Edit is refused when mau_hd is set and from_dmqs is not "1". In both
                // cases the mode is reset to None.
                if (Mode == ActionTask.Edit || Mode == ActionTask.View)
                {
                    currSqlTableKey = Current_Ma_qs;
                    dt = GetRow(sqlTableView);
                    if (dt.Rows.Count == 0)
                    {
                        ExMessageBox.Show(6395, "Quyển c.từ không tồn tại!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                        currActionTask = ActionTask.None;
                        return;
                    }
                    if (!String.IsNullOrEmpty(dt.Rows[0]["mau_hd"].ToString().Trim()) && Mode == ActionTask.Edit && !dt.Rows[0]["from_dmqs"].ToString().Trim().Equals("1"))
                    {
                        ExMessageBox.Show(695, "Ký hiệu thuộc quản lý hóa đơn, không xem hoặc sửa được!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                        currActionTask = ActionTask.None;
                        return;
                    }
                }
                
                // Marks that the form was opened from outside the grid; none of the grid handlers
                // set this flag.
                IsLoadFromLookUp = true;
                // Each case stores the caller's SysObj as the shared framework object before
                // showWindow, because showWindow checks permission against it. Any other mode
                // opens nothing and leaves currActionTask set to Mode.
                switch (Mode)
                {
                    case ActionTask.Add:
                        try
                        {
                            JalroTra.StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_qs;
                            titleWindow = JalroTra.StartupBase.M_LAN.Equals("V") ? "Thêm quyển chứng từ" : "Add new voucher book";
                            showWindow();
                        }
                        catch (Exception xcp)
                        {
                            ErrorLog.CatchMessage(xcp);
                            currActionTask = ActionTask.None;
                        }
                        break;
                    case ActionTask.Copy:
                        try
                        {
                            JalroTra.StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_qs;
                            titleWindow = JalroTra.StartupBase.M_LAN.Equals("V") ? "Thêm quyển chứng từ" : "Add new voucher book";
                            showWindow();
                        }
                        catch (Exception xcp)
                        {
                            ErrorLog.CatchMessage(xcp);
                            currActionTask = ActionTask.None;
                        }
                        break;
                    case ActionTask.Edit:
                        try
                        {
                            JalroTra.StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_qs;
                            titleWindow = JalroTra.StartupBase.M_LAN.Equals("V") ? "Sửa thông tin quyển chứng từ" : "Modify information of book";
                            showWindow();
                        }
                        catch (Exception xcp)
                        {
                            ErrorLog.CatchMessage(xcp);
                            currActionTask = ActionTask.None;
                        }
                        break;
                    case ActionTask.View:
                        try
                        {
                            JalroTra.StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_qs;
                            titleWindow = JalroTra.StartupBase.M_LAN.Equals("V") ? "Xem thông tin quyển chứng từ" : "View information of book";
                            showWindow();
                        }
                        catch (Exception xcp)
                        {
                            ErrorLog.CatchMessage(xcp);
                            currActionTask = ActionTask.None;
                        }
                        break;
                }
            }
            else
            {
                // titleWindow still holds whatever title was set last, so the denial text may name
                // an earlier action.
                ExMessageBox.Show(755, "Không có quyền [" + titleWindow.ToLower() + "]!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
        }

        /// <summary>
        /// Checks permission for the current mode a second time, opens newForm read-only for View
        /// and editable for Edit, Copy and Add, and waits for it to close.
        /// </summary>
        private void showWindow()
        {
            if (LorlaNor.SysFunc.CheckPermission(JalroTra.StartupBase.SysObj, currActionTask, JalroTra.StartupBase.Menu_Id))
            {
                newForm _newForm = new newForm();

                switch (currActionTask)
                {
                    case ActionTask.View:
                        _newForm.EnableEditMode(false);
                        break;

                    case ActionTask.Edit:
                        _newForm.EnableEditMode(true);
                        break;

                    case ActionTask.Copy:
                        _newForm.EnableEditMode(true);
                        break;

                    case ActionTask.Add:
                        _newForm.EnableEditMode(true);
                        break;
                }

                _newForm.ShowDialog();
                // View returns at once; for the other modes the grid is moved to LastEditRow only
                // if the form was not cancelled and both LastEditRow and oBrowse exist.
                if (currActionTask == ActionTask.View)
                    return;
                else if (!_newForm.IsCancel && LastEditRow != null && oBrowse != null)
                {
                    oBrowse.frmBrw.ReloadData(LastEditRow);
                }
            }
            else
            {
                // When permission is denied the mode is reset so that the next key press can start
                // a new action.
                ExMessageBox.Show(760, "Không có quyền [" + titleWindow.ToLower() + "]!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
        }

        /// <summary>
        /// Reads the rows matching currSqlTableKey from the named table or view. The parameter
        /// hides the static sqlTableName. Returns null if a SqlException was logged.
        /// </summary>
        public static DataTable GetRow(string sqlTableName)
        {
            DataTable dt = null;
            SqlCommand cmd = new SqlCommand();

            try
            {
                string sqlText = "select * from " + sqlTableName + " where ";

                // In Add mode "1=0" returns an empty table that still has every column, which a
                // new record needs.
                if (currActionTask == ActionTask.Add)
                    sqlText += "1=0";
                else
                {
                    DataTable dtTableFields = ListFunc.GetSqlTableFieldList(JalroTra.StartupBase.SysObj, sqlTableName);
                    String[] arrStrFieldKeyValue = currSqlTableKey.Split(';');
                    String[] arrStrFieldKeyName = SqlTableKey.Split(';');

                    // Example: SqlTableKey "ma_qs" with currSqlTableKey "A01" on v_dmqs gives
                    // "select * from v_dmqs where ma_qs=@ma_qs" with @ma_qs = "A01". Keys "a;b"
                    // with values "1;2" give "a=@a and b=@b".
                    for (int j = 0; j < arrStrFieldKeyName.Count(); j++)
                    {
                        if (j > 0) sqlText += " and";

                        DataRow[] fieldFind = dtTableFields.Select("name='" + arrStrFieldKeyName[j] + "'");
                        sqlText += " " + arrStrFieldKeyName[j] + "=@" + arrStrFieldKeyName[j];
                        // The parameter type comes from the column's "datatype" entry in the
                        // table's field list, so key values are bound as parameters rather than
                        // concatenated into the SQL.
                        cmd.Parameters.Add("@" + arrStrFieldKeyName[j], ListFunc.GetSqlDBType(fieldFind[0]["datatype"].ToString())).Value = arrStrFieldKeyValue[j];
                    }
                }

                cmd.CommandText = sqlText;
                dt = Sql.ExcuteReader(cmd).Tables[0];
            }
            catch (SqlException xcp)
            {
                ErrorLog.CatchMessage(xcp);
            }

            return dt;
        }
	}
}
