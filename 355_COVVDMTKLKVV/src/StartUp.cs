/*
 * Shows a browse grid over the dmtklkvv table and turns its function keys and toolbar buttons into
 * view, edit, add, copy, print and delete actions. Each action runs only when no other action is
 * in progress. It then records its kind in currActionTask and the selected row's composite key in
 * currSqlTableKey, and either opens newForm through showWindow or, for delete, works in place.
 * These static fields are shared state: GetRow reads both of them to build its query, so they must
 * be set before it is called. Run must execute first, because it creates oBrowse and loads
 * CommandInfo, which the other methods use.
 */
using System;
using System.Data;
using System.Windows;
using JalroTra;
using LorlaNor;
using SmReport;
using System.Data.SqlClient;
using LorlaNor.SM.FrameBrowse;
using System.Linq;
using Infragistics.Windows.DataPresenter;

namespace COVVDMTKLKVV
{
    public class StartUp : JalroTra.StartupBase
    {
        //Biến nội bộ
        public static System.Data.DataRow CommandInfo;
        /// <summary>
        /// Run sets this to a language-specific display name, which window titles and permission
        /// messages then reuse.
        /// </summary>
        public static string TableName;
        
        public static string sqlTableName = "dmtklkvv";
        public static string sqlTableView = "v_dmtklkvv";
        /// <summary>
        /// These are the key column names, separated by semicolons. currSqlTableKey holds the
        /// matching values in the same order, and GetRow pairs names with values by index.
        /// </summary>
        public static string SqlTableKey = "tk_lkvv;tk_du";
        public static string SqlTableObjectName = "ten_tk";
        /// <summary>
        /// This works as a busy flag. Every action except printing starts only while it is None.
        /// Xoa always resets it, and showWindow resets it when permission is denied.
        /// </summary>
        public static SmDefine.ActionTask currActionTask = SmDefine.ActionTask.None;
        public static string currSqlTableKey = string.Empty;
        public static string titleWindow = string.Empty;
        public static bool IsLoadFromLookUp = false;
        /// <summary>
        /// Nothing in this class assigns this field. showWindow only reads its first row to refresh
        /// the grid after a saved edit.
        /// </summary>
        public static System.Data.DataTable LastEditTable = null;
        public static string sqlMaDM = string.Empty;
        public static LorlaNor.SM.FrameBrowse.FrameBrowse oBrowse;

        public static string M_IP_TIEN;// Số lẻ hạch toán quy ra VNĐ
        public static string M_IP_TIEN_NT;//Số lẻ hạch toán ngoại tệ
       
        public override void Run()
        {
            Namespace = "COVVDMTKLKVV";

            try
            {
                // An M_LAN of "V" selects the Vietnamese texts, and any other value selects
                // English.
                TableName = M_LAN.Equals("V") ? "tài khoản lũy kế dự án" : "project accumulative account";

                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
                // CommandInfo supplies the window title ("title" or "title2") and the report file
                // later used by In.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                oBrowse = new LorlaNor.SM.FrameBrowse.FrameBrowse(SysObj, sqlTableName);
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["title"].ToString());
                if (M_LAN != "V")
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["title2"].ToString());
                // The key and toolbar handlers are attached before ShowDialog so they are in place
                // as soon as the grid opens.
                oBrowse.F2 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                oBrowse.F4 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.Ctrl_F4 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_Ctrl_F4(oBrowse_Ctrl_F4);
                oBrowse.F7 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.F8 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F8(oBrowse_F8);
                oBrowse.frmBrw.ToolBar.Cm_Moi += ToolBar_Cm_Moi;
                oBrowse.frmBrw.ToolBar.Cm_Sua += ToolBar_Cm_Sua;
                oBrowse.frmBrw.ToolBar.Cm_Xoa += ToolBar_Cm_Xoa;
                oBrowse.frmBrw.ToolBar.Cm_In += ToolBar_Cm_In;
                oBrowse.frmBrw.ToolBar.Cm_Copy += ToolBar_Cm_Copy;
                oBrowse.frmBrw.LanguageID = "COVVDMTKLKVVBrowse";
                oBrowse.ShowDialog();
            }
            catch (Exception ex)
            {
                // Any failure during setup is passed to the error log instead of escaping to
                // App.Application_Startup.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        void oBrowse_Ctrl_F4(object sender, EventArgs e)
        {
            Copy();
        }

        void ToolBar_Cm_Copy()
        {
            Copy();
        }

        void ToolBar_Cm_In()
        {
            In();
        }

        void ToolBar_Cm_Xoa()
        {
            Xoa();

        }

        void ToolBar_Cm_Sua()
        {
            Sua();
        }

        void ToolBar_Cm_Moi()
        {
            Them();
        }

        private void oBrowse_F2(object sender, EventArgs e)
        {
            // Viewing needs an idle state and a selected row. Otherwise the key press is ignored.
            if (currActionTask == SmDefine.ActionTask.None && oBrowse.ActiveRecord != null)
            {
                currActionTask = SmDefine.ActionTask.View;
                currSqlTableKey = "";
                // The selected row's key cells are joined in SqlTableKey order. For example,
                // tk_lkvv "3388 " and tk_du "1111" become "3388;1111;".
                foreach (string str in SqlTableKey.Split(';'))
                {
                    currSqlTableKey += oBrowse.ActiveRecord.Cells[str].Value.ToString().Trim() + ";";
                }
                // This removes the trailing separator, so "3388;1111;" becomes "3388;1111".
                currSqlTableKey = currSqlTableKey.Substring(0, currSqlTableKey.Length - 1);

                titleWindow = M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information";
                showWindow();
            }
        }

        private void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }

