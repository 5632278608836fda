/*
 * Drives a one-record edit window for the table named by StartUp.sqlTableName. On load it fetches
 * a DataTable through StartUp.GetRow according to StartUp.currActionTask (Add, Edit, View or
 * Copy), fills in codes and defaults, and binds it to gridMain. OK runs CheckValid and then
 * SaveNewForm, which inserts or updates the row and publishes it in StartUp.LastEditRow. Cancel,
 * Escape and View leave LastEditRow null. Handlers that index Rows[0] rely on the load having
 * produced a row, and closing resets currActionTask to None for the next use.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Controls;
using System.Data;
using System.Data.SqlClient;
using JalroTra;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;
using SmErrorLib;
using SmDefine;
using LorlaNor;
using SysLib;
using LordeVik;

namespace Inkho
{
    public partial class newForm : FormList
    {
        #region Private Data Members  -------------------------------------
        /// <summary>
        /// Looked up from the window resource IsInEditMode in the constructor; EnableEditMode
        /// writes its IsEditMode flag.
        /// </summary>
        private EditModeBindingObject FormInEditMode;
        /// <summary>
        /// Working table whose first row is bound to gridMain. It starts empty and is replaced
        /// during Loaded, so handlers that touch Rows[0] before a row exists would throw.
        /// </summary>
        private DataTable newDataTable = new DataTable();
        /// <summary>
        /// Snapshot of the Edit row's original values, used as the key source for the update and
        /// for the changed-key test in CheckValid. It stays null in Add, View and Copy.
        /// </summary>
        private DataTable OldRow = null;
        #endregion -----------------------------------------------------

        public newForm()
        {
            InitializeComponent();

            // FindResource throws if the resource is absent, so the XAML must declare
            // IsInEditMode.
            FormInEditMode = (EditModeBindingObject)this.FindResource("IsInEditMode");

            IsCancel = StartUp.currActionTask != ActionTask.View; //Neu form dang View thi khong can confirm hoac rollback..
            if (StartUp.currActionTask == ActionTask.View) ConfirmGV.ButtonType = 0; // was ConfirmButtonType.OkCancel (OK + Cancel)
        }

        /// <summary>
        /// Clearing the box would leave status without a value; writing 0 back keeps the column
        /// filled.
        /// </summary>
        private void txtstatus_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtstatus.Text == "") newDataTable.Rows[0]["status"] = 0;
        }

        /// <summary>
        /// Reads the column metadata of the target table and caps each text box's MaxLength at its
        /// column length, so typed codes and names cannot exceed the column.
        /// </summary>
        private void LoadForm()
        {
            //Update some info from DmdmInfo data Table in StartUp class 
            DataTable dtTemp = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.sqlTableName);
            txtma_kho.MaxLength = ListFunc.GetLengthColumn(dtTemp, "ma_kho");
            txtten_kho.MaxLength = ListFunc.GetLengthColumn(dtTemp, "ten_kho");
            txtten_kho2.MaxLength = ListFunc.GetLengthColumn(dtTemp, "ten_kho2");

            this.Title = SysFunc.Cat_Dau(StartUp.titleWindow);
        }

        private void newCustomerForm_Loaded(object sender, RoutedEventArgs e)
        {
            // Must run before the switch: the Add and Copy branches compare generated codes
            // against txtma_kho.MaxLength set here.
            LoadForm();

            //Import To AutoComplete TextBox ---------
            TextBox newTextBox = SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableKey);
            // Found by name "txt" plus the key column. It can be null, in which case Edit simply
            // skips locking it.
            if (newTextBox != null)
            {
                newTextBox.SelectAll();
                newTextBox.Focus();
            }

            //Neu la truong hop is add -------
            switch (StartUp.currActionTask)
            {
                case ActionTask.Add:
                    try
                    {
                        // The new row takes its schema from the table GetRow returns.
                        newDataTable = StartUp.GetRow(StartUp.sqlTableName);

                        DataRow newRow = newDataTable.NewRow();

                        //he thong tu tang ma
                        if ((StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM")).ToString().Equals("1"))
                        {
                            //Kiem tra neu danh muc nay tu dong tang thi tang
                            if (!string.IsNullOrEmpty(StartUp.currSqlTableKey) && StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = 2").Length > 0)
                            {
                                // Only when the M_AUTO_LIST_NUM option is "1", a current key
                                // exists, and DmdmInfo lists this table with increase_type 2. The
                                // next code is derived from the current key.
                                string madmLast = SysFunc.IncreaseCode(StartupBase.SysObj, StartUp.currSqlTableKey, StartUp.SqlTableKey, StartUp.sqlTableName);
                                // A derived code longer than the column is dropped. For example, a
                                // 12-character result with MaxLength 10 leaves the key empty for
                                // the fallback below.
                                if (!string.IsNullOrEmpty(madmLast) && madmLast.Length <= txtma_kho.MaxLength)
                                    newRow[StartUp.SqlTableKey] = madmLast;
                            }

                            // A fresh row's key is DBNull, whose ToString is "", so GetNewMadm
                            // supplies a code whenever the increment path did not.
                            if (string.IsNullOrEmpty(newRow[StartUp.SqlTableKey].ToString().Trim()))
                                newRow[StartUp.SqlTableKey] = SysFunc.GetNewMadm(StartupBase.SysObj, StartUp.sqlTableName);
                        }

                        // New records start with status 1, ton_kho_vv 0, and the session's
                        // ma_dvcs.
                        newRow["status"] = "1";
                        newRow["ton_kho_vv"] = "0";
                        newRow["ma_dvcs"] = StartupBase.SysObj.M_ma_dvcs;
                        // Later code works on Rows[0]; this new row is that row only if GetRow
                        // returned an empty table.
                        newDataTable.Rows.Add(newRow);
                    }
                    catch (Exception ex)
                    {
                        // Errors are only logged. The Rows.Count test after the switch then
                        // decides whether anything is bound.
                        ErrorLog.CatchMessage(ex);
                    }
                    break;

                case ActionTask.Edit:
                    try
                    {
                        newDataTable = StartUp.GetRow(StartUp.sqlTableName);

                        if (newDataTable.Rows.Count > 0)
                        {
                            // Copy rather than a reference, so later edits to the bound row do not
                            // alter the original values. If no row came back, OldRow stays null
                            // and SaveNewForm writes nothing.
                            OldRow = newDataTable.Copy();
                        }
  
                        // Parameters are passed as Char values: the table name and the current
                        // key.
                        SqlCommand cmd = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + StartUp.SqlTableKey);
                        cmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
                        cmd.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value = StartUp.currSqlTableKey;

                        // The cast throws if the scalar is null or not an int; the catch logs it
                        // and the key box stays editable.
                        int result = (int)StartupBase.SysObj.ExcuteScalar(cmd);

                        // A result of zero or less makes the key read-only and moves focus to the
                        // name. A positive result leaves the key editable.
                        if (result <= 0)
                        {
                            if (newTextBox != null) newTextBox.IsReadOnly = true;
                            txtten_kho.SelectAll();
                            txtten_kho.Focus();
                        }
                        else
                        {
                            txtma_kho.Focus(); //Dua con tro focus xuong node..
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;

                case ActionTask.View:
                    try
                    {
                        // Cleared up front so the caller sees no saved row from a view-only
                        // session.
                        StartUp.LastEditRow = null;

                        newDataTable = StartUp.GetRow(StartUp.sqlTableName);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;

                case ActionTask.Copy:
                    try
                    {
                        //he thong tu tang ma
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);

                        if ((StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM")).ToString().Equals("1"))
                        {
                            //Kiem tra neu danh muc nay tu dong tang thi tang
                            if (!string.IsNullOrEmpty(StartUp.currSqlTableKey) && StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = 2").Length > 0)
                            {
                                // Same auto-code rules as Add, applied to the copied row in place.
                                string madmLast = SysFunc.IncreaseCode(StartupBase.SysObj, StartUp.currSqlTableKey, StartUp.SqlTableKey, StartUp.sqlTableName);
                                if (!string.IsNullOrEmpty(madmLast) && madmLast.Length <= txtma_kho.MaxLength)
                                    newDataTable.Rows[0][StartUp.SqlTableKey] = madmLast;
                            }

                            if (string.IsNullOrEmpty(newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim()))
                                newDataTable.Rows[0][StartUp.SqlTableKey] = SysFunc.GetNewMadm(StartupBase.SysObj, StartUp.sqlTableName);
                        }

                        // Status and ton_kho_vv are reset as for Add, while the copied ma_dvcs is
                        // kept. Because OldRow stays null and the task is not Edit, saving inserts
                        // a new record.
                        newDataTable.Rows[0]["status"] = "1";
                        newDataTable.Rows[0]["ton_kho_vv"] = "0";
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
            }

            // With no row, nothing is bound and the lookups below are not started.
            if (newDataTable.Rows.Count > 0)
            {
                // The check box mirrors whether tk_dl holds a value; unchecking it clears tk_dl
                // through chkkho_dl_Unchecked.
                if (newDataTable.Rows[0]["tk_dl"].ToString().Trim() == string.Empty)
                    chkkho_dl.IsChecked = false;
                else
                    chkkho_dl.IsChecked = true;

                //Bat dau Import DataTable
                newDataTable.Rows[0]["ma_kho"] = newDataTable.Rows[0]["ma_kho"].ToString().Trim();
                // A DataTable as DataContext binds through its default view, so the controls show
                // and edit the first row.
                gridMain.DataContext = (object)newDataTable;

                //De Load Cac Texbox Phu
                Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.Background,
                    new Action(delegate()
                    {
                        // Queued at Background priority so it runs after the binding work above,
                        // letting the lookups see the bound codes. The handlers are called with
                        // null arguments, which they do not read.
                        txttk_dl.SearchInit();
                        txttk_dl_PreviewLostFocus(null, null);

                        txtma_dvcs.SearchInit();
                        txtma_dvcs_PreviewLostFocus(null, null);

                        // Reapplies the View button type once loading has finished.
                        if (StartUp.currActionTask == ActionTask.View) ConfirmGV.ButtonType = 0; // was ConfirmButtonType.OkCancel (OK + Cancel)
                    }));
            }
        }

        private void SaveNewForm()
        {
            // Cleared first, so any exception before the end leaves the caller with no row. It is
            // set again only after the write completes.
            StartUp.LastEditRow = null; //quan trong nhat

            // Nothing is written in View mode.
            if (StartUp.currActionTask == ActionTask.View) return;

            // Ends pending edits and makes the current values the row's only version before the
            // helpers read it.
            newDataTable.AcceptChanges();

            // int.Parse throws on a non-numeric user_id. There is no catch here, so the exception
            // reaches the OK handler and the window stays open.
            int user_id = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            string user_name = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();

            // The search column is filled only for tables that have it.
            if (newDataTable.Columns.Contains("search"))
                SysFunc.SetStrSearch(StartupBase.SysObj, StartUp.sqlTableName, ref newDataTable);

            // Edit stamps only the last-modified fields. Add and Copy also set the creation fields
            // ending in 0.
            if (StartUp.currActionTask == ActionTask.Edit)
            {
                newDataTable.Rows[0]["date"] = DateTime.Now;
                // Time is stored as a 24-hour string, e.g. 14:05:09.
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = user_id;
                newDataTable.Rows[0]["user_name"] = user_name;

                // The update is keyed by OldRow's values, so a changed code still finds the stored
                // record. Without OldRow no update is sent.
                if (OldRow != null)
                    ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], (DataRow)newDataTable.Rows[0], StartupBase.SysObj);
            }
            else
            {
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = user_id;
                newDataTable.Rows[0]["user_name"] = user_name;
                newDataTable.Rows[0]["date0"] = DateTime.Now;
                newDataTable.Rows[0]["time0"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id0"] = user_id;
                newDataTable.Rows[0]["user_name0"] = user_name;

                // Add and Copy both insert; View has already returned.
                ListFunc.inserRowInDataBase(StartUp.sqlTableName, (DataRow)newDataTable.Rows[0], StartupBase.SysObj);
            }

            // Exposes the saved row to the caller that opened this form.
            StartUp.LastEditRow = newDataTable.Select()[0];
        }

        /// <summary>
        /// Checks run in a fixed order, each guarded by result, so only the first failure shows a
        /// message, switches to tab 0 and takes focus.
        /// </summary>
        private bool CheckValid()
        {
            bool result = true;

            //Kiem tra xem co khai bao madm hay khong..
            TextBox newTableKey = SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableKey);
            TextBox newTableName = SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableObjectName);

            //table key - 16/02/2009 - kiem tra ca ky tu va chu so
            if (newTableKey != null)
            {

                // The key and invalid-character checks run only when a key box named after the key
                // column exists.
                if (newTableKey.Text.Trim() == "" && result == true)
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(1585, StartupBase.SysObj,
                                       "Chưa vào mã [" + StartUp.TableName + "]!",
                                       "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    newTableKey.Focus(); result = false;
                }

                if (txtma_kho.Text.Trim() != string.Empty && result == true)
                {

                    //chi check cac ky tu ko dc phep nhap, cho nhap chu va so (01/10/2009)
                    string strInValidChar = SysFunc.CheckInValidCode(StartupBase.SysObj, txtma_kho.Text.Trim());
                    // CheckInValidCode returns the offending characters, or an empty string when
                    // there are none.
                    if (strInValidChar != "" && result == true)
                    {
                        TabInfor.SelectedIndex = 0;
                        ExMessageBox.Show(1590, StartupBase.SysObj,
                                           "Mã không được chứa các ký tự [" + strInValidChar + "] !",
                                           "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtma_kho.SelectAll();
                        txtma_kho.Focus();
                        result = false;
                    }

                    //Check null so va chu so.
                    if (result == true)
                    {
                        try
                        {
                            //Kiểm tra nếu là bản Sửa thì bỏ qua Check
                            bool CheckResult = true;
                            // In Edit, duplicate checks run only if the trimmed key changed. For
                            // example, old "K01 " and new "K01" compare equal, so they are
                            // skipped. This path needs OldRow; if it is null, the exception is
                            // caught below and validation fails.
                            if (StartUp.currActionTask == ActionTask.Edit && result == true)
                            {
                                CheckResult = false;

                                //Check truong hop sua ma nhap lai ma nay. thi chac chan trong db la chua co ma nay.
                                if (OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim() != newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim())
                                    CheckResult = true;
                            }

                            //Gọi procedure để kiểm tra nếu có xuất hiện trả về 1 dòng & không được lồng nhau (để trả lại giá trị)
                            SqlCommand cmd = new SqlCommand("exec dbo.CheckExistListId @ma_dm, @" + StartUp.SqlTableKey);
                            cmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
                            cmd.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value = txtma_kho.Text.Trim();

                            // The query always runs, but its count matters only when CheckResult
                            // is true.
                            int result1 = (int)StartupBase.SysObj.ExcuteScalar(cmd);

                            if (result1 > 0 && CheckResult == true)
                            {
                                TabInfor.SelectedIndex = 0;
                                ExMessageBox.Show(1595, StartupBase.SysObj,
                                                   "Mã [" + StartUp.TableName + "] đã có hoặc lồng nhau!",
                                                   "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                txtma_kho.SelectAll(); //Focus lai chuoi nay
                                txtma_kho.Focus();
                                result = false;
                            }

                            // Second check for a code that exists or nests. In Edit, the old key
                            // is excluded from the comparison; in Add and Copy, nothing is
                            // excluded.
                            if (result == true && CheckResult == true)
                            {
                                string strExAccID = "";
                                if (StartUp.currActionTask == ActionTask.Edit)
                                    strExAccID = OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim();

                                if (SysFunc.CheckStringContain(StartupBase.SysObj, StartUp.sqlTableName, StartUp.SqlTableKey, txtma_kho.Text.Trim(), strExAccID) == true)
                                {
                                    TabInfor.SelectedIndex = 0;
                                    ExMessageBox.Show(1600, StartupBase.SysObj,
                                                       "Mã [" + StartUp.TableName + "] đã có hoặc lồng nhau!",
                                                       "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    txtma_kho.SelectAll(); //Focus lai chuoi nay
                                    txtma_kho.Focus();
                                    result = false;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any database or cast error in these checks fails validation rather
                            // than allowing a save.
                            ErrorLog.CatchMessage(ex);
                            result = false;
                        }
                    }
                }

            }

            if (newTableName != null && result == true)
            {
                if (newTableName.Text.Trim() == string.Empty && result == true)
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(1605, StartupBase.SysObj,
                                       "Chưa vào tên [" + StartUp.TableName + "]!",
                                       "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    newTableName.Focus(); result = false;
                }
            }

            // Fails when the tk_dl lookup's CheckLostFocus reports false. Focus is moved through
            // its IsFocus property.
            if (result == true && txttk_dl.CheckLostFocus() == false)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(1610, StartupBase.SysObj,
                                    "Chưa vào tài khoản hàng tồn kho tại đại lý!",
                                    "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txttk_dl.IsFocus = true;
                result = false;
            }

            // A unit code is required for every save.
            if (txtma_dvcs.Text.Trim() == "" && result == true)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(4785, StartupBase.SysObj,
                                    "Chưa vào mã đơn vị cơ sở!",
                                    "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_dvcs.Focus();
                result = false;
            }
            
            return result;
        }

        private void txttk_dl_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The Vietnamese or second name is chosen from StartupBase.M_LAN. An empty code or a
            // failed lookup clears the label.
            if (!string.IsNullOrEmpty(txttk_dl.Text.Trim()) && txttk_dl.RowResult != null)
                txtten_tk_dl.Text = StartupBase.M_LAN.Equals("V") ? txttk_dl.RowResult["ten_tk"].ToString() : txttk_dl.RowResult["ten_tk2"].ToString();
            else txtten_tk_dl.Text = "";
        }

        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        /// <summary>
        /// View closes without validating or saving. Otherwise an invalid form stays open with
        /// focus on the first problem.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View) { IsCancel = false; this.Close(); return; }
            if (CheckValid() == true)
            {
                SaveNewForm(); //Store the data 
                IsCancel = false; //Khong Rollback.
                this.Close();
            }
        }

        private void chkkho_dl_Unchecked(object sender, RoutedEventArgs e)
        {
            // Requires a bound row; clearing tk_dl is what makes the check box read unchecked on
            // the next load.
            newDataTable.Rows[0]["tk_dl"] = "";
            txtten_tk_dl.Text = "";
        }

        private void txtma_kho_GotFocus(object sender, RoutedEventArgs e)
        {
            // Trims on entry so selecting all does not include padding spaces.
            txtma_kho.Text = txtma_kho.Text.Trim();
            txtma_kho.SelectAll();
        }

        private void FormList_Closed(object sender, EventArgs e)
        {
            // Runs on every close, including after a successful OK, as long as the task is not
            // None. Resetting to None afterwards stops a second rollback for the same task.
            if (StartUp.currActionTask != ActionTask.None)
                SysFunc.RollbackMadm(BindingSysObj, StartUp.sqlTableName);

            StartUp.currActionTask = ActionTask.None; // de reset gia tri cho lan goi sau

            // Detaches the bound controls from newDataTable once the window is closed.
            System.Windows.Data.BindingOperations.ClearAllBindings(this.txtma_kho);
            System.Windows.Data.BindingOperations.ClearAllBindings(this.txtten_kho);
            System.Windows.Data.BindingOperations.ClearAllBindings(this.txtten_kho2);
            System.Windows.Data.BindingOperations.ClearAllBindings(this.chkkho_dl);
            System.Windows.Data.BindingOperations.ClearAllBindings(this.txttk_dl);
            System.Windows.Data.BindingOperations.ClearAllBindings(this.txtten_tk_dl);
        }

        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            // Closing then raises Closed, which calls RollbackMadm again because the task is not
            // yet None.
            SysFunc.RollbackMadm(BindingSysObj, StartUp.sqlTableName);
            StartUp.LastEditRow = null;
            this.Close();
        }

        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
             // Escape with no modifier keys closes without saving. Rollback is left to the Closed
             // handler.
             if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Escape)
              {
                  StartUp.LastEditRow = null;
                  this.Close();
              }
        }

        private void txtton_kho_vv_LostFocus(object sender, RoutedEventArgs e)
        {
            // Same refill as status: an emptied box writes 0 so ton_kho_vv keeps a value.
            if (txtton_kho_vv.Text == "") newDataTable.Rows[0]["ton_kho_vv"] = 0;
        }

        private void txtma_dvcs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Unlike the tk_dl label, the language comes from the M_LAN option on SysObj rather
            // than StartupBase.M_LAN. A null lookup result blanks the label.
            tblten_ma_dvcs.Text = txtma_dvcs.RowResult == null ? "" : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtma_dvcs.RowResult["ten_dvcs"].ToString() : txtma_dvcs.RowResult["ten_dvcs2"].ToString();
        }
    }
}
