/*
 * Runs a browse window over the account table dmtk0 and routes its keys and toolbar buttons to
 * view, add, copy, edit, code-change, print and delete actions. StartUp keeps its working state in
 * static fields. Each action handler first checks that currActionTask is None and that a row is
 * active, then stores the mode, the row's key and a window title, and calls showWindow. showWindow
 * checks permission and opens a newForm dialog in view or edit mode. Deleting and closing the
 * browse both end by running the UpdateAll procedures. CustomTextBox is a key-filtered text box
 * driven by an InputMask string, and TggsConverter turns a value into a flag by comparing it with
 * the option M_Ma_nt0 that Run loads.
 */
using System;
using LorlaNor;
using Infragistics.Windows.DataPresenter;
using LorlaNor.SM.FormBrowse;
using LorlaNor.SM.FrameBrowse;
using SmDefine;
using System.Data;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using JalroTra;
using SmReport;
using SmErrorLib;
using LorlaNor.SM.OleLink;
using System.Data.SqlClient;
using System.Linq;
using LordeVik;

namespace Gltk0
{
    /// <summary>
    /// All state lives in static fields, so values set through one entry point (Run or
    /// Extend_oBrowse_Command) are still present for the next call and are visible to
    /// TggsConverter.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// The table is used for the browse, for GetRow and deletes, and for CheckDeleteListIdDmtk;
        /// the view is read only when printing.
        /// </summary>
        public static string sqlTableName = "dmtk0";
        public static string sqlTableView = "v_dmtk0";
        /// <summary>
        /// GetRow splits this on ';', so several key column names may be listed; the handlers read
        /// the active row's cell by this whole string.
        /// </summary>
        public static string SqlTableKey = "tk0";
        public static string SqlTableObjectName = "ten_tk0";
        /// <summary>
        /// The titles use the first name when M_LAN is "V" and the second one otherwise.
        /// </summary>
        public static string TableName = "tài khoản";
        public static string TableName2 = "account";

        public static LorlaNor.SM.FrameBrowse.FrameBrowse oBrowse;

        /// <summary>
        /// This is the mode of the action in progress. Handlers do nothing unless it is None, and
        /// GetRow reads it to choose between an empty Add query and a key lookup.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        /// <summary>
        /// This holds the active row's key as text; GetRow splits it on ';' and pairs each part
        /// with the matching name in SqlTableKey.
        /// </summary>
        public static string currSqlTableKey = string.Empty;
        public static string titleWindow = string.Empty;
        public static bool IsLoadFromLookUp = false;
        /// <summary>
        /// When set, it refreshes the browse after a dialog, and its Table is what
        /// Extend_oBrowse_Command returns.
        /// </summary>
        public static DataRow LastEditRow = null;
        public static DataRow CommandInfo;
        /// <summary>
        /// Run reads this option once; TggsConverter compares each bound value with it.
        /// </summary>
        public static string M_Ma_nt0;
        public static DataTable dtRegInfo;

        public override void Run()
        {
            Namespace = "Gltk0";
            try
            {
                // These are loaded before the browse is built because the title set just below,
                // and later handlers, read CommandInfo.
                M_Ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                dtRegInfo = SysObj.GetRegInfo();
                
                oBrowse = new LorlaNor.SM.FrameBrowse.FrameBrowse(SysObj, sqlTableName);
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["title"].ToString());

                // Any language code other than "V" takes the title2 column.
                if (M_LAN != "V")
                {
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["title2"].ToString());
                }

                SysFunc.LoadIcon(oBrowse.frmBrw);

                // F2 views, F3 edits, F4 adds, Ctrl+F4 copies, F6 changes the code, F7 prints and
                // F8 deletes; the toolbar handlers below call the same methods, except for view.
                oBrowse.F2 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                oBrowse.F4 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.Ctrl_F4 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_Ctrl_F4(oBrowse_Ctrl_F4);
                oBrowse.F6 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F6(oBrowse_F6);
                oBrowse.F7 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.F8 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F8(oBrowse_F8);

