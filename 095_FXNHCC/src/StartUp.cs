/*
 * Runs a browse screen over the dmnhcc group table, whose rows are keyed by loai_nh and ma_nh. Run
 * first asks the user to pick a group type in CotdLoc, then opens a FrameBrowse and wires its
 * function keys and toolbar buttons to the view, add, copy, edit, delete, print and grouping
 * helpers. Most of these helpers open FrmNhCc through showWindow. The public static fields carry
 * the current mode, the active record's key and the last saved row between the helpers and that
 * form. Extend_oBrowse_Command is a second entry point that opens the same form from outside the
 * browse and returns LastEditTable.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Input;

using System.Data;
using System.Data.SqlClient;

using Infragistics.Windows.DataPresenter;

using JalroTra;
using LorlaNor;
using SmDefine;
using LorlaNor.SM.FrameBrowse;
using SmErrorLib;
using SysLib;

namespace FXNHCC
{
    /// <summary>
    /// SysObj comes from StartupBase, since it is assigned as StartupBase.SysObj further down.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Menu command row from GetCommandInfo. Its "bar" or "bar2" column gives the window title
        /// by language, and "rep_file" names the report used by In.
        /// </summary>
        public static DataRow CommandInfo;
        /// <summary>
        /// Base table that deletes go against. Printing reads sqlTableView instead.
        /// </summary>
        public static string SqlTableName = "dmnhcc";
        public static string sqlTableView = "v_dmnhcc";
        /// <summary>
        /// Semicolon-separated key columns. strKeyValue and GetRow both split this string and pair
        /// columns with values by position, so the order matters.
        /// </summary>
        public static string SqlTableKey = "loai_nh;ma_nh";
        /// <summary>
        /// Works as a one-at-a-time guard. While it is not None, the view, add, edit, copy and
        /// delete helpers return at once. It goes back to None in frm_Closed, at the end of Xoa and
        /// on the permission-denied and error paths.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        /// <summary>
        /// Values of the active record in SqlTableKey order, joined by ';'. For example, loai_nh 1
        /// with ma_nh "A01" gives "1;A01".
        /// </summary>
        public static string currSqlTableKey = string.Empty;
        public static string titleWindow = string.Empty;
        public static string TableName = string.Empty;
        public static FrameBrowse oBrowse;
        public static int M_User_Id;
        public static string M_User_Name;
        /// <summary>
        /// Set to true by Extend_oBrowse_Command and not read anywhere in this class.
        /// </summary>
        public static bool IsLoadFromLookUp = false;
        /// <summary>
        /// Cleared by Extend_oBrowse_Command and read after the edit form closes. Within this class
        /// it is only ever set to null.
        /// </summary>
        public static DataTable LastEditTable = null;
        /// <summary>
        /// Group type held as a string. It comes from the CotdLoc dialog or from
        /// Extend_oBrowse_SetProperties.
        /// </summary>
        public static string loai_nh = "";

        public override void Run()
        {
            Namespace = "FXNHCC";
            try
            {
                // Reads the first row of UserInfo. If user_id is not an integer, int.Parse throws,
                // and the outer catch logs the error so no browse opens.
                M_User_Id = int.Parse(SysObj.UserInfo.Rows[0]["user_id"].ToString());
                M_User_Name = SysObj.UserInfo.Rows[0]["user_name"].ToString();
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

                CotdLoc frm = new CotdLoc();
                // Uses "bar" when M_LAN is "V" and "bar2" otherwise, then passes the text through
                // Cat_Dau.
                frm.Title = SysFunc.Cat_Dau(CommandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString());
                frm.ShowDialog();
                // If the user closed the type dialog, the method returns without opening a browse.
                if (frm.isClose) return;
                loai_nh = frm.txtTd.Value.ToString().Trim();

                // The chosen type is appended to the name, so type "2" passes "dmnhcc2" to
                // FrameBrowse.
                oBrowse = new FrameBrowse(SysObj, "dmnhcc" + loai_nh);
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString()).ToString();
                TableName = M_LAN.Equals("V") ? "nhóm công cự" : "T&S group";

                // Key map: F2 views, F3 edits, F4 adds, Ctrl+F4 copies, F7 prints and F8 deletes.
                // The F6 handler is empty.
                oBrowse.F2 += new FrameBrowse.GridKeyUp_F2(oBrowse_F2);
                oBrowse.F3 += new FrameBrowse.GridKeyUp_F3(oBrowse_F3);
                oBrowse.F4 += new FrameBrowse.GridKeyUp_F4(oBrowse_F4);
                //Copy record
                oBrowse.Ctrl_F4 += new FrameBrowse.GridKeyUp_Ctrl_F4(oBrowse_Ctrl_F4);
                oBrowse.F6 += new FrameBrowse.GridKeyUp_F6(oBrowse_F6);
                oBrowse.F7 += new FrameBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.F8 += new FrameBrowse.GridKeyUp_F8(oBrowse_F8);

                // The toolbar buttons call the same helpers as the keys. Cm_DoiMa opens the
                // grouping form.
                oBrowse.frmBrw.ToolBar.Cm_Moi += new ListToolBar.Execute(ToolBar_Cm_Moi);
                oBrowse.frmBrw.ToolBar.Cm_Sua += new ListToolBar.Execute(ToolBar_Cm_Sua);
                oBrowse.frmBrw.ToolBar.Cm_Xoa += new ListToolBar.Execute(ToolBar_Cm_Xoa);
                oBrowse.frmBrw.ToolBar.Cm_Copy += new ListToolBar.Execute(ToolBar_Cm_Copy);
                oBrowse.frmBrw.ToolBar.Cm_DoiMa += new ListToolBar.Execute(ToolBar_Cm_DoiMa);
                oBrowse.frmBrw.ToolBar.Cm_In += new ListToolBar.Execute(ToolBar_Cm_In);

                ///Custom Event 
                oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
                oBrowse.frmBrw.Loaded += new RoutedEventHandler(frmBrw_Loaded);

                //Ngon ngu
                oBrowse.frmBrw.LanguageID = "FXNHCC_3";
                
                // Blocks until the browse closes. Any exception thrown above is logged by
                // ErrorLog.CatchMessage.
                oBrowse.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        // Copy record
        void oBrowse_Ctrl_F4(object sender, EventArgs e)
        {
            Copy();
        }

        private void ToolBar_Cm_Copy()
        {
            Copy();
        }

        void frmBrw_Loaded(object sender, RoutedEventArgs e)
        {
            // Searched for after the window has loaded. If no child named btnChange is found, the
            // toolbar is left unchanged.
            ToolBarButton btnChange = SysFunc.FindChild<ToolBarButton>(oBrowse.frmBrw, "btnChange");
            if (btnChange != null)
            {
                // The new label and tooltip match the Ctrl+F6 shortcut handled in
                // frmBrw_PreviewKeyDown.
                btnChange.Text = "Phân nhóm";
                btnChange.ToolTip = "Ctrl-F6";
            }
        }

        void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The modifiers must equal Control exactly, so Ctrl+Shift+F6 does not match. e.Handled
            // is not set, so the key keeps routing after the dialog closes.
            if (e.Key == Key.F6 && (Keyboard.Modifiers == ModifierKeys.Control))
            {
                FrmDMPhanNhom frm = new FrmDMPhanNhom();
                frm.ShowDialog();
            }
        }
        #region Events of Browse Button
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
        #endregion
        #region KeyUp event function
        /// <summary>
        /// Function F2
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void oBrowse_F2(object sender, EventArgs e)
        {
            // Ignored while another command is active or when no record is selected.
            if (currActionTask != ActionTask.None)
                return;
            if (oBrowse.ActiveRecord == null)
            { return; }
            currActionTask = ActionTask.View;
            // The key is captured before showWindow so that GetRow can read this record when the
            // form loads it.
            currSqlTableKey = strKeyValue();
            titleWindow = M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information ";

            showWindow();
        }

        /// <summary>
        /// Function F3
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }

        /// <summary>
        /// Function F4
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void oBrowse_F4(object sender, EventArgs e)
        {
            Them();
        }

        /// <summary>
        /// Function F6
        /// </summary>
        void oBrowse_F6(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Function F7
        /// </summary>
        void oBrowse_F7(object sender, EventArgs e)
        {
            In();
        }

        /// <summary>
        /// Function F8
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }
        #endregion

        #region Function of each button
        /// <summary>
        /// Function Them
        /// </summary>
        private void Them()
        {
            // Add needs no active record or key. GetRow answers Add with an empty table that
            // carries only the columns.
            if (currActionTask != ActionTask.None)
            {
                return;
            }
            currActionTask = ActionTask.Add;
            titleWindow = (M_LAN.Equals("V") ? "Thêm " : "Add new ") + TableName;
            showWindow();
        }

        /// <summary>
        /// Function Sua
        /// </summary>
        private void Sua()
        {
            // Needs both an idle state and an active record, because strKeyValue reads the
            // record's cells.
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) { return; }
            currActionTask = ActionTask.Edit;
            currSqlTableKey = strKeyValue();
            titleWindow = M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information ";
            showWindow();
        }

        /// <summary>
        /// Function Xoa
        /// </summary>
        private void Xoa()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null)
            {
                return;
            }
            // The key is stored before the mode is set to Delete. deleteRowByKey later relies on
            // both through GetRow.
            currSqlTableKey = strKeyValue();
            currActionTask = ActionTask.Delete;
            int loai_nh = 0;
            string ma_nh_curr = string.Empty;

            // The record is read from the inner grid. A non-data record leaves loai_nh at 0 and
            // ma_nh empty, and CheckExisccMaNhCc then checks the nh_cc3 column.
            DataRecord dRe = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            if (dRe != null && dRe.RecordType == RecordType.DataRecord)
            {
                loai_nh = int.Parse(dRe.Cells["loai_nh"].Value.ToString());
                ma_nh_curr = dRe.Cells["ma_nh"].Value.ToString();
            }
            //Kiem tra ton tai trong cac bang khac khong
            if (!CheckExisccMaNhCc(loai_nh, ma_nh_curr))
            {
                try
                {
                    if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
                    {
                        // Second check: the stored procedure gets ma_nh as @ma_cc. A result above
                        // 0 lets the delete go on; 0 or less shows the "cannot delete" message.
                        SqlCommand Cmd = new SqlCommand("exec dbo.CheckXoaCC @ma_cc");
                        Cmd.Parameters.Add("@ma_cc", SqlDbType.Char).Value = ma_nh_curr;
                        int intCheck = (int)SysObj.ExcuteScalar(Cmd);
                        if (intCheck > 0)
                        {
                            // Yes/No prompt whose default is No. The row is deleted only if the
                            // user answers Yes.
                            if (ExMessageBox.Show(121, SysObj, "Có chắc chắn xóa không?", "Ledger Suite 11 .NET", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                            {
                                deleteRowByKey(SqlTableName);
                                //Refresh page
                                oBrowse.frmBrw.ReloadData();
                                // If the reloaded browse is empty, the row with the highest
                                // loai_nh and ma_nh is fetched and passed to ReloadData.
                                if (oBrowse.frmBrw.dt.Rows.Count == 0)
                                {
                                    //Reload lai bang
                                    DataTable tblNmkho = GetLastRow(SqlTableName);
                                    if (tblNmkho.Rows.Count > 0)
                                    {
                                        oBrowse.frmBrw.ReloadData(tblNmkho.Rows[0]);
                                    }
                                }
                            }
                        }
                        else
                        {
                            ExMessageBox.Show(123, SysObj, "Đã có phát sinh không được xóa!", "Ledger Suite 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                    else
                    {
                        ExMessageBox.Show(127, SysObj, "Không có quyền xóa!", "Ledger Suite 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
                catch (SqlException ex)
                {
                    ErrorLog.CatchMessage(ex);
                }
            }
            else
            {
                ExMessageBox.Show(123, SysObj, "Đã có phát sinh không được xóa!", "Ledger Suite 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            // Frees the guard on the normal exits so the next command is accepted.
            currActionTask = ActionTask.None;
        }

        private void Copy()
        {
            // Same guard as Sua. Copy keeps the source record's key, and GetRow reads the source
            // row because Copy is not Add. The title uses the Add wording because a new row
            // results.
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) { return; }
            currActionTask = ActionTask.Copy;
            currSqlTableKey = strKeyValue();
            titleWindow = (M_LAN.Equals("V") ? "Thêm " : "Add new ") + TableName;
            showWindow();
        }

        private void PhanNhom()
        {
            FrmDMPhanNhom frm = new FrmDMPhanNhom();
            frm.ShowDialog();
        }

        private void In()
        {
            // The column list is taken from the browse's full_field setting and selected from the
            // view rather than the base table.
            SqlCommand cmdReport = new SqlCommand("select " + SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()) + " from " + sqlTableView);
            DataSet dsReport = SysObj.ExcuteReader(cmdReport);
            // The sort is set on the DefaultView of the first table, by loai_nh and then ma_nh.
            dsReport.Tables[0].DefaultView.Sort = "loai_nh ASC, ma_nh ASC";
            SmReport.ReportManager ReportManager = new SmReport.ReportManager(SysObj, CommandInfo[@"rep_file"].ToString());

            // DSCopyWithFilter takes the browse's data and the report DataSet by ref before the
            // report manager built from rep_file previews it.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.GetAllData(), ref dsReport);
            ReportManager.Preview(dsReport);
        }

        #endregion


        /// <summary>
        /// Cac ham cua lop StartUp
        /// </summary>
        #region Functions StartUp
        /// <summary>
        /// Ham nham lay chuoi id hien hanh
        /// </summary>
        /// <returns></returns>
        private string strKeyValue()
        {
            //Khoa chinh tu dong
            string[] arrID = SqlTableKey.Split(';');
            // Walks the key columns in order, adding ';' after every value except the last. For
            // example, "loai_nh;ma_nh" on a row with 2 and "A01" returns "2;A01".
            string strReturn = string.Empty;
            string strTmp = string.Empty;
            for (int intFor = 0; intFor < arrID.Count(); intFor++)
            {
                strTmp = arrID[intFor];
                if (intFor == arrID.Count() - 1)
                    strReturn += oBrowse.ActiveRecord.Cells[strTmp].Value.ToString();
                else
                    strReturn += oBrowse.ActiveRecord.Cells[strTmp].Value.ToString() + ";";
            }
            return strReturn;
        }


        public void deleteRowByKey(string tableName)
        {
            // Re-reads the row by currSqlTableKey. If GetRow returns null after a SqlException, or
            // finds no row, nothing is deleted.
            DataTable dtTable = GetRow(tableName);
            if (dtTable != null && dtTable.Rows.Count > 0)
            {
                LordeVik.ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey, dtTable.Rows[0], SysObj);
            }
        }
        /// <summary>
        /// Kiem tra xem ma nhom dorsarel cu co ton tai trong bang nao o he thong hay khong
        /// </summary>
        /// <param name="loai_nh"></param>
        /// <param name="ma_nh"></param>
        /// <returns></returns>
        public static bool CheckExisccMaNhCc(int loai_nh, string ma_nh)
        {
            // loai_nh 1 checks nh_cc1 and 2 checks nh_cc2. Any other value, including 0 or 3,
            // checks nh_cc3. The code is sent as an 8-character Char parameter.
            SqlCommand cmd = new SqlCommand();
            if (loai_nh == 1)
            {
                cmd.CommandText = "Select count(ma_cc) From dmcc Where nh_cc1 = @nh_cc1";
                cmd.Parameters.Add("@nh_cc1", SqlDbType.Char, 8).Value = ma_nh;
            }
            else if (loai_nh == 2)
            {
                cmd.CommandText = "Select count(ma_cc) From dmcc Where nh_cc2 = @nh_cc2";
                cmd.Parameters.Add("@nh_cc2", SqlDbType.Char, 8).Value = ma_nh;
            }
            else
            {
                cmd.CommandText = "Select count(ma_cc) From dmcc Where nh_cc3 = @nh_cc3";
                cmd.Parameters.Add("@nh_cc3", SqlDbType.Char, 8).Value = ma_nh;
            }
            int count = 0;

            // count() returns an SQL int, so the cast matches. A count above 0 means the code is
            // in use and the method returns true.
            count = (int)SysObj.ExcuteScalar(cmd);

            if (count > 0)
            {
                return true;
            }
            return false;
        }

       /// <summary>
        /// Thuc hien lenh them, sao chep, sua, xem mot nhóm CC duoc chi dinh 
       /// </summary>
       /// <param name="SysObj"></param>
       /// <param name="Mode"></param>
       /// <param name="curr_ma_nhcc"></param>
       /// <returns></returns>
        public DataTable Extend_oBrowse_Command(SysObject SysObj, ActionTask Mode, string curr_ma_nhcc)
        {
            // Entry point from outside the browse. LastEditTable is cleared first, so a cancelled
            // or refused call returns null. The user id is re-read from the caller's SysObj.
            currActionTask = Mode;
            LastEditTable = null;
            M_User_Id = int.Parse(SysObj.UserInfo.Rows[0]["user_id"].ToString());

            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                // Sets the TableName used in the titles below, replacing the one Run set.
                TableName = M_LAN.Equals("V") ? "nhom dorsarel cu" : "FX Group";
                IsLoadFromLookUp = true;
                switch (Mode)
                {
                    case ActionTask.Add:
                        try
                        {
                            // The caller's SysObj is installed before showWindow, because
                            // showWindow and GetRow read the shared StartupBase.SysObj.
                            StartupBase.SysObj = SysObj;
                            titleWindow = (M_LAN.Equals("V") ? "Thêm " : "Add new ") + TableName;
                            showWindow();
                            currActionTask = ActionTask.None;

                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                            currActionTask = ActionTask.None;
                        }
                        break; ;
                    case ActionTask.Copy:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            // curr_ma_nhcc must follow SqlTableKey form, such as "1;A01", since
                            // GetRow splits it on ';' and pairs the values with loai_nh and ma_nh.
                            // The Add case ignores it.
                            currSqlTableKey = curr_ma_nhcc;
                            titleWindow = (M_LAN.Equals("V") ? "Thêm " : "Add new ") + TableName;
                            showWindow();
                            currActionTask = ActionTask.None;

                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                            currActionTask = ActionTask.None;
                        }
                        break; ;
                    case ActionTask.Edit:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            currSqlTableKey = curr_ma_nhcc;
                            titleWindow = M_LAN.Equals("V") ? "Sửa thông tin " + TableName : "Edit " + TableName + " information ";
                            showWindow();
                            currActionTask = ActionTask.None;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                            currActionTask = ActionTask.None;
                        }
                        break;
                    case ActionTask.View:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            currSqlTableKey = curr_ma_nhcc;
                            titleWindow = M_LAN.Equals("V") ? "Xem thông tin " + TableName : "View " + TableName + " information ";
                            showWindow();
                            currActionTask = ActionTask.None;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                            currActionTask = ActionTask.None;
                        }
                        break;
                }
            }
            else
            {
                ExMessageBox.Show(129, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Ledger Suite 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
            // Returns whatever LastEditTable holds once the form has closed, or null.
            return LastEditTable;
        }

        /// <summary>
        /// Xet 1 so thuoc tinh cho control Lookup
        /// </summary>
        /// <param name="SysObj"></param>
        /// <param name="Mode"></param>
        /// <param name="properties"></param>
        public void Extend_oBrowse_SetProperties(SysObject SysObj, ActionTask Mode, string properties)
        {
            // Parses "name=value" pairs separated by ';'. Empty items and items without '=' are
            // skipped. Only loai_nh is read, so "loai_nh=2;x=1" sets loai_nh to "2". The SysObj
            // and Mode arguments are not used.
            if (string.IsNullOrEmpty(properties)) return;
            foreach (string item in properties.Split(';'))
            {
                if (string.IsNullOrEmpty(item)) continue;
                string[] parts = item.Split('=');
                if (parts.Length < 2)
                    continue;
                switch (parts[0])
                {
                    case "loai_nh":
                        loai_nh = parts[1];
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Hien thi FrmNhCc
        /// </summary>
        private void showWindow()
        {
            // Checks permission for the current mode again, so both the browse and
            // Extend_oBrowse_Command go through it.
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                FrmNhCc frm = new FrmNhCc();
                switch (currActionTask)
                {
                    case ActionTask.View:
                        frm.EnableEditMode(false);
                        // The focus call is queued at Background priority, so it runs once the
                        // modal dialog has started dispatching and its OK button exists.
                        frm.Dispatcher.BeginInvoke(
                                System.Windows.Threading.DispatcherPriority.Background,
                                new Action(
                                    delegate()
                                    {
                                        frm.ConfirmGV.pnlButton.btnOk.Focus();
                                    }
                                )
                            );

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
                // frm_Closed resets currActionTask to None when the form closes, whatever way it
                // is closed.
                frm.Closed += new EventHandler(frm_Closed);
                frm.ShowDialog();
                if (currActionTask == ActionTask.View) return;
                // The grid is reloaded on the saved row only when the form was not cancelled, a
                // saved row exists and a browse is open. A lookup call has no browse.
                if (!frm.IsCancel && LastEditTable != null && oBrowse != null) oBrowse.frmBrw.ReloadData(LastEditTable.Rows[0]);

            }
            else
            {
                // On refusal the guard is freed so later commands are accepted.
                ExMessageBox.Show(119, SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!", "Ledger Suite 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
        }

        /// <summary>
        /// Lay mot ban ghi
        /// </summary>
        /// <param name="sqlTableName"></param>
        /// <returns></returns>
        public static DataTable GetRow(string sqlTableName)
        {
            DataTable dtReturn = null;
            SqlCommand Cmd = new SqlCommand();
            try
            {
                string cmdString = @"select * from " + sqlTableName + " where ";
                if (currActionTask == ActionTask.Add)
                {
                    // In Add mode, "where 1=0" returns no rows but keeps the table's columns.
                    cmdString = cmdString + "1=0";
                    Cmd.CommandText = cmdString;
                    dtReturn = SysObj.ExcuteReader(Cmd).Tables[0];
                }
                else
                {
                    // Each key column's SQL type is looked up in the table's field list by its
                    // "datatype" column. The result is "select * from dmnhcc where
                    // loai_nh=@loai_nh and ma_nh=@ma_nh".
                    DataTable tbl = LordeVik.ListFunc.GetSqlTableFieldList(SysObj, sqlTableName);
                    string[] arrKeyValue = currSqlTableKey.Split(";".ToCharArray());
                    string[] arrTableKey = SqlTableKey.Split(";".ToCharArray());
                    for (int intFor = 0; intFor < arrTableKey.Count(); intFor++)
                    {
                        if (intFor > 0) cmdString = cmdString + " and";
                        DataRow[] drows = tbl.Select("name='" + arrTableKey[intFor] + "'");
                        cmdString = cmdString + " " + arrTableKey[intFor] + "=@" + arrTableKey[intFor];
                        // The key values are paired with the key columns by index, so
                        // currSqlTableKey must hold one value for each column in SqlTableKey.
                        Cmd.Parameters.Add("@" + arrTableKey[intFor], LordeVik.ListFunc.GetSqlDBType(drows[0]["datatype"].ToString())).Value = arrKeyValue[intFor];
                    }

                }
                Cmd.CommandText = cmdString;
                dtReturn = SysObj.ExcuteReader(Cmd).Tables[0];

            }
            catch (SqlException ex)
            {
                // On SqlException the error is logged and null is returned.
                ErrorLog.CatchMessage(ex);
            }
            return dtReturn;
        }

        /// <summary>
        /// lay ban ghi cuoi cung
        /// </summary>
        /// <param name="sqlTableName"></param>
        /// <returns></returns>
        public static DataTable GetLastRow(string sqlTableName)
        {
            DataTable dtReturn = null;
            try
            {
                // Orders by loai_nh and then ma_nh, both descending, so the single row returned
                // has the highest type and, within it, the highest code.
                string cmdString = @"select top 1 * from " + sqlTableName + " order by loai_nh DESC, ma_nh DESC ";
                using (SqlCommand Cmd = new SqlCommand())
                {
                    Cmd.CommandText = cmdString;
                    dtReturn = SysObj.ExcuteReader(Cmd).Tables[0];
                }
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return dtReturn;
        }

        /// <summary>
        /// Ham xu ly su kien khi form ket thuc
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void frm_Closed(object sender, EventArgs e)
        {
            // Frees the guard set by the helper that opened FrmNhCc.
            currActionTask = ActionTask.None;
        }
        #endregion
    }
}
