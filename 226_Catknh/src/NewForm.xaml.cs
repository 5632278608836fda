/*
 * Shows a dialog that adds, copies, edits or views one record of the list table named by
 * StartUp.sqlTableName, with the mode read from the shared StartUp.currActionTask. On load it sets
 * text box lengths from the table's columns, fetches the record into newDataTable through
 * StartUp.GetRow and binds it to gridMain; Edit also keeps a snapshot in OldRow. OK runs
 * CheckValid and then saveCustomer, which stamps audit fields, inserts or updates the row,
 * publishes it in StartUp.LastEditTable and closes with IsCancel false. Lookup handlers copy
 * chosen values into Rows[0], and closing always resets the shared action to None.
 */
using System;
using System.Data;
using System.Windows;
using Infragistics.Windows.Controls;
using JalroTra;
using SmDefine;
using LorlaNor;
using SmErrorLib;
using System.Windows.Input;
using System.Windows.Threading;
using System.Data.SqlClient;

namespace Catknh
{
    /// <summary>
    /// Interaction logic for newForm.xaml
    /// </summary>

    public partial class newForm : FormList
    {
        /// <summary>
        /// Resource object whose IsEditMode flag is set through EnableEditMode.
        /// </summary>
        private EditModeBindingObject FormInEditMode;

        /// <summary>
        /// Table bound to gridMain; validation, saving and the lookup handlers all read and write
        /// its Rows[0].
        /// </summary>
        DataTable newDataTable = new DataTable();
        /// <summary>
        /// Snapshot of the fetched row, taken only in Edit when a row came back; null otherwise,
        /// and saveCustomer issues no update while it is null.
        /// </summary>
        private DataTable OldRow = null;

        public newForm()
        {
            InitializeComponent();
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            // View starts with IsCancel false. Every other mode stays cancelled unless a save
            // succeeds in ConfirmGridView_OnOk.
            this.IsCancel = !(StartUp.currActionTask == ActionTask.View);
            if (StartUp.currActionTask == ActionTask.View) ConfirmGV.ButtonType = 0; // 0: OK and Cancel
        }

        private void LoadForm()
        {
            // Each text box gets the column length of its database field, so input can't exceed
            // the column; the e-mail box maps to the field "e_mail".
            DataTable newTable = LordeVik.ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.sqlTableName);
            txttk_nh.MaxLength = LordeVik.ListFunc.GetLengthColumn(newTable, "tk_nh");
            txtten_nh.MaxLength = LordeVik.ListFunc.GetLengthColumn(newTable, "ten_nh");
            txtten_nh2.MaxLength = LordeVik.ListFunc.GetLengthColumn(newTable, "ten_nh2");
            txttinh_thanh.MaxLength = LordeVik.ListFunc.GetLengthColumn(newTable, "tinh_thanh");
            txtdien_thoai.MaxLength = LordeVik.ListFunc.GetLengthColumn(newTable, "dien_thoai");
            txtfax.MaxLength = LordeVik.ListFunc.GetLengthColumn(newTable, "fax");
            txtemail.MaxLength = LordeVik.ListFunc.GetLengthColumn(newTable, "e_mail");
            txthome_page.MaxLength = LordeVik.ListFunc.GetLengthColumn(newTable, "home_page");
            txtdoi_tac.MaxLength = LordeVik.ListFunc.GetLengthColumn(newTable, "doi_tac");
            txtghi_chu.MaxLength = LordeVik.ListFunc.GetLengthColumn(newTable, "ghi_chu");