        private void Sua()
        {
            if (currActionTask == SmDefine.ActionTask.None && oBrowse.ActiveRecord != null)
            {
                currActionTask = SmDefine.ActionTask.Edit;
                currSqlTableKey = "";
                foreach (string str in SqlTableKey.Split(';'))
                {
                    currSqlTableKey += oBrowse.ActiveRecord.Cells[str].Value.ToString().Trim() + ";";
                }
                currSqlTableKey = currSqlTableKey.Substring(0, currSqlTableKey.Length - 1);

                titleWindow = M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information";
                showWindow();
            }
        }

        private void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }

        private void Them()
        {
            if (currActionTask == SmDefine.ActionTask.None)
            {
                currActionTask = SmDefine.ActionTask.AddNew;
                currSqlTableKey = "";
                // Adding does not require a selected row. Without one, currSqlTableKey stays
                // empty, and GetRow ignores it for AddNew anyway.
                if (oBrowse.ActiveRecord != null)
                {
                    foreach (string str in SqlTableKey.Split(';'))
                    {
                        currSqlTableKey += oBrowse.ActiveRecord.Cells[str].Value.ToString().Trim() + ";";
                    }
                    currSqlTableKey = currSqlTableKey.Substring(0, currSqlTableKey.Length - 1);
                }

                titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName;
                showWindow();
            }
        }

        private void Copy()
        {
            if (currActionTask == SmDefine.ActionTask.None && oBrowse.ActiveRecord != null)
            {
                currActionTask = SmDefine.ActionTask.Copy;
                currSqlTableKey = "";
                foreach (string str in SqlTableKey.Split(';'))
                {
                    currSqlTableKey += oBrowse.ActiveRecord.Cells[str].Value.ToString().Trim() + ";";
                }
                currSqlTableKey = currSqlTableKey.Substring(0, currSqlTableKey.Length - 1);

                // Copy uses the same window title as adding a new record.
                titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName;
                showWindow();
            }
        }

        private void oBrowse_F7(object sender, EventArgs e)
        {
            In();
        }
        private void In()
        {
            // The report rows are ten_tk2 plus the grid's browse fields, read from the view and
            // sorted by tk_lkvv.
            SqlCommand sql = new SqlCommand("select ten_tk2," + SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()) + " from " + sqlTableView + " order by tk_lkvv");
            DataSet dtReport = SysObj.ExcuteReader(sql);
            ReportManager rp = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            rp.Preview(dtReport);
        }

        private void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }

        private void Xoa()
        {
            if (currActionTask == SmDefine.ActionTask.None && oBrowse.ActiveRecord != null)
            {
                currSqlTableKey = "";
                foreach (string str in SqlTableKey.Split(';'))
                {
                    currSqlTableKey += oBrowse.ActiveRecord.Cells[str].Value.ToString().Trim() + ";";
                }
                currSqlTableKey = currSqlTableKey.Substring(0, currSqlTableKey.Length - 1);

                currActionTask = SmDefine.ActionTask.Delete;
                // The permission check uses the Delete task set just above, so it tests the delete
                // right for this menu.
                if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
                {
                    try
                    {
                        // This counts rows in lkvv for the same account pair. Any match means the
                        // pair is already in use and must not be deleted.
                        SqlCommand sqlCommand = new SqlCommand("SELECT COUNT(1) FROM lkvv where tk = @tk AND tk_du = @tk_du");
                        sqlCommand.Parameters.Add("@tk", SqlDbType.Char).Value = oBrowse.ActiveRecord.Cells["tk_lkvv"].Value.ToString().Trim();
                        sqlCommand.Parameters.Add("@tk_du", SqlDbType.Char).Value = oBrowse.ActiveRecord.Cells["tk_du"].Value.ToString().Trim();
                        int count = (int)SysObj.ExcuteScalar(sqlCommand);
                        if (count == 0)
                        {
                            // The confirmation defaults to No, so only an explicit Yes deletes the
                            // row.
                            if (ExMessageBox.Show(3840, SysObj, "Có chắc chắn xóa không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                            {
                                deleteRowByKey(sqlTableName);
                            }
                        }
                        else
                        {
                            ExMessageBox.Show(3845, SysObj, "Đã có phát sinh không được xóa!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                    catch (SqlException ex)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                }
                else
                {
                    ExMessageBox.Show(3850, SysObj, "Không có quyền xóa [" + TableName + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                // The busy flag is reset and the grid reloaded on every path, whether the row was
                // deleted, refused or failed.
                currActionTask = SmDefine.ActionTask.None;
                oBrowse.frmBrw.ReloadData();
            }
        }

        private void deleteRowByKey(string tableName)
        {
            // GetRow is called while currActionTask is Delete, so it builds the keyed query rather
            // than the empty AddNew one.
            DataTable row = GetRow(tableName);
            // If GetRow failed (null) or found no row, nothing is deleted.
            if (row != null && row.Rows.Count > 0)
                LordeVik.ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey, row.Rows[0], SysObj);
        }

        private void showWindow()
        {
            // Permission is checked against the task the caller just stored in currActionTask.
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                newForm frm = new newForm();
                // View opens the form read-only, while Edit, Copy and AddNew open it editable.
                switch (currActionTask)
                {
                    case SmDefine.ActionTask.View:
                        {
                            frm.EnableEditMode(false);
                            break;
                        }
                    case SmDefine.ActionTask.Edit:
                        {
                            frm.EnableEditMode(true);
                            break;
                        }
                    case SmDefine.ActionTask.Copy:
                        {
                            frm.EnableEditMode(true);
                            break;
                        }
                    case SmDefine.ActionTask.AddNew:
                        {
                            frm.EnableEditMode(true);
                            break;
                        }
                }

                frm.ShowDialog();
                // The grid is refreshed from LastEditTable's first row only after a non-view
                // dialog that was not cancelled and when LastEditTable is set.
                if (currActionTask != SmDefine.ActionTask.View)
                    if (!frm.IsCancel && LastEditTable != null && oBrowse != null)
                        oBrowse.frmBrw.ReloadData(LastEditTable.Rows[0]);
            }
            else
            {
                ExMessageBox.Show(3860, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // After a refusal the flag goes back to None so that later actions can run.
                currActionTask = SmDefine.ActionTask.None;
            }
        }

        //Ham lay Record cua Key
        public static System.Data.DataTable GetRow(string sqlTableName)
        {
            DataTable dt = null;
            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
            try
            {
                // The query reads from the view, but the parameter types come from the base
                // table's schema.
                string strSelect = "select * from " + sqlTableView + " where ";
                // For AddNew, "1=0" matches nothing, so the result is an empty table that still
                // has the view's columns.
                if (currActionTask == SmDefine.ActionTask.AddNew)
                    strSelect += "1=0";
                else
                {
                    DataTable dtSchema = LordeVik.ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);
                    string[] keyValue = currSqlTableKey.Split(';');
                    string[] keyNames = SqlTableKey.Split(';');
                    // Each key name adds a typed parameter. For keys "tk_lkvv;tk_du" the clause
                    // becomes " tk_lkvv=@tk_lkvv and tk_du=@tk_du", with values taken from
                    // currSqlTableKey by the same index.
                    for (int n = 0; n < keyNames.Length; n++)
                    {
                        if (n > 0) strSelect += " and";
                        // The key's entry in the table schema supplies its datatype, which
                        // GetSqlDBType maps to the parameter's SqlDbType.
                        DataRow[] dr = dtSchema.Select("name='" + keyNames[n] + "'");
                        strSelect += " " + keyNames[n] + "=@" + keyNames[n];
                        cmd.Parameters.Add("@" + keyNames[n],
                            LordeVik.ListFunc.GetSqlDBType(dr[0]["datatype"].ToString())).Value = keyValue[n];
                    }
                }
                cmd.CommandText = strSelect;
                dt = SysObj.ExcuteReader(cmd).Tables[0];
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                // On a SqlException the error is logged and dt stays null, which deleteRowByKey
                // checks for.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            return dt;
        }
    }
}
