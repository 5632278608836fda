/*
 * Runs a browse screen over a list table keyed by nhom and routes its function keys and toolbar
 * commands to handlers that view, edit, add, copy, delete or print the selected row. The handlers
 * communicate through static fields: each one sets currActionTask and currSqlTableKey, then
 * showWindow checks permission against currActionTask and Menu_Id and shows newForm. GetRow turns
 * those two fields into a query for the current row. A handler does nothing unless currActionTask
 * is None, so only one action runs at a time. Extend_oBrowse_Command lets other screens open the
 * same editor without the browse and returns LastEditTable.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using System.Data;
using System.Data.SqlClient;

using LorlaNor;
using LorlaNor.SM.FrameBrowse;
using SmDefine;
using SmErrorLib;
using JalroTra;
using SmReport;
using LordeVik;

namespace COSXLSX.ALBETO
{
    public class StartUp : StartupBase
    {
        #region Khai báo hằng số

        /// <summary>
        /// table name
        /// </summary>
        public static string sqlTableName = "[cosxlsx-dmnhytcp]";
        /// <summary>
        /// Tên tắt
        /// </summary>
        public static string sqlMaDM = "cosxlsx-dmnhytcp";
        /// <summary>
        /// View name
        /// </summary>
        public static string sqlTableView = "[v_cosxlsx-dmnhytcp]";

        /// <summary>
        /// Trường khoá
        /// </summary>
        public static string SqlTableKey = "nhom";
        /// <summary>
        /// Object name
        /// </summary>
        public static string SqlTableObjectName = "ten_nhom";

        /// <summary>
        /// Biến khai báo nhằm mục đích xác định action nào ta đang làm
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;

        /// <summary>
        /// Biến khai báo nhằm mục đích xác định việc ta click đúp mẫu tin đang cập nhật
        /// </summary>
        public static string currSqlTableKey = string.Empty;

        /// <summary>
        /// Built before each showWindow call and reused in the permission-denied message.
        /// </summary>
        public static string titleWindow = string.Empty;
        /// <summary>
        /// Menu row for Menu_Id, loaded in Run; bar or bar2 gives the browse title and rep_file
        /// names the report used by In.
        /// </summary>
        public static DataRow CommandInfo;
        #endregion

        #region Khai báo biến toàn cục

        /// <summary>
        /// Hỗ trợ tên table
        /// </summary>
        public static String TableName;

        /// <summary>
        /// Khai báo biến Browse dữ liệu nói chung 
        /// </summary>
        public static LorlaNor.SM.FrameBrowse.FrameBrowse oBrowse;

        /// <summary>
        /// Option values read once in Run through SysObj.GetOption.
        /// </summary>
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        #endregion

        #region Các hàm load detail, browse....
        /// <summary>
        /// Must run after App has set SysObj and Menu_Id, because both are used to load options,
        /// the menu row and the browse; any exception thrown out of the setup or the ShowDialog
        /// call is passed to ErrorLog.CatchMessage.
        /// </summary>
        public override void Run()
        {
            // Also forms the LanguageID prefix set on the browse form below.
            Namespace = "COSXLSX.ALBETO";

            try
            {
                // An M_LAN of "V" picks the first text of each pair here and in the handlers; any
                // other value picks the second.
                TableName = M_LAN.Equals("V") ? "yếu tố chi phí" : "cost factor";
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                #region Code truyền tham số - code mặc định
                // The browse gets the unbracketed short name, while the SQL below uses the
                // bracketed table and view names.
                oBrowse = new FrameBrowse(SysObj, sqlMaDM);

                // The title comes from column bar when M_LAN is "V" and from bar2 otherwise,
                // passed through SysFunc.Cat_Dau.
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                //Lắng nghe sự kiện khi người dùng nhấn double click vào các mẫu tin, xem, sửa thông tin...
                oBrowse.F2 += new FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                // F3 takes the same path through Sua as the toolbar Cm_Sua command.
                oBrowse.F3 += new FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                //Lắng nghe sự kiện khi người dùng nhấn nút "Thêm"
                oBrowse.F4 += new FrameBrowse.GridKeyUp_F4(oBrowse_F4);
                // Ctrl_F4 and the toolbar Cm_Copy command both reach Copy.
                oBrowse.Ctrl_F4 += new FrameBrowse.GridKeyUp_Ctrl_F4(oBrowse_Ctrl_F4);

                //Lắng nghe sự kiện khi người dùng nhấn nút "Xóa"
                oBrowse.F8 += new FrameBrowse.GridKeyUp_F8(oBrowse_F8);

                #region Lắng nghe sự kiện khi người dùng click vào các toolbar Sửa, thêm, xóa.
                // Each toolbar command calls the same method as its key handler, so the guard and
                // permission checks are shared.
                oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(ToolBar_Cm_Moi);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(ToolBar_Cm_Sua);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(ToolBar_Cm_Xoa);
                oBrowse.frmBrw.ToolBar.Cm_Copy += new ListToolBar.Execute(ToolBar_Cm_Copy);
                #endregion

                // Label of Form trong khi chạy những chương trình khác thì đổi lại HandleID
                oBrowse.frmBrw.LanguageID = Namespace + "_1";

                // Blocks until the browse closes; the handlers below run from inside this call.
                oBrowse.ShowDialog();
                #endregion
            }
            catch (Exception X)
            {
                ErrorLog.CatchMessage(X);
            }
        }

        private void oBrowse_Ctrl_F4(object sender, EventArgs e)
        {
            Copy();
        }
        #region Hàm lắng nghe toolbar browse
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

        private void ToolBar_Cm_Moi()
        {
            Them();
        }
        #endregion

        /// <summary>
        /// Requires no action in progress and a selected record; otherwise the key press is
        /// ignored. For example, while currActionTask is Edit, F2 returns at once.
        /// </summary>
        private void oBrowse_F2(object sender, EventArgs e)
        {
            // Kiểm tra có active record không
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;

            currActionTask = ActionTask.View;
            // The key value is trimmed, so a padded "A01  " becomes "A01" before GetRow uses it.
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            titleWindow = M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information";
            showWindow();


        }

        private void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }

        /// <summary>
        /// Same flow as View but in Edit mode, which showWindow maps to an editable form followed
        /// by a browse reload unless the form is cancelled.
        /// </summary>
        private void Sua()
        {
            // Kiểm tra có active record không
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;

            currActionTask = ActionTask.Edit;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            titleWindow = M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information";
            showWindow();
        }

        private void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }

        /// <summary>
        /// Unlike the other handlers, this one does not require a selected record, because Add mode
        /// makes GetRow ignore the key.
        /// </summary>
        private void Them()
        {
            if (currActionTask != ActionTask.None) return;

            currActionTask = ActionTask.Add;
            // Only a data record supplies a key; with no active record, or with any other record
            // type, the key is empty.
            currSqlTableKey = oBrowse.ActiveRecord != null && oBrowse.ActiveRecord.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord ? oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim() : "";
            titleWindow = (M_LAN.Equals("V") ? "Thêm " : "Add ") + TableName;
            showWindow();
        }
        /// <summary>
        /// Takes the selected row's key like Sua but runs in Copy mode under the add title, so
        /// GetRow still loads the selected row.
        /// </summary>
        private void Copy()
        {
            // Kiểm tra có active record không
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;

            currActionTask = ActionTask.Copy;
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString().Trim();
            titleWindow = (M_LAN.Equals("V") ? "Thêm " : "Add ") + TableName;
            showWindow();
        }

        private void oBrowse_F6(object sender, EventArgs e)
        {
            DoiMa();
        }
        /// <summary>
        /// Needs a selected record and no action in progress. It passes the table name without
        /// brackets to SysFunc.ChangeListID, together with the browse and the key column; for
        /// example, "[cosxlsx-dmnhytcp]" becomes "cosxlsx-dmnhytcp".
        /// </summary>
        private void DoiMa()
        {
            // Kiểm tra có active record không
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            LorlaNor.SysFunc.ChangeListID(SysObj, sqlTableName.Replace("[", "").Replace("]", ""), oBrowse, SqlTableKey);
        }

        private void oBrowse_F7(object sender, EventArgs e)
        {
            In();
        }
        /// <summary>
        /// Selects the fields listed in the browse's full_field setting from the view and previews
        /// them with the report file named in CommandInfo; it does not check currActionTask.
        /// </summary>
        private void In()
        {
            SqlCommand SQLString = new SqlCommand("select " + SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()) +
                " from " + sqlTableView);
            DataSet resultSet = SysObj.ExcuteReader(SQLString);

            ReportManager reOb = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            reOb.Preview(resultSet);
        }

        private void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }
        /// <summary>
        /// Order of steps: check the guard, take the key, set Delete mode, check permission, ask
        /// the procedure whether the row is in use, confirm, delete. Once the guard passes, the
        /// mode is reset and the browse reloaded whether or not the row was deleted.
        /// </summary>
        private void Xoa()
        {
            // Kiểm tra có active record không
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            // Unlike the other handlers, this key value is not trimmed.
            currSqlTableKey = oBrowse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            // Set before CheckPermission and GetRow, which both read currActionTask; Delete mode
            // makes GetRow filter by key.
            currActionTask = ActionTask.Delete;

            if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                try
                {
                    // Parameter names follow SqlTableKey, giving "exec dbo.CheckDeleteListId
                    // @ma_dm, @nhom".
                    SqlCommand sqlCom = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + SqlTableKey);
                    sqlCom.Parameters.Add("@ma_dm", SqlDbType.Char).Value = sqlMaDM;
                    sqlCom.Parameters.Add("@" + SqlTableKey, SqlDbType.Char).Value = currSqlTableKey;

                    // A result above zero shows the refusal message; zero or below goes to the
                    // confirmation, whose default button is No.
                    int rs = (int)SysObj.ExcuteScalar(sqlCom);

                    if (rs <= 0)
                    {
                        if (ExMessageBox.Show(1985, SysObj, "Có chắc chắn xóa không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                        {
                            deleteRowByKey(sqlTableName);
                        }
                    }
                    else
                    {
                        ExMessageBox.Show(1990, SysObj, "Đã có phát sinh không được xóa!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
                catch (SqlException E)
                {
                    ErrorLog.CatchMessage(E);
                }
            }
            else
            {
                ExMessageBox.Show(1995, SysObj, "Không có quyền xóa [" + TableName + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            // Resetting here releases the guard, so later keys and toolbar commands work again.
            currActionTask = ActionTask.None;
            oBrowse.frmBrw.ReloadData();
        }
        /// <summary>
        /// Loads the row through GetRow in Delete mode and hands its first row to ListFunc for
        /// deletion; a null or empty result deletes nothing.
        /// </summary>
        private void deleteRowByKey(string tableName)
        {
            DataTable dtTemp = GetRow(tableName);

            if (dtTemp != null && dtTemp.Rows.Count > 0) ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey, dtTemp.Rows[0], SysObj);
        }




        #endregion

        #region Hàm nghe sự kiện từ các form khác gọi đến....
        /// <summary>
        /// Gọi hàm từ form khác
        /// </summary>
        public static bool IsLoadFromLookUp = false;
        /// <summary>
        /// Cleared at the start of Extend_oBrowse_Command and returned at its end; after a
        /// non-cancelled edit, showWindow uses its first row to reload the browse.
        /// </summary>
        public static DataTable LastEditTable = null;
        /// <summary>
        /// Opens the editor for other screens in the given mode and key, without the browse list.
        /// Returns LastEditTable as it stands afterwards; it is cleared on entry.
        /// </summary>
        public DataTable Extend_oBrowse_Command(SysLib.SysObject SysObj, ActionTask Mode, string Current_Ma_kh)
        {
            // The mode is set first because CheckPermission, here and in showWindow, reads it.
            currActionTask = Mode;
            // Cleared so that a denied or failed call returns null rather than the previous
            // result.
            LastEditTable = null;

            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                // No line in this file sets it back to false.
                IsLoadFromLookUp = true;
                try
                {
                    // Replaces the shared SysObj with the caller's, so GetRow and later calls use
                    // it.
                    StartupBase.SysObj = SysObj;
                    // Key used by GetRow; in Add mode the value is ignored.
                    currSqlTableKey = Current_Ma_kh.Trim();

                    //Xác định biến titleWindow
                    switch (Mode)
                    {
                        // Add and Copy share the add title; any other mode, such as Delete, leaves
                        // titleWindow unchanged.
                        case ActionTask.Add:
                            titleWindow = (M_LAN.Equals("V") ? "Thêm " : "Add new ") + TableName;
                            break;
                        case ActionTask.Copy:
                            titleWindow = (M_LAN.Equals("V") ? "Thêm " : "Add new ") + TableName;
                            break;
                        case ActionTask.Edit:
                            titleWindow = M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information";
                            break;
                        case ActionTask.View:
                            titleWindow = M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information";
                            break;
                    }

                    // showWindow repeats the permission check and skips the browse reload when
                    // oBrowse is null, as it is before any Run.
                    showWindow();
                }
                catch (Exception X)
                {

                    ErrorLog.CatchMessage(X);
                    currActionTask = ActionTask.None;
                }
            }
            else
            {
                ExMessageBox.Show(2000, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
            return LastEditTable;
        }


        /// <summary>
        /// Checks permission for the current mode and shows newForm modally, with editing off only
        /// for View. After Edit, Copy or Add it reloads the browse, unless the form was cancelled
        /// or LastEditTable is null.
        /// </summary>
        private void showWindow()
        {
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                newForm wfrm = new newForm();
                // Modes without a case, such as Delete, leave the form's edit mode as newForm sets
                // it.
                switch (currActionTask)
                {
                    case ActionTask.View:
                        wfrm.EnableEditMode(false);
                        break;
                    case ActionTask.Edit:
                        wfrm.EnableEditMode(true);
                        break;
                    case ActionTask.Copy:
                        wfrm.EnableEditMode(true);
                        break;
                    case ActionTask.Add:
                        wfrm.EnableEditMode(true);
                        break;
                }
                wfrm.ShowDialog();
                // View changes nothing, so no reload is needed.
                if (currActionTask == ActionTask.View) return;
                if (!wfrm.IsCancel && LastEditTable != null && oBrowse != null) oBrowse.frmBrw.ReloadData(LastEditTable.Rows[0]);
            }
            else
            {
                ExMessageBox.Show(2005, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // Clears the mode so that the guard in the handlers accepts the next action.
                currActionTask = ActionTask.None;
            }
        }
        #endregion

        #region Hàm dùng chung

        /// <summary>
        /// Hàm lấy một dòng trong database
        /// </summary>
        /// <param name="sqlTableName">Tên bảng</param>
        /// <returns></returns>
        public static DataTable GetRow(string sqlTableName)
        {
            // Builds a parameterised select for the row identified by currSqlTableKey, or for no
            // row in Add mode, and returns the first result table; a SqlException is logged and
            // null is returned.
            DataTable rs = null;
            SqlCommand SQLString = new SqlCommand();
            try
            {
                string strSQL = "select * from " + sqlTableName + " where ";
                if (currActionTask == ActionTask.Add)
                {
                    // "1=0" matches no row but still returns the table's columns, giving an empty
                    // table with the schema.
                    strSQL += "1=0";
                }
                else
                {
                    // Field list of the table, used to map each key column's datatype to a
                    // SqlDbType.
                    DataTable allTableFiled = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, sqlTableName);

                    // Composite keys are separated by ';' and matched by position: SqlTableKey
                    // "a;b" with currSqlTableKey "X;Y" gives " a=@a and b=@b" with @a = "X" and @b
                    // = "Y". Here the key is the single column nhom.
                    string[] Keyval = currSqlTableKey.Split(';');
                    string[] sqlKeyval = SqlTableKey.Split(';');

                    for (int i = 0; i < sqlKeyval.Count(); ++i)
                    {
                        if (i > 0) strSQL += " and";
                        DataRow[] drTemp = allTableFiled.Select("name='" + sqlKeyval[i] + "'");
                        strSQL += " " + sqlKeyval[i] + "=@" + sqlKeyval[i];
                        SQLString.Parameters.Add("@" + sqlKeyval[i], ListFunc.GetSqlDBType(drTemp[0]["datatype"].ToString())).Value = Keyval[i];
                    }
                }

                SQLString.CommandText = strSQL;

                // Only the first returned table is used.
                rs = StartupBase.SysObj.ExcuteReader(SQLString).Tables[0];

            }
            catch (SqlException E)
            {
                ErrorLog.CatchMessage(E);
            }


            return rs;
        }
        #endregion

    }

}
