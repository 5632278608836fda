/*
 * Runs the browse screen for the end-of-period exchange rate table, with grid keys and toolbar
 * buttons for add, edit, copy, view, delete and print. Run loads the user, builds the browse frame
 * over the table, attaches the handlers and shows it modally. Each command checks the shared
 * static currActionTask, sets it and the key string from the active grid row, and then showWindow
 * opens newForm modally. The form's Closed handler sets the task back to None. GetRow reads
 * currActionTask and currSqlTableKey, so both must be set before it is called.
 * Extend_oBrowse_Command lets other screens run the same flow and get LastEditTable back.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Documents;
using System.Windows;
using System.Linq;

using JalroTra;
using LorlaNor;
using SmReport;
using LordeVik;
using SmDefine;
using SmErrorLib;

namespace CATGNTCL
{
    public class StartUp : StartupBase
    {

        public static string SqlTableName = "dmtgntcl";
        public static string sqlTableView = "v_dmtgntcl";
        public static string SqlTableKey = "ma_nt;nam;ky";
        public static string TableName = "tỷ giá cuối kỳ";
        public static string TableName2 = "foreign exchange rate";

        public static System.Data.DataRow CommandInfo;
        public static LorlaNor.SM.FrameBrowse.FrameBrowse oBrowse;

        /// <summary>
        /// Shared action state. None means idle, and every command returns early unless idle, so
        /// only one add, edit, copy, view or delete runs at a time. Every path must set it back to
        /// None.
        /// </summary>
        public static SmDefine.ActionTask currActionTask = SmDefine.ActionTask.None;
        /// <summary>
        /// Key values of the selected row, joined with ';' in SqlTableKey order. For ma_nt "USD",
        /// nam 10 and ky 4 it holds "USD;10;4".
        /// </summary>
        public static string currSqlTableKey = string.Empty;
        public static string titleWindow = string.Empty;
        public static bool IsLoadFromLookUp = false;

        public static string M_User_Name;
        public static int M_User_Id = 1;

        /// <summary>
        /// Cleared by Extend_oBrowse_Command and returned by it. When it holds rows after the form
        /// closes, showWindow reloads the browse positioned on its first row.
        /// </summary>
        public static System.Data.DataTable LastEditTable = null;

        public override void Run()
        {
            Namespace = "CATGNTCL";
            try
            {
                // int.Parse throws on a non-numeric user_id. The catch below logs it and the
                // browse never opens.
                M_User_Id = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
                M_User_Name = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();

                oBrowse = new LorlaNor.SM.FrameBrowse.FrameBrowse(SysObj, SqlTableName);
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);

                // F2 views, F3 edits, F4 adds, Ctrl+F4 copies, F6 does nothing and F8 deletes. The
                // toolbar buttons below call the same methods, so both routes share the idle
                // guard.
                oBrowse.F2 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                oBrowse.F4 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.Ctrl_F4 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_Ctrl_F4(oBrowse_Ctrl_F4);
                oBrowse.F6 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F6(oBrowse_F6);
                oBrowse.F8 += new LorlaNor.SM.FrameBrowse.FrameBrowse.GridKeyUp_F8(oBrowse_F8);
                oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(ToolBar_Cm_Moi);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(ToolBar_Cm_Sua);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(ToolBar_Cm_Xoa);
                oBrowse.frmBrw.ToolBar.Cm_Copy += new ListToolBar.Execute(ToolBar_Cm_Copy);


                // khi load xong browse
                oBrowse.frmBrw.Loaded += new RoutedEventHandler(frmBrw_Loaded);
                oBrowse.frmBrw.ShowInTaskbar = true;

                LorlaNor.SysFunc.LoadIcon(oBrowse.frmBrw);
                M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString();
                oBrowse.frmBrw.LanguageID = "CATGNTCL_2";
                // A language option of "V" picks the bar caption; any other value picks bar2.
                oBrowse.frmBrw.Title = M_LAN.Equals("V") ? LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                // ShowDialog blocks, so Run returns only after the browse window closes.
                oBrowse.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }


        void oBrowse_Ctrl_F4(object sender, EventArgs e)
        {
            Copy();
        }

        void ToolBar_Cm_Copy()
        {
            Copy();
        }

        void frmBrw_Loaded(object sender, RoutedEventArgs e)
        {
            ToolBarButton CM_CopyData = SysFunc.FindChild<ToolBarButton>(oBrowse.frmBrw, "btnChange");
        }



        void ToolBar_Cm_Moi()
        {
            Them();
        }

        void ToolBar_Cm_Sua()
        {
            Sua();
        }

        void ToolBar_Cm_Xoa()
        {
            Xoa();
        }

        void ToolBar_Cm_In()
        {
            In();
        }

        void oBrowse_F2(object sender, EventArgs e)
        {
            // Leaves the call if another action is running or no row is selected, so the key is
            // never read from an empty selection.
            if (currActionTask != ActionTask.None)
                return;
            if (oBrowse.ActiveRecord == null)
                return;
            currActionTask = ActionTask.View;
            // The key is captured before showWindow so that the form and GetRow see the selected
            // row.
            currSqlTableKey = strKeyValue();
            titleWindow = StartupBase.M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName2 + " information";
            showWindow();
        }

        void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }

        void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }

        void oBrowse_F6(object sender, EventArgs e)
        {
        }

        void oBrowse_F7(object sender, EventArgs e)
        {
            In();
        }

        void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }

        void Them()
        {
            if (currActionTask != ActionTask.None)
                return;
            currActionTask = ActionTask.Add;
            titleWindow = StartupBase.M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName2;
            showWindow();
        }

        void Sua()
        {
            if (currActionTask != ActionTask.None)
                return;
            if (oBrowse.ActiveRecord == null)
                return;
            currActionTask = ActionTask.Edit;
            currSqlTableKey = strKeyValue();
            titleWindow = StartupBase.M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName2 + " information";
            showWindow();
        }

        void Xoa()
        {
            if (currActionTask != ActionTask.None)
                return;
            if (oBrowse.ActiveRecord == null)
                return;
            // The key and task are set before the permission check because CheckPermission and
            // GetRow both read the shared task.
            currSqlTableKey = strKeyValue();//khi delete ko can nhap form thi goi cho no xoa
            currActionTask = ActionTask.Delete;
            if (SysFunc.CheckPermission(StartupBase.SysObj, currActionTask, Menu_Id))
            {
                if (ExMessageBox.Show(1185, StartupBase.SysObj, "Có chắc chắn xóa không?", "Fast Accounting 11 .NET", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    // Deletes, then reloads. If the reload leaves the grid empty, the browse is
                    // reloaded positioned on the row from GetLastRow, when one exists.
                    deleteRowByKey(SqlTableName);
                    oBrowse.frmBrw.ReloadData();
                    if (oBrowse.frmBrw.dt.Rows.Count == 0)
                    {
                        DataTable oTable = GetLastRow(SqlTableName);

                        if (oTable.Rows.Count > 0)
                        {
                            oBrowse.frmBrw.ReloadData(oTable.Rows[0]);
                        }
                    }
                }
            }
            else
            {
                ExMessageBox.Show(1190, StartupBase.SysObj, "Không có quyền xóa!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            // Runs after a denial, a "No" answer and a completed delete alike, so the guard is
            // released on each of these paths.
            currActionTask = ActionTask.None;
        }

        void Copy()
        {
            if (currActionTask != ActionTask.None)
                return;
            if (oBrowse.ActiveRecord == null)
                return;
            currActionTask = ActionTask.Copy;
            currSqlTableKey = strKeyValue();
            // Copy uses the same title as Add, since the form opens as a new record filled from
            // the selected key.
            titleWindow = StartupBase.M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName2;
            showWindow();
        }

        void In()
        {
            // Selects the browse's fields from the view rather than the base table. The DataSet is
            // then passed by ref to DSCopyWithFilter with all of the grid's data before preview.
            SqlCommand cmd = new SqlCommand("select " + SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()) + " from " + sqlTableView);
            System.Data.DataSet ds = StartupBase.SysObj.ExcuteReader(cmd);

            // Orders by currency ascending, then by year and period descending, so each currency's
            // latest period comes first.
            ds.Tables[0].DefaultView.Sort = "ma_nt,nam desc,ky desc";

            SmReport.ReportManager rep = new SmReport.ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.GetAllData(), ref ds, 0);
            rep.Preview(ds);
        }

        /// <summary>
        /// Reads each key column of the active grid row in SqlTableKey order and joins the values
        /// with ';', with no trailing separator. A null cell value would throw on ToString.
        /// </summary>
        string strKeyValue()
        {
            string[] arr = SqlTableKey.Split(';');
            string strReturn = string.Empty;
            string tempStr = string.Empty;

            for (int i = 0; i < arr.Count(); i++)
            {
                tempStr = arr[i];
                if (i == arr.Count() - 1) strReturn += oBrowse.ActiveRecord.Cells[tempStr].Value.ToString();
                else strReturn += oBrowse.ActiveRecord.Cells[tempStr].Value.ToString() + ";";
            }
            return strReturn;
        }

        public void deleteRowByKey(string tableName)
        {
            // Reads the row again under the current task and key. The task is Delete, so the real
            // key filter applies. Nothing is deleted when GetRow finds no row, or when it returns
            // null after a SqlException.
            DataTable oTable = GetRow(tableName);

            if (oTable != null && oTable.Rows.Count > 0)
            {
                LordeVik.ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey, oTable.Rows[0], StartupBase.SysObj);
            }

        }

        /// <summary>
        /// Entry point for other screens. It replaces the shared SysObj with the caller's and takes
        /// the key string in "ma_nt;nam;ky" form, which GetRow ignores in Add mode. It returns
        /// LastEditTable, cleared on entry, so it is null unless this call's form saved.
        /// </summary>
        public DataTable Extend_oBrowse_Command(SysLib.SysObject SysObj, ActionTask Mode, string curr_ma_nhkh)
        {

            // The mode is stored before the permission check because CheckPermission reads
            // currActionTask. Only Add, Edit and View have cases; any other mode does nothing and
            // returns null.
            currActionTask = Mode;
            LastEditTable = null;
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                IsLoadFromLookUp = true;

                switch (Mode)
                {
                    case ActionTask.Add:
                        {
                            try
                            {
                                // Replaces the static SysObj, so every later query in this class
                                // and in the form runs through the caller's object.
                                StartupBase.SysObj = SysObj;

                                currSqlTableKey = curr_ma_nhkh;
                                titleWindow = StartupBase.M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName2;
                                showWindow();

                                // Also reset here, after ShowDialog returns, and again in the
                                // catch, so an exception cannot leave the guard set for the other
                                // screen.
                                currActionTask = ActionTask.None;
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.CatchMessage(ex);
                                currActionTask = ActionTask.None;
                            }
                        }
                        break;
                    case ActionTask.Edit:
                        {
                            try
                            {
                                StartupBase.SysObj = SysObj;

                                currSqlTableKey = curr_ma_nhkh;

                                titleWindow = StartupBase.M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName2 + " information";
                                showWindow();

                                currActionTask = ActionTask.None;
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.CatchMessage(ex);
                                currActionTask = ActionTask.None;
                            }
                        }
                        break;
                    case ActionTask.View:
                        {
                            try
                            {
                                StartupBase.SysObj = SysObj;

                                currSqlTableKey = curr_ma_nhkh;

                                titleWindow = StartupBase.M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName2 + " information";
                                showWindow();

                                currActionTask = ActionTask.None;
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.CatchMessage(ex);
                                currActionTask = ActionTask.None;
                            }
                        }
                        break;
                }
            }
            else
            {
                // Logs nothing. It shows the denial message through the caller's SysObj and
                // releases the guard.
                ExMessageBox.Show(1195, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
            return LastEditTable;
        }

        void showWindow()
        {
            // Permission is checked again here because the grid key and toolbar paths reach
            // showWindow without any earlier check.
            if (SysFunc.CheckPermission(StartupBase.SysObj, currActionTask, Menu_Id))
            {
                newForm frm = new newForm();
                switch (currActionTask)
                {
                    case ActionTask.View:
                        frm.EnableEditMode(false);
                        // Focusing the OK button is queued at Background priority so that it runs
                        // once the form has loaded, not while it is still being built.
                        frm.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() => { frm.ConfirmGV.pnlButton.btnOk.Focus(); }));
                        break;
                    case ActionTask.Edit:
                        frm.EnableEditMode(true);
                        break;
                    case ActionTask.Copy:
                        frm.EnableEditMode(true);
                        break;
                    case ActionTask.Add:
                        frm.EnableEditMode(true);
                        break;
                }
                // frm_Closed sets the task back to None when the form closes. ShowDialog blocks
                // until then.
                frm.Closed += new EventHandler(frm_Closed);
                frm.ShowDialog();

                if (currActionTask == ActionTask.View)
                    return;
                // oBrowse is null when this class is used only through Extend_oBrowse_Command
                // without Run, so the reload is skipped in that case.
                if (LastEditTable != null && LastEditTable.Rows.Count > 0 && oBrowse != null)
                    oBrowse.frmBrw.ReloadData(LastEditTable.Rows[0]);
                else if (oBrowse != null)
                    oBrowse.frmBrw.ReloadData();
            }
            else
            {
                // The denied path must release the guard itself, because no form opened and
                // frm_Closed will not run.
                ExMessageBox.Show(1200, StartupBase.SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Fast Accounting 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
        }



        public static DataTable GetRow(string sqlTableName)
        {
            DataTable dt = null;
            SqlCommand cmd = new SqlCommand();
            try
            {
                string sqlCommand = "select * from " + sqlTableName + " where ";

                if (currActionTask == ActionTask.Add)
                {
                    sqlCommand += "1=0";
                }
                else
                {

                    DataTable tblFieldList = LordeVik.ListFunc.GetSqlTableFieldList(StartupBase.SysObj, sqlTableName);//tblFieldList là list các field trong sqlTableName

                    object[] arrSqlTableKeyValue = currSqlTableKey.Split(';');
                    string[] arrSqlTableKeyField = SqlTableKey.Split(';');
                    DataRow[] drowField;

                    for (int i = 0; i < arrSqlTableKeyField.Count(); i++)
                    {
                        if (i > 0) sqlCommand += " and";
                        drowField = tblFieldList.Select("name='" + arrSqlTableKeyField[i] + "'");

                        // Each key field is appended by name with a parameter of the same name,
                        // joined by " and".
                        sqlCommand += " " + arrSqlTableKeyField[i] + "=@" + arrSqlTableKeyField[i];

                    }
                    cmd.Parameters.Add("@ma_nt", SqlDbType.Char, 16).Value = arrSqlTableKeyValue[0];
                    // nam and ky are parsed with Convert.ToInt16, so "10" becomes 10. Values
                    // outside the Int16 range throw OverflowException.
                    cmd.Parameters.Add("@nam", SqlDbType.VarChar, 8).Value = Convert.ToInt16(arrSqlTableKeyValue[1]);
                    cmd.Parameters.Add("@ky", SqlDbType.VarChar, 8).Value = Convert.ToInt16(arrSqlTableKeyValue[2]);

                }
                cmd.CommandText = sqlCommand;
                dt = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return dt;
        }

        /// <summary>
        /// Returns the first currency's latest period, ordered the same way as the print sort.
        /// Returns null on a SqlException and an empty table when the table has no rows.
        /// </summary>
        public static DataTable GetLastRow(string sqlTableName)
        {
            DataTable dt = null;

            try
            {
                string sqlCommand = "select top 1 * from " + sqlTableName + " order by ma_nt,nam desc,ky desc ";
                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.CommandText = sqlCommand;
                    dt = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
                }
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return dt;
        }

        /// <summary>
        /// Releases the shared guard so that the next grid or toolbar command can run.
        /// </summary>
        public void frm_Closed(object sender, EventArgs e)
        {
            currActionTask = ActionTask.None;
        }

    }
}
