/*
 * A WPF dialog for adding, editing, viewing or copying one lot record of a material, stored under
 * the columns ma_vt and ma_lot. On load it builds a one-row DataTable from StartUp.GetRow, may
 * generate a new code for it, and binds it to gridMain. A deferred dispatcher pass then refreshes
 * the lookup names and finally sets isLoaded. OK runs CheckValid and then saveCustomer, which
 * stamps audit columns, inserts or updates the row by key, and publishes it in
 * StartUp.LastEditTable. Cancel, Escape and window close clear that table, and a close that leaves
 * StartUp.currActionTask set calls RollbackMadm; the static StartUp fields carry all state shared
 * with the caller.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using SmDefine;
using LorlaNor;
using LordeVik;
using SmErrorLib;
using System.Windows.Threading;
using System.Windows.Documents;
using System.Data.SqlClient;

namespace Inlot
{
    // Logic for newform.xaml
    public partial class newForm  :  FormList
    {
        #region -- DataMenber's --
        /// <summary>
        /// XAML resource looked up in the constructor; EnableEditMode only flips its IsEditMode
        /// flag, and whatever is bound to it reacts.
        /// </summary>
        private EditModeBindingObject FormInEditMode; // Enable edit mode
        /// <summary>
        /// Stays false until the second background dispatcher pass after Loaded; TinhNgaysd returns
        /// early while it is false, so value changes raised during binding and lookup setup do not
        /// overwrite the stored use and warranty dates.
        /// </summary>
        private bool isLoaded = false;
        #endregion
        #region -- New --
        /// <summary>
        /// Code after loading reads and writes Rows[0] throughout, so every mode relies on this
        /// table holding the row being worked on.
        /// </summary>
        private DataTable newDataTable = new DataTable();    // Table display info for new and edit.
        /// <summary>
        /// Snapshot taken only in Edit, after the key is trimmed; CheckValid compares against it to
        /// detect a changed key, and saveCustomer passes its row as the old key values for the
        /// update, skipping the update when it is null.
        /// </summary>
        public DataTable OldTable = null;   // Table is used for rollback
        /// <summary>
        ///     Class constructor
        /// </summary>
        public newForm()
        {
            InitializeComponent();

            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            // Starts true in every mode except View; ConfirmGridView_OnOk sets it false, so any
            // other way of closing leaves it true.
            IsCancel = StartUp.currActionTask != ActionTask.View;
            if (StartUp.currActionTask == ActionTask.View)
                ConfirmGV.ButtonType = 1; // was ButtonConfirmType.ClosePopup (one button)
        }
        #endregion
        private void LoadForm()
        {
            // Column metadata of the target table is read so each text box's MaxLength matches its
            // field size; the Add and Copy code generation later compares against
            // txtma_lot.MaxLength, so this must run before the switch in newForm_Loaded.
            DataTable tab = ListFunc.GetSqlTableFieldList(JalroTra.StartupBase.SysObj, StartUp.sqlTableName);
            txtma_lot.MaxLength = ListFunc.GetLengthColumn(tab, "ma_lot");
            txtten_lot.MaxLength = ListFunc.GetLengthColumn(tab, "ten_lot");
            txtten_lot2.MaxLength = ListFunc.GetLengthColumn(tab, "ten_lot2");
            txtghi_chu.MaxLength = ListFunc.GetLengthColumn(tab, "ghi_chu");

            Title = SysFunc.Cat_Dau(StartUp.titleWindow);
        }
        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            LoadForm();

            // Finds the key text box by the name "txt" plus the key column name; it may be null,
            // which the Edit branch checks before making it read-only.
            TextBox txtSqlTableKey = SysFunc.FindChild<TextBox>(this, ("txt" + StartUp.SqlTableKey));

            switch (StartUp.currActionTask)
            {
                // Add starts a fresh row with status 1 and the material from StartUp.ma_vt, and
                // fills ngay_lot only when StartUp.ngay_ct differs from the default DateTime.
                case ActionTask.Add:
                    try
                    {
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        DataRow newRow = newDataTable.NewRow();
                        newRow["status"] = 1;
                        newRow["ma_vt"] = StartUp.ma_vt;
                        if (StartUp.ngay_ct != new DateTime()) newRow["ngay_lot"] = StartUp.ngay_ct;
                        // Auto numbering runs only when option M_AUTO_LIST_NUM is "1". If
                        // currSqlTableKey is non-empty and DmdmInfo lists this table with
                        // increase_type 2, the next code is derived from the second ';'-separated
                        // part of currSqlTableKey and kept only if it fits txtma_lot.MaxLength.
                        if (JalroTra.StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                        {
                            if (!string.IsNullOrEmpty(StartUp.currSqlTableKey) && JalroTra.StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = 2").Length > 0)
                            {
                                string sNewMact = SysFunc.IncreaseCode(JalroTra.StartupBase.SysObj, StartUp.currSqlTableKey.Split(';')[1].ToString().Trim(), StartUp.SqlTableKey, StartUp.sqlTableName);
                                if (!string.IsNullOrEmpty(sNewMact) && sNewMact.Length <= txtma_lot.MaxLength)
                                    newRow[StartUp.SqlTableKey] = sNewMact;
                            }
                            // Fallback when the increment step produced nothing or was skipped:
                            // GetNewMadm supplies a code for the table.
                            if (string.IsNullOrEmpty(newRow[StartUp.SqlTableKey].ToString().Trim()))
                                newRow[StartUp.SqlTableKey] = SysFunc.GetNewMadm(JalroTra.StartupBase.SysObj, StartUp.sqlTableName);
                        }
                        // A preset lot code from StartUp is written to ma_lot last, so when the
                        // key column is ma_lot it replaces any generated code.
                        if (StartUp.ma_lot != "") newRow["ma_lot"] = StartUp.ma_lot;
                        newDataTable.Rows.Add(newRow);

                        txtMa_vt.IsFocus = true;
                    }
                    catch (Exception ex)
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
                            // The key is trimmed before the snapshot so OldTable and the edited
                            // row compare equal unless the user actually changes the key.
                            newDataTable.Rows[0][StartUp.SqlTableKey] = newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim();
                            OldTable = newDataTable.Copy();
                        }
                        var ma_vt = newDataTable.Rows[0]["ma_vt"].ToString().Trim();
                        var ma_lot = newDataTable.Rows[0]["ma_lot"].ToString().Trim();
                        // Asks the stored procedure about this table, material and lot; a result
                        // of zero or less makes the key and material fields read-only and moves
                        // focus to the name field, and a positive result leaves them editable.
                        var cmd = new SqlCommand("exec dbo.CheckDeleteLotId @ma_dm, @ma_vt, @ma_lot");
                        cmd.Parameters.Add("@ma_dm", SqlDbType.VarChar).Value = StartUp.sqlTableName;
                        cmd.Parameters.Add("@ma_vt", SqlDbType.VarChar).Value = ma_vt;
                        cmd.Parameters.Add("@ma_lot", SqlDbType.VarChar).Value = ma_lot;
                        // The direct cast needs the scalar to come back as an int; any other type
                        // throws and is logged by the catch below.
                        var result = (int)StartUp.SysObj.ExcuteScalar(cmd);
                        if (result <= 0)
                        {
                            if (txtSqlTableKey != null) 
                                txtSqlTableKey.IsReadOnly = true;
                            txtMa_vt.IsReadOnly = true; 
                            TextBox textBox = SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableObjectName);
                            if (textBox != null)
                            {
                                textBox.SelectAll();
                                textBox.Focus();
                            }
                            else
                                txtMa_vt.IsFocus = true;
                        }
                        else
                            txtMa_vt.IsFocus = true;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;

                case ActionTask.View:
                    try
                    {
                        // View clears LastEditTable first, so the caller finds no edited row after
                        // a view.
                        StartUp.LastEditTable = null;
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        ConfirmGV.ButtonType = 1; // was ButtonConfirmType.ClosePopup (one button)
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;

                case ActionTask.Copy:
                    try
                    {
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        // The copied row takes the current unit M_ma_dvcs only when the source row
                        // had a unit; an empty unit stays empty.
                        if (newDataTable.Rows[0]["ma_dvcs"].ToString().Trim() != "") 
                            newDataTable.Rows[0]["ma_dvcs"] = JalroTra.StartupBase.SysObj.M_ma_dvcs;

                        // Same numbering as in Add, applied to the copied row; with the option off
                        // the copy keeps the source key, and CheckValid then reports it as a
                        // duplicate.
                        if (JalroTra.StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                        {
                            if (!string.IsNullOrEmpty(StartUp.currSqlTableKey) && JalroTra.StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = 2").Length > 0)
                            {
                                string sNewMact = SysFunc.IncreaseCode(JalroTra.StartupBase.SysObj, StartUp.currSqlTableKey.Split(';')[1].ToString().Trim(), StartUp.SqlTableKey, StartUp.sqlTableName);
                                if (!string.IsNullOrEmpty(sNewMact) && sNewMact.Length <= txtma_lot.MaxLength)
                                    newDataTable.Rows[0][StartUp.SqlTableKey] = sNewMact;
                            }
                            if (string.IsNullOrEmpty(newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim()))
                                newDataTable.Rows[0][StartUp.SqlTableKey] = SysFunc.GetNewMadm(JalroTra.StartupBase.SysObj, StartUp.sqlTableName);
                        }
                        txtMa_vt.IsFocus = true;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
            }

            // Binding happens after the switch, so it uses whatever table the branch built; if a
            // branch threw before assigning, the previous table is bound.
            gridMain.DataContext = newDataTable;

            // Deferred at Background priority so the bound values have reached the lookup controls
            // before SearchInit runs; the handlers get null event arguments, which makes
            // txtMa_vt_PreviewLostFocus skip TinhNgaysd.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                txtnh_lot1.SearchInit();
                txtnh_lot1_PreviewLostFocus(txtnh_lot1, null);
                txtnh_lot2.SearchInit();
                txtnh_lot2_PreviewLostFocus(txtnh_lot2, null);
                txtnh_lot3.SearchInit();
                txtnh_lot3_PreviewLostFocus(txtnh_lot3, null);
                txtMa_vt.SearchInit();
                txtMa_vt_PreviewLostFocus(txtMa_vt, null);

                // Queued from inside the first pass, so isLoaded turns true only after that pass
                // and the work queued ahead of it have run.
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    isLoaded = true;
                }), System.Windows.Threading.DispatcherPriority.Background);

            }), DispatcherPriority.Background);
        }
        /// <summary>
        /// Writes the bound row to the database; in View it only clears LastEditTable and returns.
        /// </summary>
        private void saveCustomer()
        {
            StartUp.LastEditTable = null;
            if (StartUp.currActionTask == ActionTask.View) return;
            // Commits pending edits from the bound controls before the row's values are read and
            // stamped.
            newDataTable.AcceptChanges();
            // Convert.ToInt16 throws if user_id is above 32767.
            int user = Convert.ToInt16(JalroTra.StartupBase.SysObj.UserInfo.Rows[0]["user_id"]);
            string user_name = JalroTra.StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();
            // Tables that have a search column get it refilled from the row by SetStrSearch before
            // saving.
            if (newDataTable.Columns.Contains("search"))
                SysFunc.SetStrSearch(JalroTra.StartupBase.SysObj, StartUp.sqlTableName, ref newDataTable);
            // Edit locates the stored record with the composite key "ma_vt;ma_lot" taken from
            // OldTable, so a record whose material or lot code changed is still found.
            if (StartUp.currActionTask == ActionTask.Edit)
            {
                newDataTable.Rows[0]["date"] = DateTime.Now.Date;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = user;
                newDataTable.Rows[0]["user_name"] = user_name;
                if (OldTable != null)
                    ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, "ma_vt;ma_lot", OldTable.Rows[0], newDataTable.Rows[0], JalroTra.StartupBase.SysObj);
            }
            else
            {
                // Add and Copy also fill the creation stamps (date0, time0, user_id0, user_name0)
                // and then insert a new record.
                newDataTable.Rows[0]["date"] = DateTime.Now.Date;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = user;
                newDataTable.Rows[0]["user_name"] = user_name;
                newDataTable.Rows[0]["date0"] = DateTime.Now.Date;
                newDataTable.Rows[0]["time0"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id0"] = user;
                newDataTable.Rows[0]["user_name0"] = user_name;

                ListFunc.inserRowInDataBase(StartUp.sqlTableName, newDataTable.Rows[0], JalroTra.StartupBase.SysObj);
            }
            // Set only at the end of a save, so after OK the caller receives the saved row here.
            StartUp.LastEditTable = newDataTable;
        }

        /// <summary>
        /// Checks run in a fixed order: lot code, material, invalid characters, duplicate, lot
        /// name, lot date, then the three groups. Each failure shows a message, selects the first
        /// tab and focuses the field; the early checks return at once, while the group checks clear
        /// bOke, which skips the checks after them.
        /// </summary>
        private bool CheckValid()
        {
            bool bOke = true;
            if (bOke && txtma_lot.Text.Trim() == "")
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3595, JalroTra.StartupBase.SysObj, "Chưa vào mã lô!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_lot.Focus();
                return false;
            }
            if (bOke && txtMa_vt.Text.Trim() == "")
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3596, JalroTra.StartupBase.SysObj, "Chưa vào mã vật tư!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_vt.IsFocus = true;
                return false;
            }
            if (bOke && txtma_lot.Text.Trim() != "")
            {
                // CheckInValidCode returns the forbidden characters found in the code, or an empty
                // string when there are none.
                string s = SysFunc.CheckInValidCode(JalroTra.StartupBase.SysObj, txtma_lot.Text.Trim());
                if (s != "" && bOke)
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(3600, JalroTra.StartupBase.SysObj, "Mã không được chứa các ký tự [" + s + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtma_lot.SelectAll();
                    txtma_lot.Focus();
                    return false;
                }

                if (bOke)
                {
                    try
                    {
                        // Add and Copy always run the duplicate check; Edit runs it only when the
                        // key or ma_vt differs from OldTable, so saving an unchanged record does
                        // not match itself.
                        bool bCheck = true;
                        if (bOke && StartUp.currActionTask == ActionTask.Edit)
                        {
                            bCheck = false;
                            if (OldTable.Rows[0][StartUp.SqlTableKey].ToString().Trim() != newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim() || OldTable.Rows[0]["ma_vt"].ToString().Trim() != newDataTable.Rows[0]["ma_vt"].ToString().Trim())
                                bCheck = true;
                        }
                        // The second parameter is named "@" plus the key column name, so the query
                        // binds @ma_lot only when SqlTableKey is ma_lot.
                        var cmd = new SqlCommand("select count(1)\tfrom dmlot where ma_lot = @ma_lot AND ma_vt = @ma_vt");
                        cmd.Parameters.Add("@ma_vt", SqlDbType.Char).Value = txtMa_vt.Text.Trim();
                        cmd.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value = txtma_lot.Text.Trim();

                        int iCount = (int)JalroTra.StartupBase.SysObj.ExcuteScalar(cmd);
                        if (iCount > 0 && bCheck)
                        {
                            TabInfor.SelectedIndex = 0;
                            ExMessageBox.Show(3605, JalroTra.StartupBase.SysObj, "Mã đã có hoặc lồng nhau!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtma_lot.SelectAll();
                            txtma_lot.Focus();
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception from the duplicate query is logged and validation carries
                        // on to the remaining checks.
                        ErrorLog.CatchMessage(ex);
                    }
                }
            }
            if (bOke && txtten_lot.Text.Trim() == "")
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3615, JalroTra.StartupBase.SysObj, "Chưa vào tên lô!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtten_lot.Focus();
                return false;
            }
            if (bOke && string.IsNullOrEmpty(txtNgay_lot.Text.Trim()))
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3655, JalroTra.StartupBase.SysObj, "Chưa vào ngày nhập!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_lot.Focus();
                return false;
            }

            // CheckLostFocus returning false means the entered group code was not accepted by its
            // lookup.
            if (bOke && txtnh_lot1.CheckLostFocus() == false)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3660, JalroTra.StartupBase.SysObj, "Phân nhóm 1 không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                bOke = false; txtnh_lot1.IsFocus = true;
            }
            if (bOke && txtnh_lot2.CheckLostFocus() == false)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3665, JalroTra.StartupBase.SysObj, "Phân nhóm 2 không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                bOke = false; txtnh_lot2.IsFocus = true;
            }
            if (bOke && txtnh_lot3.CheckLostFocus() == false)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3670, JalroTra.StartupBase.SysObj, "Phân nhóm 3 không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                bOke = false; txtnh_lot3.IsFocus = true;
            }

            return bOke;
        }
        /// <summary>
        /// Set EditMode for GridView
        /// </summary>
        /// <param name="isEditMode"></param>
        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // View has nothing to save, so OK just closes without cancel.
            if (StartUp.currActionTask == ActionTask.View)
            {
                IsCancel = false;
                Close();
            }
            else if (CheckValid())
            {
                saveCustomer();
                // Resetting the task before Close makes FormList_Closed skip RollbackMadm, so the
                // code generated for this record is kept.
                StartUp.currActionTask = ActionTask.None;
                IsCancel = false;
                Close();
            }
        }

        // Alt + Enter for new line
        private void txtghi_chu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Alt+Enter puts a line break at the caret and moves the caret past it with no
            // selection.
            if (Keyboard.IsKeyDown(Key.Return) && Keyboard.Modifiers == ModifierKeys.Alt)
            {
                TextBox _sender = sender as TextBox;
                _sender.SelectedText = Environment.NewLine;
                _sender.SelectionStart = _sender.SelectionStart + Environment.NewLine.Length;
                _sender.SelectionLength = 0;
            }
        }
        protected override bool IsEnterToPassObject(object sender)
        {
            // Pairs with txtghi_chu_PreviewKeyDown: Alt+Enter in the note box is not treated as
            // moving to the next field, so the inserted line break stays.
            if ((sender is TextBox) && ((sender as TextBox).Name == "txtghi_chu") && (Keyboard.Modifiers == ModifierKeys.Alt))
            {
                return false;
            }
            else
            {
                return base.IsEnterToPassObject(sender);
            }
        }

        private void txtma_lot_GotFocus(object sender, RoutedEventArgs e)
        {
            // Trims padding from the stored key so selecting all does not include trailing spaces.
            txtma_lot.Text = txtma_lot.Text.Trim();
            txtma_lot.SelectAll();
        }

        private void txtnh_lot1_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Shows ten_nh when the language is "V" and ten_nh2 otherwise; the name is cleared
            // when no group matched.
            if (txtnh_lot1.RowResult == null)
                txtten_nh_lot1.Text = "";
            else
                txtten_nh_lot1.Text = JalroTra.StartupBase.M_LAN == "V" ? txtnh_lot1.RowResult["ten_nh"].ToString() : txtnh_lot1.RowResult["ten_nh2"].ToString();
        }

        private void txtnh_lot3_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtnh_lot3.RowResult == null)
                txtten_nh_lot3.Text = "";
            else
                txtten_nh_lot3.Text = JalroTra.StartupBase.M_LAN == "V" ? txtnh_lot3.RowResult["ten_nh"].ToString() : txtnh_lot3.RowResult["ten_nh2"].ToString();
        }

        private void txtnh_lot2_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtnh_lot2.RowResult == null)
                txtten_nh_lot2.Text = "";
            else
                txtten_nh_lot2.Text = JalroTra.StartupBase.M_LAN == "V" ? txtnh_lot2.RowResult["ten_nh"].ToString() : txtnh_lot2.RowResult["ten_nh2"].ToString();
        }

        private void txtstatus_LostFocus(object sender, RoutedEventArgs e)
        {
            // An emptied status box stores 0 instead of leaving the field blank.
            if (txtstatus.Text == "") newDataTable.Rows[0]["status"] = 0;
        }

        private void FormList_Closed(object sender, EventArgs e)
        {
            // Any close while a task is still set (cancel, Escape, the window's close button)
            // calls RollbackMadm for the table, then resets the task.
            if (StartUp.currActionTask != ActionTask.None) SysFunc.RollbackMadm(BindingSysObj, StartUp.sqlTableName);
            StartUp.currActionTask = ActionTask.None;
        }

        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            // Rolls back here and then closes; the task is still set, so FormList_Closed calls
            // RollbackMadm again.
            SysFunc.RollbackMadm(BindingSysObj, StartUp.sqlTableName);
            StartUp.LastEditTable = null;
            Close();
        }

        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Escape with no modifier closes the form, and the close handler performs the
            // rollback.
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Escape)
            {
                StartUp.LastEditTable = null;
                Close();
            }
        }

        private void txtMa_vt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Shows ten_vt when the language is "V" and ten_vt2 otherwise, cleared when no
            // material matched.
            if (txtMa_vt.RowResult == null)
                txtTen_vt.Text = "";
            else
                txtTen_vt.Text = JalroTra.StartupBase.M_LAN == "V" ? txtMa_vt.RowResult["ten_vt"].ToString() : txtMa_vt.RowResult["ten_vt2"].ToString();
            // Dates are recalculated only on a real focus change (non-null event) after the
            // material changed, not on the initial calls from newForm_Loaded.
            if (e != null && txtMa_vt.IsDataChanged)
                TinhNgaysd();
        }

        private void txtma_dvcs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtma_dvcs.RowResult != null)
                lbTenDVCS.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? txtma_dvcs.RowResult["ten_dvcs"].ToString() : txtma_dvcs.RowResult["ten_dvcs2"].ToString();
            else
                lbTenDVCS.Text = "";
        }


        /// <summary>
        /// Sets the use date to production date plus the material's vd_sp days and the warranty
        /// date to production date plus tg_bh days; for example vd_sp 30 gives a use date 30 days
        /// after production. It returns without changes in View, before isLoaded, without a
        /// material, for kieu_lot "2", or without a production date.
        /// </summary>
        private void TinhNgaysd()
        {
            if (StartUp.currActionTask == ActionTask.View || !isLoaded) return;
            // A missing lookup row is resolved again from the text before giving up.
            if (txtMa_vt.RowResult == null)
                txtMa_vt.SearchInit();
            if (txtMa_vt.RowResult == null) return;
            string Kieu_lot = txtMa_vt.RowResult["kieu_lot"].ToString().Trim();
            if (Kieu_lot == "2") return;
            if (txtNgay_sx.Text == "" || txtNgay_sx.Value == DBNull.Value) return;
            DateTime ngay_sx = txtNgay_sx.dValue;
            if (ngay_sx == new DateTime()) return;
            // Direct decimal casts throw if vd_sp or tg_bh is null or of another type.
            decimal vd_sp = (decimal)txtMa_vt.RowResult["vd_sp"];
            decimal tg_bh = (decimal)txtMa_vt.RowResult["tg_bh"];
            txtNgay_sd.Value = ngay_sx.AddDays((double)vd_sp);
            txtNgay_bh.Value = ngay_sx.AddDays((double)tg_bh);
        }

        private void txtNgay_sx_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TinhNgaysd();
        }

        private void btnDsDvcs_Click(object sender, RoutedEventArgs e)
        {
            // Replaces the unit text with what GetUnits returns for the current text.
            txtma_dvcs.Text = SysFunc.GetUnits(txtma_dvcs.Text);
        }


        private void txtNgay_lot_LostFocus(object sender, RoutedEventArgs e)
        {

            // An empty lot date pulls focus back to the field; the Focus call is deferred to
            // Background so it runs after the current focus change finishes.
            if (string.IsNullOrEmpty(txtNgay_lot.Text.Trim()))
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.txtNgay_lot.Focus();
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }
    }
}
