using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using JalroTra;
using LordeVik;
using LorlaNor;
using LorlaNor.SM.FrameBrowse;
using SmDefine;
using SmErrorLib;

namespace GLPPTGGS
{
    /// <summary>
    /// The list of the exchange-difference methods (loai_cl, the codes dmtk's loai_cl_no /
    /// loai_cl_co point to), after the list StartUp of the built sibling SMDMGD: a FrameBrowse
    /// over the table with F2 view, F3 edit, F4 add, Ctrl+F4 copy and F8 delete, each opening
    /// newForm. No part names the table; it is named as the catalogues of its kind are
    /// (dm + key: dmbac/ma_bac, dmmenu/ma_menu).
    /// </summary>
    public class StartUp : StartupBase
    {
        public static string sqlTableName = "dmloaicl";
        public static string sqlTableView = "dmloaicl";
        public static string SqlTableKey = "loai_cl";
        public static string TableName = "phương pháp tính chênh lệch tỷ giá";
        public static ActionTask currActionTask = ActionTask.None;
        public static string currSqlTableKey = string.Empty;
        public static string titleWindow = string.Empty;
        public static DataRow CommandInfo;
        public static FrameBrowse oBrowse;
        public static DataTable LastEditTable = null;

        public override void Run()
        {
            Namespace = "GLPPTGGS";
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                oBrowse = new FrameBrowse(SysObj, sqlTableName);
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                SysFunc.LoadIcon(oBrowse.frmBrw);
                oBrowse.F2 += new FrameBrowse.GridKeyUp_F2((s, e) => Open(ActionTask.View, "Xem thông tin ", "View "));
                oBrowse.F3 += new FrameBrowse.GridKeyUp_F3((s, e) => Open(ActionTask.Edit, "Sửa thông tin ", "Edit "));
                oBrowse.F4 += new FrameBrowse.GridKeyUp_F4((s, e) => Open(ActionTask.Add, "Thêm ", "Add "));
                oBrowse.Ctrl_F4 += new FrameBrowse.GridKeyUp_Ctrl_F4((s, e) => Open(ActionTask.Copy, "Thêm ", "Add "));
                oBrowse.F8 += new FrameBrowse.GridKeyUp_F8((s, e) => Xoa());
                oBrowse.frmBrw.ToolBar.Cm_Moi += () => Open(ActionTask.Add, "Thêm ", "Add ");
                oBrowse.frmBrw.ToolBar.Cm_Sua += () => Open(ActionTask.Edit, "Sửa thông tin ", "Edit ");
                oBrowse.frmBrw.ToolBar.Cm_Copy += () => Open(ActionTask.Copy, "Thêm ", "Add ");
                oBrowse.frmBrw.ToolBar.Cm_Xoa += () => Xoa();
                oBrowse.frmBrw.LanguageID = "GLPPTGGS_1";
                oBrowse.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>Starts one task on the active row (Add needs none) and opens newForm for it.</summary>
        private void Open(ActionTask task, string titleV, string titleE)
        {
            if (currActionTask != ActionTask.None) return;
            if (task != ActionTask.Add && oBrowse.ActiveRecord == null) return;
            currActionTask = task;
            if (oBrowse.ActiveRecord != null) currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            titleWindow = SysFunc.Cat_Dau(M_LAN.Equals("V") ? titleV + TableName : titleE + "exchange difference method");
            showWindow();
        }

        private void showWindow()
        {
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                newForm newWindow = new newForm();
                newWindow.EnableEditMode(currActionTask != ActionTask.View);
                ActionTask task = currActionTask;
                newWindow.ShowDialog();
                currActionTask = ActionTask.None;
                if (task == ActionTask.View || newWindow.IsCancel || LastEditTable == null) return;
                oBrowse.frmBrw.ReloadData(LastEditTable.Rows[0]);
            }
            else
            {
                ExMessageBox.Show(305, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
        }

        private void Xoa()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            if (!SysFunc.CheckPermission(SysObj, ActionTask.Delete, Menu_Id))
            {
                ExMessageBox.Show(1820, SysObj, "Không có quyền xóa [" + TableName + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            if (ExMessageBox.Show(1810, SysObj, "Có chắc chắn xóa không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                return;
            currActionTask = ActionTask.Delete;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            DataTable dt = GetRow(sqlTableName);
            if (dt != null && dt.Rows.Count > 0)
                ListFunc.deleteRowInDatabaseByKey(sqlTableName, SqlTableKey, dt.Rows[0], SysObj);
            currActionTask = ActionTask.None;
            oBrowse.frmBrw.ReloadData();
        }

        /// <summary>The row of currSqlTableKey; for Add, the table's columns with no rows.</summary>
        public static DataTable GetRow(string sqlTableName)
        {
            DataTable resTable = null;
            SqlCommand sqlcomm = new SqlCommand();
            try
            {
                string sql = "select * from " + sqlTableName + " where ";
                if (currActionTask == ActionTask.Add)
                    sql += "1=0";
                else
                {
                    DataTable fieldList = ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);
                    string[] values = currSqlTableKey.Split(';');
                    string[] fields = SqlTableKey.Split(';');
                    for (int i = 0; i < fields.Count(); i++)
                    {
                        if (i > 0) sql += " and";
                        DataRow[] dtrs = fieldList.Select("name='" + fields[i] + "'");
                        sql += " " + fields[i] + "=@" + fields[i];
                        sqlcomm.Parameters.Add("@" + fields[i], ListFunc.GetSqlDBType(dtrs[0]["datatype"].ToString())).Value = values[i];
                    }
                }
                sqlcomm.CommandText = sql;
                resTable = SysObj.ExcuteReader(sqlcomm).Tables[0];
            }
            catch (SqlException sqlError)
            {
                ErrorLog.CatchMessage(sqlError);
            }
            return resTable;
        }
    }
}
