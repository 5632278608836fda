/*
 * Browse list for the dmnhtk0 table: Run opens a FrameBrowse grid and wires F2 to view, and both
 * F3 and the toolbar edit command to edit. Each path stores the selected key and a window title in
 * static fields, then showWindow checks permission and opens newForm modally. newForm reads those
 * fields back through GetRow and returns the saved row in LastEditRow, which showWindow uses to
 * refresh the grid. currActionTask acts as a guard: a new view or edit starts only while it is
 * None. Extend_oBrowse_Command offers the same edit dialog to a caller outside the browse.
 */
#region Using Derective

using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using JalroTra;
using System.Windows;

using SmDefine;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FrameBrowse;
using LordeVik;
using SysLib;
using SmReport;

#endregion

namespace Glnhtk0
{
    public class StartUp : StartupBase
    {
        #region Public Variables

        /// <summary>
        /// The table is written on save and reads go through the view below; SqlTableKey may list
        /// several key columns separated by semicolons, matched by position with currSqlTableKey.
        /// </summary>
        public static string sqlTableName = "dmnhtk0";
        public static string sqlTableView = "v_dmnhtk0";
        public static string SqlTableKey = "ma_nh";
        public static string SqlTableObjectName = "ten_nh";

        public static FrameBrowse oBrowse;
        /// <summary>
        /// None means idle; Xem and Sua start only from None, and newForm sets it back to None when
        /// it closes.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;

        public static string currSqlTableKey = string.Empty;
        public static string titleWindow = string.Empty;

        public static bool IsLoadFromLookUp = false;

        /// <summary>
        /// Holds the row saved by the last OK in newForm, or null after a cancel or a view; callers
        /// treat null as nothing to refresh.
        /// </summary>
        public static DataRow LastEditRow = null;
        public static DataRow CommandInfo;

        #endregion

        #region Run

        public override void Run()
        {
            Namespace = "Glnhtk0";
            try
            { 
                // Menu_Id comes from App startup; the command row supplies the titles here and the
                // report file used by In.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                oBrowse = new FrameBrowse(SysObj, sqlTableName); 
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["title"].ToString());
                // Any display language other than V uses the second title.
                if (M_LAN != "V") oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["title2"].ToString());
                
                SysFunc.LoadIcon(oBrowse.frmBrw);

                //tao su kien bat phim
                oBrowse.F2 += new FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new FrameBrowse.GridKeyUp_F3(oBrowse_F3);

                oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(ToolBar_Cm_Sua);

                oBrowse.frmBrw.LanguageID = "Glnhtk0Browse";

                // Blocks until the browse window closes; all further work happens in the key and
                // toolbar handlers.
                oBrowse.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void ToolBar_Cm_In()
        {
            In();
        }

        private void ToolBar_Cm_Sua()
        {
            Sua();
        }

        #endregion

        #region F2 => Xem

        void oBrowse_F2(object sender, EventArgs e)
        {
            Xem();
        }

        private void Xem()
        {
            // Ignores the key while another view or edit is in progress, or when no grid row is
            // selected.
            if (!(currActionTask == ActionTask.None && oBrowse.ActiveRecord != null)) return;

            currActionTask = ActionTask.View;

            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();

            titleWindow = M_LAN.Equals("V") ? "Xem thông tin loại tài khoản" : "View account type";

            // Cleared here because newForm sets it only on a save, and a view does not save.
            LastEditRow = null;

            showWindow();
        }

        #endregion

        #region F3 => Sua

        void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }

        private void Sua()
        {
            // Same guard as Xem.
            if (!(currActionTask == ActionTask.None && oBrowse.ActiveRecord != null)) return;

            currActionTask = ActionTask.Edit;

            // GetRow splits this on semicolons, so a composite key value must hold its parts in
            // SqlTableKey order.
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();

            titleWindow = M_LAN.Equals("V") ? "Sửa thông tin loại tài khoản" : "Edit account type";

            showWindow();
        }

        #endregion

        #region F7 => In

        void oBrowse_F7(object sender, EventArgs e)
        {
            In();
        }

        private void In()
        {
            // Selects the browse's field list from the view, then passes the grid's data and this
            // result to DSCopyWithFilter before the preview.
            SqlCommand sqlCmd = new SqlCommand(string.Format("select {0} from {1}",
              SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()),
              sqlTableView));

