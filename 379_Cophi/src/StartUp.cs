/*
 * Runs a browse window over a list table and maps keys F2 to F8, Ctrl+F4 and toolbar buttons to
 * view, edit, add, copy, change-code, print and delete actions. Static fields carry the chosen
 * action, record key, window title and edit result from each handler through showWindow into the
 * entry form, and GetRow reads them to build its query. Every handler except In returns early
 * unless currActionTask is None. Extend_oBrowse_Command is a second entry point that sets the mode
 * and key itself, opens the same form and returns LastEditTable to its caller.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Reflection;                         // Assembly Class
using System.Diagnostics;                        // FileVersionInfo 
using Infragistics.Windows.DataPresenter;
using JalroTra;
using SysLib;
using LordeVik;
using LorlaNor;
using SmReport;
using SmErrorLib;
using SmDefine;
using LorlaNor.SM.FrameBrowse;
  
namespace Cophi
{
  public class StartUp: JalroTra.StartupBase
  {
    #region Khai Bao bien doi voi bang danh muc
    /// <summary>
    /// sqlTableName is used for the browse frame, deletion and GetRow, while sqlTableView is
    /// queried for printing and for column type lookup.
    /// </summary>
    public static String sqlTableName = "dmphi";
    public static String sqlTableView = "v_dmphi";


    public static String SqlTableKey = "ma_phi";
    public static String SqlTableObjectName   = "ten_phi";
    

    /// <summary>
    /// Display name used in titles and messages. Run and Extend_oBrowse_Command replace it with the
    /// English text when M_LAN is "E".
    /// </summary>
    public static String TableName ="khoản mục phí";
    /// <summary>
    /// The action in progress. Xoa sets it back to None when it finishes, and showWindow does so
    /// when permission is denied.
    /// </summary>
    public static ActionTask currActionTask = ActionTask.None;
    /// <summary>
    /// Key value of the record being worked on. It is trimmed everywhere except Xoa, and is empty
    /// for Add when no data row is active.
    /// </summary>
    public static String currSqlTableKey = String.Empty;
    public static String titleWindow = String.Empty;
    public static bool IsLoadFromLookUp = false;
    public static int Name_Len = 0;
    #endregion
    /// <summary>
    /// Extend_oBrowse_Command clears it and returns it. After a form that was not cancelled,
    /// showWindow reloads the grid with its first row.
    /// </summary>
    public static DataTable LastEditTable = null;
    public static DataRow  CommandInfo; 
    public static DataRow DmdmInfo;
    
    /// <summary>
    /// Created in Run. showWindow checks it for null because the form can also be opened through
    /// Extend_oBrowse_Command.
    /// </summary>
    public static LorlaNor.SM.FrameBrowse.FrameBrowse oBrowse;
       
    public override void Run()
    {
      Namespace = "Cophi";
      try
      {
        if (M_LAN == "E")
        {
            TableName = "fee";
        }
        // The command row for this menu supplies the window title ("bar" when M_LAN is "V",
        // otherwise "bar2") and In's report file. If it is null, the title stays unchanged.
        CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
        oBrowse = new LorlaNor.SM.FrameBrowse.FrameBrowse(SysObj, sqlTableName);             
        
        if (CommandInfo!= null)
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V")? CommandInfo["bar"].ToString():CommandInfo["bar2"].ToString());
        SysFunc.LoadIcon(oBrowse.frmBrw);

        //Add event start here
          oBrowse.F2 +=new FrameBrowse.GridKeyUp_F2(oBrowse_F2);
          oBrowse.F3 +=new FrameBrowse.GridKeyUp_F3(oBrowse_F3);
          oBrowse.F4 +=new FrameBrowse.GridKeyUp_F4(oBrowse_F4);
          oBrowse.Ctrl_F4 +=new FrameBrowse.GridKeyUp_Ctrl_F4(oBrowse_Ctrl_F4);
          oBrowse.F6 +=new FrameBrowse.GridKeyUp_F6(oBrowse_F6);
          oBrowse.F7 +=new FrameBrowse.GridKeyUp_F7(oBrowse_F7);
          oBrowse.F8 +=new FrameBrowse.GridKeyUp_F8(oBrowse_F8);

          oBrowse.frmBrw.ToolBar.Cm_Moi +=new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Moi);
          oBrowse.frmBrw.ToolBar.Cm_Sua +=new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Sua);
          oBrowse.frmBrw.ToolBar.Cm_Xoa +=new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Xoa);
          oBrowse.frmBrw.ToolBar.Cm_In +=new LorlaNor.ListToolBar.Execute(ToolBar_Cm_In);
          oBrowse.frmBrw.ToolBar.Cm_Copy +=new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Copy);
          oBrowse.frmBrw.ToolBar.Cm_DoiMa +=new LorlaNor.ListToolBar.Execute(ToolBar_Cm_DoiMa);
        // Add event end here        
        
          oBrowse.frmBrw.ShowInTaskbar = true;
          oBrowse.frmBrw.LanguageID="Cophi_1";
          // Blocks until the browse window closes, and the key and toolbar handlers run during
          // this call.
          oBrowse.ShowDialog();
      }
      catch (Exception ex)
        {              
            // Any failure during setup or while the dialog runs is logged instead of being thrown.
            SmErrorLib.ErrorLog.CatchMessage(ex);
        }
    }

    #region Nhung event tu form Browse
    void oBrowse_Ctrl_F4(object sender, EventArgs e)
    {
        Copy();
    }
    #region Cac chuc nang tren Toolbar
    void ToolBar_Cm_DoiMa()
    {
      DoiMa();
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
    #endregion
    void oBrowse_F2(object sender, EventArgs e)
    {
      // Ignored while another action is pending or when no record is active.
      if (currActionTask!= ActionTask.None || oBrowse.ActiveRecord == null) return;      
      currActionTask = ActionTask.View;  
      currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();

      titleWindow = M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information";

      showWindow();
    }

    void oBrowse_F3(object sender, EventArgs e)
    {
      Sua();
    }

    void Sua()
    {
      if (currActionTask!= ActionTask.None || oBrowse.ActiveRecord == null) return;
      currActionTask = ActionTask.Edit;
      currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();

      titleWindow = M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information";

      showWindow();      
    }

    void oBrowse_F4(object sender, EventArgs e)
    {
      Them();
    }
    /// <summary>
    /// Add only requires that no action is pending. It remembers the key of the active data row, or
    /// "" when nothing or a non-data row is active, and GetRow ignores the key for Add because it
    /// queries with 1=0.
    /// </summary>
    void Them()
    {
        if (currActionTask != ActionTask.None) return;
        currActionTask = ActionTask.Add;
        bool APosition = (oBrowse.ActiveRecord != null && oBrowse.ActiveRecord.RecordType.Equals(RecordType.DataRecord));
        currSqlTableKey = APosition ? oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim() : "";

        titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName;

        showWindow();      
    }
    /// <summary>
    /// Same as edit except for the Copy mode and the "add new" title. GetRow treats Copy like any
    /// mode other than Add, so the form can load the source record by its key.
    /// </summary>
    void Copy()
    {
        if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
        currActionTask = ActionTask.Copy;
        currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();

        titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName;

        showWindow();
    }
    void oBrowse_F6(object sender, EventArgs e)
    {
        DoiMa();
    }

    /// <summary>
    /// Does not change currActionTask. It writes the trimmed key back into the grid cell before
    /// passing the browse to ChangeListID, together with a title and a name column chosen by
    /// language.
    /// </summary>
    void DoiMa()
    {
        if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;

        DataRecord RecordMaster = oBrowse.ActiveRecord;

        RecordMaster.Cells[SqlTableKey].Value = RecordMaster.Cells[SqlTableKey].Value.ToString().Trim();
        var sTitle = M_LAN.Equals("V") ? "Doi ma " + TableName : "Change " + TableName + " code";
        string[] arr ={ sTitle, M_LAN.Equals("V") ? "ten_phi" : "ten_phi2" };
        SysFunc.ChangeListID(SysObj, sqlTableName, oBrowse, SqlTableKey, arr);
    }

    void oBrowse_F7(object sender, EventArgs e)
    {
      In();
    }

    void In()
    {
      // Selects the browse's field list from the view. DSCopyWithFilter is then given the grid's
      // full data and the result set, and the report is previewed from that.
      SqlCommand Sqr10 = new SqlCommand(
          "select " + SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()) + " from " + sqlTableView + "");
      DataSet ds = SysObj.ExcuteReader(Sqr10);
      ReportManager rpm = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());
      SysFunc.DSCopyWithFilter(oBrowse.frmBrw.GetAllData(), ref ds, 0);
      rpm.Preview(ds);

    }

    void oBrowse_F8(object sender, EventArgs e)
    {
      Xoa();
    }

    void Xoa()
    {
        if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
        // This key is not trimmed, unlike the other handlers. It is passed as a Char parameter to
        // the check procedure and to GetRow.
        currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
        currActionTask = ActionTask.Delete;
        if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
        {
            try
            {
              SqlCommand SqlCmd = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + SqlTableKey);
              SqlCmd.Parameters.Add("@ma_dm", System.Data.SqlDbType.Char).Value = sqlTableName;
              SqlCmd.Parameters.Add("@" + SqlTableKey, System.Data.SqlDbType.Char).Value = currSqlTableKey;
              // A positive count leads to a confirmation and deletion. Zero or less shows a
              // refusal message instead.
              int iCount = (int)SysObj.ExcuteScalar(SqlCmd);
              if (iCount > 0)
              {
                  if (ExMessageBox.Show(1130, SysObj, "Có chắc chắn xóa không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                  {
                      deleteRowByKey(sqlTableName);
                  }
              }
              else
                  ExMessageBox.Show(1135, SysObj, "Đã có phát sinh không được xóa!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (SqlException ex)
            {
              SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        else
            ExMessageBox.Show(1140,SysObj, "Không có quyền xóa [" + TableName + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        // Runs on every path, including denied permission and SQL errors, so the browse is never
        // left in Delete mode and is always reloaded.
        currActionTask = ActionTask.None;
        oBrowse.frmBrw.ReloadData();
    }

    /// <summary>
    /// Loads the row by key through GetRow while the mode is Delete, and passes only the first row
    /// on. Nothing is deleted when no row matches or when GetRow returned null after a SQL error.
    /// </summary>
    private void deleteRowByKey(string tableName)
    {
        DataTable dt = GetRow(tableName);
        if (dt != null && dt.Rows.Count > 0)
            ListFunc.deleteRowInDatabaseByKey(tableName,SqlTableKey, dt.Rows[0], SysObj);
    }
    #endregion
    #region Hien thi form tu lookup
    /// <summary>
    /// Entry point for lookups. For the four listed modes it replaces StartupBase.SysObj with the
    /// caller's object before showWindow, which checks permission again. Any other mode that passes
    /// the check opens nothing and returns null.
    /// </summary>
    public DataTable Extend_oBrowse_Command(SysObject SysObj, ActionTask Mode, string Current_Ma_kh)
    {
        currActionTask = Mode;
        // Cleared so that a result from an earlier edit is not returned when no new one is set.
        LastEditTable = null;
        if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
        {
            if (M_LAN == "E")
            {
                TableName =TableName = "fee";
            }
            IsLoadFromLookUp = true;
            currSqlTableKey = Current_Ma_kh.Trim();
            try
            {
                switch (Mode)
                {
                    case ActionTask.Add:
                        StartupBase.SysObj = SysObj;
                        titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName;

                        showWindow();
                        break;
                    case ActionTask.Copy:
                        StartupBase.SysObj = SysObj;
                        titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName;

                        showWindow();
                        break;
                    case ActionTask.Edit:
                        StartupBase.SysObj = SysObj;
                        titleWindow = M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information";

                        showWindow();
                        break;
                    case ActionTask.View:
                        StartupBase.SysObj = SysObj;
                        titleWindow = M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information";

                        showWindow();
                        break;
                }
            }
            catch (Exception e)
            {
                SmErrorLib.ErrorLog.CatchMessage(e);
            }
        }
        else
        {
            ExMessageBox.Show(1145, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            currActionTask = ActionTask.None;
        }
        // Null when permission was denied or when nothing set LastEditTable during the form.
        return LastEditTable;
    }
    #endregion
    #region Browse Form

    /// <summary>
    /// Checks permission for currActionTask before creating the form, and only View opens it
    /// read-only. View returns right after the dialog, while other modes reload the grid with the
    /// edited row.
    /// </summary>
    private void showWindow()
    {
      if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
      {
          newForm myForm = new newForm();
          switch (currActionTask)
          {
              case ActionTask.View:
                  myForm.EnableEditMode(false);
                  break;
              case ActionTask.Edit:
                  myForm.EnableEditMode(true);
                  break;
              case ActionTask.Copy:
                  myForm.EnableEditMode(true);
                  break;
              case ActionTask.Add:
                  myForm.EnableEditMode(true);
                  break;
          }
          myForm.ShowDialog();
          if (currActionTask == ActionTask.View)
              return;
          if (myForm.IsCancel == false && LastEditTable != null && oBrowse != null)
          {
              oBrowse.frmBrw.ReloadData(LastEditTable.Rows[0]);
          }
      }
      else
      {
          ExMessageBox.Show(1150, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
          currActionTask = ActionTask.None;
      }    
    }
    #endregion

    #region Lam viec voi bang duoc chon

    public static DataTable GetRow(string sqlTableName)
    {
        DataTable retVal = null;
        SqlCommand sqlCmd = new SqlCommand();
        try
        {
            string sqlCommand = "select * from " + sqlTableName + " where ";

            if (currActionTask == ActionTask.Add)
                sqlCommand += "1=0";
            else
            {
                DataTable tblOGrid = LordeVik.ListFunc.GetSqlTableFieldList(SysObj,sqlTableView );
                string[] arrCurrKey = currSqlTableKey.Split(';');
                string[] arrTableKey = SqlTableKey.Split(';');

                for (int iCount = 0; iCount < arrTableKey.Count(); iCount++)
                {
                    if (iCount > 0)
                        sqlCommand += " and";
                    // Finds the key column in the view's field list, and its "datatype" value sets
                    // the SQL type of the parameter.
                    DataRow[] AObjectDefRow = tblOGrid.Select("name='" + arrTableKey[iCount] + "'");
                    sqlCommand += " " + arrTableKey[iCount] + "=@" + arrTableKey[iCount];
                    sqlCmd.Parameters.Add("@" + arrTableKey[iCount], LordeVik.ListFunc.GetSqlDBType(AObjectDefRow[0]["datatype"].ToString())).Value = arrCurrKey[iCount];
                }
            }
            sqlCmd.CommandText = sqlCommand;
            retVal = SysObj.ExcuteReader(sqlCmd).Tables[0];
          
        }
        catch (SqlException ex)
        {
          SmErrorLib.ErrorLog.CatchMessage(ex);
        }
        return retVal;
    }

    #endregion
  }
}
