/*
 * Runs a browse-and-edit screen over table dmklvv and view v_dmklvv, keyed by ma_vv and ma_gd. Run
 * reads options, asks for a ma_vv in FrmLoc, then opens a FrameBrowse filtered to it. Function
 * keys and toolbar commands are routed to view, edit, add, copy, print and delete handlers. All
 * state is static: currActionTask marks the action in progress, and currSqlTableKey carries the
 * selected row's key values to GetRow and the delete check. Extend_oBrowse_Command lets other code
 * open the same edit window for a given key and get LastEditTable back.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using System.Data.SqlClient;

using SysLib;
using SmErrorLib;
using SmDefine;
using LorlaNor;
using LordeVik;
using SmReport;

namespace ZCCOKLVV
{
    public class StartUp : StartupBase
    {
        public static string sqlTableName = "dmklvv";
        public static string sqlTableView = "v_dmklvv";
        /// <summary>
        /// Key columns in order, joined by ';'. SetCurrSqlTableKey, GetRow and IsSameKeyValue all
        /// split it, so currSqlTableKey must list its values in this same order.
        /// </summary>
        public static string SqlTableKey = "ma_vv;ma_gd";
        public static DataRow CommandInfo;
        public static string TableName;
        public static LorlaNor.SM.FrameBrowse.FrameBrowse oBrowse;
        /// <summary>
        /// The view, edit, add, copy and delete handlers return at once unless this is None, so a
        /// second action cannot start over one in progress.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        public static string currSqlTableKey = string.Empty;
        public static string titleWindow = string.Empty;
        public static bool IsLoadFromLookUp = false;
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string ma_vv;
        /// <summary>
        /// Rows handed back by the edit window. showWindow reloads the grid at its first row, and
        /// Extend_oBrowse_Command returns it.
        /// </summary>
        public static DataTable LastEditTable = null;
        public override void Run()
        {
            Namespace = "ZCCOKLVV";
            // Any exception thrown in this method is logged through ErrorLog rather than rethrown.
            try
            {
                // M_LAN is read first because it chooses the Vietnamese or English text for the
                // titles set below.
                M_LAN = SysObj.GetOption("M_LAN").ToString();
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
                // CommandInfo supplies the title columns bar and bar2 and the report file rep_file
                // that In uses.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

                oBrowse = new LorlaNor.SM.FrameBrowse.FrameBrowse(SysObj, sqlTableName);

                FrmLoc fl = new FrmLoc();
                fl.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                // Closing FrmLoc without OK ends the application before the browse is shown.
                if (fl.ShowDialog() != true)
                {
                    Application.Current.Shutdown();
                    return;
                }
                // Single quotes are doubled inside the filter literal, so a ma_vv of O'B gives
                // ma_vv = 'O''B'. An empty choice leaves defaultfilter unchanged.
                if(!string.IsNullOrEmpty(ma_vv))
                oBrowse.frmBrw.defaultfilter = "ma_vv = '"+ma_vv.Replace("'", "''")+"'";
                oBrowse.frmBrw.Title = fl.Title;
                TableName = M_LAN.Equals("V") ? "giá trị nghiệm thu theo giai đoạn" : "acceptance value";
                SysFunc.LoadIcon(oBrowse.frmBrw);

                // F2 views, F3 edits, F4 adds, Ctrl+F4 copies, F7 prints and F8 deletes. The
                // toolbar commands below reach the same methods.
                oBrowse.F2 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                oBrowse.F4 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.Ctrl_F4 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_Ctrl_F4(oBrowse_Ctrl_F4);
                oBrowse.F7 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.F8 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F8(oBrowse_F8);

                oBrowse.frmBrw.ToolBar.Cm_Moi += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Moi);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Sua);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Xoa);
                oBrowse.frmBrw.ToolBar.Cm_In += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_In);
                oBrowse.frmBrw.ToolBar.Cm_Copy += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Copy);
                
                oBrowse.frmBrw.ShowInTaskbar = true;
                oBrowse.frmBrw.LanguageID = Namespace+"_1";
                oBrowse.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void oBrowse_Ctrl_F4(object sender, EventArgs e)
        {
            Copy();
        }

        private void ToolBar_Cm_Copy()
        {
            Copy();
        }

        private void ToolBar_Cm_In()
        {
            In();
        }

        private void ToolBar_Cm_Xoa()
        {
            Xoa();
        }

        private void ToolBar_Cm_Sua()
        {
            Sua();
        }

        private void ToolBar_Cm_Moi()
        {
            Them();
        }

        private void oBrowse_F2(object sender, EventArgs e)
        {
            // Viewing needs a selected row. Its key is captured before the window opens so that
            // GetRow can load that row.
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null)
                return;
            currActionTask = ActionTask.View;
            SetCurrSqlTableKey(oBrowse.ActiveRecord);
            titleWindow = M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information";
            showWindow();
        }

        private void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }

        private void Sua()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null)
                return;
            currActionTask = ActionTask.Edit;
            SetCurrSqlTableKey(oBrowse.ActiveRecord);
            titleWindow = M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information";
            showWindow();
        }

        private void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }

        private void Them()
        {
            // Add needs no selected row and leaves currSqlTableKey untouched, because GetRow
            // returns an empty table for Add.
            if (currActionTask != ActionTask.None)
                return;
            currActionTask = ActionTask.Add;
            titleWindow = (M_LAN.Equals("V") ? "Thêm " : "Add ") + TableName;
            showWindow();
        }

        private void Copy()
        {
            // Copy records the selected row's key as Edit does but uses the Add title. GetRow
            // treats only Add specially, so it loads the source row by that key.
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null)
                return;
            currActionTask = ActionTask.Copy;
            SetCurrSqlTableKey(oBrowse.ActiveRecord);
            titleWindow = (M_LAN.Equals("V") ? "Thêm " : "Add ") + TableName;
            showWindow();
        }

        private void oBrowse_F7(object sender, EventArgs e)
        {
            In();
        }

        private void In()
        {
            // Selects the columns listed in the browse's full_field from v_dmklvv. The grid's data
            // and this result go to DSCopyWithFilter for table 0, and the report from rep_file is
            // then previewed. currActionTask is not consulted.
            SqlCommand cmd = new SqlCommand("select " + SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()) + " from " + sqlTableView);
            DataSet dset = SysObj.ExcuteReader(cmd);
            ReportManager rpt = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.GetAllData(), ref dset, 0);
            rpt.Preview(dset);
        }

        private void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }

        private void Xoa()
        {
            if (currActionTask == ActionTask.None && oBrowse.ActiveRecord != null)
            {
                // The key is set before the permission check because both the delete check and
                // deleteRowByKey read currSqlTableKey.
                SetCurrSqlTableKey(oBrowse.ActiveRecord);
                currActionTask = ActionTask.Delete;
                if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
                {
                    try
                    {
                        // The procedure receives the table name and the joined key and returns a
                        // count. Any count above zero blocks deletion with message 1815.
                        SqlCommand cmd = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @value");
                        cmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = sqlTableName;
                        cmd.Parameters.Add("@value", SqlDbType.Char).Value = currSqlTableKey;
                        int count_result = (Int32)SysObj.ExcuteScalar(cmd);

                        if (count_result <= 0)
                        {
                            // The confirmation defaults to No, so only an explicit Yes deletes the
                            // row.
                            if (ExMessageBox.Show(1810, (SysObj), "Có chắc chắn xóa không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                            {
                                deleteRowByKey(sqlTableName);
                            }
                        }
                        else
                        {
                            ExMessageBox.Show(1815, SysObj, "Đã có phát sinh không được xóa!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                    catch (System.Data.SqlClient.SqlException exx)
                    {
                        ErrorLog.CatchMessage(exx);
                    }
                }
                else
                {
                    ExMessageBox.Show(1820, SysObj, "Không có quyền xóa [" + TableName + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }

                // Whatever the outcome, the task is reset and the grid reloaded so that the next
                // action can start.
                currActionTask = ActionTask.None;
                oBrowse.frmBrw.ReloadData();
            }
        }

        private void deleteRowByKey(string tableName)
        {
            // currActionTask is Delete here, so GetRow builds the keyed query. The row is deleted
            // only if it was found.
            DataTable oDtbEditSource = GetRow(tableName);
            if (oDtbEditSource != null && oDtbEditSource.Rows.Count > 0)
                ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey, oDtbEditSource.Rows[0], (SysObj));
        }

        public DataTable Extend_oBrowse_Command(SysObject SysObj, ActionTask Mode, string current_key)
        {
            // Opens the edit window for a key supplied by the caller instead of the grid
            // selection. LastEditTable is cleared first, so a null return means the window handed
            // nothing back.
            currActionTask = Mode;
            LastEditTable = null;
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                IsLoadFromLookUp = true;
                try
                {
                    StartupBase.SysObj = SysObj;
                    // The key is trimmed and must list its values in SqlTableKey order, for
                    // example "VV01;GD1".
                    currSqlTableKey = current_key.Trim();
                    // Copy and Add share a title. Any other mode leaves titleWindow as it was.
                    switch (Mode)
                    {
                        case ActionTask.Copy:
                        case ActionTask.Add:
                            titleWindow = (M_LAN.Equals("V") ? "Thêm " : "Add new ") + TableName;
                            break;
                        case ActionTask.Edit:
                            titleWindow = M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information";
                            break;
                        case ActionTask.View:
                            titleWindow = M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information";
                            break;
                    }
                    showWindow();
                }
                catch (System.Exception exx)
                {
                    ErrorLog.CatchMessage(exx);
                    currActionTask = ActionTask.None;
                }
            }
            else
            {
                ExMessageBox.Show(1825, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
            return LastEditTable;
        }

        private void showWindow()
        {
            // Permission is checked on every open, including calls from Extend_oBrowse_Command,
            // which has already checked.
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                newForm W = new newForm();
                switch (currActionTask)
                {
                    // View opens the window read-only, and every other task opens it editable.
                    case ActionTask.View:
                        W.EnableEditMode(false);
                        break;

                    default:
                        W.EnableEditMode(true);
                        break;
                }
                W.ShowDialog();
                // Nothing is reloaded after a view. After other tasks, the grid reloads at the
                // first row of LastEditTable, but only when that table was set and Run has created
                // oBrowse.
                if (currActionTask == ActionTask.View)
                    return;
                if (LastEditTable != null && oBrowse != null)
                {
                    oBrowse.frmBrw.ReloadData(LastEditTable.Rows[0]);
                }
            }
            else
            {
                ExMessageBox.Show(1830, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // On refusal, currActionTask is reset so the browse accepts the next action.
                currActionTask = ActionTask.None;
            }
        }

        public static DataTable GetRow(string sqlTableName)
        {
            DataTable result = null;
            try
            {
                string Query = "select * from " + sqlTableName + " where ";
                // For Add, the condition 1=0 returns an empty table that still carries the table's
                // columns.
                if (currActionTask == ActionTask.Add)
                {
                    Query += "1=0";
                    return SysObj.ExcuteReader(new SqlCommand(Query)).Tables[0];
                }
                else
                {
                    System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
                    var Fields = LordeVik.ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);
                    // One parameter is built per key column, typed from that column's datatype in
                    // the field list. For example, key "VV01;GD1" gives where ma_vv=@ma_vv and
                    // ma_gd=@ma_gd. currSqlTableKey needs at least as many parts as SqlTableKey.
                    string[] currKey = currSqlTableKey.Split(';');
                    string[] Keys = SqlTableKey.Split(';');
                    for (int i = 0; i < Keys.Length; i++)
                    {
                        if (i > 0)
                            Query += " and";
                        var field = Fields.Select("name='" + Keys[i] + "'");
                        Query += " " + Keys[i] + "=@" + Keys[i];
                        cmd.Parameters.Add("@" + Keys[i], LordeVik.ListFunc.GetSqlDBType(field[0]["datatype"].ToString())).Value = currKey[i];
                    }
                    cmd.CommandText = Query;
                    result = SysObj.ExcuteReader(cmd).Tables[0];
                    
                    // Key columns are trimmed in the returned rows so they match the trimmed keys
                    // built by SetCurrSqlTableKey.
                    foreach (DataRow dr in result.Rows)
                    {
                        foreach (string k in Keys)
                            dr[k] = dr[k].ToString().Trim();
                    }
                }
            }
            catch (System.Data.SqlClient.SqlException exx)
            {
                // On a SqlException the error is logged and null is returned, which deleteRowByKey
                // checks for.
                ErrorLog.CatchMessage(exx);
            }
            return result;
        }

        public static string CatChuoi(string lstString, string M_LAN)
        {
            string res = String.Empty;
            string[] TVC = new string[] { "*|" };
            // The input holds two variants separated by "*|". Part 0 is returned when the trimmed,
            // upper-cased M_LAN is "V" and part 1 otherwise, so "Mot*|One" gives "Mot" or "One".
            // Blank input gives an empty string.
            if (!string.IsNullOrEmpty(lstString.Trim()))
            {
                if (M_LAN.ToUpper().Trim().Equals("V"))
                {
                    res = lstString.Split(TVC, System.StringSplitOptions.None)[0];
                }
                else
                {
                    res = lstString.Split(TVC, System.StringSplitOptions.None)[1];
                }
            }
            return res;
        }

        private static void SetCurrSqlTableKey(Infragistics.Windows.DataPresenter.DataRecord dr)
        {
            // Joins trimmed cell values in SqlTableKey order with ';', so cells "VV01 " and "GD1"
            // give "VV01;GD1". GetRow splits the result on the same separator.
            string[] Keys = SqlTableKey.Split(';');
            currSqlTableKey = dr.Cells[Keys[0]].Value.ToString().Trim();
            for (int i = 1; i < Keys.Length; i++)
            {
                currSqlTableKey += ";" + dr.Cells[Keys[i]].Value.ToString().Trim();
            }
        }

        public static bool IsSameKeyValue(DataRow dr1, DataRow dr2)
        {
            string[] Keys = SqlTableKey.Split(';');
            // Rows match only when every key column has equal text. No trimming is done, so "A "
            // and "A" differ.
            foreach (var key in Keys)
            {
                if (dr1[key].ToString() != dr2[key].ToString())
                    return false;
            }
            return true;
        }
    }
}