                oBrowse.frmBrw.ToolBar.Cm_Moi += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Moi);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Sua);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new LorlaNor.ListToolBar.Execute(ToolBar_Cm_Xoa);
                oBrowse.frmBrw.ToolBar.Cm_In += new ListToolBar.Execute(ToolBar_Cm_In);
                oBrowse.frmBrw.ToolBar.Cm_Copy += new ListToolBar.Execute(ToolBar_Cm_Copy);
                oBrowse.frmBrw.ToolBar.Cm_DoiMa += new ListToolBar.Execute(ToolBar_Cm_DoiMa);

                oBrowse.frmBrw.Loaded += new System.Windows.RoutedEventHandler(frmBrw_Loaded);
                oBrowse.Closing += new LorlaNor.SM.FrameBrowse.FrameBrowse.Form_Closing(oBrowse_Closing);
                oBrowse.frmBrw.LanguageID = "Gltk0Browse";
                // ShowDialog blocks here; any exception raised while building or showing the
                // browse is logged instead of being thrown to the caller.
                oBrowse.ShowDialog();
            }
            catch (System.Exception exc)
            {
                ErrorLog.CatchMessage(exc);
            }
        }

        void oBrowse_Ctrl_F4(object sender, System.EventArgs e)
        {
            Copy();
        }

        void frmBrw_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        /// <summary>
        /// On close, the rows returned by GetListTKContain, if there are any, are listed in a
        /// second browse that colours rows whose ftag is "1". UpdateAll then runs whether or not
        /// that list was shown.
        /// </summary>
        void oBrowse_Closing(object sender, System.EventArgs e)
        {
            SqlCommand cmd = new SqlCommand("exec [GetListTKContain]");
            DataTable dt = SysObj.ExcuteReader(cmd).Tables[0];
            string BrowseKeyInfo;
            // The column layout for the list comes from Vbrowse1 for "V" and from Ebrowse1 for any
            // other language.
            if (M_LAN.Equals("V"))
            {
                BrowseKeyInfo = CommandInfo["Vbrowse1"].ToString();
            }
            else
            {
                BrowseKeyInfo = CommandInfo["Ebrowse1"].ToString();
            }
            if (dt.DefaultView.Count > 0)
            {
                FormBrowse oBrwList = new FormBrowse(SysObj, dt.DefaultView, BrowseKeyInfo);
                oBrwList.frmBrw.Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau("Danh sach cac tai khoan long nhau. Hay khai bao lai!") : "Add";
                oBrwList.frmBrw.LanguageID = "gltk0_0";
                oBrwList.SetRowColorByTag("ftag", "1");
                oBrwList.ShowDialog();
            }
            UpdateAll();
        }

        /// <summary>
        /// The three procedures run one after another in this order. A SqlException from any of
        /// them skips the ones after it and is logged; other exception types reach the caller.
        /// </summary>
        public static void UpdateAll()
        {
            try
            {
                SqlCommand cmd = new SqlCommand("exec GLTK0_CreateDMTK");
                SysObj.ExcuteNonQuery(cmd);
                cmd = new SqlCommand("exec UpdateBacTk");
                SysObj.ExcuteNonQuery(cmd);
                cmd = new SqlCommand("exec UpdateAllLoaiTk");
                SysObj.ExcuteNonQuery(cmd);
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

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

        /// <summary>
        /// View mode keeps the key untrimmed and opens the dialog without asking for confirmation.
        /// </summary>
        void oBrowse_F2(object sender, System.EventArgs e)
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null)
            {
                return;
            }
            currActionTask = SmDefine.ActionTask.View;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();            
            titleWindow = M_LAN.Equals("V")?"Xem thông tin " + TableName : "View " + TableName2 + " information"; 
            showWindow();
        }

        void oBrowse_F3(object sender, System.EventArgs e)
        {
            Sua();
        }

        /// <summary>
        /// Edit needs no action in progress and an active row. The key is trimmed before it is
        /// stored, and the child-account check below runs before the dialog opens.
        /// </summary>
        void Sua()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null)
            {
                return;
            }
            currActionTask = SmDefine.ActionTask.Edit;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            titleWindow = M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName2 + " information"; 
            // A positive count means some dmtk0 row has this account as tk_me. The prompt defaults
            // to No, and answering No clears the mode so that the next action is not blocked by
            // the guard.
            if (CheckIsTkMe(currSqlTableKey) > 0)
            {
                if (ExMessageBox.Show(3235, SysObj, "Tài khoản [" + currSqlTableKey + "] có tài khoản con, có sửa không?"
                    , "Xac nhan nhap lieu", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.Yes)
                {
                    showWindow();
                    return;
                }
                currActionTask = ActionTask.None;
                return;
            }
            showWindow();            
        }

        void oBrowse_F4(object sender, System.EventArgs e)
        {
            Them();
        }
        
        /// <summary>
        /// Add still requires an active row and stores its key, although GetRow ignores the key for
        /// Add. After the dialog the browse is reloaded with LastEditRow again, in addition to any
        /// reload showWindow has already done.
        /// </summary>
        void Them()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null)
            {
                return;
            }
            currActionTask = SmDefine.ActionTask.Add;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName2;
            showWindow();
            if (LastEditRow != null)
            {
                oBrowse.frmBrw.ReloadData(LastEditRow);
            }
        }

        /// <summary>
        /// This follows the same flow as Them but stores Copy mode, which showWindow opens as
        /// editable; here the key is stored without trimming.
        /// </summary>
        void Copy()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null)
            {
                return;
            }
            currActionTask = SmDefine.ActionTask.Copy;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName2;
            showWindow();
            if (LastEditRow != null)
            {
                oBrowse.frmBrw.ReloadData(LastEditRow);
            }
        }

        void oBrowse_F6(object sender, System.EventArgs e)
        {
            DoiMa();
        }

        /// <summary>
        /// Only accounts with no child rows can have their code changed: a positive CheckIsTkMe
        /// count shows a message and stops. Unlike the other actions, this method leaves
        /// currActionTask unchanged.
        /// </summary>
        void DoiMa()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null)
            {
                return;
            }
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            if (CheckIsTkMe(currSqlTableKey.Trim()) > 0)
            {
                ExMessageBox.Show(3240, SysObj, "Không phải tài khoản chi tiết không đổi được!", ""
                    , System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                return;
            }
            // The trimmed code is written back into the grid cell, so the cell and the values
            // passed to the change form agree.
            oBrowse.ActiveRecord.Cells[SqlTableKey].Value = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            string SqlTableValue = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            // The name column depends on the language: ten_tk0 for "V", ten_tk02 for any other
            // code.
            string SqlTableObjectNameValue = oBrowse.ActiveRecord.Cells[M_LAN.Equals("V") ? "ten_tk0" : "ten_tk02"].Value.ToString().Trim();
            // tk_me is read from the row's underlying DataRowView rather than from a grid cell, so
            // it does not need to be a displayed column.
            string SqlTableObjectNameValue2 = (oBrowse.ActiveRecord.DataItem as System.Data.DataRowView)["tk_me"].ToString().Trim();
            // The constructor arguments are passed in the order code, parent code, name. Both text
            // boxes start with the current code, and the form is handed the browse.
            frmChangeListId frmChangeID = new frmChangeListId(SysObj, SqlTableValue,SqlTableObjectNameValue2,SqlTableObjectNameValue);
            frmChangeID.txtOldValue.Text = SqlTableValue;
            frmChangeID.txtNewValue.Text = SqlTableValue;
            frmChangeID.oBrowse = oBrowse;
            frmChangeID.Title = M_LAN.Equals("V") ? "Doi ma tai khoan" : "Change account code";
            frmChangeID.ShowDialog();
        }

        void oBrowse_F7(object sender, System.EventArgs e)
        {
            In();
        }

        /// <summary>
        /// The browse's full_field list is turned into a select over the view. The result and the
        /// grid's current data go to SysFunc.DSCopyWithFilter, which takes ds by ref, and ds is
        /// then previewed with the report file named in rep_file.
        /// </summary>
        void In()
        {
            SqlCommand cmd = new SqlCommand("select " + SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()) + " from " + sqlTableView);
            DataSet ds = SysObj.ExcuteReader(cmd);
            SmReport.ReportManager rpt = new SmReport.ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.GetAllData(), ref ds, "Table");
            rpt.Preview(ds);
        }

        void oBrowse_F8(object sender, System.EventArgs e)
        {
            Xoa();
        }

        /// <summary>
        /// Delete needs no action in progress and an active row; it then checks permission,
        /// children, the CheckDeleteListIdDmtk result and user confirmation, in that order.
        /// </summary>
        void Xoa()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null)
            {
                return;
            }

            // The mode is set to Del before deleteRowByKey calls GetRow, so GetRow builds a key
            // lookup rather than the empty Add query.
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            currActionTask = SmDefine.ActionTask.Del;
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                try
                {
                    // The key is trimmed for the checks, but GetRow later uses the untrimmed
                    // currSqlTableKey stored above.
                    if (CheckValidDeleteTK(currSqlTableKey.Trim()))
                    {
                        if (ExMessageBox.Show(3245, SysObj, "Có chắn chắn xóa không?", ""
                            , System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.Yes)
                        {
                            deleteRowByKey(sqlTableName);
                            UpdateAll();
                        }
                    }
                }
                catch (System.Data.SqlClient.SqlException exc)
                {
                    SmErrorLib.ErrorLog.CatchMessage(exc);
                }
            }
            else
            {
                ExMessageBox.Show(3250, SysObj, "Không có quyền xóa [" + (M_LAN.Equals("V") ? TableName : TableName2) + "]!", ""
                    , System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
            }
            // This runs on every path (denied permission, refusal, a logged SqlException or
            // success), so the mode is cleared and the browse reloaded each time.
            currActionTask = SmDefine.ActionTask.None;
            oBrowse.frmBrw.ReloadData();
        }

        /// <summary>
        /// This returns true when tk_me is blank or when tk begins with tk_me. For example, tk
        /// "1111" with tk_me "111" gives true, with tk_me "112" gives false, and with "" or spaces
        /// gives true. Only the blank test trims; StartsWith uses tk_me as given, and a null tk_me
        /// throws on Trim.
        /// </summary>
        public static bool CheckStringContain(string tk, string tk_me)
        {
            if (!string.IsNullOrEmpty(tk_me.Trim()))
            {
                if (tk_me.Length > tk.Length || !tk.StartsWith(tk_me))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// There are two refusals, each with its own message: the account has children, or
        /// CheckDeleteListIdDmtk returns 0 or less. Because that method returns 0 when its call
        /// fails, a failed check also refuses the delete.
        /// </summary>
        bool CheckValidDeleteTK(string tk)
        {
            if (CheckIsTkMe(tk) > 0)
            {
                ExMessageBox.Show(3255, SysObj, "Tài khoản [" + tk + "] có tài khoản con, không xóa được!", ""
                    , System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                return false;
            }
            int result = CheckDeleteListIdDmtk(sqlTableName, tk);
            if (result <= 0)
            {
                ExMessageBox.Show(3260, SysObj, "Đã có phát sinh không được xóa!", ""
                    , System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The row is read before it is deleted, so its tk_me is still available afterwards for
        /// UpdateLoaiTk with action 'd'. If GetRow returns no rows, or null after a logged
        /// SqlException, nothing is deleted.
        /// </summary>
        void deleteRowByKey(string tableName)
        {
            DataTable dt = GetRow(tableName);
            if (dt != null && dt.Rows.Count > 0)
            {
                ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey, dt.Rows[0], SysObj);

                SqlCommand cmd = new SqlCommand("exec UpdateLoaiTk '', @tk_me_old, '', @action");
                cmd.Parameters.Add("@tk_me_old", System.Data.SqlDbType.VarChar).Value = dt.Rows[0]["tk_me"].ToString().Trim();
                cmd.Parameters.Add("@action", System.Data.SqlDbType.Char).Value = "d";
                SysObj.ExcuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// This entry point opens the dialog from another screen. The given mode is stored and
        /// checked against the passed SysObj, which then replaces StartupBase.SysObj. Only Add,
        /// Edit and View open the dialog, and Add leaves currSqlTableKey as it was. The method
        /// returns LastEditRow's table, or null when there is no LastEditRow.
        /// </summary>
        public DataTable Extend_oBrowse_Command(SysLib.SysObject SysObj, SmDefine.ActionTask Mode, string Current_Ma_tk)
        {
            currActionTask = Mode;
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                IsLoadFromLookUp = true;
                switch (Mode)
                {
                    case ActionTask.Add:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName2;
                            showWindow();
                        }
                        catch (Exception exc)
                        {
                            ErrorLog.CatchMessage(exc);
                        }
                        break;
                    case ActionTask.Edit:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_tk;
                            titleWindow = M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName2 + " information";
                            showWindow();
                        }
                        catch (Exception exc)
                        {
                            ErrorLog.CatchMessage(exc);
                        }
                        break;
                    case ActionTask.View:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_tk;
                            titleWindow = M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName2 + " information";
                            showWindow();
                        }
                        catch (Exception exc)
                        {
                            ErrorLog.CatchMessage(exc);
                        }
                        break;
                }
            }
            else
            {
                ExMessageBox.Show(3265, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu"
                    , System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                currActionTask = SmDefine.ActionTask.None;
            }

            if (LastEditRow != null)
            {
                return LastEditRow.Table;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Permission is checked again for the stored mode. View passes false to EnableEditMode,
        /// and Add, Edit and Copy pass true; any other mode opens without either call. After OK,
        /// every mode except View reloads the browse with LastEditRow when both it and oBrowse are
        /// set; oBrowse is null if Run has not built the browse.
        /// </summary>
        void showWindow()
        {
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                newForm frm = new newForm();
                switch (currActionTask)
                {
                    case SmDefine.ActionTask.View:
                        frm.EnableEditMode(false);
                        break;
                    case SmDefine.ActionTask.Add:
                    case SmDefine.ActionTask.Edit:
                    case SmDefine.ActionTask.Copy:
                        frm.EnableEditMode(true);
                        break;
                }
                frm.ShowDialog();
                if (frm.isOk)
                {
                    if (currActionTask == SmDefine.ActionTask.View)
                    {
                        return;
                    }
                    if (LastEditRow != null && oBrowse != null)
                    {
                        oBrowse.frmBrw.ReloadData(LastEditRow);
                    }
                }
            }
            else
            {
                ExMessageBox.Show(3270, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu"
                   , System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                // Clearing the mode on denial lets the guard in the handlers accept the next
                // action.
                currActionTask = SmDefine.ActionTask.None;
            }
        }

        public static DataTable GetRow(string sqlTableName)
        {
            DataTable dt = null;
            SqlCommand cmd = new SqlCommand();
            try
            {
                string sqlGetData = "select * from " + sqlTableName + " where ";

                // Add needs only the column layout, so "1=0" returns an empty table that still has
                // the schema.
                if (currActionTask == ActionTask.Add)
                {
                    sqlGetData += "1=0";
                }
                else
                {
                    DataTable dtField = ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);
                    // currSqlTableKey must hold at least as many ';' parts as SqlTableKey; if it
                    // holds fewer, strValues[i] throws IndexOutOfRangeException, which this catch
                    // does not handle.
                    string[] strValues = currSqlTableKey.Split(';');
                    string[] tableKeys = SqlTableKey.Split(';');
                    for (int i = 0; i < tableKeys.Count(); i++)
                    {
                        if (i > 0)
                        {
                            sqlGetData += " and";
                        }
                        // The column's datatype from the field list picks the parameter's
                        // SqlDbType. A key name missing from the list leaves arrayField empty, so
                        // index 0 throws an exception that is not caught here.
                        DataRow[] arrayField = dtField.Select("name='" + tableKeys[i] + "'");
                        sqlGetData += " " + tableKeys[i] + "=@" + tableKeys[i];
                        cmd.Parameters.Add("@" + tableKeys[i], ListFunc.GetSqlDBType(arrayField[0]["datatype"].ToString())).Value = strValues[i];
                    }
                }
                cmd.CommandText = sqlGetData;
                dt = SysObj.ExcuteReader(cmd).Tables[0];
            }
            catch (System.Data.SqlClient.SqlException exc)
            {
                SmErrorLib.ErrorLog.CatchMessage(exc);
            }
            return dt;
        }

        /// <summary>
        /// This counts ct00 rows whose tk or tk_du matches the argument with LIKE, so any wildcard
        /// characters in the argument take effect. Any failure is logged and gives 0.
        /// </summary>
        public static int Checktkme(string sqlTableKey)
        {
            int result = 0;
            try
            {
                SqlCommand cmd = new SqlCommand("select count(1) from ct00 where tk like @sqlTableKey OR tk_du like @sqlTableKey");
                cmd.Parameters.Add("@sqlTableKey", System.Data.SqlDbType.Char).Value = sqlTableKey;
                result = (int)SysObj.ExcuteScalar(cmd);
            }
            catch (Exception exc)
            {
                ErrorLog.CatchMessage(exc);
            }
            return result;
        }

        /// <summary>
        /// This returns the scalar from CheckDeleteListId for the given table and key. Any failure
        /// is logged and gives 0, which CheckValidDeleteTK treats as a refusal.
        /// </summary>
        public static int CheckDeleteListIdDmtk(string ma_dm, string sqlTableKey)
        {
            int result = 0;
            try
            {
                SqlCommand cmd = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @sqlTableKey");
                cmd.Parameters.Add("@ma_dm", System.Data.SqlDbType.Char).Value = ma_dm;
                cmd.Parameters.Add("@sqlTableKey", System.Data.SqlDbType.Char).Value = sqlTableKey;
                result = (int)SysObj.ExcuteScalar(cmd);
            }
            catch (Exception exc)
            {
                ErrorLog.CatchMessage(exc);
            }
            return result;
        }

        /// <summary>
        /// This counts dmtk0 rows whose tk_me equals tk, so a positive result means the account has
        /// child accounts. Any failure is logged and gives 0, which the callers read as having no
        /// children.
        /// </summary>
        public static int CheckIsTkMe(string tk)
        {
            int result = 0;
            try
            {
                SqlCommand cmd = new SqlCommand("select count(*) from dmtk0 where tk_me = @tk");
                cmd.Parameters.Add("@tk", System.Data.SqlDbType.Char).Value = tk;
                result = (int)SysObj.ExcuteScalar(cmd);
            }
            catch (Exception exc)
            {
                ErrorLog.CatchMessage(exc);
            }
            return result;
        }
    }

    /// <summary>
    /// This is a single-value entry box. Typed characters must be in InputMask, digits 0 to 3 and
    /// Space replace the whole text instead of inserting, and Value mirrors Text.
    /// </summary>
    public class CustomTextBox : System.Windows.Controls.TextBox
    {
        public static readonly System.Windows.DependencyProperty InputMaskProperty = System.Windows.DependencyProperty.Register("InputMask",
       typeof(string), typeof(CustomTextBox),
       new System.Windows.UIPropertyMetadata("", new System.Windows.PropertyChangedCallback(OnInputMaskChanged)));

        public static readonly System.Windows.DependencyProperty ValueProperty = System.Windows.DependencyProperty.Register("Value", typeof(object),
           typeof(CustomTextBox), new System.Windows.UIPropertyMetadata(null));

        public CustomTextBox()
        {
            // Value is bound two-way to this box's own Text, updating on every change, so each
            // keystroke updates Value and setting Value rewrites Text.
            this.SetBinding(ValueProperty, new System.Windows.Data.Binding("Text")
            {
                Source = this,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged,
                Mode = System.Windows.Data.BindingMode.TwoWay
            });
        }

        /// <summary>
        /// ValidChars stays empty until InputMask changes. A mask set equal to the default "" fires
        /// no callback, so it then stays empty.
        /// </summary>
        private char[] ValidChars { get; set; } = new char[0];

        public string InputMask
        {
            get
            {
                return (string)GetValue(InputMaskProperty);
            }
            set
            {
                SetValue(InputMaskProperty, value);
            }
        }
        /// <summary>
        /// The mask is trimmed and upper-cased, so "abc" allows only 'A', 'B' and 'C'. A null new
        /// value throws on ToString.
        /// </summary>
        private static void OnInputMaskChanged(System.Windows.DependencyObject sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            (sender as CustomTextBox).ValidChars = e.NewValue.ToString().Trim().ToUpper().ToCharArray();
        }

        /// <summary>
        /// Keys are filtered by modifier state. In each branch, allowed navigation keys pass
        /// through, and anything that would change the text is either handled here or marked
        /// handled.
        /// </summary>
        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case System.Windows.Input.Key.Tab:
                        break;
                    case System.Windows.Input.Key.Return:
                        break;
                    case System.Windows.Input.Key.Escape:
                        break;
                    case System.Windows.Input.Key.PageUp:
                        break;
                    case System.Windows.Input.Key.PageDown:
                        break;
                    case System.Windows.Input.Key.Left:
                        break;
                    case System.Windows.Input.Key.Up:
                        break;
                    case System.Windows.Input.Key.Right:
                        break;
                    case System.Windows.Input.Key.End:
                        break;
                    case System.Windows.Input.Key.Down:
                        break;
                    // Space switches the text between "1" and "0": "1" becomes "0", and any other
                    // text, including empty, becomes "1". It ignores the mask.
                    case System.Windows.Input.Key.Space:
                        e.Handled = true;
                        if (IsReadOnly)
                        {
                            return;
                        }
                        if (Text.Trim() == "1")
                        {
                            Text = "0";
                            break;
                        }
                        Text = "1";
                        break;
                    // A digit key sets the whole text to that digit only when the digit is in the
                    // mask. With mask "01", pressing 2 does nothing and pressing 1 sets "1". The
                    // key is marked handled either way.
                    case System.Windows.Input.Key.D0:
                    case System.Windows.Input.Key.NumPad0:
                        e.Handled = true;
                        if (IsReadOnly)
                        {
                            return;
                        }
                        if (!ValidChars.Contains('0'))
                        {
                            break;
                        }
                        Text = "0";
                        break;
                    case System.Windows.Input.Key.D1:
                    case System.Windows.Input.Key.NumPad1:
                        e.Handled = true;
                        if (IsReadOnly)
                        {
                            return;
                        }
                        if (!ValidChars.Contains('1'))
                        {
                            break;
                        }
                        Text = "1";
                        break;
                    case System.Windows.Input.Key.D2:
                    case System.Windows.Input.Key.NumPad2:
                        e.Handled = true;
                        if (IsReadOnly)
                        {
                            return;
                        }
                        if (!ValidChars.Contains('2'))
                        {
                            break;
                        }
                        Text = "2";
                        break;
                    case System.Windows.Input.Key.D3:
                    case System.Windows.Input.Key.NumPad3:
                        e.Handled = true;
                        if (IsReadOnly)
                        {
                            return;
                        }
                        if (!ValidChars.Contains('3'))
                        {
                            break;
                        }
                        Text = "3";
                        break;
                    // Every key not listed, including Backspace, Delete, Home and letters, is
                    // blocked when no modifier is held.
                    default:
                        e.Handled = true;
                        break;
                }
            }
            else if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Shift)
            {
                switch (e.Key)
                {
                    case System.Windows.Input.Key.Tab:
                        break;
                    case System.Windows.Input.Key.Return:
                        break;
                    case System.Windows.Input.Key.Escape:
                        break;
                    case System.Windows.Input.Key.PageUp:
                        break;
                    case System.Windows.Input.Key.PageDown:
                        break;
                    case System.Windows.Input.Key.Left:
                        break;
                    case System.Windows.Input.Key.Up:
                        break;
                    case System.Windows.Input.Key.Right:
                        break;
                    case System.Windows.Input.Key.End:
                        break;
                    case System.Windows.Input.Key.Down:
                        break;
                    default:
                        e.Handled = true;
                        break;
                }
            }
            else
            {
                // Any other modifier combination, such as Ctrl or Alt, blocks the key entirely.
                e.Handled = true;
            }
            // After every key, the caret moves to the end of the trimmed text: with text "1 " it
            // sits after the "1".
            SelectionStart = Text.Trim().Length;
            SelectionLength = 0;
            base.OnPreviewKeyDown(e);
        }

        protected override void OnPreviewTextInput(System.Windows.Input.TextCompositionEventArgs e)
        {
            // The comparison is case-sensitive against the upper-cased mask, so a lowercase letter
            // never passes.
            if (!ValidChars.Contains(e.Text[0]))
            {
                e.Handled = true;
            }
            else
            {
                base.OnPreviewTextInput(e);
            }
        }

        /// <summary>
        /// This cycles through the mask. With mask "ABC", "b" gives "C", "c" wraps to "A", blank
        /// gives "A", and a character not in the mask is returned unchanged. Blank input with an
        /// empty mask throws on ValidChars[0].
        /// </summary>
        private string GetNextChar(string currentChar)
        {
            if (currentChar.Trim() == "")
            {
                return ValidChars[0].ToString();
            }

            char currentCharToUpper = currentChar.Trim().ToUpper().ToCharArray()[0];
            for (int i = 0; i < ValidChars.Length; i++)
            {
                if (ValidChars[i] == currentCharToUpper)
                {
                    if (i == ValidChars.Length - 1)
                    {
                        return ValidChars[0].ToString();
                    }
                    else
                    {
                        return ValidChars[i + 1].ToString();
                    }
                }
            }
            return currentChar;
        }


        public object Value
        {
            get
            {
                return GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }
    }

    /// <summary>
    /// This converts to true only for a non-null, non-empty value whose text differs from
    /// StartUp.M_Ma_nt0. If M_Ma_nt0 is "X", the value "X" gives false and "Y" gives true.
    /// </summary>
    class TggsConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && value.ToString() != "" && value.ToString() != StartUp.M_Ma_nt0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// The value is returned unchanged, so a binding that writes back receives the bool itself.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
