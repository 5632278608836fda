using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;

using JalroTra;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FrameBrowse;
using LordeVik;
using SysLib;
using SmReport;

namespace FXNHOMCC
{
    /// <summary>
    /// The tool group list (dmnhomcc, keyed nh_cc, named ten_nh_cc): the browse of the list and
    /// newForm for view (F2), edit (F3), add (F4) and copy (Ctrl+F4), print (F7) and delete (F8),
    /// in the pattern of the family's list modules (035_FAPLTS, 063_Glnhtk0). The static fields
    /// hold the state newForm reads and writes while one entry is open.
    /// </summary>
    public class StartUp : StartupBase
    {
        public static string sqlTableName = "dmnhomcc";

        /// <summary>
        /// May hold several key fields separated by ';'; GetRow pairs them by position with the
        /// values in currSqlTableKey.
        /// </summary>
        public static string SqlTableKey = "nh_cc";

        public static string SqlTableObjectName = "ten_nh_cc";

        /// <summary>
        /// None while no entry is open; the browse handlers act only then.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;

        public static string currSqlTableKey = string.Empty;

        public static string titleWindow = string.Empty;

        public static bool IsLoadFromLookUp = false;

        /// <summary>
        /// Set by newForm after a successful save and cleared on cancel; used to refresh the
        /// browse row and returned to lookup callers.
        /// </summary>
        public static DataTable LastEditTable = null;

        public static DataRow CommandInfo;

        public static string TableName = "nhóm công cụ";

        public static FrameBrowse oBrowse;

        public override void Run()
        {
            Namespace = "FXNHOMCC";

            try
            {
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

                oBrowse = new FrameBrowse(SysObj, sqlTableName);

                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString());
                SysFunc.LoadIcon(oBrowse.frmBrw);

                if (!M_LAN.Equals("V")) TableName = "tool group";

                oBrowse.F2 += new FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                oBrowse.F4 += new FrameBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.Ctrl_F4 += new FrameBrowse.GridKeyUp_Ctrl_F4(oBrowse_Ctrl_F4);
                oBrowse.F7 += new FrameBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.F8 += new FrameBrowse.GridKeyUp_F8(oBrowse_F8);

                oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(Them);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(Sua);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(Xoa);
                oBrowse.frmBrw.ToolBar.Cm_In += new ListToolBar.Execute(In);
                oBrowse.frmBrw.ToolBar.Cm_Copy += new ListToolBar.Execute(Copy);

                oBrowse.frmBrw.LanguageID = "FXNHOMCC_1";

                oBrowse.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        void oBrowse_F2(object sender, EventArgs e)
        {
            if (currActionTask == ActionTask.None && oBrowse.ActiveRecord != null)
            {
                currActionTask = ActionTask.View;
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
                titleWindow = M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information";
                showWindow();
            }
        }

        void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }

        private void Sua()
        {
            if (currActionTask == ActionTask.None && oBrowse.ActiveRecord != null)
            {
                currActionTask = ActionTask.Edit;
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
                titleWindow = M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information";
                showWindow();
            }
        }

        void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }

        private void Them()
        {
            if (currActionTask == ActionTask.None)
            {
                currActionTask = ActionTask.Add;
                // The selected row's key is the base for an increased code on add.
                currSqlTableKey = oBrowse.ActiveRecord != null
                                      ? oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim()
                                      : string.Empty;
                titleWindow = (M_LAN.Equals("V") ? "Thêm " : "Add new ") + TableName;
                showWindow();
            }
        }

        void oBrowse_Ctrl_F4(object sender, EventArgs e)
        {
            Copy();
        }

        private void Copy()
        {
            if (currActionTask == ActionTask.None && oBrowse.ActiveRecord != null)
            {
                currActionTask = ActionTask.Copy;
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
                titleWindow = (M_LAN.Equals("V") ? "Thêm " : "Add new ") + TableName;
                showWindow();
            }
        }

        void oBrowse_F7(object sender, EventArgs e)
        {
            In();
        }

