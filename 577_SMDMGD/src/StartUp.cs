/*
 * Shows a browse grid over the transaction-code table. F2 opens a read-only view window, while F3
 * and the toolbar edit command open an edit window. Static fields pass the mode, key, title and
 * result between this class and newForm: newForm loads its record through GetRow and fills
 * LastEditTable after a save, and showWindow then reloads that row in the grid. currActionTask
 * guards against overlapping windows: commands are ignored unless it is None, and newForm sets it
 * back to None when it closes or saves. Extend_oBrowse_Command lets another caller open the same
 * window for a given key and returns the edited table.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Data.SqlClient;
using SmErrorLib;
using LorlaNor.SM.FrameBrowse;
using LorlaNor;
using SysLib;
using JalroTra;
using SmDefine;
using LordeVik;

namespace SMDMGD
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Table written on save; sqlTableView below is what newForm reads through GetRow.
        /// </summary>
        public static string sqlTableName = "dmmagd";
        public static string sqlTableView = "v_dmmagd";
        /// <summary>
        /// Key columns separated by ';'; their order must match the value order in currSqlTableKey.
        /// </summary>
        public static string SqlTableKey = "ma_ct;ma_gd";
        public static string SqlTableObjectName = "ten_gd";
        public static string TableName = "giao dịch";
        /// <summary>
        /// None means no view/edit window is in progress.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        /// <summary>
        /// Key values of the selected record joined with ';' in SqlTableKey order, e.g. "A;B".
        /// </summary>
        public static string currSqlTableKey = string.Empty;
        public static string titleWindow = string.Empty;
        public static DataRow CommandInfo;
        public static FrameBrowse oBrowse;
        public static bool IsLoadFromLookUp = false;

        /// <summary>
        /// Holds the saved table after a successful edit and null after cancel or Escape;
        /// showWindow and Extend_oBrowse_Command read it.
        /// </summary>
        public static DataTable LastEditTable = null;
        public override void Run()
        {
            Namespace = "SMDMGD";
            try
            {
                // An M_LAN of "V" selects the "bar" caption and the first-language strings, and
                // any other value selects "bar2" and English.
                M_LAN = SysObj.GetOption("M_LAN").ToString();
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                oBrowse = new FrameBrowse(SysObj, sqlTableName);
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                SysFunc.LoadIcon(oBrowse.frmBrw);
                oBrowse.F2 += new FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                oBrowse.frmBrw.ToolBar.Cm_Sua += ToolBar_Cm_Sua;
                oBrowse.frmBrw.LanguageID = "SMDMGD_1";
                // Blocks until the browse window is closed; any exception during setup or browsing
                // is logged.
                oBrowse.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void ToolBar_Cm_Sua()
        {
            Sua();
        }

        private void oBrowse_F2(object sender, EventArgs e)
        {
            // Ignored while another window is open or when no row is selected.
            if (StartUp.currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            StartUp.currActionTask = ActionTask.View;
            StartUp.currSqlTableKey = strKeyValue();
            StartUp.titleWindow = M_LAN.Equals("V") ? "Xem thong tin ma giao dich" : "View transaction code information";
            showWindow();
        }

        private void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }

        private void Sua()
        {
            if (StartUp.currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            StartUp.currActionTask = ActionTask.Edit;
            StartUp.currSqlTableKey = strKeyValue();
            StartUp.titleWindow = M_LAN.Equals("V") ? "Sua thong tin ma giao dich" : "Modify transaction code information";
            showWindow();
        }
        /// <summary>
        /// Reads each key column of the selected row and joins the values with ';', with no
        /// trailing separator: ma_ct "A" and ma_gd "B" give "A;B".
        /// </summary>
        private string strKeyValue()
        {
            string[] KeyArray = SqlTableKey.Split(';');
            string GetValue = string.Empty;
            string strKey = string.Empty;
            for (int i = 0; i < KeyArray.Count(); i++)
            {
                strKey = KeyArray[i];
                if (i == KeyArray.Count() - 1) GetValue += oBrowse.ActiveRecord.Cells[strKey].Value.ToString();
                else GetValue += oBrowse.ActiveRecord.Cells[strKey].Value.ToString() + ";";
            }
            return GetValue;
        }
        private void showWindow()
        {
            // Permission is checked for the current mode and menu; on denial the mode is reset to
            // None so later commands are not blocked.
            if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                newForm newWindow = new newForm();
                // Copy and Add open editable like Edit; only View is read-only.
                switch (StartUp.currActionTask)
                {
                    case ActionTask.View:
                        newWindow.EnableEditMode(false);
                        break;
                    case ActionTask.Edit:
                        newWindow.EnableEditMode(true);
                        break;
                    case ActionTask.Copy:
                        newWindow.EnableEditMode(true);
                        break;
                    case ActionTask.Add:
                        newWindow.EnableEditMode(true);
                        break;
                }
                newWindow.ShowDialog();
                // View never refreshes the grid, and a cancelled or unsaved edit leaves
                // LastEditTable null, which also skips the reload.
                if (StartUp.currActionTask == ActionTask.View) return;
                if (newWindow.IsCancel || StartUp.LastEditTable == null) return;
                // oBrowse can be null when the window was opened through Extend_oBrowse_Command
                // without a browse.
                if (StartUp.oBrowse != null)  StartUp.oBrowse.frmBrw.ReloadData(LastEditTable.Rows[0]);
            }
            else
            {
                ExMessageBox.Show(305, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                StartUp.currActionTask = ActionTask.None;
            }
        }
        public static DataTable GetRow(string sqlTableName)
        {
            DataTable resTable = null;
            SqlCommand sqlcomm = new SqlCommand();
            try
            {
                string Sql = "select * from " + sqlTableName + " where ";
                if (StartUp.currActionTask == ActionTask.Add)
                {
                    Sql += "1=0";
                }
                else
                {
                    DataTable fieldList = ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);
                    string[] Sqlvalues = currSqlTableKey.Split(';');
                    string[] SqlFields = SqlTableKey.Split(';');
                    string strKey = string.Empty;
                    for (int i = 0; i < SqlFields.Count(); i++)
                    {
                        strKey = SqlFields[i];
                        // " and" goes before every condition except the first.
                        if (i > 0) Sql += " and";
                        DataRow[] dtrs = fieldList.Select("name='" + strKey + "'");
                        Sql += " " + strKey + "=@" + strKey + "";
                        // The parameter type comes from the column's datatype in the field list,
                        // so each key column must be listed there; values are taken by position
                        // from currSqlTableKey.
                        sqlcomm.Parameters.Add("@" + strKey + "", ListFunc.GetSqlDBType(dtrs[0]["datatype"].ToString())).Value = Sqlvalues[i];
                    }
                }
                sqlcomm.CommandText = Sql;
                resTable = SysObj.ExcuteReader(sqlcomm).Tables[0];
            }
            catch (SqlException sqlError)
            {
                ErrorLog.CatchMessage(sqlError);
            }
            return resTable;
        }

        /// <summary>
        /// Opens the view or edit window for the record whose key values are joined by '-' in
        /// Current_Ma_gd and returns LastEditTable. The mode is stored before the permission check,
        /// and modes other than Edit and View open nothing.
        /// </summary>
        public DataTable Extend_oBrowse_Command(SysObject SysObj, ActionTask Mode, string Current_Ma_gd)
        {
            currActionTask = Mode;
            if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                StartUp.IsLoadFromLookUp = true;
                switch (Mode)
                {
                    case ActionTask.Edit:
                        try
                        {
                            // Later reads of StartupBase.SysObj in showWindow, GetRow and newForm
                            // then use the caller's object.
                            StartupBase.SysObj = SysObj;
                            // Converts the caller's '-' separators to the ';' format that GetRow
                            // splits on.
                            StartUp.currSqlTableKey = Current_Ma_gd.Replace('-', ';');
                            StartUp.titleWindow = StartupBase.M_LAN.Equals("V") ? "Sua thong tin cua ma giao dich" : "Modify information of transaction code";
                            showWindow();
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
                            StartUp.currSqlTableKey = Current_Ma_gd.Replace('-', ';');
                            StartUp.titleWindow = StartupBase.M_LAN.Equals("V") ? "Xem thong tin cua ma giao dich" : "View information of transaction code";
                            showWindow();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                        }
                        break;
                }
                return StartUp.LastEditTable;
            }
            else
            {
                ExMessageBox.Show(310, SysObj, "Không có quyền [" + StartUp.titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                currActionTask = ActionTask.None;
                return StartUp.LastEditTable;
            }
        }
    }
}