            this.Title = StartUp.titleWindow;
        }
        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            LoadForm();
            // LoadForm runs first, so lengths and title are set before any mode-specific data is
            // bound.
            switch (StartUp.currActionTask)
            {
                case ActionTask.Copy:
                    try
                    {
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        // An empty row is appended after whatever GetRow returned; saving writes
                        // Rows[0], which is the fetched row when one exists, so a copy inserts the
                        // source values under whatever key the user enters.
                        DataRow newRow = newDataTable.NewRow();

                        newDataTable.Rows.Add(newRow);
                        // Focus is queued at Background priority, so it runs after the dispatcher
                        // has handled higher-priority work such as data binding and layout.
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            txttk.IsFocus = true;
                        }));
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
                case ActionTask.Edit: // sua                  
                    try
                    {
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        if (newDataTable.Rows.Count > 0)
                        {
                            // Copy gives an independent table, so later edits to the bound row
                            // don't alter the pre-edit values used for the key-change check and
                            // the update.
                            OldRow = newDataTable.Copy();
                        }

                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            txttk.IsFocus = true;
                        }));

                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
                case ActionTask.View:
                    try
                    {
                        // Cleared so a view never leaves an earlier save's table behind for the
                        // caller.
                        StartUp.LastEditTable = null;
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        ConfirmGV.ButtonType = 0; // 0: OK and Cancel
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
                case ActionTask.Add: // them
                    try
                    {
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);                       
                        newDataTable.Rows.Add(newDataTable.NewRow());
                        // When option M_AUTO_LIST_NUM is "1" the key is generated by
                        // SysFunc.GetNewMadm; otherwise it is left for the user to type.
                        if (StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                        {
                            newDataTable.Rows[0][StartUp.SqlTableKey] = SysFunc.GetNewMadm(StartupBase.SysObj, StartUp.sqlTableName);
                        }
                        // The chained assignment sets both name fields to an empty string.
                        newDataTable.Rows[0]["ten_tk"] = newDataTable.Rows[0]["ten_tk2"] = "";    
                        txttk.IsFocus = true;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
            }
            // Binding happens after the switch, so the grid still gets newDataTable (possibly the
            // empty initial table) when a case above logs an exception.
            gridMain.DataContext = newDataTable;
        }

        private void saveCustomer()
        {
            StartUp.LastEditTable = null;
            // A view saves nothing here. The caller acts on IsCancel being false.
            if (StartUp.currActionTask == ActionTask.View) return;
                
            // Marks the current values as accepted before the audit fields are written; the
            // database write itself goes through ListFunc below.
            newDataTable.AcceptChanges();

            // No catch here: a non-numeric user_id or missing user row throws out to
            // ConfirmGridView_OnOk, leaving LastEditTable null and the window open.
            int user_id = Int32.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            string user_name = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
            // Only tables that have a "search" column get it filled; the ref lets SetStrSearch
            // replace newDataTable.
            if (newDataTable.Columns.Contains("search")) SysFunc.SetStrSearch(StartupBase.SysObj, StartUp.sqlTableName, ref newDataTable);
            // Edit only refreshes the last-modified stamp (date, time as 24-hour "HH:mm:ss",
            // user); Add and Copy also fill the creation stamp fields ending in "0" with the same
            // values.
            if (StartUp.currActionTask == ActionTask.Edit)
            {
                newDataTable.Rows[0]["date"] = DateTime.Now.Date;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = user_id;
                newDataTable.Rows[0]["user_name"] = user_name;   
                if (OldRow != null)
                {
                    // The pre-edit row is passed beside the edited one.
                    LordeVik.ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName,
                        StartUp.SqlTableKey, OldRow.Rows[0], newDataTable.Rows[0], StartupBase.SysObj);
                }
            }
            else
            {
                newDataTable.Rows[0]["date"] = DateTime.Now.Date;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = user_id;
                newDataTable.Rows[0]["user_name"] = user_name;
                newDataTable.Rows[0]["date0"] = DateTime.Now.Date;
                newDataTable.Rows[0]["time0"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id0"] = user_id;
                newDataTable.Rows[0]["user_name0"] = user_name;
                LordeVik.ListFunc.inserRowInDataBase(StartUp.sqlTableName, newDataTable.Rows[0],
                    StartupBase.SysObj);
            }
            // Set only after the writes return, so a non-null LastEditTable means this save went
            // through.
            StartUp.LastEditTable = newDataTable;
        }

        /// <summary>
        /// Checks run in order and each is guarded by IsValid, so only the first failure is shown;
        /// each failure switches to the first tab, shows a numbered message and focuses the field
        /// at fault. Text is trimmed, so whitespace-only input counts as empty.
        /// </summary>
        private bool CheckValid()
        {
            bool IsValid = true;

            if (this.txttk.Text.Trim() == string.Empty && IsValid)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(1205, StartupBase.SysObj, "Chưa vào tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txttk.IsFocus = true;
                IsValid = false;
            }

            if (this.txttk.Text.Trim() != "" && IsValid)
            {

                // CheckLostFocus is the lookup box's own check of the entered account; false stops
                // validation here.
                if (!this.txttk.CheckLostFocus() && IsValid)
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(1210, StartupBase.SysObj, "Tài khoản không hợp lệ!",
                        "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txttk.IsFocus = true;
                    IsValid = false;
                }

                if (IsValid)
                {
                    try
                    {
                        // Add and Copy always reject an existing key. Edit rejects only when the
                        // key changed: keeping "1121" passes even though "1121" exists, while
                        // changing it to an existing "1122" is blocked.
                        Boolean checkUpdate = true;
                        if (StartUp.currActionTask == ActionTask.Edit && IsValid)
                        {
                            checkUpdate = false;
                            if (OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim() != newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim()) checkUpdate = true;
                        }

                        // The parameter name is built from SqlTableKey; the procedure gets the
                        // table name and the trimmed account and returns a count, where any value
                        // above 0 means the code is taken.
                        System.Data.SqlClient.SqlCommand myCommand = new System.Data.SqlClient.SqlCommand("exec dbo.CheckExistListId @ma_dm, @" + StartUp.SqlTableKey);
                        myCommand.Parameters.Add("@ma_dm", System.Data.SqlDbType.Char).Value = StartUp.sqlTableName;
                        myCommand.Parameters.Add("@" + StartUp.SqlTableKey, System.Data.SqlDbType.Char).Value = txttk.Text.Trim();
                        // Any exception in this block, including a scalar that can't be unboxed to
                        // Int32, is logged and counted as invalid.
                        int checkExist = (Int32)StartupBase.SysObj.ExcuteScalar(myCommand);
                        if (checkExist > 0 && checkUpdate)
                        {
                            TabInfor.SelectedIndex = 0;
                            ExMessageBox.Show(1215, StartupBase.SysObj, "Mã đã có hoặc mã lồng nhau!",
                                "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txttk.IsFocus = true;
                            IsValid = false;
                        }
                    }
                    catch (Exception er)
                    {
                        ErrorLog.CatchMessage(er);
                        IsValid = false;
                    }

                }
            }

            if (IsValid && txttk_nh.Text.Trim() != "")
            {
                // CheckInValidCode returns the disallowed characters found, or an empty string
                // when there are none; they are listed in the message.
                string charInvalid = LorlaNor.SysFunc.CheckInValidCode(StartupBase.SysObj, txttk_nh.Text.Trim());

                if (charInvalid != "" && IsValid)
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(1225, StartupBase.SysObj, "Tài khoản ngân hàng không được chứa các ký tự [" + charInvalid + "]!",
                        "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txttk_nh.SelectAll();
                    txttk_nh.Focus();
                    IsValid = false;
                }
            }

            // The bank name is required; the bank account is optional and only checked when
            // filled.
            if (IsValid && txtten_nh.Text.Trim() == "")
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(1230, StartupBase.SysObj, "Chưa vào tên ngân hàng!",
                        "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtten_nh.Focus();
                IsValid = false;
            }

            return IsValid;
        }

        #region Binding
        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        /// <summary>
        /// In View nothing is validated or saved; OK just closes with IsCancel false. A failed
        /// CheckValid leaves the window open and IsCancel unchanged.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
            {
                this.IsCancel = false;
                this.Close();
                return;
            }
            if (CheckValid())
            {
                saveCustomer();
                // Setting View here is overwritten by FormList_Closed, which runs when Close
                // completes.
                StartUp.currActionTask = ActionTask.View;
                this.IsCancel = false;
                this.Close();
            }
        }

        #endregion

        #region Events

        private void txttk_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Shows the account's name from the lookup result: ten_tk when M_LAN is "V", otherwise
            // ten_tk2; no match clears it.
            if (txttk.RowResult == null) txtten_tk.Text = "";
            else txtten_tk.Text = (StartupBase.M_LAN.Equals("V")) ? txttk.RowResult["ten_tk"].ToString() : txttk.RowResult["ten_tk2"].ToString();
        }

        private void txtghi_chu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // With Alt held, WPF reports the event's key as Key.System, so Return is tested
            // through Keyboard.IsKeyDown instead of e.Key.
            if (Keyboard.IsKeyDown(Key.Return) && Keyboard.Modifiers == ModifierKeys.Alt)
            {
                System.Windows.Controls.TextBox tb = sender as System.Windows.Controls.TextBox;
                // Replaces the selection with a line break, then collapses the selection.
                tb.SelectedText = System.Environment.NewLine;
                tb.SelectionStart++;
                tb.SelectionLength = 0;
            }
        }
        /// <summary>
        /// Alt+Enter in txtghi_chu returns false instead of using the base Enter rule, so the key
        /// inserts a line break there.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is System.Windows.Controls.TextBox && (sender as System.Windows.Controls.TextBox).Name == "txtghi_chu"
                && Keyboard.Modifiers == ModifierKeys.Alt)
            {
                return false;
            }
            else
            {
                return base.IsEnterToPassObject(sender);
            }
        }

        private void FormList_Closed(object sender, EventArgs e)
        {
            // However the window closes, the shared action goes back to None.
            StartUp.currActionTask = ActionTask.None;
        }

        /// <summary>
        /// IsCancel keeps its value, which is true in every mode except View.
        /// </summary>
        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            StartUp.LastEditTable = null;
            this.Close();
        }
        #endregion

        private void txtfax_GotFocus(object sender, RoutedEventArgs e)
        {
            // Trims the fax text on focus so stored padding doesn't end up in the edit.
            txtfax.Text = txtfax.Text.Trim();
        }

        private void txtmauin_unc_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The id and template fields are reset first, so a cleared or unmatched lookup leaves
            // id 0 and an empty template.
            newDataTable.Rows[0]["id_unc"] = 0;
            newDataTable.Rows[0]["mau"] = "";
            if (txtmauin_unc.RowResult == null) txtmauin_unc.Text = "";
            else
            {
                newDataTable.Rows[0]["id_unc"] = txtmauin_unc.RowResult["id"];
                newDataTable.Rows[0]["mau"] = txtmauin_unc.RowResult["mau"].ToString();
            }

        }

        private void txtmauin_unc_e_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Same pattern as txtmauin_unc, writing the columns suffixed "_e" from the lookup's
            // "id" and "mau".
            newDataTable.Rows[0]["id_unc_e"] = 0;
            newDataTable.Rows[0]["mau_e"] = "";
            if (txtmauin_unc_e.RowResult == null) txtmauin_unc_e.Text = "";
            else
            {
                newDataTable.Rows[0]["id_unc_e"] = txtmauin_unc_e.RowResult["id"];
                newDataTable.Rows[0]["mau_e"] = txtmauin_unc_e.RowResult["mau"].ToString();
            }
        }

        private void txtmauin_unc_b_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Same pattern again for the columns suffixed "_b".
            newDataTable.Rows[0]["id_unc_b"] = 0;
            newDataTable.Rows[0]["mau_b"] = "";
            if (txtmauin_unc_b.RowResult == null) txtmauin_unc_b.Text = "";
            else
            {
                newDataTable.Rows[0]["id_unc_b"] = txtmauin_unc_b.RowResult["id"];
                newDataTable.Rows[0]["mau_b"] = txtmauin_unc_b.RowResult["mau"].ToString();
            }
        }
    }
}
