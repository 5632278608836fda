using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using SmErrorLib;
using LorlaNor;
using JalroTra;
using SmReport;
using SmDefine;
using Infragistics.Windows.DataPresenter;
using LorlaNor.SM.FrameBrowse;

namespace Caku
{
    /// <summary>
    /// Danh mục khế ước: the browse of dmku with view (F2), edit (F3), add (F4), copy (Ctrl+F4),
    /// change code (F6), print (F7) and delete (F8). newForm and frmChangeListId read the state
    /// kept here.
    /// </summary>
    public class StartUp : StartupBase
    {
        public static string sqlTableListName = "dmku0";
        public static string sqlTableName = "dmku";
        public static string sqlTableView = "v_dmku";
        public static string SqlTableKey = "ma_ku";
        public static string SqlTableObjectName = "ten_ku";
        public static string TableName = "khế ước";

        public static ActionTask currActionTask = ActionTask.None;
        public static string currSqlTableKey = string.Empty;
        public static string titleWindow = string.Empty;
        public static DataRow CommandInfo;

        // The table newForm last saved; null when nothing was saved.
        public static DataTable LastEditTable = null;
        public static FrameBrowse oBrowse;

        public override void Run()
        {
            StartupBase.Namespace = "Caku";
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, Menu_Id);
                oBrowse = new FrameBrowse(StartupBase.SysObj, sqlTableListName);

                oBrowse.frmBrw.Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) :
                    SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

                TableName = M_LAN.Equals("V") ? "khế ước" : "loan contract";

                oBrowse.F2 += new FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                oBrowse.F4 += new FrameBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.Ctrl_F4 += new FrameBrowse.GridKeyUp_Ctrl_F4(oBrowse_Ctrl_F4);
                oBrowse.F6 += new FrameBrowse.GridKeyUp_F6(oBrowse_F6);
                oBrowse.F7 += new FrameBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.F8 += new FrameBrowse.GridKeyUp_F8(oBrowse_F8);
                oBrowse.frmBrw.ToolBar.Cm_Copy += new ListToolBar.Execute(Copy);
                oBrowse.frmBrw.ToolBar.Cm_DoiMa += new ListToolBar.Execute(DoiMa);
                oBrowse.frmBrw.ToolBar.Cm_In += new ListToolBar.Execute(In);
                oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(Them);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(Sua);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(Xoa);

                oBrowse.frmBrw.LanguageID = "Caku_1";

