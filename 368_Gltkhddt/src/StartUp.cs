/*
 * Runs a browse screen over the tkhddt table, whose rows are keyed by ma_kn. Run loads options and
 * the menu's command row, then opens a FrameBrowse. It wires function keys and toolbar commands to
 * view, edit, add, copy, change-code, delete and a button that stores the installed certificate's
 * serial number on the selected row. The handlers share static state: currActionTask guards
 * against starting a second action, currSqlTableKey holds the selected key and titleWindow the
 * caption, and showWindow then opens newForm. Edits and deletes are refused while tkhddtdv holds
 * rows for the key. Extend_oBrowse_Command opens the same form from a lookup and returns
 * LastEditTable.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Infragistics.Windows.DataPresenter;
using LordeVik;
using SmDefine;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FrameBrowse;
using SysLib;
using FA11Einvoice;
using System.IO.Compression;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Security.Cryptography;
using System.Linq;
using SmReport;

namespace Gltk_hddt
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Table that DoiMa passes to ChangeListID and that Xoa deletes from.
        /// </summary>
        public static string sqlTableUpdateName = "tkhddt";

        /// <summary>
        /// Table shown by the browse and updated by the certificate button.
        /// </summary>
        public static string sqlTableName = "tkhddt";

        /// <summary>
        /// Source table of the print query in In.
        /// </summary>
        public static string sqlTableView = "tkhddt";

        /// <summary>
        /// Key column name; GetRow splits it on ';' so a composite key could list several columns,
        /// here one.
        /// </summary>
        public static string SqlTableKey = "ma_kn";

        /// <summary>
        /// Overwritten in Run by the M_SD_TOKEN option, so this initial value only lasts until Run.
        /// </summary>
        public static string M_SD_TOKEN = "ma_kn";

        public static string SqlTableObjectName = "ten_kn";

        /// <summary>
        /// Caption with diacritics, used in no-permission messages and the Vietnamese lookup
        /// titles.
        /// </summary>
        public static string TableName = "tài khoản kết nối hóa đơn điện tử";

        public static string TableName_CatDau = "tai khoan ket noi hoa don dien tu";

        /// <summary>
        /// Most handlers return unless this is None, which makes it a one-action-at-a-time guard;
        /// paths that end an action set it back to None.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;

        /// <summary>
        /// Key of the row being acted on; for a composite key GetRow expects values joined by ';'
        /// in the same order as SqlTableKey.
        /// </summary>
        public static string currSqlTableKey = string.Empty;

        public static string titleWindow = string.Empty;

        public static bool IsLoadFromLookUp = false;

        /// <summary>
        /// Cleared by Extend_oBrowse_Command before opening the form; after an editing dialog, a
        /// non-null value makes showWindow reload the browse on its first row.
        /// </summary>
        public static DataTable LastEditTable = null;

        /// <summary>
        /// Menu row for Menu_Id; its parameter, bar, bar2 and rep_file fields are read here.
        /// </summary>
        public static DataRow CommandInfo;
        public static FrameBrowse oBrowse;

        public static string TableName_CatDau2 = "accounts connect electronic invoice";

        public static string Parameter = "";

        /// <summary>
        /// Filled once in Run with every row of v_dmncc.
        /// </summary>
        public static DataTable tbncc = new DataTable();

        public override void Run()
        {
            Namespace = "Gltk_hddt";
            try
            {
                // "V" selects Vietnamese captions and messages throughout; any other value selects
                // English.
                M_LAN = SysObj.GetOption("M_LAN").ToString();
                // A non-string option value makes this cast throw, which the catch below logs, and
                // the browse never opens.
                StartUp.M_SD_TOKEN = (string)SysObj.GetOption("M_SD_TOKEN");

                // Menu_Id was set in App before Run, from the command line or its default.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                Parameter = CommandInfo["parameter"].ToString().Trim();

                tbncc = SysObj.ExcuteReader(new SqlCommand("Select * from v_dmncc")).Tables[0];

                oBrowse = new FrameBrowse(SysObj, sqlTableName);
                // Title comes from bar for Vietnamese or bar2 otherwise, passed through Cat_Dau.
                oBrowse.frmBrw.Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                SysFunc.LoadIcon(oBrowse.frmBrw);
                // F2 view, F3 edit, F4 add, Ctrl+F4 copy, F6 change code, F8 delete.
                oBrowse.F2 += new FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                oBrowse.F4 += new FrameBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.Ctrl_F4 += new FrameBrowse.GridKeyUp_Ctrl_F4(oBrowse_Ctrl_F4);
                oBrowse.F6 += new FrameBrowse.GridKeyUp_F6(oBrowse_F6);
                oBrowse.F8 += new FrameBrowse.GridKeyUp_F8(oBrowse_F8);

                oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(ToolBar_Cm_Moi);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(ToolBar_Cm_Sua);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(ToolBar_Cm_Xoa);
                oBrowse.frmBrw.ToolBar.Cm_Copy += new ListToolBar.Execute(ToolBar_Cm_Copy);
                oBrowse.frmBrw.ToolBar.Cm_DoiMa += new ListToolBar.Execute(ToolBar_Cm_DoiMa);

                oBrowse.frmBrw.ShowInTaskbar = true;

                // The toolbar may not contain tbList, so the insert below is skipped when the
                // lookup returns null.
                ToolBar tb1 = oBrowse.frmBrw.ToolBar.FindName("tbList") as ToolBar;
                ToolBarButton myCustomButton1 = new ToolBarButton();
                myCustomButton1.Text = StartupBase.M_LAN.Equals("V") ? "Cập nhật thông tin chữ ký số" : "Updating digital signature information";
                myCustomButton1.Name = "btnChuKy";
                myCustomButton1.ImagePath = "Images\\Preview.png";
                myCustomButton1.BorderBrush = null;
                myCustomButton1.Click += new RoutedEventHandler(btnChuKy_Click);
                if (null != tb1)
                {
                    // Insert throws if the toolbar holds fewer than five items; the outer catch
                    // would then log it and the browse would not be shown.
                    tb1.Items.Insert(5, myCustomButton1);
                }
                oBrowse.frmBrw.LanguageID = "Gltk_hddt_1";
                // Modal: Run returns only after the browse window closes.
                oBrowse.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Writes the serial number of the certificate returned by EInvoice.GetCertificate into
        /// chu_ky_so of the selected row, stamping date, time and current user. It uses the same
        /// None/active-record guard as the other actions but never changes currActionTask
        /// beforehand.
        /// </summary>
        private static void btnChuKy_Click(object sender, RoutedEventArgs e)
        {
            if (currActionTask == ActionTask.None && oBrowse.ActiveRecord != null)
            {
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();

                //Tìm chứng thư số đã cài đặt
                X509Certificate2 cert = EInvoice.GetCertificate();

                // With no certificate the click does nothing and shows no message.
                if (cert != null)
                {
                    try
                    {
                        string Seri = cert.SerialNumber.ToString();

                        // Style 112 gives the date as yyyymmdd and style 108 the time as hh:mi:ss,
                        // both from the server clock.
                        string sql = string.Format("UPDATE {0} SET chu_ky_so = @chu_ky_so,[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),user_id=@user_id, user_name=@user_name WHERE ma_kn = @ma_kn", sqlTableName);
                        SqlCommand sqCommand = new SqlCommand(sql);

                        sqCommand.Parameters.Add("@chu_ky_so", SqlDbType.VarChar).Value = Seri;
                        sqCommand.Parameters.Add("@ma_kn", SqlDbType.VarChar).Value = currSqlTableKey;
                        // The current user is taken from the first row of UserInfo.
                        sqCommand.Parameters.Add("@user_id", SqlDbType.VarChar).Value = SysObj.UserInfo.DefaultView[0]["user_id"].ToString();
                        sqCommand.Parameters.Add("@user_name", SqlDbType.VarChar).Value = SysObj.UserInfo.DefaultView[0]["user_name"].ToString();
                        SysObj.ExcuteNonQuery(sqCommand);

                        ExMessageBox.Show(19, SysObj, "Chương trình đã thực hiện xong!", "Xac nhan nhap lieu",
                                          MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        currActionTask = ActionTask.None;
                        // Reload so the grid shows the new chu_ky_so value.
                        oBrowse.frmBrw.ReloadData();
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                }
            }
        }
        /// <summary>
        /// Depth-first walk of the visual tree that returns the first XamDataGrid found, or null
        /// when the subtree has none.
        /// </summary>
        private Infragistics.Windows.DataPresenter.XamDataGrid FindDataGrid(DependencyObject parent)
        {
            if (parent == null) return null;

            if (parent is Infragistics.Windows.DataPresenter.XamDataGrid)
                return parent as Infragistics.Windows.DataPresenter.XamDataGrid;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                // The recursive call returns only a grid or null, so the first non-null child
                // result ends the search.
                DependencyObject child = FindDataGrid(VisualTreeHelper.GetChild(parent, i));

                if (child != null && child is Infragistics.Windows.DataPresenter.XamDataGrid)
                    return child as Infragistics.Windows.DataPresenter.XamDataGrid;
            }
            return null;
        }


        private void oBrowse_Ctrl_F4(object sender, EventArgs e)
        {
            Copy();
        }

        private void ToolBar_Cm_DoiMa()
        {
            DoiMa();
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
        // Thêm mới
        private void ToolBar_Cm_Moi()
        {
            Them();
        }

        /// <summary>
        /// View skips the permission check here; showWindow performs it before opening the form.
        /// </summary>
        private void oBrowse_F2(object sender, EventArgs e)
        {
            if (!(currActionTask == ActionTask.None && oBrowse.ActiveRecord != null)) return;
            currActionTask = ActionTask.View;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            titleWindow = M_LAN.Equals("V") ? "Xem " + TableName_CatDau : "View " + TableName_CatDau2;
            showWindow();
        }
        private void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }
        /// <summary>
        /// Edit path: guard, record the key, check permission, then refuse if tkhddtdv already
        /// references the key. Only when those pass does it open the form in edit mode.
        /// </summary>
        private void Sua()
        {
            if (!(currActionTask == ActionTask.None && oBrowse.ActiveRecord != null)) return;
            currActionTask = ActionTask.Edit;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();

            //Kiểm tra tồn tại phát sinh tại thời điểm hiện tại hay không
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                try
                {
                    // Any tkhddtdv row with the same ma_kn blocks editing; the key is sent as
                    // Char.
                    SqlCommand sqCommand = new SqlCommand(string.Format("SELECT * FROM {0} WHERE {1} = @{1}", "tkhddtdv", SqlTableKey));

                    sqCommand.Parameters.Add("@" + SqlTableKey, SqlDbType.Char).Value = currSqlTableKey;

                    DataTable t = SysObj.ExcuteReader(sqCommand).Tables[0];
                    if (t.Rows.Count > 0)
                    {
                        ExMessageBox.Show(12, SysObj, "Đã có phát sinh không được sửa!", "Xac nhan nhap lieu",
                                           MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        // Resetting to None here lets the next key press start a new action.
                        currActionTask = ActionTask.None;
                        oBrowse.frmBrw.ReloadData();
                        return;
                    }
                }
                catch (SqlException ex)
                {
                    ErrorLog.CatchMessage(ex);
                }

            }
            else
            {
                // Permission denied: the state is reset and the grid reloaded without opening the
                // form.
                ExMessageBox.Show(13, SysObj, "Không có quyền xóa [" + TableName + "]!", "Xac nhan nhap lieu",
                                   MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
                oBrowse.frmBrw.ReloadData();
                return;
            }
            titleWindow = M_LAN.Equals("V") ? "Sửa " + TableName_CatDau : "Edit " + TableName_CatDau2;
            showWindow();
        }
        private void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }
        /// <summary>
        /// Add needs no selected row; when one exists its trimmed key is kept, but GetRow ignores
        /// the key in AddNew mode because it queries with 1=0.
        /// </summary>
        private void Them()
        {
            if (!(currActionTask == ActionTask.None)) return;
            currActionTask = ActionTask.AddNew;

            if (oBrowse.ActiveRecord != null)
            {
                currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            }

            titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName_CatDau : "Add " + TableName_CatDau2;

            showWindow();
        }
        /// <summary>
        /// Copy starts from the selected row's trimmed key and reuses the add caption; showWindow
        /// opens it editable like AddNew.
        /// </summary>
        private void Copy()
        {
            if (!(currActionTask == ActionTask.None && oBrowse.ActiveRecord != null)) return;

            currActionTask = ActionTask.Copy;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();

            titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName_CatDau : "Add " + TableName_CatDau2;

            showWindow();
        }

        private void oBrowse_F6(object sender, EventArgs e)
        {
            DoiMa();
        }

        /// <summary>
        /// Change-code path; it does not set currActionTask, so the guard only prevents running
        /// during another action. ChangeListID receives the caption and the name column ten_kn in
        /// sfieldCompare.
        /// </summary>
        private void DoiMa()
        {
            if (!(currActionTask == ActionTask.None && oBrowse.ActiveRecord != null)) return;

            string[] sfieldCompare = new string[2];
            sfieldCompare[0] = M_LAN.Equals("V") ? "Đổi mã tài khoản" : "Change account code";
            sfieldCompare[1] = "ten_kn";


            // Writes the trimmed key back into the active cell so ChangeListID reads it without
            // surrounding spaces.
            oBrowse.ActiveRecord.Cells[SqlTableKey].Value = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();

            SysFunc.ChangeListID(SysObj, sqlTableUpdateName, oBrowse, SqlTableKey, sfieldCompare);
        }

        private void oBrowse_F7(object sender, EventArgs e)
        {
            In();
        }

        /// <summary>
        /// The print query selects the fields named in the browse's full_field list from tkhddt.
        /// The grid's data and dsPrint (by ref, table index 0) then go to DSCopyWithFilter before
        /// the report from rep_file is previewed.
        /// </summary>
        private void In()
        {
            SqlCommand sqlPrint = new SqlCommand("select " + SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()) + " from " + sqlTableView);

            DataSet dsPrint = SysObj.ExcuteReader(sqlPrint);

            ReportManager rep = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());

            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.GetAllData(), ref dsPrint, 0);

            rep.Preview(dsPrint);
        }

        private void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }

        /// <summary>
        /// Delete path: guard, permission check, tkhddtdv check, then a Yes/No confirmation whose
        /// default is No. It deletes only on Yes.
        /// </summary>
        private void Xoa()
        {
            if (!(currActionTask == ActionTask.None && oBrowse.ActiveRecord != null)) return;

            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();

            currActionTask = ActionTask.Delete;

            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                try
                {
                    SqlCommand sqCommand = new SqlCommand(string.Format("SELECT * FROM {0} WHERE {1} = @{1}", "tkhddtdv", SqlTableKey));

                    sqCommand.Parameters.Add("@" + SqlTableKey, SqlDbType.Char).Value = currSqlTableKey;

                    var t = SysObj.ExcuteReader(sqCommand).Tables[0];
                    if (t.Rows.Count > 0)
                    {
                        ExMessageBox.Show(14, SysObj, "Đã có phát sinh không được xóa!", "Xac nhan nhap lieu",
                                           MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        if (ExMessageBox.Show(15, SysObj, "Có chắc chắn xóa không?", "Xac nhan nhap lieu",
                           MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                        {
                            deleteRowByKey(sqlTableUpdateName);
                        }
                    }
                }
                catch (SqlException ex)
                {
                    ErrorLog.CatchMessage(ex);
                }
            }
            else
            {
                ExMessageBox.Show(16, SysObj, "Không có quyền xóa [" + TableName + "]!", "Xac nhan nhap lieu",
                                   MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            // Every branch, including denial, a referenced key, a refusal at the prompt or a
            // logged SqlException, ends here with the state reset and the grid reloaded.
            currActionTask = ActionTask.None;
            oBrowse.frmBrw.ReloadData();
        }

        /// <summary>
        /// GetRow runs while currActionTask is Delete, so it selects by the stored key; an empty or
        /// null result deletes nothing.
        /// </summary>
        private void deleteRowByKey(string tableName)
        {
            DataTable tbData = GetRow(tableName);
            if (tbData != null && tbData.Rows.Count > 0) ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey, tbData.Rows[0], SysObj);
        }

        #region //Xử lý event cbKey

        /// <summary>
        /// Entry point for opening the form from a lookup with a caller-supplied system object and
        /// key. Add is treated as AddNew, and permission is checked here and again in showWindow.
        /// The four handled modes differ only in caption, which uses TableName with diacritics for
        /// Vietnamese. A mode not listed opens nothing and returns null.
        /// </summary>
        public DataTable Extend_oBrowse_Command(SysObject SysObj, ActionTask Mode, string Current_Ma_kh)
        {
            if (Mode == ActionTask.Add) Mode = ActionTask.AddNew;
            currActionTask = Mode;
            // Cleared first, so the return value is null unless it was set while the dialog was
            // open.
            LastEditTable = null;
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                IsLoadFromLookUp = true;

                switch (Mode)
                {
                    case ActionTask.AddNew:
                        try
                        {
                            // Replaces the shared SysObj with the caller's, so later calls in this
                            // class use it too.
                            StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_kh;
                            titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add " + TableName_CatDau2;
                            showWindow();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                        }
                        break;
                    case ActionTask.Copy:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_kh;
                            titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add " + TableName_CatDau2;
                            showWindow();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                        }
                        break;
                    case ActionTask.Edit:
                        {
                            try
                            {
                                StartupBase.SysObj = SysObj;
                                currSqlTableKey = Current_Ma_kh;
                                titleWindow = M_LAN.Equals("V") ? "Sửa " + TableName : "Edit " + TableName_CatDau2;
                                showWindow();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.CatchMessage(ex);
                            }
                        }
                        break;
                    case ActionTask.View:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            currSqlTableKey = Current_Ma_kh;
                            titleWindow = M_LAN.Equals("V") ? "Xem " + TableName : "View " + TableName_CatDau2;
                            showWindow();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                        }
                        break;
                }
            }
            else
            {
                // Denied: the mode is reset and the method returns the null LastEditTable.
                ExMessageBox.Show(17, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu",
                                   MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
            return LastEditTable;
        }

        /// <summary>
        /// Rechecks permission, opens newForm modally (read-only for View, editable for Edit, Copy
        /// and AddNew), then refreshes the browse after editing modes.
        /// </summary>
        private void showWindow()
        {
            if (SysFunc.CheckPermission(StartupBase.SysObj, currActionTask, Menu_Id))
            {
                newForm frmupd = new newForm();

                switch (currActionTask)
                {
                    case ActionTask.View: frmupd.EnableEditMode(false); break;
                    case ActionTask.Edit: frmupd.EnableEditMode(true); break;
                    case ActionTask.Copy: frmupd.EnableEditMode(true); break;
                    case ActionTask.AddNew: frmupd.EnableEditMode(true); break;
                }

                frmupd.ShowDialog();

                // Viewing changes nothing, so no reload.
                if (currActionTask == ActionTask.View) return;

                // oBrowse is assigned only in Run, so it is null when the form came through
                // Extend_oBrowse_Command without the browse having been built.
                if (LastEditTable != null && oBrowse != null) oBrowse.frmBrw.ReloadData(LastEditTable.Rows[0]);
            }
            else
            {
                // Denied: the state is reset so another action can start.
                ExMessageBox.Show(18, StartupBase.SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu",
                                   MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
        }
        #endregion
        /// <summary>
        /// Get row inside table
        /// </summary>
        /// <param name="sqlTableName">table name list</param>
        /// <returns>DataTable</returns>
        public static DataTable GetRow(string sqlTableName)
        {
            // Builds a select on the given table. In AddNew mode the condition is "1=0", giving an
            // empty table with the columns. Otherwise there is one parameter per key column, typed
            // from the table's schema. Example: SqlTableKey "ma_kn" and currSqlTableKey "K1" give
            // "select * from tkhddt where ma_kn=@ma_kn" with @ma_kn = "K1".
            DataTable row = null;
            var sqlCommand = new SqlCommand();

            try
            {
                string sCondition = ("select * from " + sqlTableName) + " where ";
                if (currActionTask == ActionTask.AddNew)
                {
                    sCondition += "1=0";
                }
                else
                {
                    DataTable tableSchema = ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);
                    // Values pair with key names by position; fewer ';' parts than names throws
                    // IndexOutOfRangeException, which is not caught here.
                    string[] sValues = currSqlTableKey.Split(';');
                    string[] sTableKeyName = SqlTableKey.Split(';');
                    for (int i = 0; i < sTableKeyName.Count(); i++)
                    {
                        if (i > 0) sCondition += " and";
                        // Takes rows[0], so each key column must appear in the schema list.
                        DataRow[] rows = tableSchema.Select("name='" + sTableKeyName[i] + "'");
                        sCondition += " " + sTableKeyName[i] + "=@" + sTableKeyName[i];
                        sqlCommand.Parameters.Add("@" + sTableKeyName[i],
                            ListFunc.GetSqlDBType(rows[0]["datatype"].ToString())).Value =
                            sValues[i];
                    }
                }

                sqlCommand.CommandText = sCondition;
                row = SysObj.ExcuteReader(sqlCommand).Tables[0];
            }
            catch (SqlException ex)
            {
                // Only SqlException is caught; the method then returns null.
                ErrorLog.CatchMessage(ex);
            }
            return row;
        }

        /// <summary>
        /// Picks one language from a "*|"-separated string: the first part for "V", otherwise the
        /// second part when present, else the first. Example: "A*|B" gives "A" for "V" and "B" for
        /// others; "A" gives "A" either way. Blank input gives an empty string, and null input
        /// throws on Trim.
        /// </summary>
        public static string CatChuoi(string lstString, string M_LAN)
        {
            string luu = string.Empty;
            string[] str = new string[] { "*|" };
            if (!string.IsNullOrEmpty(lstString.Trim()))
            {
                string[] parts = lstString.Split(str, StringSplitOptions.None);
                if (M_LAN.ToUpper().Trim().Equals("V"))
                {
                    luu = parts[0];
                }
                else
                {
                    luu = parts.Length > 1 ? parts[1] : parts[0];
                }
            }
            return luu;
        }
    }
}
