/*
 * Runs a browse screen over the dmnhvv table, filtered by a loai_nh value the user first picks in
 * a CotdLoc dialog. Grid keys and toolbar buttons lead to Them, Sua, Xoa, Copy, In and PhanNhom.
 * Each of these sets the public static currActionTask and currSqlTableKey, and all but Xoa, In and
 * PhanNhom then open FrmNhvv through showWindow. currActionTask also works as a busy flag: the
 * entry points return early unless it is None, and closing the form or finishing a delete resets
 * it. Extend_oBrowse_Command runs the same form flow for callers outside the browse and returns
 * LastEditTable.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using System.Data;
using System.Data.SqlClient;

using JalroTra;

using SmReport;

using LorlaNor;
using LorlaNor.SM.FrameBrowse;
using SysLib;
using SmDefine;

using LordeVik;
using SmErrorLib;

namespace Covvnhvv
{
    public class StartUp : StartupBase
    {
        #region Variable

        /// <summary>
        /// Table and view names plus the key column list. SqlTableKey is split on ';' by
        /// strKeyValue, GetRow and deleteRowByKey, so its order decides the order of key values.
        /// </summary>
        public static string SqlTableName = "dmnhvv";
        public static string sqlTableView = "v_dmnhvv";
        public static string SqlTableKey = "loai_nh;ma_nh";
        /// <summary>
        /// Shared busy flag. Any value other than None makes the grid and toolbar actions return
        /// without doing anything.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        /// <summary>
        /// Key of the row being acted on, as values joined with ';' in SqlTableKey order, for
        /// example "2;A01".
        /// </summary>
        public static string currSqlTableKey = string.Empty;
        public static string titleWindow = string.Empty;
        public static bool IsLoadFromLookUp = false;
        public static DataTable LastEditTable = null;

        public static DataRow CommandInfo;

        public static string TableName;
        public static FrameBrowse oBrowse;
        public static int M_User_Id;
        public static DataRow lastRow = null;
        public static string loai_nh;

        #endregion

        #region Override Method

        public override void Run()
        {
            StartupBase.Namespace = "Covvnhvv";
            try
            {
                // TableName is the Vietnamese label when M_LAN is "V" and the English one for any
                // other language. It is built into every window title below.
                TableName = M_LAN.Equals("V") ? "nhóm dự án" : "project group";
                // Reads user_id from the first row of UserInfo. If that row or value is missing,
                // the parse throws and the outer catch logs the error.
                M_User_Id = int.Parse(SysObj.UserInfo.Rows[0]["user_id"].ToString());
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

                CotdLoc ftd = new CotdLoc();

                ftd.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo[M_LAN.Equals("V")?"bar":"bar2"].ToString());
                ftd.ShowDialog();
                // isClose is the result the dialog exposes for a cancel. When it is set, no browse
                // is built.
                if (ftd.isClose) return;

                loai_nh = ftd.txtTd.Value.ToString().Trim();
                // The chosen loai_nh becomes the browse filter, with single quotes doubled. For
                // example "1" gives loai_nh = '1', and O'x gives loai_nh = 'O''x'.
                oBrowse = new FrameBrowse(SysObj, SqlTableName, "loai_nh = '" + loai_nh.Replace("'", "''") + "'"); 
                #region // Command methods
                if (CommandInfo == null) Application.Current.Shutdown();
                // The screen continues only when the command's ma_phan_he is "CO2". Otherwise the
                // application shuts down and Run returns before the browse is shown.
                if (!CommandInfo["ma_phan_he"].ToString().Trim().Equals("CO2")) { Application.Current.Shutdown(); return; } 
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString()).ToString();

                // Grid keys map to actions: F2 views, F3 runs Sua, F4 runs Them, Ctrl+F4 copies,
                // F7 prints and F8 runs Xoa.
                oBrowse.F2 += new FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                oBrowse.F4 += new FrameBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.Ctrl_F4 += new FrameBrowse.GridKeyUp_Ctrl_F4(oBrowse_Ctrl_F4);
                oBrowse.F7 += new FrameBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.F8 += new FrameBrowse.GridKeyUp_F8(oBrowse_F8);

                oBrowse.frmBrw.ToolBar.Cm_Moi += ToolBar_Cm_Moi;
                oBrowse.frmBrw.ToolBar.Cm_Sua += ToolBar_Cm_Sua;
                oBrowse.frmBrw.ToolBar.Cm_Xoa += ToolBar_Cm_Xoa;
                oBrowse.frmBrw.ToolBar.Cm_Copy += ToolBar_Cm_Copy;
                oBrowse.frmBrw.ToolBar.Cm_DoiMa += ToolBar_Cm_DoiMa;
                oBrowse.frmBrw.ToolBar.Cm_In += ToolBar_Cm_In;

                oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
                oBrowse.frmBrw.Loaded += new RoutedEventHandler(frmBrw_Loaded);

                oBrowse.frmBrw.ShowInTaskbar = true;
                
                SysFunc.LoadIcon(oBrowse.frmBrw);

                // For a language other than "V", the bar2 caption replaces the title set from bar
                // above.
                if (M_LAN != "V") oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString()).ToString();

                oBrowse.frmBrw.LanguageID = "CovvnhvvBrowse";
                // ShowDialog blocks until the browse closes. Only then is the selection dialog
                // closed.
                oBrowse.ShowDialog();
                ftd.Close();
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception during setup or while the browse is open is logged here, and Run
                // simply ends.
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

        void frmBrw_Loaded(object sender, RoutedEventArgs e)
        {
            // Relabels the toolbar button named btnChange once the window has loaded. Its tooltip
            // points to the Ctrl+F6 shortcut handled in frmBrw_PreviewKeyDown. If no button has
            // that name, nothing changes.
            ToolBarButton btnPhanNhom = LorlaNor.SysFunc.FindChild<ToolBarButton>(oBrowse.frmBrw, "btnChange");
            if (btnPhanNhom != null)
            {
                btnPhanNhom.Text = "Phân nhóm";
                btnPhanNhom.ToolTip = "Ctrl-F6";
            }
        }

        void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Modifiers are compared for equality, so only Ctrl alone with F6 opens the dialog.
            // Ctrl+Shift+F6 does not.
            if (e.Key == Key.F6 && Keyboard.Modifiers == ModifierKeys.Control)
            {
                FrmDMPhanNhom frm = new FrmDMPhanNhom();
                frm.ShowDialog();
            }
        }

        #endregion

        #region Extend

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
        private void oBrowse_F2(object sender, EventArgs e)
        {
            // Viewing needs an idle state and a selected row, because strKeyValue reads cells from
            // ActiveRecord.
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null)
            {
                return;
            }
            currActionTask = ActionTask.View;
            currSqlTableKey = strKeyValue();
            titleWindow = M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information";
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
        private void oBrowse_F7(object sender, EventArgs e)
        {
            In();
        }
        private void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }
        void Them()
        {
            // Them does not require a selected row. When there is one, its key is stored in
            // currSqlTableKey; otherwise the key from the previous action is kept.
            if (currActionTask != ActionTask.None)
            {
                return;
            }
            currActionTask = ActionTask.Add;
            if (oBrowse.ActiveRecord != null)
            {
                currSqlTableKey = strKeyValue();
            }
            titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName;
            showWindow();
        }
        void Sua()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null)
            {
                return;
            }
            currActionTask = ActionTask.Edit;
            currSqlTableKey = strKeyValue();
            titleWindow = M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information";
            showWindow();
        }
        void Xoa()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null)
            {
                return;
            }

            // The key is stored before the task is set. checkNhvvCoPS then recomputes the same key
            // from the selected row.
            currSqlTableKey = strKeyValue();
            currActionTask = ActionTask.Delete;
            
            //Kiem tra ràng buộc du lieu
            if (checkNhvvCoPS())
            {
                // Rows that are already in use cannot be deleted. The task is reset here because
                // the reset at the end of the else branch is skipped on this path.
                ExMessageBox.Show(3960, SysObj, "Đã có phát sinh không được xóa!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
            else
            {
                //1 _ Kiem tra quyen
                if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
                {
                        //2 _ Xac nhan
                        if (ExMessageBox.Show(3965, SysObj, "Có chắc chắn xóa không?", "Fast Book 11 .NET", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                        {
                            //3 _ Thuc hien xoa
                            deleteRowByKey(SqlTableName);

                            //4 _ Load lai
                            oBrowse.frmBrw.ReloadData();
                            // If the reload leaves the grid empty, the grid is reloaded around the
                            // row GetLastRow returns. That row is the highest loai_nh and ma_nh in
                            // the whole table. If the table is empty too, the grid stays empty.
                            if (oBrowse.frmBrw.dt.Rows.Count == 0)
                            {
                                DataTable last_row = GetLastRow(SqlTableName);
                                if (last_row.Rows.Count > 0)
                                {
                                    oBrowse.frmBrw.ReloadData(last_row.Rows[0]);
                                }
                            }
                        }
                }
                else ExMessageBox.Show(3970, SysObj, "Không có quyền xóa", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                // Reset after the permission check, the confirmation and the delete, whatever the
                // outcome, so the next action can start.
                currActionTask = ActionTask.None;
            }
        }

        void Copy()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null)
            {
                return;
            }
            // Copy opens the same edit form with the Copy task and the selected row's key. The
            // window title is the same as for Them.
            currActionTask = ActionTask.Copy;
            currSqlTableKey = strKeyValue();
            titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName;
            showWindow();
        }

        void PhanNhom()
        {

             // Opens the same dialog as Ctrl+F6. The English title is set only when M_LAN is not
             // "V".
             FrmDMPhanNhom regf = new FrmDMPhanNhom();
             if (M_LAN!="V") regf.Title = "Group";
             regf.ShowDialog();
           
        }

        void In()
        {
            SqlCommand sql;
            // Selects the fields parsed from the browse's full_field setting, reading from the
            // view and not from the table.
            sql = new SqlCommand("select " + LorlaNor.SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()) + " from " + sqlTableView);
            DataSet oDS = SysObj.ExcuteReader(sql);
            // Sorts the view by loai_nh and then ma_nh for the report.
            oDS.Tables[0].DefaultView.Sort = "loai_nh ASC, ma_nh ASC";

            ReportManager report = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            // Copies the browse's current data into table 0 of oDS through DSCopyWithFilter before
            // preview. This connects what is printed to what the grid holds.
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.GetAllData(), ref oDS, 0);
            report.Preview(oDS);
        }

        /// <summary>
        /// Cac giá tri Key cach nhau boi dau ';'
        /// </summary>
        string strKeyValue()
        {
            // Joins the selected row's key cells in SqlTableKey order, separated by ';' with no
            // trailing separator. For example, loai_nh 2 and ma_nh A01 give "2;A01". ActiveRecord
            // must not be null.
            string[] keys = SqlTableKey.Split(';');
            string result = String.Empty;
            string currKey = String.Empty;
            for (int i = 0; i < keys.Count(); i++)
            {
                currKey = keys[i];
                if (i == keys.Count() - 1)
                    result += oBrowse.ActiveRecord.Cells[currKey].Value.ToString();
                else result += oBrowse.ActiveRecord.Cells[currKey].Value.ToString() + ";";
            }
            return result;
        }

        public bool checkNhvvCoPS()
        {
            int kq = 0;
            int loai = 0;
            string ma_nh = string.Empty;
            string ma = string.Empty;
            string[] arrMa = new string[2];

            ma = strKeyValue();
            // Splits the key back into its parts: arrMa[0] is loai_nh and must parse as an
            // integer, and arrMa[1] is ma_nh.
            arrMa = ma.Split(';');
            loai = int.Parse(arrMa[0].ToString());
            ma_nh = arrMa[1].ToString();

            SqlCommand sql = new SqlCommand();
            // loai selects the dmvv column to match: 1 uses nh_vv1, 2 uses nh_vv2 and 3 uses
            // nh_vv3. Only dmvv rows whose ma_vv also appears in ct00 are counted.
            if (loai == 1)
            {
                sql.CommandText = "select count(ma_vv) from dmvv where nh_vv1 = @ma_nh and ma_vv in (select ma_vv from ct00)";
                sql.Parameters.Add("@ma_nh", SqlDbType.VarChar).Value = ma_nh;
            }
            if (loai == 2)
            {
                sql.CommandText = "select count(ma_vv) from dmvv where nh_vv2 = @ma_nh and ma_vv in (select ma_vv from ct00)";
                sql.Parameters.Add("@ma_nh", SqlDbType.VarChar).Value = ma_nh;
            }
            if (loai == 3)
            {
                sql.CommandText = "select count(ma_vv) from dmvv where nh_vv3 = @ma_nh and ma_vv in (select ma_vv from ct00)";
                sql.Parameters.Add("@ma_nh", SqlDbType.VarChar).Value = ma_nh;
            }
            kq = Int32.Parse(SysObj.ExcuteScalar(sql).ToString());
            // Any count above zero means the group is in use, and Xoa refuses to delete it.
            if (kq > 0)
            {
                return true;
            }
            return false;
        }

        public void deleteRowByKey(string tableName)
        {
            // Reads the current row by currSqlTableKey first. The delete runs only if that row was
            // found. GetRow returns null after a SqlException, and the null check covers that
            // case.
            DataTable dt = GetRow(tableName);
            if (dt != null && dt.Rows.Count > 0)
            {
                ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey, dt.Rows[0], SysObj);
            }
        }
        #endregion

        #region Extend

        /// <summary>
        /// frmBrw dùng thủ tục này
        /// </summary>
        /// <param name="SysObj"></param>
        /// <param name="Mode">ActionTask</param>
        /// <param name="curr_ma_nhvv">Key</param>
        /// <returns></returns>
        public DataTable Extend_oBrowse_Command(SysLib.SysObject SysObj, ActionTask Mode, string curr_ma_nhvv)
        {
            // Sets the task straight from Mode, without the busy check the browse actions use.
            currActionTask = Mode;
            // Cleared so the caller receives null unless the form sets LastEditTable while it is
            // open.
            LastEditTable = null;
            if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                IsLoadFromLookUp = true;
                try
                {
                    // Replaces the shared SysObj with the one the caller passes in. Later queries
                    // such as GetRow use it.
                    StartupBase.SysObj = SysObj;
                    currSqlTableKey = curr_ma_nhvv.Trim();

                    switch (Mode)
                    {
                        case ActionTask.Add:
                            titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName;
                            break;
                        case ActionTask.Copy:
                            titleWindow = M_LAN.Equals("V") ? "Thêm " + TableName : "Add new " + TableName;
                            break;
                        case ActionTask.Edit:
                            titleWindow = M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information";
                            break;
                        case ActionTask.View:
                            titleWindow = M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information";
                            break;
                    }
                    showWindow();
                    // Reset after the form closes so later actions are not blocked.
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
                ExMessageBox.Show(3975, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
            return LastEditTable;
        }

        public static System.Data.DataTable GetRow(string sqlTableName)
        {
            System.Data.DataTable dt = null;
            SqlCommand sql = new SqlCommand();
            try
            {
                string strSql = "select * from " + sqlTableName + " where ";
                // In Add mode, "where 1=0" returns an empty table that still has the table's
                // columns, so no key lookup is needed.
                if (currActionTask == ActionTask.Add)
                {
                    strSql += "1=0"; // insert không cần kiểm tra khóa
                }
                else
                {
                    DataTable tableFields = LordeVik.ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);

                    string[] currSqlTableKeys = currSqlTableKey.Split(';');
                    string[] sqlTableKeys = SqlTableKey.Split(';');
                    for (int i = 0; i < sqlTableKeys.Count(); i++)
                    {
                        if (i > 0) strSql += " and";
                        // Each key column's datatype comes from the table's field list to set the
                        // parameter's SqlDbType. Every key in SqlTableKey must exist in that list
                        // and have a value in currSqlTableKey at the same position.
                        DataRow[] currTableField = tableFields.Select("name='" + sqlTableKeys[i] + "'");
                        // Builds a query such as "select * from dmnhvv where loai_nh=@loai_nh and
                        // ma_nh=@ma_nh".
                        strSql += " " + sqlTableKeys[i] + "=@" + sqlTableKeys[i];
                        sql.Parameters.Add("@" + sqlTableKeys[i], ListFunc.GetSqlDBType(currTableField[0]["datatype"].ToString())).Value = currSqlTableKeys[i];
                    }
                }
                sql.CommandText = strSql;
                dt = SysObj.ExcuteReader(sql).Tables[0];
            }
            catch (SqlException ex)
            {
                // Only SqlException is caught. In that case dt stays null, and callers must check
                // for null.
                ErrorLog.CatchMessage(ex);
            }
            return dt;
        }

        public static System.Data.DataTable GetLastRow(string sqlTableName)
        {
            System.Data.DataTable dt = null;

            try
            {
                // Returns at most one row, the highest loai_nh and then the highest ma_nh. It is
                // not filtered by the current loai_nh.
                string strSql = "select top 1 * from " + sqlTableName + " order by loai_nh DESC, ma_nh DESC ";
                using (SqlCommand sql = new SqlCommand())
                {
                    sql.CommandText = strSql;
                    dt = SysObj.ExcuteReader(sql).Tables[0];
                }
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return dt;
        }

        public void frm_Closed(object sender, EventArgs e)
        {
            // Attached to each FrmNhvv in showWindow. Closing the form frees the busy flag.
            currActionTask = ActionTask.None;
        }

        public void Extend_oBrowse_SetProperties(SysLib.SysObject SysObj, ActionTask Mode, string properties)
        {
            // Parses "name=value" pairs separated by ';'. Empty entries and entries without '='
            // are skipped, and loai_nh is the only name used. For example, "loai_nh=2;x" sets
            // loai_nh to "2".
            if (string.IsNullOrEmpty(properties))
            {
                return;
            }
            string[] arrayProperties = properties.Split(';');
            string[] item;
            foreach (string reg in arrayProperties)
            {
                if (string.IsNullOrEmpty(reg))
                {
                    continue;
                }
                item = reg.Split('=');
                if (item.Length < 2)
                {
                    continue;
                }
                switch (item[0])
                {
                    case "loai_nh":
                        loai_nh = item[1];
                        break;
                }
            }
        }

        private void showWindow()
        {
            // Permission is checked again for the current task, even on paths where a caller such
            // as Xoa has already checked.
            if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                System.Action function = null;
                FrmNhvv frm = new FrmNhvv();
                switch (currActionTask)
                {
                    case ActionTask.View:
                        frm.EnableEditMode(false);
                        // The OK button is focused at Background priority, so the call runs after
                        // the dialog has been shown and laid out.
                        frm.Dispatcher.BeginInvoke(DispatcherPriority.Background, function = () => { frm.ConfirmGV.pnlButton.btnOk.Focus(); });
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
                // The Closed handler sets currActionTask back to None when the form closes.
                frm.Closed += new EventHandler(frm_Closed);
                frm.ShowDialog();
                if (currActionTask == ActionTask.View) return;
                // After the dialog, the grid is reloaded around the first row of LastEditTable
                // when the form left one. This also requires a browse to exist, which is not the
                // case when Run never built one.
                if (LastEditTable != null && oBrowse!=null)
                {
                    oBrowse.frmBrw.ReloadData(LastEditTable.Rows[0]);
                }
            }
            else
            {
                // Both the denial message and the reset run here, because the form is never opened
                // on this path.
                ExMessageBox.Show(3980, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
        }
        public static bool CheckExisVVMaNHVV(int loai_nh,string ma_nh)
        {
            SqlCommand sql = new SqlCommand();
            // loai_nh 1 matches nh_vv1 and 2 matches nh_vv2. Any other value, including 0 or 4,
            // matches nh_vv3. Unlike checkNhvvCoPS, this counts every dmvv row and not only those
            // found in ct00.
            if (loai_nh == 1)
            {
                sql.CommandText = "Select count(ma_vv) From dmvv Where nh_vv1 = @nh_vv1";
                sql.Parameters.Add("@nh_vv1", SqlDbType.Char,8).Value = ma_nh;
            }
            else if (loai_nh == 2)
            {
                sql.CommandText = "Select count(ma_vv) From dmvv Where nh_vv2 = @nh_vv2";
                sql.Parameters.Add("@nh_vv2", SqlDbType.Char, 8).Value = ma_nh;
            }
            else
            {
                sql.CommandText = "Select count(ma_vv) From dmvv Where nh_vv3 = @nh_vv3";
                sql.Parameters.Add("@nh_vv3", SqlDbType.Char, 8).Value = ma_nh;
            }
            int counter = 0;
            // The scalar from count is cast directly to Int32. The method returns true when at
            // least one dmvv row uses the group.
            counter = (Int32)StartupBase.SysObj.ExcuteScalar(sql);
            if (counter > 0)
            {
                return true;
            }
            return false;
        }
        
        #endregion
    }
}
