/*
 * Drives a maintenance screen for fee groups stored in the dmnhphi table. Run first asks for a
 * group type through ConhphiLoc. It then opens a FrameBrowse grid filtered to that loai_nh and
 * wires its function keys and toolbar buttons to the view, add, edit, copy, delete and print
 * actions. Those actions share the static currActionTask and currSqlTableKey: each one starts only
 * while the task is None, records the task and the semicolon-joined key of the active row, and
 * calls showWindow, which opens FrmNhPhi and then reloads the grid on LastEditTable. frm_Closed
 * puts the task back to None. Extend_oBrowse_Command lets another screen drive the same form
 * without the grid and returns LastEditTable.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;
using System.Windows.Documents;
using System.Windows.Threading;

//  Using SmLib Library
using SmDefine;
using LorlaNor;
using SmErrorLib;
using LordeVik;
using SmReport;
using JalroTra;

using System.Data.SqlClient;
using System.Data;

namespace Conhphi
{
    public class StartUp : JalroTra.StartupBase
    {

        public static string SqlTableName = "dmnhphi";
        public static string sqlTableView = "v_dmnhphi";
        /// <summary>
        /// Composite key columns in order, separated by ';'. strKeyValue, GetRow and deleteRowByKey
        /// all split it the same way, so values in currSqlTableKey must follow this order, for
        /// example type then code as "1;ABC".
        /// </summary>
        public static string SqlTableKey = "loai_nh;ma_nh";
        /// <summary>
        /// Display name used to build window titles; Run replaces it with the English name when
        /// M_LAN is not "V", and being static it stays replaced for later calls.
        /// </summary>
        public static string TableName = "nhóm phí";

        /// <summary>
        /// Shared guard for every action: a grid action starts only while this is None. It is reset
        /// by frm_Closed, at the end of Xoa, on a refused permission, or on the Extend path, so a
        /// value left set blocks all further key and toolbar commands.
        /// </summary>
        public static SmDefine.ActionTask currActionTask = SmDefine.ActionTask.None;

        /// <summary>
        /// Key of the record the current action works on, as values joined by ';' in SqlTableKey
        /// order; GetRow reads it and ignores it for Add.
        /// </summary>
        public static string currSqlTableKey = string.Empty;
        public static string titleWindow = string.Empty;
        /// <summary>
        /// Set to true only in Extend_oBrowse_Command, when the form is opened from another screen
        /// instead of from this grid.
        /// </summary>
        public static bool IsLoadFromLookUp = false;
        public static string M_User_Name = "";

        /// <summary>
        /// Cleared before an Extend call; showWindow reloads the grid on its first row when it is
        /// not null, and Extend_oBrowse_Command returns it as its result.
        /// </summary>
        public static System.Data.DataTable LastEditTable = null;
        /// <summary>
        /// Menu row for Menu_Id: bar holds the Vietnamese title, bar2 the other-language title, and
        /// rep_file the report layout used by In.
        /// </summary>
        public static DataRow CommandInfo;

        // Properties variables;
        public static LorlaNor.SM.FrameBrowse.FrameBrowse oBrowse;

        public static int M_User_Id;


        #region "[Properties]"
        /// <summary>
        /// Group type chosen in ConhphiLoc or passed in through Extend_oBrowse_SetProperties; Run
        /// uses it to filter the grid.
        /// </summary>
        public static string loai_nh = null;
        #endregion

        public StartUp()
        {
        }

        public override void Run()
        {
            Namespace = "Conhphi";
            try
            {
                //Purpose: Save Current USER Information
                M_User_Id = int.Parse(SysObj.UserInfo.Rows[0]["user_id"].ToString());
                M_User_Name = SysObj.UserInfo.Rows[0]["user_name"].ToString();


                // A first browse is created without a filter and is replaced below once a type is
                // chosen; if the user closes the selection form, Run returns and this unfiltered
                // browse is never shown.
                oBrowse = new LorlaNor.SM.FrameBrowse.FrameBrowse(SysObj, SqlTableName);
   
                if (M_LAN != "V") TableName = "fee group";
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                
                ConhphiLoc frmLoc = new ConhphiLoc();
                // Uses bar for Vietnamese and bar2 otherwise, passed through SysFunc.Cat_Dau
                // before it becomes the title.
                frmLoc.Title = SysFunc.Cat_Dau(CommandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString());
                frmLoc.ShowDialog();
                // isClose means the type selection was closed without a choice, so no grid is
                // opened.
                if (frmLoc.isClose) return;
                loai_nh = frmLoc.txtloai.Value.ToString().Trim();
                // Single quotes in the chosen type are doubled so the value stays one SQL string
                // literal in the filter, for example a'b becomes 'a''b'.
                oBrowse = new LorlaNor.SM.FrameBrowse.FrameBrowse(SysObj, SqlTableName, "loai_nh = '" + loai_nh.Replace("'", "''") + "'");

                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

                // F2 views, F3 edits, F4 adds, Ctrl+F4 copies, F7 prints and F8 deletes the active
                // row; the toolbar buttons below reach the same methods.
                oBrowse.F2 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                oBrowse.F4 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.Ctrl_F4 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_Ctrl_F4(oBrowse_Ctrl_F4);

                oBrowse.F7 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.F8 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F8(oBrowse_F8);

                oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(ToolBar_Cm_Moi);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(ToolBar_Cm_Sua);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(ToolBar_Cm_Xoa);
                oBrowse.frmBrw.ToolBar.Cm_Copy += new ListToolBar.Execute(ToolBar_Cm_Copy);
                oBrowse.frmBrw.ToolBar.Cm_In += new ListToolBar.Execute(ToolBar_Cm_In);

                oBrowse.frmBrw.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(frmBrw_PreviewKeyDown);
                oBrowse.frmBrw.Loaded += new System.Windows.RoutedEventHandler(frmBrw_Loaded);

                oBrowse.frmBrw.ShowInTaskbar = true;
                SysFunc.LoadIcon(oBrowse.frmBrw);

                //Purpose: Language & User info
                oBrowse.frmBrw.LanguageID = "Conhphi_3";

                // Blocks until the grid window closes; any exception raised up to here is passed
                // to ErrorLog instead of propagating.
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
     

        #region "[oBrowse]"

        private void ToolBar_Cm_Copy()
        {
            Copy();
        }

        void frmBrw_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        private void ToolBar_Cm_Moi()
        {
            Them();
        }

        private void ToolBar_Cm_Sua()
        {
            Sua();
        }


        private void ToolBar_Cm_Xoa()
        {
            Xoa();
        }
        private void ToolBar_Cm_DoiMa()
        {
            PhanNhom();
        }
        private void ToolBar_Cm_In()
        {
            In();
        }

        /// <summary>
        /// Viewing needs an active row; its key is captured before showWindow so the record to show
        /// is known.
        /// </summary>
        private void oBrowse_F2(object sender, EventArgs e)
        {
            if ((currActionTask != ActionTask.None) || (oBrowse.ActiveRecord == null))
                return;
            currActionTask = ActionTask.View;
            currSqlTableKey = strKeyValue();

            titleWindow = M_LAN.Equals("V") ? "Xem thong tin " + TableName : "View " + TableName + " information";
            showWindow();

        }

        private void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();

        }

        private void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }

        private void oBrowse_F6(object sender, EventArgs e)
        {

        }

        private void oBrowse_F7(object sender, EventArgs e)
        {
            In();
        }

        private void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();

        }

        #endregion "[oBrowse]"


        #region "[widths]"

        /// <summary>
        /// Add needs no active row and leaves currSqlTableKey as it was, since GetRow ignores the
        /// key for Add.
        /// </summary>
        private void Them()
        {
            if (currActionTask != ActionTask.None)
                return;
            currActionTask = ActionTask.Add;

            titleWindow = (M_LAN.Equals("V") ? "Them " : "Add ") + TableName;
            showWindow();
        }

        /// <summary>
        /// Same guard as view, but the form opens editable.
        /// </summary>
        private void Sua()
        {
            if ((currActionTask != ActionTask.None) || (oBrowse.ActiveRecord == null))
                return;
            currActionTask = ActionTask.Edit;
            currSqlTableKey = strKeyValue();

            titleWindow = M_LAN.Equals("V") ? "Sua thong tin " + TableName : "Edit " + TableName + " information";
            showWindow();
        }

        private void Xoa()
        {


            if ((currActionTask != ActionTask.None) || (oBrowse.ActiveRecord == null))
                return;


            // The key is stored before the task, because checkNhPhiCoPS reads the active row and
            // deleteRowByKey reads currSqlTableKey.
            currSqlTableKey = strKeyValue();
            currActionTask = ActionTask.Delete;

            // A group still used by a fee that appears in ct00 cannot be deleted; the task is
            // reset here because this early return skips the reset at the end.
            if (checkNhPhiCoPS())
            {
                ExMessageBox.Show(1065, SysObj, "Đã có phát sinh không được xóa!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
              
                    currActionTask = ActionTask.None;
                    return;
            }
            

            // Delete permission is checked only after the usage check, and deletion also needs a
            // Yes answer, with No as the default button.
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                if (ExMessageBox.Show(1070, SysObj, "Có chắc chắn xóa không?", "Fast Book 11 .NET", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    // GetRow runs with currActionTask still Delete, so it looks the row up by
                    // currSqlTableKey instead of returning an empty set.
                    deleteRowByKey(SqlTableName);

                    oBrowse.frmBrw.ReloadData();
                    // If the reload leaves the grid empty, the row with the highest loai_nh and
                    // then ma_nh in the whole table is passed to ReloadData; GetLastRow is not
                    // filtered by the chosen type.
                    if (oBrowse.frmBrw.dt.Rows.Count == 0)
                    {
                        // tim row cuoi cung
                        DataTable dtLast = GetLastRow(SqlTableName);
                        if (dtLast.Rows.Count > 0)
                        {
                            oBrowse.frmBrw.ReloadData(dtLast.Rows[0]);
                        }
                    }
                }
            }
            else
                ExMessageBox.Show(1075, SysObj, "Không có quyền xóa", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            // Reached on every path past the usage check, so the grid accepts commands again.
            currActionTask = ActionTask.None;
        }

        /// <summary>
        /// Copy records the key of the source row like Edit, but uses the same title as Add.
        /// </summary>
        private void Copy()
        {
            if ((currActionTask != ActionTask.None) || (oBrowse.ActiveRecord == null))
                return;
            currActionTask = ActionTask.Copy;
            currSqlTableKey = strKeyValue();


            titleWindow = (M_LAN.Equals("V") ? "Them " : "Add ") + TableName;
            showWindow();
        }

        /// <summary>
        /// Opens FrmDMPhanNhom modally with the menu title; nothing is reloaded afterwards.
        /// </summary>
        private void PhanNhom()
        {
            FrmDMPhanNhom frmPhanNhom = new FrmDMPhanNhom();
            frmPhanNhom.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
            frmPhanNhom.ShowDialog();
           

        }
        private void In()
        {
            // Selects the browse's field list from the view v_dmnhphi with no filter;
            // DSCopyWithFilter is then given the grid's full data and this result before the
            // preview.
            SqlCommand cm = new SqlCommand("select " + SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString())  + " from " + sqlTableView);

            DataSet ds = SysObj.ExcuteReader(cm);            
            // The sort is set on the first table's DefaultView, ordering by type then code.
            ds.Tables[0].DefaultView.Sort = "loai_nh ASC, ma_nh ASC";
            // The report layout is the one named in rep_file of the menu row.
            ReportManager rpMng = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());

            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.GetAllData(), ref ds, 0); 
            rpMng.Preview(ds);

            
        }

        /// <summary>
        /// Builds the active row's key in SqlTableKey order, joining cell values with ';' and no
        /// trailing separator; for loai_nh 2 and ma_nh X1 it returns "2;X1". It needs a non-null
        /// ActiveRecord, which the grid actions check before calling it.
        /// </summary>
        private string strKeyValue()
        {
            string[] keysplit = SqlTableKey.Split(';');
            string keyvalue = string.Empty, keyname = string.Empty;
            for (int i = 0; i < keysplit.Count(); i++)
            {
                keyname = keysplit[i];
                if (i == keysplit.Count() - 1)
                    keyvalue += oBrowse.ActiveRecord.Cells[keyname].Value.ToString();
                else
                    keyvalue += oBrowse.ActiveRecord.Cells[keyname].Value.ToString() + ";";                    
            }
            return keyvalue;
        }

        /// <summary>
        /// Returns true when any fee in dmphi that belongs to this group also appears in ct00. The
        /// first key part picks the column: loai_nh 1, 2 or 3 uses nh_phi1, nh_phi2 or nh_phi3, and
        /// the second part is the group code, so key "2;X1" counts fees with nh_phi2 = 'X1'.
        /// </summary>
        public bool checkNhPhiCoPS()
        {
            int i = 0;
            int cases   = 0;

            string Ma_nhom = string.Empty;
            string keyvalue = strKeyValue();
            string[] keysplit  = new string[2]; 
                 
            keysplit = keyvalue.Split(';');
            // The type part must parse as an integer, or int.Parse throws.
            cases = int.Parse(keysplit[0].ToString());
            Ma_nhom = keysplit[1].ToString();
            SqlCommand cmd = new SqlCommand();
            if (cases == 1)
            {
                cmd.CommandText = "select count(ma_phi) from dmphi where nh_phi1 = @ma_nh and ma_phi in (select ma_phi from ct00)";
                cmd.Parameters.Add("@ma_nh", SqlDbType.VarChar).Value = Ma_nhom;             
            }

            if (cases == 2)
            {
                cmd.CommandText = "select count(ma_phi) from dmphi where nh_phi2 = @ma_nh and ma_phi in (select ma_phi from ct00)";
                cmd.Parameters.Add("@ma_nh", SqlDbType.VarChar).Value = Ma_nhom;  
            }

            if (cases == 3)
            {
                cmd.CommandText = "select count(ma_phi) from dmphi where nh_phi3 = @ma_nh and ma_phi in (select ma_phi from ct00)";
                cmd.Parameters.Add("@ma_nh", SqlDbType.VarChar).Value = Ma_nhom;  
            }


            // The scalar count is converted through its string form; any count above zero means
            // the group is in use.
            i = int.Parse(SysObj.ExcuteScalar(cmd).ToString());
            if (i > 0)
            {
                return true;
            }
            else
            return false;
        }

        /// <summary>
        /// Loads the row by currSqlTableKey through GetRow and passes it with SqlTableKey to
        /// ListFunc for deletion; nothing is deleted when the lookup returns null or no rows.
        /// </summary>
        public void deleteRowByKey(string tableName)
        {
            DataTable dtDeleteRow = GetRow(tableName);
            if (dtDeleteRow != null && dtDeleteRow.Rows.Count > 0)
            {
                ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey, dtDeleteRow.Rows[0], SysObj);
            }
        }

        #endregion "[widths]"


        #region "[Extend]"
        /// <summary>
        /// Entry for other screens: sets the task to Mode, checks permission, refreshes the user
        /// info, takes the key from curr_ma_nhphi and opens the form through showWindow. Every path
        /// leaves currActionTask at None, and the result is LastEditTable, which stays null unless
        /// it is set while the form is open.
        /// </summary>
        public DataTable Extend_oBrowse_Command(SysLib.SysObject SysObj, SmDefine.ActionTask Mode, string curr_ma_nhphi)
        {
            currActionTask = Mode;
            LastEditTable = null;
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                M_User_Id = int.Parse(SysObj.UserInfo.Rows[0]["user_id"].ToString());
                M_User_Name = SysObj.UserInfo.Rows[0]["user_name"].ToString();

                IsLoadFromLookUp = true;
                try
                {
                    // SysObj is replaced with the caller's object, so GetRow and the other static
                    // helpers use the one passed in.
                    StartUp.SysObj = SysObj;
                    currSqlTableKey = curr_ma_nhphi.Trim();

                    switch (Mode)
                    {

                        // Copy has its own Vietnamese title here, unlike the grid's Copy, which
                        // reuses the Add title.
                        case ActionTask.Add: titleWindow = (M_LAN.Equals("V") ? "Them " : "Add new ") + TableName; break;
                        case ActionTask.Copy: titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName; break;
                        case ActionTask.Edit: titleWindow = M_LAN.Equals("V") ? "Sua thong tin " + TableName : "Edit " + TableName + " information"; break;
                        case ActionTask.View: titleWindow = M_LAN.Equals("V") ? "Xem thong tin " + TableName : "View " + TableName + " information"; break;
                    }

                    showWindow();
                    currActionTask = ActionTask.None;

                }
                catch (Exception ex)
                {
                    ErrorLog.CatchMessage(ex);
                    currActionTask = ActionTask.None;
                }

            }
            else
            {
                ExMessageBox.Show(1080, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }


            return LastEditTable;
        }

        /// <summary>
        /// Reads settings from a string such as "loai_nh=2;x=y": parts split on ';' and then on
        /// '=', empty parts and parts without '=' are skipped, and only loai_nh is used. A value
        /// holding '=' keeps only the text before it, so "loai_nh=a=b" gives "a".
        /// </summary>
        public void Extend_oBrowse_SetProperties(SysLib.SysObject SysObj, SmDefine.ActionTask Mode, string properties)
        {
            if (string.IsNullOrEmpty(properties)) return;
            string[] tsplit = properties.Split(';');

            foreach (string c in tsplit)
            {
                if (string.IsNullOrEmpty(c))
                    continue;

                string[] cSubSplit = c.Split('=');
                if (cSubSplit.Length < 2) continue;

                switch (cSubSplit[0])
                {
                    case "loai_nh": loai_nh = cSubSplit[1]; break;
                }
            }

        }
        #endregion "[Extend]"

        #region "[showWindow]"
        /// <summary>
        /// Show the edit window
        /// </summary>
        private void showWindow()
        {
            // Permission is checked for the current task; when it is refused the task is reset
            // here, because no form will close to reset it.
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                FrmNhPhi frm = new FrmNhPhi();
                switch (currActionTask)
                {
                    case ActionTask.View:
                        {
                            frm.EnableEditMode(false);
                            // View opens read-only, and focus moves to the OK button through a
                            // call queued at Background priority, so it runs after higher-priority
                            // dispatcher work such as the window's loading.
                            frm.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { frm.ConfirmGV.pnlButton.btnOk.Focus(); }));
                            break;
                        }
                    case ActionTask.Edit: frm.EnableEditMode(true); break;
                    case ActionTask.Copy: frm.EnableEditMode(true); break;
                    case ActionTask.Add: frm.EnableEditMode(true); break; // Them moi
                }

                // frm_Closed resets the task when the form closes, so the grid accepts new
                // commands whether the form was saved or cancelled.
                frm.Closed += new EventHandler(frm_Closed);
                frm.ShowDialog();

                if (currActionTask == ActionTask.View) return;
                // oBrowse is null when Run has not created it, as on the Extend path, and then no
                // reload happens.
                if (LastEditTable != null && oBrowse != null) oBrowse.frmBrw.ReloadData(LastEditTable.Rows[0]);

            }
            else
            {
                ExMessageBox.Show(1085, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
        }
        #endregion "[showWindow]"

        #region "[Get SQL return Datatable]"
        /// <summary>
        /// Get record from SQL using the current primary key, depend in current Key and Mode. If it is ActionTask.Add -> return blank recordset
        /// </summary>
        /// <param name="sqlTableName">Name of table in SQL</param>
        /// <returns>Datatable of the result. On SQL error, returns null.</returns>
        public static DataTable GetRow(string sqlTableName)
        {
            DataTable ret = null;
            SqlCommand cmd = new SqlCommand();
            try
            {
                // For Add, the condition 1=0 returns the table's columns with no rows.
                string sqlGetRow = "select * from " + sqlTableName + " where ";
                if (currActionTask == ActionTask.Add) 
                {
                    // if insert task, dont find anything
                    sqlGetRow += "1=0";
                }
                else
                {
                    // Get the field info of the current sqlTableName from database.
                    DataTable dtField = ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);

                    // Split the key into keyvalue array
                    string[] keyvalues = currSqlTableKey.Split(';');
                    string[] keyfields = SqlTableKey.Split(';');

                    // Each key column becomes a typed parameter whose SQL type comes from that
                    // column's datatype entry in the field list. Values pair with columns by
                    // position, so key "2;X1" gives loai_nh=@loai_nh and ma_nh=@ma_nh with 2 and
                    // X1.
                    for (int i = 0; i < keyfields.Count(); i++)
                    {
                        if (i > 0)
                            sqlGetRow += " and";

                         DataRow[] drField = dtField.Select("name='" + keyfields[i] + "'");
                       
                       sqlGetRow += " " + keyfields[i] + "=@" + keyfields[i];
                       cmd.Parameters.Add("@" + keyfields[i], ListFunc.GetSqlDBType(drField[0]["datatype"].ToString())).Value = keyvalues[i];
                    }
                }
                
                cmd.CommandText = sqlGetRow;
                ret = SysObj.ExcuteReader(cmd).Tables[0];
            }
            catch (SqlException ex)
            {
                // Only SqlException is caught, and it leaves the result null; other exceptions
                // propagate to the caller.
                ErrorLog.CatchMessage(ex);
            }
            return ret;
        }


        public static DataTable GetLastRow(string sqlTableName)
        {
            DataTable ret = null;

            try
            {
                // Highest type first, then highest code, so the single row returned is the last in
                // loai_nh, ma_nh order.
                string sqlGetRow = "select top 1 * from " + sqlTableName + " order by loai_nh DESC, ma_nh DESC ";

                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.CommandText = sqlGetRow;
                    ret = SysObj.ExcuteReader(cmd).Tables[0];
                }
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return ret;
        }


        #endregion "[Get SQL return Datatable]"

        #region "[Event Handlers]"

        /// <summary>
        /// Raised for each FrmNhPhi opened by showWindow, so every form frees the shared task guard
        /// when it closes.
        /// </summary>
        public void frm_Closed(object sender, EventArgs e)
        {
            currActionTask = ActionTask.None;
        }

        #endregion "[Event Handlers]"

    }

}