            DataSet ds = SysObj.ExcuteReader(sqlCmd);
            ReportManager mReport = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());

            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.GetAllData(), ref ds, "Table");
            mReport.Preview(ds);
        }
        #endregion

        #region Extend Command

        /// <summary>
        /// Opens the edit form for the record Current_Ma_kh on behalf of a caller outside the
        /// browse, using that caller's SysObj. Only Edit is handled; any other mode, a denied
        /// permission or an exception resets currActionTask to None. Returns the table of the saved
        /// row, or null when nothing was saved.
        /// </summary>
        public DataTable Extend_oBrowse_Command(SysObject SysObj, ActionTask Mode, string Current_Ma_kh)
        {
            currActionTask = Mode;

            LastEditRow = null;

            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                IsLoadFromLookUp = true;

                switch (Mode)
                {
                    case ActionTask.Edit:
                        {
                            try
                            {
                                // Replaces the shared system object, so the form and GetRow use
                                // the caller's object.
                                StartupBase.SysObj = SysObj;

                                currSqlTableKey = Current_Ma_kh;

                                titleWindow = M_LAN.Equals("V") ? "Sửa thông tin loại tài khoản" : "Edit account type";

                                showWindow();

                            }
                            catch (Exception ex)
                            {
                                ErrorLog.CatchMessage(ex);
                                currActionTask = ActionTask.None;
                            }
                        }
                        break;

                    default:
                        currActionTask = ActionTask.None;
                        break;
                }
            }
            else
            {
                ExMessageBox.Show(1430, 
                    SysObj,
                    "Không có quyền [" + titleWindow.ToLower() + "]!",
                    "Xac nhan nhap lieu",
                    MessageBoxButton.OK, 
                    MessageBoxImage.Asterisk);

                currActionTask = ActionTask.None;
            }

            // Returning the whole table gives the caller the row together with its column schema.
            return (LastEditRow == null) ? null : LastEditRow.Table;
        }

        #endregion

        #region Show Window

        private void showWindow()
        {
            // Permission is checked for the current action.
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                newForm frm = new newForm();

                // Edit mode is on for every action except View.
                frm.EnableEditMode(currActionTask != ActionTask.View);

                frm.ShowDialog();

                if (currActionTask == ActionTask.View) return;

                // Refreshes the grid with the saved row; skipped after a cancel, which leaves
                // LastEditRow null, and when no browse frame exists.
                if (LastEditRow != null && oBrowse != null) oBrowse.frmBrw.ReloadData(LastEditRow);
            }
            else
            {
                ExMessageBox.Show(1435, 
                    SysObj,
                    "Không có quyền [" + titleWindow.ToLower() + "]!", 
                    "Xac nhan nhap lieu",
                    MessageBoxButton.OK, 
                    MessageBoxImage.Asterisk);

                currActionTask = ActionTask.None;
            }
        }

        #endregion

        #region GetRow => lay dong du lieu sua

        public static DataTable GetRow(string sqlTableName)
        {
            DataTable dt = null;
            SqlCommand sqlCmd = new SqlCommand();

            try
            {
                string sqlText = "select * from " + sqlTableName + " where ";

                if (currActionTask == ActionTask.Add)
                {
                    sqlText += "1=0";
                }
                else
                {
                    DataTable sqlFields = ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);

                    string[] keyValue = currSqlTableKey.Split(';');
                    string[] tableKey = SqlTableKey.Split(';');

                    for (int j = 0; j < tableKey.Count(); j++)
                    {
                        if (j > 0) sqlText += " and";
                        // Looks up the key column's declared datatype so that the parameter gets a
                        // matching SQL type.
                        DataRow[] r = sqlFields.Select("name='" + tableKey[j] + "'");
                        sqlText += " " + tableKey[j] + "=@" + tableKey[j];

                        // Values are bound as parameters rather than placed in the SQL text, and
                        // keyValue[j] pairs with tableKey[j] by position.
                        sqlCmd.Parameters.Add("@" + tableKey[j], ListFunc.GetSqlDBType(r[0]["datatype"].ToString())).Value = keyValue[j];
                    }
                }

                sqlCmd.CommandText = sqlText;

                dt = SysObj.ExcuteReader(sqlCmd).Tables[0];
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return dt;
        }

        #endregion
    }
}
