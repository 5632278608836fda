/*
 * Runs a maintenance screen for the dmnhkh table, whose rows are keyed by loai_nh and ma_nh. A
 * filter dialog picks a loai_nh, a FrameBrowse lists the matching rows, and keys or toolbar
 * buttons open a FrmNhkh dialog to view, add, copy or edit a row, or delete it after checks.
 * Static fields carry the state between handlers and dialogs: currActionTask records the operation
 * in progress and blocks starting another until it is back to None, and currSqlTableKey holds the
 * active row's key values joined by ';'. Every dialog goes through showWindow, which checks
 * permission for currActionTask, so the task must be set first. Extend_oBrowse_Command opens the
 * same dialog without creating a browse and returns LastEditTable.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors.Events;
using JalroTra;
using LordeVik;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FrameBrowse;
using SmReport;
using SysLib;
using Application = System.Windows.Application;
using Key = System.Windows.Input.Key;
using UserControl = System.Windows.Controls.UserControl;

namespace Arnhkh
{
    public class StartUp : StartupBase
    {
        #region Variable

        public static string SqlTableName = "dmnhkh";
        public static string sqlTableView = "v_dmnhkh";
        /// <summary>
        /// Key fields in order, separated by ';'. strKeyValue and GetRow both split this string, so
        /// its order fixes the order of values in currSqlTableKey and the index pairing in GetRow.
        /// </summary>
        public static string SqlTableKey = "loai_nh;ma_nh";
        public static string SqlTableObjectName = "ten_Nh";
        public static DataRow CommandInfo;
        /// <summary>
        /// Run and Extend_oBrowse_Command replace TableName according to Menu_Id and M_LAN, and it
        /// feeds titleWindow. TableName2 feeds titleWindow2 and is never reassigned.
        /// </summary>
        public static string TableName = "nhom cac NCC";
        public static string TableName2 = "nhóm các NCC";
        /// <summary>
        /// Guard for re-entry: Them, Sua, Xoa and Copy do nothing unless this is None. It is set
        /// back to None by frm_Closed, by Xoa when it finishes, and on each permission refusal.
        /// showWindow and GetRow read it to choose their behaviour.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        public static string currSqlTableKey = string.Empty;
        public static string titleWindow = string.Empty;
        public static string titleWindow2 = string.Empty;
        public static bool IsLoadFromLookUp = false;
        public static FrameBrowse oBrowse;
        /// <summary>
        /// Reset to null at the start of Extend_oBrowse_Command and returned from it. showWindow
        /// reads its first row to reposition the browse after a non-view dialog.
        /// </summary>
        public static DataTable LastEditTable = null;
        public static int M_User_Id;
        public static string loai_nh;

        #endregion

        #region Implement SelfMethods

        /// <summary>
        /// Ham Run nay bat buoc phai co trong project
        /// </summary>
        public override void Run()
        {
            Namespace = "Arnhkh";
            try
            {
                // Reads the first row of UserInfo. An empty table or a non-integer user_id throws,
                // which the catch below logs, and the module then ends without opening anything.
                M_User_Id = int.Parse(SysObj.UserInfo.Rows[0]["user_id"].ToString());
                M_LAN = SysObj.GetOption("M_LAN").ToString();
                // The first two characters of Menu_Id choose the wording: "04" gives the customer
                // group text, and anything else gives the supplier group text. For example, the
                // default "05.11.01" yields "nhom cac NCC" when M_LAN is "V" and "supplier group"
                // otherwise.
                TableName = Menu_Id.Substring(0, 2) == "04" ? M_LAN.Equals("V") ? "nhom khach hang" : "customer group" : M_LAN.Equals("V") ? "nhom cac NCC" : "supplier group";
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                // The dialog title is taken from the bar column when M_LAN is "V" and from bar2
                // otherwise. The same column choice is used again for the browse title below.
                var frmloc = new ArnhkhLoc { Title = SysFunc.Cat_Dau(CommandInfo[M_LAN == "V" ? "bar" : "bar2"].ToString()) };
                frmloc.ShowDialog();
                // isClose stays true unless OK was pressed, so cancelling or closing the filter
                // dialog ends Run before any browse is built.
                if (frmloc.isClose) return;
                loai_nh = frmloc.txtloai.Value.ToString().Trim();
                // Only rows of the chosen loai_nh are listed. Single quotes in the typed value are
                // doubled so they stay inside the string literal, e.g. a'b becomes 'a''b'.
                oBrowse = new FrameBrowse(SysObj, SqlTableName, "loai_nh = '" + loai_nh.Replace("'", "''") + "'");
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN == "V" ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                ((FrameBrowse)oBrowse).F2 += oBrowse_F2;
                ((FrameBrowse)oBrowse).F3 += oBrowse_F3;
                ((FrameBrowse)oBrowse).F4 += oBrowse_F4;
                ((FrameBrowse)oBrowse).Ctrl_F4 += oBrowse_Ctrl_F4;
                ((FrameBrowse)oBrowse).F6 += oBrowse_F6;
                ((FrameBrowse)oBrowse).F8 += oBrowse_F8;
                // Toolbar buttons route to the same methods as the function keys, so each action
                // keeps a single code path and the same currActionTask guard.
                oBrowse.frmBrw.ToolBar.Cm_Moi += ToolBar_Cm_Moi;
                oBrowse.frmBrw.ToolBar.Cm_Sua += ToolBar_Cm_Sua;
                oBrowse.frmBrw.ToolBar.Cm_Xoa += ToolBar_Cm_Xoa;
                oBrowse.frmBrw.ToolBar.Cm_Copy += ToolBar_Cm_Copy;
                oBrowse.frmBrw.ToolBar.Cm_DoiMa += ToolBar_Cm_DoiMa;
                // Ctrl+F6 is caught at window level, before child controls handle the key;
                // frmBrw_PreviewKeyDown opens FrmDMPhanNhom on it.
                oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;
                oBrowse.frmBrw.Loaded += frmBrw_Loaded;
                oBrowse.frmBrw.ShowInTaskbar = true;
                SysFunc.LoadIcon(oBrowse.frmBrw);
                oBrowse.frmBrw.LanguageID = Namespace + "_3";
                // Blocks until the browse window closes; all further work happens in the event
                // handlers wired above.
                oBrowse.ShowDialog();
            }
            catch (Exception ex)
            {
                // Any exception from setup or from the modal browse loop is logged here, and Run
                // then returns.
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

        private void frmBrw_Loaded(object sender, RoutedEventArgs e)
        {
            // Relabels the btnChange button and sets its tooltip to the Ctrl-F6 shortcut handled
            // in frmBrw_PreviewKeyDown. If no such child is found, the button is left unchanged.
            ToolBarButton tb = SysFunc.FindChild<ToolBarButton>(oBrowse.frmBrw, "btnChange");
            if (tb != null)
            {
                tb.Text = M_LAN.Equals("V") ? "Phân nhóm" : "Distributed group";
                tb.ToolTip = "Ctrl-F6";
            }
        }

        private void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Modifiers must equal Control exactly, so Ctrl+Shift+F6 or Ctrl+Alt+F6 does not open
            // the form.
            if (e.Key == Key.F6 && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                FrmDMPhanNhom frm = new FrmDMPhanNhom();
                frm.ShowDialog();
            }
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

        private void oBrowse_F2(object sender, EventArgs e)
        {
            // Viewing needs a selected row, because strKeyValue reads the key cells of
            // ActiveRecord.
            if (currActionTask == ActionTask.None && oBrowse.ActiveRecord != null)
            {
                currActionTask = ActionTask.View;
                currSqlTableKey = strKeyValue();
                titleWindow = M_LAN.Equals("V") ? "Xem thong tin " + TableName : "View " + TableName + " information";
                titleWindow2 = M_LAN.Equals("V") ? "Xem thông tin " + TableName2 : "View " + TableName + " information";
                showWindow();
            }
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

        private void Them()
        {
            // No key value is captured here because GetRow selects "1=0" when the task is AddNew,
            // returning an empty table that keeps the columns.
            if (currActionTask != ActionTask.None) return;
            currActionTask = ActionTask.AddNew;
            titleWindow = M_LAN.Equals("V") ? "Them " + TableName : "Add " + TableName;
            titleWindow2 = M_LAN.Equals("V") ? "Thêm " + TableName2 : "Add " + TableName;
            showWindow();
        }

        private void Sua()
        {
            // Editing needs a selected row, and its key is stored so GetRow can fetch that row.
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            currActionTask = ActionTask.Edit;
            currSqlTableKey = strKeyValue();
            titleWindow = M_LAN.Equals("V") ? "Sua thong tin " + TableName : "Edit " + TableName + " information";
            titleWindow2 = M_LAN.Equals("V") ? "Sửa thông tin " + TableName2 : "Edit " + TableName + " information";
            showWindow();
        }

        private void Xoa()
        {
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null)
                return;
            // The key and the Delete task must both be set before the checks below.
            // CheckPermission is asked about currActionTask, and deleteRowByKey goes through
            // GetRow, which reads currSqlTableKey and needs a task other than AddNew.
            currSqlTableKey = strKeyValue();
            currActionTask = ActionTask.Delete;
            // A group still in use blocks deletion. The task is reset before the early return so
            // later actions are not locked out.
            if (checkNhKhCoPS())
            {
                ExMessageBox.Show(1870, SysObj, "Đã có phát sinh không được xóa!", "Fast Book 11 .NET", MessageBoxButton.OK,
                                    MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
                return;
            }
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                if (ExMessageBox.Show(1875, SysObj, "Có chắc chắn xóa không?", "Fast Book 11 .NET", MessageBoxButton.YesNo,
                                        MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    // After the row is deleted the browse reloads. If that leaves it empty, the
                    // last row of the whole table by loai_nh and ma_nh is fetched and passed to
                    // ReloadData; when the table itself is empty nothing more happens.
                    deleteRowByKey(SqlTableName);
                    oBrowse.frmBrw.ReloadData();
                    if (oBrowse.frmBrw.dt.Rows.Count == 0)
                    {
                        DataTable last = GetLastRow(SqlTableName);
                        if (last.Rows.Count > 0)
                        {
                            oBrowse.frmBrw.ReloadData(last.Rows[0]);
                        }
                    }
                }
            }
            else
            {
                ExMessageBox.Show(1880, SysObj, "Không có quyền xóa!", "Fast Book 11 .NET", MessageBoxButton.OK,
                                    MessageBoxImage.Asterisk);
            }
            // Reached on every path after the in-use check, whether the user confirmed, declined
            // or lacked permission.
            currActionTask = ActionTask.None;
        }

        private void Copy()
        {
            // Copy uses the same titles as Them but keeps the active row's key in currSqlTableKey,
            // and showWindow enables editing for it as for adding.
            if (currActionTask != ActionTask.None || oBrowse.ActiveRecord == null) return;
            currActionTask = ActionTask.Copy;
            currSqlTableKey = strKeyValue();
            titleWindow = M_LAN.Equals("V") ? "Them " + TableName : "Add " + TableName;
            titleWindow2 = M_LAN.Equals("V") ? "Thêm " + TableName2 : "Add " + TableName;
            showWindow();
        }

        private void PhanNhom()
        {
            FrmDMPhanNhom frm = new FrmDMPhanNhom();
            frm.ShowDialog();
        }

        private void In()
        {
            // The columns come from the browse's full_field setting and are read from the view
            // v_dmnhkh. The default view is then sorted by loai_nh and ma_nh before the browse
            // data is passed to DSCopyWithFilter with the report dataset.
            SqlCommand cmd = new SqlCommand("select " + SysFunc.GetFieldFromStrBrowse(oBrowse.Listinfo["full_field"].ToString()) + " from " + sqlTableView);
            DataSet rptData = SysObj.ExcuteReader(cmd);
            rptData.Tables[0].DefaultView.Sort = "loai_nh ASC, ma_nh ASC";
            ReportManager oReport = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.GetAllData(), ref rptData, 0);
            oReport.Preview(rptData);
        }

        /// <summary>
        /// Joins the active record's key cells in SqlTableKey order with ';' and no trailing
        /// separator. For example, loai_nh 2 and ma_nh N01 give "2;N01". It throws if no record is
        /// active, which is why the callers check ActiveRecord first.
        /// </summary>
        private string strKeyValue()
        {
            var arrSqlKey = SqlTableKey.Split(';');
            string retVal = string.Empty;
            string strKey = string.Empty;
            for (int i = 0; i < arrSqlKey.Count(); i++)
            {
                strKey = arrSqlKey[i];
                if (i == arrSqlKey.Count() - 1)
                    retVal += oBrowse.ActiveRecord.Cells[strKey].Value.ToString();
                else
                    retVal = retVal + oBrowse.ActiveRecord.Cells[strKey].Value.ToString() + ";";
            }
            return retVal;
        }

        /// <summary>
        /// Splits the active key into loai_nh and ma_nh. loai_nh 1, 2 or 3 chooses column nh_kh1,
        /// nh_kh2 or nh_kh3 of dmkh, and the query counts the dmkh rows that carry this group and
        /// whose ma_kh appears in ct00. For example, "2;N01" counts rows with nh_kh2 = 'N01'. A
        /// loai_nh that is not an integer makes int.Parse throw.
        /// </summary>
        public bool checkNhKhCoPS()
        {
            // Kiểm tra khi xóa nhóm có phát sinh thì không được xóa
            int iCount = 0;
            int intnh_kh;
            string stritemid = string.Empty;
            string strTemp = string.Empty;
            string[] ToArray = new string[2];

            strTemp = strKeyValue();
            ToArray = strTemp.Split(';');
            intnh_kh = int.Parse(ToArray[0].ToString());
            stritemid = ToArray[1].ToString();

            var csmd = new SqlCommand();
            if (intnh_kh == 1)
            {
                csmd.CommandText = "select count(ma_kh) from dmkh where nh_kh1 = @ma_nh and ma_kh in (select ma_kh from ct00)";
                csmd.Parameters.Add("@ma_nh", SqlDbType.VarChar).Value = stritemid;
            }
            if (intnh_kh == 2)
            {
                csmd.CommandText = "select count(ma_kh) from dmkh where nh_kh2 = @ma_nh and ma_kh in (select ma_kh from ct00)";
                csmd.Parameters.Add("@ma_nh", SqlDbType.VarChar).Value = stritemid;
            }
            if (intnh_kh == 3)
            {
                csmd.CommandText = "select count(ma_kh) from dmkh where nh_kh3 = @ma_nh and ma_kh in (select ma_kh from ct00)";
                csmd.Parameters.Add("@ma_nh", SqlDbType.VarChar).Value = stritemid;
            }
            // Any count above zero means the group is in use, and Xoa then refuses to delete it.
            iCount = int.Parse(SysObj.ExcuteScalar(csmd).ToString());
            return iCount > 0;
        }

        public void deleteRowByKey(string tableName)
        {
            // The row is reloaded by key first and deleted only if it still exists. A null result
            // from a logged SQL error, or an empty table, leaves the database untouched.
            DataTable rowTable = GetRow(tableName);
            if (rowTable != null && rowTable.Rows.Count > 0)
            {
                ListFunc.deleteRowInDatabaseByKey(tableName, SqlTableKey, rowTable.Rows[0], SysObj);
            }
        }

        #endregion

        /// <summary>
        /// Ham xử lý riêng cho menu này
        /// </summary>
        public void Extend_oBrowse_SetProperties(SysObject SysObj, ActionTask Mode, string properties)
        {
            // Parses "name=value" pairs separated by ';'. Empty entries and entries without '='
            // are skipped, and loai_nh is the only name acted on. For example, "loai_nh=2;x=1"
            // sets loai_nh to "2", and "loai_nh=a=b" sets it to "a".
            if (string.IsNullOrEmpty(properties)) return;
            var arrLoc = properties.Split(';');
            foreach (var s in arrLoc)
            {
                if (string.IsNullOrEmpty(s)) continue;
                var arrloc2 = s.Split('=');
                if (arrloc2.Length < 2) continue;
                switch (arrloc2[0])
                {
                    case "loai_nh":
                        loai_nh = arrloc2[1];
                        break;
                }
            }
        }

        public DataTable Extend_oBrowse_Command(SysObject SysObj, ActionTask Mode, string curr_ma_nhkh)
        {
            // Add is treated as AddNew so that the permission check and the switch below see a
            // single mode for adding.
            if (Mode == ActionTask.Add) Mode = ActionTask.AddNew;
            currActionTask = Mode;
            LastEditTable = null;
            // Permission is checked here and again inside showWindow. Modes other than AddNew,
            // Edit and View pass the check but open nothing, and the method then returns null.
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                // Repeats Run's wording rule so the titles depend on Menu_Id even when Run has not
                // set TableName.
                TableName = Menu_Id.Substring(0, 2) == "04" ? M_LAN.Equals("V") ? "nhom khach hang" : "customer group" : M_LAN.Equals("V") ? "nhom cac NCC" : "supplier group";
                // IsLoadFromLookUp is set to true here and is not reset anywhere in this class.
                IsLoadFromLookUp = true;
                switch (Mode)
                {
                    case ActionTask.AddNew:
                        try
                        {
                            // The passed SysObj becomes the shared one, so showWindow, GetRow and
                            // GetLastRow use it.
                            StartupBase.SysObj = SysObj;
                            // For Edit and View this value is split on ';' by GetRow, so it must
                            // hold every key field in SqlTableKey order, e.g. "1;N01". For AddNew
                            // it is not used for the lookup.
                            currSqlTableKey = curr_ma_nhkh;
                            titleWindow = M_LAN.Equals("V") ? "Them " + TableName : "Add " + TableName;
                            titleWindow2 = M_LAN.Equals("V") ? "Thêm " + TableName2 : "Add " + TableName;
                            showWindow();
                            // Clears the task once the modal dialog has returned, so a later call
                            // starts from None.
                            currActionTask = ActionTask.None;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                        }
                        break;
                    case ActionTask.Edit:
                        try
                        {
                            StartupBase.SysObj = SysObj;
                            currSqlTableKey = curr_ma_nhkh;
                            titleWindow = M_LAN.Equals("V") ? "Sua thong tin " + TableName : "Edit " + TableName + " information";
                            titleWindow2 = M_LAN.Equals("V") ? "Sửa thông tin " + TableName2 : "Edit " + TableName + " information";
                            showWindow();
                            currActionTask = ActionTask.None;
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
                            currSqlTableKey = curr_ma_nhkh;
                            titleWindow = M_LAN.Equals("V") ? "Xem thong tin " + TableName : "View " + TableName + " information";
                            titleWindow2 = M_LAN.Equals("V") ? "Xem thông tin " + TableName2 : "View " + TableName + " information";
                            showWindow();
                            currActionTask = ActionTask.None;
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
                ExMessageBox.Show(1885, SysObj, "Không có quyền [" + titleWindow2.ToLower() + "]!", "Fast Book 11 .NET", MessageBoxButton.OK,
                                    MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
            // Null unless something set LastEditTable while the dialog was open.
            return LastEditTable;
        }

        private void showWindow()
        {
            // Permission is checked for whatever task the caller set. On refusal the task is reset
            // so it does not block later actions.
            if (SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                var frm = new FrmNhkh();
                switch (currActionTask)
                {
                    case ActionTask.View:
                        frm.EnableEditMode(false);
                        // The focus request is queued at Background priority. The dispatcher runs
                        // it while ShowDialog's loop is active, after the window has been laid
                        // out, so the OK button can take focus.
                        frm.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() => frm.ConfirmGV.pnlButton.btnOk.Focus()));
                        break;
                    case ActionTask.Edit:
                        frm.EnableEditMode(true);
                        break;
                    case ActionTask.Copy:
                        frm.EnableEditMode(true);
                        break;
                    case ActionTask.AddNew:
                        frm.EnableEditMode(true);
                        break;
                }
                // frm_Closed sets the task back to None when the dialog closes, which unlocks the
                // other actions.
                frm.Closed += frm_Closed;
                frm.ShowDialog();
                if (currActionTask == ActionTask.View) return;
                // oBrowse is null when only Extend_oBrowse_Command has run, so the reload is
                // skipped. Otherwise the browse reloads positioned on the first row of
                // LastEditTable.
                if (LastEditTable != null && oBrowse != null) oBrowse.frmBrw.ReloadData(LastEditTable.Rows[0]);
            }
            else
            {
                ExMessageBox.Show(1890, StartupBase.SysObj, "Không có quyền [" + titleWindow2.ToLower() + "]!", "Fast Book 11 .NET", MessageBoxButton.OK,
                                    MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
        }

        public static DataTable GetRow(string sqlTableName)
        {
            DataTable table = null;
            var sqlcmd = new SqlCommand();

            try
            {
                string strSql = "select * from " + sqlTableName + " where ";

                // "1=0" returns no rows but keeps the table's columns, which gives an empty row
                // shape for adding.
                if (currActionTask == ActionTask.AddNew)
                {
                    strSql += "1=0";
                }
                else
                {
                    // One parameter per key field, with each value paired by index with the
                    // matching field of SqlTableKey. The SQL type is taken from the datatype
                    // column of the table's field list. For "1;N01" this builds "where
                    // loai_nh=@loai_nh and ma_nh=@ma_nh".
                    DataTable dtField = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, sqlTableName);
                    string[] keyValue = currSqlTableKey.Split(';');
                    string[] keyField = SqlTableKey.Split(';');

                    for (int i = 0; i < keyField.Count(); i++)
                    {
                        if (i > 0) strSql += " and";
                        var findRow = dtField.Select("name='" + keyField[i] + "'");
                        strSql += " " + keyField[i] + "=@" + keyField[i];
                        sqlcmd.Parameters.Add("@" + keyField[i], ListFunc.GetSqlDBType(findRow[0]["datatype"].ToString())).Value = keyValue[i];
                    }
                }
                sqlcmd.CommandText = strSql;
                // Only SqlException is caught, and then null is returned. Other exceptions reach
                // the caller.
                table = StartupBase.SysObj.ExcuteReader(sqlcmd).Tables[0];
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return table;
        }

        public static DataTable GetLastRow(string sqlTableName)
        {
            DataTable table = null;
            try
            {
                // Ordered by both key fields descending, so the row with the highest loai_nh, and
                // within it the highest ma_nh, is returned. An empty table gives zero rows.
                string strSql = "select top 1 * from " + sqlTableName + " order by loai_nh DESC, ma_nh DESC ";
                using (var sqlcmd = new SqlCommand())
                {
                    sqlcmd.CommandText = strSql;
                    table = StartupBase.SysObj.ExcuteReader(sqlcmd).Tables[0];
                }
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return table;
        }

        public void frm_Closed(object sender, EventArgs e)
        {
            // Registered on every FrmNhkh that showWindow opens, so closing the dialog by any
            // means ends the current task.
            currActionTask = ActionTask.None;
        }
    }
}
