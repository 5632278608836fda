/*
 * Shows a browse window over the currency list table and opens a detail form to view, add, edit or
 * copy the selected row, or deletes it. Run loads the menu's command info, builds the FrameBrowse
 * and wires its function keys and toolbar commands to handlers. The handlers store the requested
 * action and the selected row's key in static fields, then showWindow checks permission and opens
 * newForm, which can read the same fields. currActionTask works as a gate: the view, edit, add,
 * copy and delete handlers only act while it is View. GetRow reads the stored key back to fetch
 * one row, which the delete path uses before removing it.
 */
using System;
using System.Linq;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FrameBrowse;
using System.Data;
using System.Windows.Controls;
using System.Windows;
using SmErrorLib;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using SysLib;
using SmReport;
using SmDefine;
using LordeVik;
namespace CaNT
{
    /// <summary>
    /// Entry point for this list module; Run is the override that StartupBase calls, and the static
    /// fields below carry state between the handlers and the detail form.
    /// </summary>
    public class StartUp : JalroTra.StartupBase
    {
        /// <summary>
        /// The base table holds the rows; the view is queried only when printing.
        /// </summary>
        public static string sqlTableName = "dmnt";
        public static string sqlTableView = "v_dmnt";
        /// <summary>
        /// GetRow splits both the key names and currSqlTableKey on ';', so the two must list names
        /// and values in the same order.
        /// </summary>
        public static string SqlTableKey = "ma_nt";
        public static string SqlTableObjectName = "ten_nt";
        /// <summary>
        /// Run replaces this with the text for the current language; the delete-permission message
        /// shows it.
        /// </summary>
        public static string TableName = "ngoại tệ";
        public static double M_So = 123.45;
        /// <summary>
        /// Every handler except printing checks that this is View before acting, so each path that
        /// changes it must set it back to View.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.View;
        public static string currSqlTableKey = String.Empty;
        public static string titleWindow = String.Empty;
        /// <summary>
        /// Menu row read in Run and In; the columns bar, bar2 and rep_file are taken from it.
        /// </summary>
        public static DataRow CommandInfo;
        /// <summary>
        /// Set true only by Extend_oBrowse_Command; nothing in this class reads it.
        /// </summary>
        public static bool IsLoadFromLookUp = false;
        /// <summary>
        /// After a non-View dialog, showWindow passes this row to ReloadData when it is set; this
        /// class never assigns it.
        /// </summary>
        public static DataRow LastEditRow = null;
        public static FrameBrowse oBrowse;
        


        public override void Run()
        {
            // Set before any other call in Run, ahead of the menu lookup.
            StartupBase.Namespace = "CaNT";

            try
            {
                // Must be loaded before the title line below and before In, which both read
                // columns from it.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

                oBrowse = new FrameBrowse(SysObj, sqlTableName);

                // M_LAN "V" picks the bar column, anything else picks bar2, and the text goes
                // through Cat_Dau first.
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());


                TableName = M_LAN.Equals("V") ? "ngoại tệ" : "currency";

                SysFunc.LoadIcon(oBrowse.frmBrw);

                // F2 views, F3 edits, F4 adds, Ctrl+F4 copies, F7 prints and F8 deletes; the
                // toolbar commands reach the same methods.
                oBrowse.F2 += new FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                oBrowse.F4 += new FrameBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.Ctrl_F4 += new FrameBrowse.GridKeyUp_Ctrl_F4(oBrowse_Ctrl_F4);
                oBrowse.F7 += new FrameBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.F8 += new FrameBrowse.GridKeyUp_F8(oBrowse_F8);
                oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(ToolBar_Cm_Moi);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(ToolBar_Cm_Sua);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(ToolBar_Cm_Xoa);
                oBrowse.frmBrw.ToolBar.Cm_In += new ListToolBar.Execute(ToolBar_Cm_In);
                oBrowse.frmBrw.ToolBar.Cm_Copy += new ListToolBar.Execute(ToolBar_Cm_Copy);
                oBrowse.frmBrw.LanguageID = "CaNT_1";

                // Blocks until the browse closes; an exception thrown during setup or while the
                // window is open is logged rather than thrown out of Run.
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

        /// <summary>
        /// Copy keeps the selected row's key and uses the Add title, and needs a selected record,
        /// unlike Them.
        /// </summary>
        void Copy()
        {
            if (StartUp.currActionTask == ActionTask.View && oBrowse.ActiveRecord != null)
            {
                StartUp.currActionTask = ActionTask.Copy;
                StartUp.currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
                StartUp.titleWindow = M_LAN.Equals("V") ? "Thêm thông tin ngoại tệ" : "Add new information exchange";
                showWindow();
            }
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

        void oBrowse_F2(object sender, EventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View && oBrowse.ActiveRecord != null)
            {
                // Mode stays View, so showWindow returns after the dialog without reloading the
                // browse.
                StartUp.currActionTask = ActionTask.View;
                StartUp.currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
                StartUp.titleWindow = M_LAN.Equals("V") ? "Xem thông tin ngoại tệ" : "View information exchange";
                showWindow();
            }
        }

        void oBrowse_F3(object sender, EventArgs e)
        {

            Sua();
        }
        void Sua()
        {
            if (StartUp.currActionTask == ActionTask.View && oBrowse.ActiveRecord != null)
            {
                StartUp.currActionTask = ActionTask.Edit;
                StartUp.currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
                StartUp.titleWindow = M_LAN.Equals("V") ? "Sửa thông tin ngoại tệ" : "Edit information exchange";
                showWindow();
            }
        }

        void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }
        void Them()
        {
            // No selected record is needed, and currSqlTableKey is left as it was; GetRow ignores
            // it in Add mode.
            if (StartUp.currActionTask == ActionTask.View)
            {
                StartUp.currActionTask = ActionTask.Add;
                StartUp.titleWindow = M_LAN.Equals("V") ? "Thêm thông tin ngoại tệ" : "Add new information exchange";
                showWindow();
            }
        }