                oBrowse.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void oBrowse_F2(object sender, EventArgs e)
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            currActionTask = ActionTask.View;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            titleWindow = M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information";
            showWindow();
        }

        private void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }

        private void Sua()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            currActionTask = ActionTask.Edit;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            titleWindow = M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information";
            showWindow();
        }

        private void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }

        private void Them()
        {
            if (currActionTask != ActionTask.None) return;
            currActionTask = ActionTask.Add;
            // newForm numbers a new code from the current key, so it is taken from a data row only.
            currSqlTableKey = oBrowse.ActiveRecord != null && oBrowse.ActiveRecord.RecordType == RecordType.DataRecord ?
                oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim() : "";
            titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName;
            showWindow();
        }

        private void oBrowse_Ctrl_F4(object sender, EventArgs e)
        {
            Copy();
        }

        private void Copy()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            currActionTask = ActionTask.Copy;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName;
            showWindow();
        }

        private void oBrowse_F6(object sender, EventArgs e)
        {
            DoiMa();
        }

        private void DoiMa()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            DataRecord record = oBrowse.ActiveRecord;
            record.Cells[SqlTableKey].Value = record.Cells[SqlTableKey].Value.ToString().Trim();
            string title = M_LAN.Equals("V") ? "Doi ma " + TableName : "Change " + TableName + " code";
            // The second entry names the column whose value frmChangeListId shows beside the codes.
            string[] titleAndName = { title, M_LAN.Equals("V") ? "ten_ku" : "ten_ku2" };
            ChangeListID(sqlTableName, oBrowse, SqlTableKey, titleAndName);
        }

        private bool ChangeListID(string listId, FrameBrowse browse, string tableKey, string[] titleAndName)
        {
            if (!SysFunc.CheckPermission(StartupBase.SysObj, ActionTask.Edit, Menu_Id))
            {
                ExMessageBox.Show(1213, "Không có quyền đổi mã!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            string oldKey = browse.ActiveRecord.Cells[tableKey].Value.ToString().Trim();
            titleAndName[1] = browse.ActiveRecord.Cells[titleAndName[1]].Value.ToString().Trim();

            frmChangeListId frmDoiMa = new frmChangeListId(listId, oldKey, titleAndName);
            frmDoiMa.txtOldValue.Text = oldKey;
            frmDoiMa.txtNewValue.Text = oldKey;
            frmDoiMa.oBrowse = browse;
            return frmDoiMa.ShowDialog() == true;
        }

        private void oBrowse_F7(object sender, EventArgs e)
        {
            In();
        }

        private void In()
        {
            SqlCommand cmd = new SqlCommand("select " + SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()) +
                " from " + sqlTableView);
            DataSet ds = StartupBase.SysObj.ExcuteReader(cmd);
            ReportManager reportManager = new ReportManager(StartupBase.SysObj, CommandInfo["rep_file"].ToString());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.GetAllData(), ref ds);
            reportManager.Preview(ds);
        }

        private void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }

        private void Xoa()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            currActionTask = ActionTask.Delete;
            if (SysFunc.CheckPermission(StartupBase.SysObj, currActionTask, Menu_Id))
            {
                try
                {
                    // As in newForm, a positive result means the code has no transactions yet.
                    SqlCommand cmd = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + SqlTableKey);
                    cmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = sqlTableName;
                    cmd.Parameters.Add("@" + SqlTableKey, SqlDbType.Char).Value = currSqlTableKey;
                    int existStt = (int)StartupBase.SysObj.ExcuteScalar(cmd);
                    if (existStt > 0)
                    {
                        if (ExMessageBox.Show(1630, SysObj, "Có chắc chắn xóa không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                        {
                            DataTable row = GetRow(sqlTableName);
                            if (row != null && row.Rows.Count > 0)
                                LordeVik.ListFunc.deleteRowInDatabaseByKey(sqlTableName, SqlTableKey, row.Rows[0], SysObj);
                        }
                    }
                    else
                        ExMessageBox.Show(1635, SysObj, "Đã có phát sinh không được xóa!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                catch (SqlException ex)
                {
                    ErrorLog.CatchMessage(ex);
                }
            }
            else
                ExMessageBox.Show(1640, SysObj, "Không có quyền xóa [" + TableName + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            currActionTask = ActionTask.None;
            oBrowse.frmBrw.ReloadData();
        }

        private void showWindow()
        {
            if (SysFunc.CheckPermission(StartupBase.SysObj, currActionTask, Menu_Id))
            {
                newForm frmNew = new newForm();
                frmNew.EnableEditMode(currActionTask != ActionTask.View);
                frmNew.ShowDialog();
                if (currActionTask == ActionTask.View)
                {
                    currActionTask = ActionTask.None;
                    return;
                }
                if (!frmNew.IsCancel && LastEditTable != null && LastEditTable.Rows.Count > 0 && oBrowse != null)
                    oBrowse.frmBrw.ReloadData(LastEditTable.Rows[0]);
            }
            else
            {
                ExMessageBox.Show(1650, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            currActionTask = ActionTask.None;
        }

        /// <summary>
        /// The row of the table for currSqlTableKey (';'-separated values for a ';'-separated key),
        /// or an empty table with the columns for Add; null if the query fails.
        /// </summary>
        public static DataTable GetRow(string tableName)
        {
            DataTable table = null;
            SqlCommand cmd = new SqlCommand();
            try
            {
                string sql = "select * from " + tableName + " where ";
                if (currActionTask == ActionTask.Add)
                    sql += "1=0";
                else
                {
                    DataTable fields = LordeVik.ListFunc.GetSqlTableFieldList(StartupBase.SysObj, tableName);
                    string[] keyValues = currSqlTableKey.Split(';');
                    string[] keys = SqlTableKey.Split(';');
                    for (int i = 0; i < keys.Count(); i++)
                    {
                        if (i > 0) sql += " and";
                        DataRow[] field = fields.Select("name='" + keys[i] + "'");
                        sql += " " + keys[i] + "=@" + keys[i];
                        cmd.Parameters.Add("@" + keys[i], LordeVik.ListFunc.GetSqlDBType(field[0]["datatype"].ToString())).Value = keyValues[i];
                    }
                }
                cmd.CommandText = sql;
                table = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return table;
        }

        /// <summary>
        /// False, after a message, when the code nests wrongly: with no parent no other code may be
        /// a prefix of it or start with it; with a parent the code starts with the parent and the
        /// longest existing prefix of it is that parent. The record's own old code is left out.
        /// </summary>
        public static bool CheckMakuMe(string old_ma_ku, string new_ma_ku, string ma_ku_me)
        {
            if (string.IsNullOrEmpty(ma_ku_me))
            {
                SqlCommand cmd = new SqlCommand("select count(*) from dmku where (@new_ma_ku like (rtrim(ma_ku)+'%') or ma_ku like @new_ma_ku+'%') and ma_ku <> @new_ma_ku");
                cmd.Parameters.Add("@new_ma_ku", SqlDbType.NVarChar).Value = new_ma_ku ?? string.Empty;
                if (!string.IsNullOrEmpty(old_ma_ku) && old_ma_ku != new_ma_ku)
                {
                    cmd.CommandText += " and ma_ku <> @old_ma_ku";
                    cmd.Parameters.Add("@old_ma_ku", SqlDbType.NVarChar).Value = old_ma_ku;
                }
                if (Convert.ToInt32(StartupBase.SysObj.ExcuteScalar(cmd)) > 0)
                {
                    ExMessageBox.Show(3611, "Khế ước lồng nhau hoặc khai báo không đúng khế ước mẹ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }
            else
            {
                if (!new_ma_ku.StartsWith(ma_ku_me))
                {
                    ExMessageBox.Show(3612, "Khai báo không đúng mã khế ước mẹ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                SqlCommand cmd = new SqlCommand("select top 1 ma_ku from dmku where (@new_ma_ku like (rtrim(ma_ku)+'%') or ma_ku like @new_ma_ku+'%') and ma_ku <> @new_ma_ku and len(ma_ku) <= len(@new_ma_ku) order by ma_ku desc");
                cmd.Parameters.Add("@new_ma_ku", SqlDbType.NVarChar).Value = new_ma_ku;
                DataSet ds = StartupBase.SysObj.ExcuteReader(cmd);
                string lastParent = ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 ? ds.Tables[0].Rows[0]["ma_ku"].ToString().Trim() : string.Empty;
                if (!lastParent.Equals(ma_ku_me))
                {
                    ExMessageBox.Show(3611, "Khế ước lồng nhau hoặc khai báo không đúng khế ước mẹ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }
            return true;
        }
    }
}
