using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FrameBrowse;
using SmDefine;
using SmErrorLib;
using TNCNTN;

/// <summary>
/// The run of the personal-income-tax income list (TNCNTN), after the list StartUp of the built
/// siblings (436_GLPPTGGS, 034_Inkho): a FrameBrowse over the list with F2 view, F3 edit, F4 add,
/// Ctrl+F4 copy and F8 delete, each opening newForm; the list state lives in StartupBase
/// (StartupBase.ListEngine.cs). The key and name columns are newForm's (txtma_tn, txtten_tn);
/// no part names the list's table, so it is the catalogue (dmdm) whose key column (value) is
/// ma_tn, and its view is that row's table_view.
/// </summary>
public partial class StartUp
{
    public static DataRow CommandInfo;
    public static FrameBrowse oBrowse;

    public override void Run()
    {
        base.Run();
        Namespace = "TNCNTN";
        try
        {
            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
            SqlTableKey = "ma_tn";
            SqlTableObjectName = "ten_tn";
            TableName = M_LAN.Equals("V") ? "thu nhập" : "income";
            // The catalogue whose code is its own table comes first, as the built lists have it
            // (dmkho, dmplts: one name for the dmdm code and the table).
            DataRow listInfo = SysObj.DmdmInfo.Rows.Cast<DataRow>()
                .Where(r => r["value"].ToString().Trim() == SqlTableKey)
                .OrderByDescending(r => r["ma_dm"].ToString().Trim() == r["table_name"].ToString().Trim())
                .FirstOrDefault();
            if (listInfo == null)
            {
                MessageBox.Show("Khong tim thay danh muc");
                return;
            }
            sqlTableName = listInfo["ma_dm"].ToString().Trim();
            sqlTableView = listInfo["table_view"].ToString().Trim() != "" ? listInfo["table_view"].ToString().Trim() : sqlTableName;

            oBrowse = new FrameBrowse(SysObj, sqlTableName);
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
            oBrowse.frmBrw.ResizeMode = MainFormBorderStyle == JalroTra.FormBorderStyle.Fixed ? ResizeMode.NoResize : ResizeMode.CanResize;
            SysFunc.LoadIcon(oBrowse.frmBrw);
            // View opens newForm in its Confirm mode (read only, one Close button).
            oBrowse.F2 += new FrameBrowse.GridKeyUp_F2((s, e) => Open(ActionTask.Confirm, "Xem thông tin ", "View "));
            oBrowse.F3 += new FrameBrowse.GridKeyUp_F3((s, e) => Open(ActionTask.Edit, "Sửa thông tin ", "Edit "));
            oBrowse.F4 += new FrameBrowse.GridKeyUp_F4((s, e) => Open(ActionTask.Add, "Thêm ", "Add new "));
            oBrowse.Ctrl_F4 += new FrameBrowse.GridKeyUp_Ctrl_F4((s, e) => Open(ActionTask.Copy, "Thêm ", "Add new "));
            oBrowse.F8 += new FrameBrowse.GridKeyUp_F8((s, e) => Xoa());
            oBrowse.frmBrw.ToolBar.Cm_Moi += () => Open(ActionTask.Add, "Thêm ", "Add new ");
            oBrowse.frmBrw.ToolBar.Cm_Sua += () => Open(ActionTask.Edit, "Sửa thông tin ", "Edit ");
            oBrowse.frmBrw.ToolBar.Cm_Copy += () => Open(ActionTask.Copy, "Thêm ", "Add new ");
            oBrowse.frmBrw.ToolBar.Cm_Xoa += () => Xoa();
            oBrowse.frmBrw.LanguageID = "TNCNTN_1";
            if (isAutoloadformList)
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
        currSqlTableKey = oBrowse.ActiveRecord != null ? oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim() : string.Empty;
        titleWindow = M_LAN.Equals("V") ? titleV + TableName : titleE + TableName;
        showWindow();
    }

    private void showWindow()
    {
        ActionTask task = currActionTask;
        if (SysFunc.CheckPermission(SysObj, task == ActionTask.Confirm ? ActionTask.View : task, Menu_Id))
        {
            newForm newWindow = new newForm();
            newWindow.EnableEditMode(task != ActionTask.Confirm);
            newWindow.ShowDialog();
            currActionTask = ActionTask.None;
            if (task == ActionTask.Confirm || newWindow.IsCancel || LastEditTable == null) return;
            oBrowse.frmBrw.ReloadData(LastEditTable.Rows[0]);
        }
        else
        {
            ExMessageBox.Show(1650, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            currActionTask = ActionTask.None;
        }
    }

    /// <summary>Deletes the active row after the permission, the in-use check (CheckDeleteListId)
    /// and a confirmation, as 034_Inkho does.</summary>
    private void Xoa()
    {
        if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
        currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
        currActionTask = ActionTask.Delete;
        if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
        {
            try
            {
                SqlCommand cmd = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + SqlTableKey);
                cmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = sqlTableName;
                cmd.Parameters.Add("@" + SqlTableKey, SqlDbType.Char).Value = currSqlTableKey;
                if ((int)SysObj.ExcuteScalar(cmd) <= 0)
                {
                    if (ExMessageBox.Show(1630, SysObj, "Có chắc chắn xóa không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        DataTable dt = GetRow(sqlTableName);
                        if (dt != null && dt.Rows.Count > 0)
                            LordeVik.ListFunc.deleteRowInDatabaseByKey(sqlTableName, SqlTableKey, dt.Rows[0], SysObj);
                    }
                }
                else
                    ExMessageBox.Show(1635, SysObj, "Đã có phát sinh không được xóa!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (SqlException exSQL) { ErrorLog.CatchMessage(exSQL); }
        }
        else
            ExMessageBox.Show(1640, SysObj, "Không có quyền xóa [" + TableName + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        currActionTask = ActionTask.None;
        oBrowse.frmBrw.ReloadData();
    }
}