        private void In()
        {
            // The report's columns follow the browse's field list; the rows are narrowed to the
            // grid's current data.
            SqlCommand cmd = new SqlCommand("select " + SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()) + " from " + sqlTableName);
            DataSet ds = SysObj.ExcuteReader(cmd);
            ReportManager rep = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.GetAllData(), ref ds, "Table");
            rep.Preview(ds);
        }

        void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }

        private void Xoa()
        {
            if (currActionTask == ActionTask.None && oBrowse.ActiveRecord != null)
            {
                // The key and the Delete mode are set first: GetRow reads both.
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
                currActionTask = ActionTask.Delete;
                if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
                {
                    try
                    {
                        SqlCommand cmd = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + SqlTableKey);
                        cmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = sqlTableName;
                        cmd.Parameters.Add("@" + SqlTableKey, SqlDbType.Char).Value = currSqlTableKey;
                        // Above zero the entry is unused and may be deleted.
                        int result = (int)SysObj.ExcuteScalar(cmd);
                        if (result > 0)
                        {
                            if (ExMessageBox.Show(840, SysObj, "Có chắc chắn xóa không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question,
                                                  MessageBoxResult.No) == MessageBoxResult.Yes)
                            {
                                DataTable tb = GetRow(sqlTableName);
                                if (tb != null && tb.Rows.Count > 0)
                                    ListFunc.deleteRowInDatabaseByKey(sqlTableName, SqlTableKey, tb.Rows[0], SysObj);
                            }
                        }
                        else
                        {
                            ExMessageBox.Show(845, SysObj, "Đã có phát sinh không được xóa!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                    catch (SqlException ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                }
                else
                {
                    ExMessageBox.Show(850, SysObj, "Không có quyền xóa [" + TableName + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                currActionTask = ActionTask.None;
                oBrowse.frmBrw.ReloadData();
            }
        }

        /// <summary>
        /// Entry point for other screens (a lookup's add/edit/view): opens newForm without the
        /// browse and returns LastEditTable.
        /// </summary>
        public DataTable Extend_oBrowse_Command(SysObject SysObj, ActionTask Mode, string Current_Ma_kh)
        {
            currActionTask = Mode;
            LastEditTable = null;
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                IsLoadFromLookUp = true;
                StartupBase.SysObj = SysObj;
                currSqlTableKey = Current_Ma_kh;
                switch (Mode)
                {
                    case ActionTask.Add:
                    case ActionTask.Copy:
                        titleWindow = (M_LAN.Equals("V") ? "Thêm " : "Add new ") + TableName;
                        break;
                    case ActionTask.Edit:
                        titleWindow = M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information";
                        break;
                    case ActionTask.View:
                        titleWindow = M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information";
                        break;
                }
                try
                {
                    showWindow();
                }
                catch (Exception ex)
                {
                    ErrorLog.CatchMessage(ex);
                    currActionTask = ActionTask.None;
                }
            }
            else
            {
                ExMessageBox.Show(855, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu",
                                  MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
            return LastEditTable;
        }

        /// <summary>
        /// Opens newForm for the current mode (read-only for View) and refreshes the browse row
        /// after a save.
        /// </summary>
        private void showWindow()
        {
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                newForm myForm = new newForm();
                myForm.EnableEditMode(currActionTask != ActionTask.View);
                myForm.ShowDialog();
                if (currActionTask == ActionTask.View)
                {
                    currActionTask = ActionTask.None;
                    return;
                }
                if (!myForm.IsCancel && LastEditTable != null && oBrowse != null)
                    oBrowse.frmBrw.ReloadData(LastEditTable.Rows[0]);
            }
            else
            {
                ExMessageBox.Show(860, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
        }

        /// <summary>
        /// Loads the row for currSqlTableKey, or only the columns (no row) on Add. Null if the
        /// query fails.
        /// </summary>
        public static DataTable GetRow(string sqlTableName)
        {
            DataTable tb = null;
            SqlCommand cmd = new SqlCommand();
            try
            {
                string sqlQuery = "select * from " + sqlTableName + " where ";
                if (currActionTask == ActionTask.Add)
                {
                    sqlQuery += "1=0";
                }
                else
                {
                    DataTable fields = ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);
                    string[] keyValue = currSqlTableKey.Split(';');
                    string[] tableKey = SqlTableKey.Split(';');
                    for (int i = 0; i < tableKey.Count(); i++)
                    {
                        if (i > 0) sqlQuery += " and";
                        DataRow[] dr = fields.Select("name='" + tableKey[i] + "'");
                        sqlQuery += " " + tableKey[i] + "=@" + tableKey[i];
                        cmd.Parameters.Add("@" + tableKey[i], ListFunc.GetSqlDBType(dr[0]["datatype"].ToString())).Value = keyValue[i];
                    }
                }
                cmd.CommandText = sqlQuery;
                tb = SysObj.ExcuteReader(cmd).Tables[0];
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return tb;
        }
    }
}