        void oBrowse_F7(object sender, EventArgs e)
        {
            In();
        }
        void In()
        {
            // Selects the browse's field list from the view, not the base table.
            SqlCommand commandSelect = new SqlCommand("select " + SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()) + " from " + sqlTableView);
            DataSet ds = SysObj.ExcuteReader(commandSelect);
            ReportManager rp = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());

            // The grid's current data and the fetched set both go to DSCopyWithFilter, into the
            // table named "Table", before the report preview.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.GetAllData(), ref ds, "Table");
            rp.Preview(ds); ;
        }

        void oBrowse_F8(object sender, EventArgs e)
        {
           
            Xoa();
           
        }
        void Xoa()
        {
            if (StartUp.currActionTask == ActionTask.View && oBrowse.ActiveRecord != null)
            {
                // The key is stored first because GetRow, called later by deleteRowByKey, reads
                // it.
                StartUp.currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
                StartUp.currActionTask = ActionTask.Delete;
                // Permission is checked for Delete, which was set on the line above.
                if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
                {
                    try
                    {
                       
                        // The second parameter name is built from the key column, e.g. "@ma_nt"; a
                        // result above zero allows the delete after the user confirms, otherwise a
                        // message says the row can't be deleted.
                        SqlCommand commandSelect = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + SqlTableKey);
                        commandSelect.Parameters.Add("@ma_dm", SqlDbType.Char).Value = sqlTableName;
                        commandSelect.Parameters.Add("@" + SqlTableKey, SqlDbType.Char).Value = currSqlTableKey;
                        int result = (int)SysObj.ExcuteScalar(commandSelect);

                        if (result > 0)
                        {
                            if (ExMessageBox.Show(1060, SysObj, "Có chắc chắn xóa không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                            {
                                deleteRowByKey(sqlTableName);
                            }
                        }
                        else
                        {
                            ExMessageBox.Show(1065, SysObj, "Đã có phát sinh không được xóa!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                    catch (SqlException ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                }
                else
                {
                    ExMessageBox.Show(1070, SysObj, "Không có quyền xóa [" + TableName + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                // Runs whether the delete went ahead, was refused or failed, so the next handler's
                // View gate passes and the grid shows the current rows.
                StartUp.currActionTask = ActionTask.View;
                oBrowse.frmBrw.ReloadData();
            }
        }

        /// <summary>
        /// With the mode at Delete, GetRow filters on the stored key; the same first row then
        /// drives deletes from the given table and from dmtgnt. A null or empty result deletes
        /// nothing.
        /// </summary>
        private void deleteRowByKey(string tableName)
        {
            DataTable dt = GetRow(tableName);
            if (dt != null && dt.Rows.Count > 0)
            {
                ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey, dt.Rows[0], SysObj);
                ListFunc.deleteRowInDatabaseByKey("dmtgnt", SqlTableKey, dt.Rows[0], SysObj);
            }
        }
        /// <summary>
        /// Public way to open the detail form without going through the browse keys, using the
        /// caller's SysObj and key; oBrowse may then be null, which showWindow checks before
        /// reloading. Only Add, Edit and View have cases, so other modes open nothing.
        /// </summary>
        public void Extend_oBrowse_Command(SysObject SysObj, ActionTask Mode, string Current_Ma_nt)
        {
            StartUp.currActionTask = Mode;
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                StartUp.IsLoadFromLookUp = true;
                switch (Mode)
                {
                    case ActionTask.Add:
                        {
                            try
                            {
                                // The caller's SysObj replaces the shared one before showWindow
                                // checks permission with it.
                                StartupBase.SysObj = SysObj;

                                StartUp.titleWindow = M_LAN.Equals("V") ? "Thêm thông tin ngoại tệ" : "Add new information exchange";
                                showWindow();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.CatchMessage(ex);
                            }
                            break;
                        }
                    case ActionTask.Edit:
                        {
                            try
                            {
                                StartupBase.SysObj = SysObj;
                                StartUp.currSqlTableKey = Current_Ma_nt;
                                StartUp.titleWindow = M_LAN.Equals("V") ? "Sửa thông tin ngoại tệ" : "Edit information exchange";
                                showWindow();

                            }
                            catch (Exception ex)
                            {
                                ErrorLog.CatchMessage(ex);
                            }
                            break;
                        }
                    case ActionTask.View:
                        {
                            try
                            {
                                StartupBase.SysObj = SysObj;
                                StartUp.currSqlTableKey = Current_Ma_nt;
                                StartUp.titleWindow = M_LAN.Equals("V") ? "Xem thông tin ngoại tệ" : "View information exchange";
                                showWindow();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.CatchMessage(ex);
                            }
                            break;

                        }
                }
            }
            else 
            {
                ExMessageBox.Show(1075, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // Reset so the next request isn't blocked by the gate.
                StartUp.currActionTask = ActionTask.View;
            }
        }
        private void showWindow()
        {
            // Permission is checked again here for the current mode, even when the caller already
            // checked it.
            if (SysFunc.CheckPermission(StartupBase.SysObj, StartUp.currActionTask, Menu_Id))
            {
                newForm f = new newForm();
                switch (StartUp.currActionTask)
                {
                    // Only View opens the form read-only; Edit, Copy and Add allow editing.
                    case ActionTask.View: f.EnableEditMode(false); break;
                    case ActionTask.Edit: f.EnableEditMode(true); break;
                    case ActionTask.Copy: f.EnableEditMode(true); break;
                    case ActionTask.Add: f.EnableEditMode(true); break;

                }
                f.ShowDialog();
                // A View dialog ends here; other modes reload the browse at LastEditRow when that
                // row and the browse both exist.
                if (StartUp.currActionTask == ActionTask.View) return;
                if (StartUp.LastEditRow != null && oBrowse != null)
                    oBrowse.frmBrw.ReloadData(StartUp.LastEditRow);
            }
            else
            {
                ExMessageBox.Show(1080, StartupBase.SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                StartUp.currActionTask = ActionTask.View;
            }

        }
        /// <summary>
        /// Lay dữ liệu bảng đã lưu trong sytem
        /// </summary>
        /// <param name="sqlTableName">Tên bảng</param>
        /// <returns>Bảng dữ liệu nếu có</returns>
        public static DataTable GetRow(string sqlTableName)
        {
            // Stays null if the query throws a SqlException, which is logged; callers must check
            // for null.
            DataTable oDT = null;
            SqlCommand cmd = new SqlCommand();
            try
            {
                // Each row also gets two computed columns, ma_nt0 and read_num_type, filled from
                // the options M_MA_NT0 and M_READ_NUM.
                string strCommand = "select *,@ma_nt0 as ma_nt0, @Type as read_num_type from " + sqlTableName + " where ";


                if (StartUp.currActionTask == ActionTask.Add)
                {
                    // Add mode matches no rows, giving an empty table with the columns in place.
                    strCommand += "1=0";
                }
                else
                {
                    DataTable oDT_Field = ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);
                    // With key "ma_nt" and value "USD" the filter becomes " ma_nt=@ma_nt" with
                    // @ma_nt = "USD"; keys "a;b" give " a=@a and b=@b". Extra values are ignored,
                    // while fewer values than names index past the array.
                    string[] arrKeyValue = StartUp.currSqlTableKey.Split(new char[] { ';' });
                    string[] arrKeyName = StartUp.SqlTableKey.Split(new char[] { ';' });
                    string strField = String.Empty;

                    for (int i = 0; i < arrKeyName.Length; i++)
                    {
                        strField = arrKeyName[i];
                        if (i > 0) strCommand += " and";
                        // The parameter type comes from the field list's datatype, so each key
                        // name must exist there or oRow[0] fails.
                        DataRow[] oRow = oDT_Field.Select("name='" + strField + "'");
                        strCommand += " " + strField + "=@" + strField;
                        cmd.Parameters.Add("@" + strField, ListFunc.GetSqlDBType(oRow[0]["datatype"].ToString())).Value = arrKeyValue[i];
                    }
                }
                cmd.CommandText = strCommand;

                // Added after the key loop, so these two parameters are present in every mode,
                // including Add.
                cmd.Parameters.Add("@ma_nt0", SqlDbType.Char, 3).Value = SysObj.GetOption("M_MA_NT0");
                cmd.Parameters.Add("@Type", SqlDbType.Char, 1).Value = SysObj.GetOption("M_READ_NUM");

                oDT = SysObj.ExcuteReader(cmd).Tables[0];
                // Rows added to this table later get the current M_READ_NUM value without setting
                // it themselves.
                oDT.Columns["read_num_type"].DefaultValue = SysObj.GetOption("M_READ_NUM");


            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }

            return oDT;

        }
    }
}
