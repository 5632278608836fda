/*
 * Edits one record of a list table in one of four modes (add, edit, view, copy), chosen by
 * StartUp.currActionTask. On load it fetches the record into newDataTable and binds it to
 * gridMain. In add and copy mode it may fill in an automatic key, and in edit mode it keeps a
 * snapshot of the loaded record in OldRow. loadgrid resizes the layout from the answer type of the
 * chosen txtma_hoc_phan row. OK runs CheckValid and then savemenu, which stamps audit columns and
 * then updates or inserts the record, publishing the result through StartUp.LastEditTable. Any
 * close while an action is still pending calls RollbackMadm.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using Infragistics.Windows.DataPresenter;
using System.Data.SqlClient;

using DalnoLio;
using LorlaNor; using SmLib4 = LorlaNor;
using SmDefine;
using SmErrorLib;

// SysInfo.DanhSachTk is LorlaNor.DanhSachTk


namespace Smcauhoilt
{
    public partial class newForm : DalnoLio.FormList
    {
        /// <summary>
        /// Static, so every instance shares it. It is assigned from FormMain's resources in
        /// LoadForm on each load.
        /// </summary>
        public static CodeValueBindingObject IsCheckedMenu;
        /// <summary>
        /// Fetched from the "IsInEditMode" resource in the constructor; EnableEditMode sets its
        /// IsEditMode flag.
        /// </summary>
        private EditModeBindingObject FormInEditMode;
        /// <summary>
        /// The two account-list dialogs are kept as fields because their Closed handlers must read
        /// strAccounts back after the dialog closes.
        /// </summary>
        private DanhSachTk oDsTkNo;
        private DanhSachTk oDsTkCo;
        /// <summary>
        /// Holds the record being edited; row 0 is the row that savemenu stamps and saves.
        /// newForm_Loaded replaces this empty initial table.
        /// </summary>
        DataTable newDataTable = new DataTable();
        /// <summary>
        /// Set only in edit mode, and only when the loaded table has rows; it stays null otherwise.
        /// savemenu uses it to find the stored record, and CheckValid uses it to detect a key
        /// change.
        /// </summary>
        DataTable OldRow = null;
               
        public newForm()
        {
            InitializeComponent();

            // FindResource throws when the key is missing, so the "IsInEditMode" resource must
            // exist in the form's resources.
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            // Every mode except view starts as a cancel, so closing without OK counts as
            // cancelled; only the OK path sets it to false.
            IsCancel = (StartUp.currActionTask != ActionTask.View);

            if (StartUp.currActionTask == ActionTask.View)
            {
                // Deferred to Background priority so the button type is set after initialization
                // finishes; newForm_Loaded sets it again in view mode.
                Dispatcher.BeginInvoke(new Action(() => { ConfirmGV.ButtonType = 1; }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        private void LoadForm()
        {
            IsCheckedMenu = (CodeValueBindingObject)FormMain.FindResource("IsCheckedMenu");

            //Lay do dai cac truong trong csdl.

            DataTable oT = ZalsaNex.ListFunc.GetSqlTableFieldList(StartUp.sqlTableView);
            // The MaxLength values come from the column definitions of the view. They must be set
            // before the switch in newForm_Loaded, which rejects generated codes longer than
            // txtma_cau_hoi.MaxLength.
            txtma_cau_hoi.MaxLength = ZalsaNex.ListFunc.GetLengthColumn(oT, "ma_cau_hoi");
            txtten_cau_hoi.MaxLength = ZalsaNex.ListFunc.GetLengthColumn(oT, "ten_cau_hoi");
            txtstt_cau_hoi.MaxLength = ZalsaNex.ListFunc.GetLengthColumn(oT, "stt_cau_hoi");
            Title = SmLib4.SysFunc.Cat_Dau(StartUp.titleWindow);
        }

        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs before the mode switch so that the MaxLength checks below see real limits.
            LoadForm();
            //Chọn và set focus vào ô txt
            TextBox txt = SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableKey);
            if (txt != null)
            {
                txt.SelectAll();
                txt.Focus();
            }

            #region Load Data New, Edit, Delete
            switch (StartUp.currActionTask)
            {
                case ActionTask.AddNew:
                    try
                    {
                        // GetRow supplies a table with the view's schema, and NewRow creates an
                        // empty row with those columns.
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        DataRow rw = newDataTable.NewRow();
                        // Automatic codes are used only when option M_AUTO_LIST_NUM is "1"; with
                        // any other value the key is left empty for the user.
                        if (StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                        {
                            // Only tables whose DmdmInfo entry has increase_type = 2 get a code
                            // incremented from StartUp.currSqlTableKey.
                            if (StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = 2").Length > 0)
                            {
                                string tmp = SmLib4.SysFunc.IncreaseCode(StartupBase.SysObj, StartUp.currSqlTableKey, StartUp.SqlTableKey, StartUp.sqlTableUpdateName);
                                // A generated code is kept only if it fits. With MaxLength 10, an
                                // 11-character code is dropped and the GetNewMadm fallback below
                                // supplies the key.
                                if (!string.IsNullOrEmpty(tmp) && tmp.Length <= txtma_cau_hoi.MaxLength)
                                    rw[StartUp.SqlTableKey] = tmp;
                            }
                            // The fallback runs whenever the key is still blank, whether
                            // IncreaseCode was skipped, returned nothing, or returned a code that
                            // was too long.
                            if (string.IsNullOrEmpty(rw[StartUp.SqlTableKey].ToString().Trim()))
                                rw[StartUp.SqlTableKey] = SmLib4.SysFunc.GetNewMadm(StartupBase.SysObj, StartUp.sqlTableName);
                        }
                        // The row is added only after its key is set. If an exception is thrown
                        // earlier, the table is left without the new row and the error is only
                        // logged.
                        newDataTable.Rows.Add(rw);
                    }
                    catch (System.Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;

                case ActionTask.Edit:
                    try
                    {
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        if (newDataTable.Rows.Count > 0)
                        {
                            // Copy gives a snapshot independent of the bound table, so later edits
                            // in the form do not change the original values passed to the update.
                            OldRow = newDataTable.Copy();
                        }
                        // When the stored procedure returns zero or less, the key box becomes
                        // read-only and focus moves to txtma_cau_hoi. A result that is not an int
                        // fails the cast and is caught and logged below.
                        SqlCommand cmd = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + StartUp.SqlTableKey); 
                        cmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
                        cmd.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value = StartUp.currSqlTableKey;
                        int k = (int)DalnoLio.Sql.ExcuteScalar(cmd);
                        if (k <= 0)
                        {
                            if (txt != null)
                                txt.IsReadOnly = true;
                            TextBox txtF = SysFunc.FindChild<TextBox>(this, "txtma_cau_hoi");
                            if (txtF != null)
                            {
                                txtF.SelectAll();
                                txtF.Focus();
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
                case ActionTask.View:
                    try
                    {
                        // In view mode nothing is saved, so LastEditTable is cleared to show the
                        // caller there is no edited table.
                        StartUp.LastEditTable = null;
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        ConfirmGV.ButtonType = 1;
                    }
                    catch (System.Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;

                case ActionTask.Copy:
                    try
                    {
                        // Copy starts from the current record's values, so row 0 holds the source
                        // key until one of the steps below replaces it.
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        if (StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                        {
                            // Unlike add mode, an increment is tried only when a current key
                            // exists to increase from.
                            if (!string.IsNullOrEmpty(StartUp.currSqlTableKey) && StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = 2").Length > 0)
                            {
                                string tmp = SmLib4.SysFunc.IncreaseCode(StartupBase.SysObj, StartUp.currSqlTableKey, StartUp.SqlTableKey, StartUp.sqlTableUpdateName);
                                if (!string.IsNullOrEmpty(tmp) && tmp.Length <= txtma_cau_hoi.MaxLength)
                                    newDataTable.Rows[0][StartUp.SqlTableKey] = tmp;
                            }
                            // Because the row starts with the source key, this fallback runs only
                            // when that key is blank. A copy whose generated code was rejected
                            // keeps the source key.
                            if (string.IsNullOrEmpty(newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim()))
                                newDataTable.Rows[0][StartUp.SqlTableKey] = SmLib4.SysFunc.GetNewMadm(StartupBase.SysObj, StartUp.sqlTableName);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
            }
            // Focus goes to the txtma_hoc_phan box at Background priority, after pending layout
            // work.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                AutoCompleteTextBox c = SysFunc.FindChild<AutoCompleteTextBox>(this, "txtma_hoc_phan");
                if (c != null) c.IsFocus = true;
            }), System.Windows.Threading.DispatcherPriority.Background);
            //Trường hợp sửa copy từ record có thể dẫn đến bị trùng
            DataRecord row1 = StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            if (StartUp.currActionTask == ActionTask.Edit && row1 != null && row1.Index >= 0 && row1.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord)
            {
                DataRowView dataRowView = row1.DataItem as DataRowView;
                newDataTable = newDataTable.Select("ma_hoc_phan = '" + dataRowView["ma_hoc_phan"].ToString().Trim()
                    + "' AND ma_chu_de = '" + dataRowView["ma_chu_de"].ToString().Trim()
                    + "' AND ma_cau_hoi = '" + dataRowView["ma_cau_hoi"].ToString().Trim() + "'").CopyToDataTable();
            }
            #endregion
            // Setting the DataContext binds every field in gridMain to newDataTable.
            gridMain.DataContext=newDataTable;
            // loadgrid is queued on the dispatcher, so it runs after this handler returns rather
            // than inside it.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                loadgrid();
            }));
        } 

        private void savemenu()
        {
            // Cleared first, so an early return in view mode or an exception partway through
            // leaves no stale table for the caller.
            StartUp.LastEditTable = null;
            if (StartUp.currActionTask == ActionTask.View)
                return;
            #region save
            // AcceptChanges ends any pending edit on the bound row and marks the rows unchanged
            // before the values are written.
            newDataTable.AcceptChanges();

            int user_id = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            string user_name = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();
            // The search column is filled only when the table has one.
            if (newDataTable.Columns.Contains("search"))
                SmLib4.SysFunc.SetStrSearch(StartupBase.SysObj, "dmcauhoilt", ref newDataTable);

            // Encryption runs before the audit columns are stamped, so the stamps below are set
            // after it.
            StartUp.EncryptData(newDataTable);
            // Edit mode stamps only the change columns. Add and copy modes also stamp the
            // date0/time0/user_id0/user_name0 columns and insert a new row.
            if (StartUp.currActionTask == ActionTask.Edit)
            {
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = user_id;
                newDataTable.Rows[0]["user_name"] = user_name;
                // With no snapshot (an empty table at load), no update is made, yet LastEditTable
                // is still set below.
                if (OldRow != null)
                {
                    // Both the original row and the changed row are passed, so the record can be
                    // found by its old key even when the user changed the key.
                    LordeVik.ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableUpdateName, StartUp.SqlTableKey, OldRow.Rows[0], newDataTable.Rows[0], StartupBase.SysObj);
                }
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
                // Add and copy modes both insert; neither updates an existing record.
                ZalsaNex.ListFunc.inserRowInDataBase(StartUp.sqlTableUpdateName, newDataTable.Rows[0]);
            }
            // Hands the saved table to the caller; any failure before this line leaves it null.
            StartUp.LastEditTable = newDataTable;
            #endregion
        }

        /// <summary>
        /// Runs the checks in order. The first failure shows its message, moves focus to the field
        /// and sets isValid to false, which skips every later check.
        /// </summary>
        private bool CheckValid()
        {
            bool isValid = true;
            if ((txtma_cau_hoi.Text.Trim() == string.Empty) && isValid)
            {
                ExMessageBox.Show(1745, StartupBase.SysObj, "Chưa vào mã [" + StartUp.TableName + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_cau_hoi.Focus();
                isValid = false;
            }
            if ((txtma_cau_hoi.Text.Trim() != "") && isValid)
            {
                // CheckInValidCode returns the characters that are not allowed; an empty string
                // means the code passes.
                string ma = SysFunc.CheckInValidCode(StartupBase.SysObj, txtma_cau_hoi.Text.Trim());
                if ((ma != "") && isValid)
                {
                    ExMessageBox.Show(1750, StartupBase.SysObj, "Mã không được chứa các ký tự [" + ma + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtma_cau_hoi.SelectAll();
                    txtma_cau_hoi.Focus();
                    isValid = false;
                }
                if (isValid)
                {
                    try
                    {
                        // In edit mode the duplicate checks apply only if the key changed. Keeping
                        // "CH01" skips them, while changing it to "CH02" runs them; the existence
                        // query runs in both cases.
                        bool isNeedCheckValid = true;
                        if ((StartUp.currActionTask == ActionTask.Edit) && isValid)
                        {
                            isNeedCheckValid = false;
                            // A null OldRow in edit mode throws here, and the catch below then
                            // blocks the save.
                            if (OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim() != newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim())
                                isNeedCheckValid = true;
                        }
                        // A positive count from CheckExistListId means the code is already
                        // present.
                        SqlCommand cmd = new SqlCommand("exec dbo.CheckExistListId @ma_dm, @" + StartUp.SqlTableKey);
                        cmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableUpdateName;
                        cmd.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value = txtma_cau_hoi.Text.Trim();
                        int k = (int)DalnoLio.Sql.ExcuteScalar(cmd);
                        if (k > 0 && isNeedCheckValid)
                        {
                            ExMessageBox.Show(1755, StartupBase.SysObj, "Mã đã có hoặc mã lồng nhau!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtma_cau_hoi.SelectAll();
                            txtma_cau_hoi.Focus();
                            isValid = false;
                        }
                        // In add and copy modes the old key is passed as an empty string. In edit
                        // mode the record's own old key is passed to CheckStringContain.
                        if(isValid && isNeedCheckValid)
                        {
                            string oldmacthj = "";
                            if (StartUp.currActionTask == ActionTask.Edit)
                                oldmacthj = OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim();
                            if (SysFunc.CheckStringContain(StartupBase.SysObj, StartUp.sqlTableUpdateName, StartUp.SqlTableKey, txtma_cau_hoi.Text.Trim(), oldmacthj))
                            {
                                ExMessageBox.Show(1760, StartupBase.SysObj, "Mã đã có hoặc mã lồng nhau!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                txtma_cau_hoi.SelectAll();
                                txtma_cau_hoi.Focus();
                                isValid = false;
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                        // Any database or cast error during the checks counts as invalid, so
                        // savemenu is never reached.
                        isValid = false;
                    }

                }
            }
            // The name is checked only after the code passes.
            if (isValid && (txtten_cau_hoi.Text.Trim() == ""))
            {
                ExMessageBox.Show(1765, StartupBase.SysObj, "Chưa vào tên [" + StartUp.TableName + "]!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtten_cau_hoi.Focus();
                isValid = false;
            }

            return isValid;
        }

        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // View mode closes without validating or saving.
            if (StartUp.currActionTask == ActionTask.View)
            {
                IsCancel = false;
                Close();
            }
            else
            {
                if (CheckValid())
                {
                    savemenu();
                    // The action is reset before Close, so FormList_Closed does not roll back the
                    // code that was just saved.
                    StartUp.currActionTask = ActionTask.None;
                    IsCancel = false;
                    Close();
                }
            }
        }

        private void txtghi_chu_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Alt+Enter inserts a line break at the caret, replacing any selected text, and then
            // places the caret after the break.
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.Return) && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Alt)
            {
                TextBox txt = sender as TextBox;
                txt.SelectedText = Environment.NewLine;
                txt.SelectionStart = txt.SelectionStart + Environment.NewLine.Length;
                txt.SelectionLength = 0;
            }
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            // Returning false for Alt+Enter in txtghi_chu keeps Enter from moving to the next
            // control, which leaves the line break to txtghi_chu_PreviewKeyDown.
            if (sender is TextBox && (sender as TextBox).Name == "txtghi_chu")
            {
                //Nếu đang ở txtghi_chu và nhấn tổ hợp phím alt + enter thì chuyển sang dòng, 
                //ngược lai bình thưởng, hàm base sẽ tiếp tục xem xét tiếp
                if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Alt)
                    return false;
                else
                    return base.IsEnterToPassObject(sender);
            }
            else
            {
                return base.IsEnterToPassObject(sender);
            }
        }

        private void txtma_cau_hoi_GotFocus(object sender, RoutedEventArgs e)
        {
            // Trims on focus so the selection covers only the code, without padding from
            // fixed-width columns.
            txtma_cau_hoi.Text = txtma_cau_hoi.Text.Trim();
            txtma_cau_hoi.SelectAll();
        }

        private void FormList_Closed(object sender, EventArgs e)
        {
            // This covers every close that did not go through a successful save (Cancel, Escape or
            // the window's own close), because only OK resets the action first.
            if (StartUp.currActionTask != ActionTask.None)
                SmLib4.SysFunc.RollbackMadm(StartupBase.SysObj, StartUp.sqlTableName); // roll back

            StartUp.currActionTask = ActionTask.None;
        }

        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            //Cancel
            SmLib4.SysFunc.RollbackMadm(StartupBase.SysObj, StartUp.sqlTableName); // roll back

            StartUp.LastEditTable = null;
            this.Close();
        }

        private void FormList_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape closes only when no modifier is held; IsCancel keeps the value set in the
            // constructor.
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None && e.Key == System.Windows.Input.Key.Escape)
            {
                StartUp.LastEditTable = null;
                this.Close();
            }
        }

        private void txtma_bac_LostFocus(object sender, RoutedEventArgs e)
        {
            // When M_LAN is "V", ten_bac is shown; for any other language ten_bac2 is shown. With
            // no chosen row, the name box is cleared.
            if (txtma_bac.RowResult == null)
                txtten_bac.Text = "";
            else
                txtten_bac.Text = StartupBase.M_LAN.Equals("V") ? txtma_bac.RowResult["ten_bac"].ToString() : txtma_bac.RowResult["ten_bac2"].ToString();
        }

        /// <summary>
        /// Sets the layout from loai_dap_an. N and S hide both answer grids, C1 shows GridC1 with
        /// 25 px more, and C2 shows GridC2 with 50 px more. Any other value leaves the layout
        /// unchanged.
        /// </summary>
        private void loadgrid()
        {
            if (txtma_hoc_phan.RowResult == null)
                txtten_hoc_phan.Text = "";
            else
            {
                txtten_hoc_phan.Text = StartupBase.M_LAN.Equals("V") ? txtma_hoc_phan.RowResult["ten_hoc_phan"].ToString() : txtma_hoc_phan.RowResult["ten_hoc_phan2"].ToString();
                switch (txtma_hoc_phan.RowResult["loai_dap_an"].ToString().Trim())
                {
                    case "N":
                        GridC1.Visibility = Visibility.Hidden;
                        GridC2.Visibility = Visibility.Hidden;
                        // In every case the form height is the outer row height plus 89, for
                        // example 228 + 89 = 317 and 278 + 89 = 367.
                        gridout.RowDefinitions[0].Height = new GridLength(228);
                        gridMain.RowDefinitions[7].Height = new GridLength(0);
                        FormMain.Height = 317;
                        break;
                    case "S":
                        GridC1.Visibility = Visibility.Hidden;
                        GridC2.Visibility = Visibility.Hidden;
                        gridout.RowDefinitions[0].Height = new GridLength(228);
                        gridMain.RowDefinitions[7].Height = new GridLength(0);
                        FormMain.Height = 317;
                        break;
                    case "C1":
                        // The label reads ma_hoc_phan from the bound row, not from the text box,
                        // and only "DMT2" gets the other caption.
                        string strmacthj = newDataTable.Rows[0]["ma_hoc_phan"].ToString().Trim();
                        if (strmacthj == "DMT2")
                            tblchuoi1.Text = "Tên của Tk";
                        else
                            tblchuoi1.Text = "Số hiệu tk";
                        GridC1.Visibility = Visibility.Visible;
                        GridC2.Visibility = Visibility.Hidden;
                        gridout.RowDefinitions[0].Height = new GridLength(253);
                        gridMain.RowDefinitions[7].Height = new GridLength(25);
                        FormMain.Height = 342;
                        break;
                    case "C2":
                        GridC1.Visibility = Visibility.Hidden;
                        GridC2.Visibility = Visibility.Visible;
                        gridout.RowDefinitions[0].Height = new GridLength(278);
                        gridMain.RowDefinitions[7].Height = new GridLength(50);
                        FormMain.Height = 367;
                        break;
                }
            }
        }

        private void txtma_hoc_phan_LostFocus(object sender, RoutedEventArgs e)
        {
            loadgrid();
            // Limits the topic list to the chosen course, using the trimmed text; an empty box
            // filters on an empty code.
            txtma_chu_de.Filter = "ma_hoc_phan = '" + txtma_hoc_phan.Text.Trim() + "'";
        }

        private void txtma_chu_de_LostFocus(object sender, RoutedEventArgs e)
        {
            // Same language rule as txtma_bac: ten_chu_de for "V", otherwise ten_chu_de2.
            if (txtma_chu_de.RowResult == null)
                txtten_chu_de.Text = "";
            else
                txtten_chu_de.Text = StartupBase.M_LAN.Equals("V") ? txtma_chu_de.RowResult["ten_chu_de"].ToString() : txtma_chu_de.RowResult["ten_chu_de2"].ToString();
        }

        private void btntkNo_Click(object sender, RoutedEventArgs e)
        {
            // Each click creates a new dialog seeded with the box's current text. ShowDialog
            // blocks until the dialog closes, and its Closed handler copies the result back.
            oDsTkNo = new DanhSachTk();
            oDsTkNo.strAccounts = txtchuoi1_1.Text.Trim();
            oDsTkNo.Closed += oDsTk_No_Closed;
            oDsTkNo.ShowDialog();
        }

        private void btntkCo_Click(object sender, RoutedEventArgs e)
        {
            oDsTkCo = new DanhSachTk();
            oDsTkCo.strAccounts = txtchuoi2_1.Text.Trim();
            oDsTkCo.Closed += oDsTk_Co_Closed;
            oDsTkCo.ShowDialog();
        }

        private void oDsTk_No_Closed(object sender, EventArgs e)
        {
            // Copies whatever strAccounts holds when the dialog closes, however it was closed.
            txtchuoi1_1.Text = oDsTkNo.strAccounts;
        }

        private void oDsTk_Co_Closed(object sender, EventArgs e)
        {
            // Same as the other account box, but it writes back to txtchuoi2_1 from the oDsTkCo
            // dialog.
            txtchuoi2_1.Text = oDsTkCo.strAccounts;
        }
    }
}
