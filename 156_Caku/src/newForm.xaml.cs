/*
 * A WPF dialog for one record of a list table that adds, edits, views or copies it according to
 * StartUp.currActionTask. On load it sizes the text boxes from the table's column lengths and
 * fetches the working row into newDataTable. When auto-numbering is on for Add or Copy, it also
 * generates a key. It then fills defaults and binds the row to gridMain. OK runs CheckValid and
 * then saveCustomer, which stamps user and time, inserts or updates the row, and publishes it
 * through StartUp.LastEditTable. Cancel calls RollbackMadm, and FormList_Closed does the same
 * whenever the task was not reset to None, which only a successful save does.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using LordeVik;
using SmDefine;
using LorlaNor;
using JalroTra;
using SmErrorLib;


namespace Caku
{

    public partial class newForm : JalroTra.FormList
    {
        /// <summary>
        /// The single working row that gridMain is bound to; loading, validation and saving all
        /// read Rows[0].
        /// </summary>
        DataTable newDataTable = new DataTable();
        /// <summary>
        /// Snapshot of the row as loaded in Edit, used by the update and to detect a changed key;
        /// it stays null for the other tasks.
        /// </summary>
        DataTable OldRow = null;
        /// <summary>
        /// Resource object whose IsEditMode flag EnableEditMode sets.
        /// </summary>
        EditModeBindingObject FormInEditMode;
        #region Load Form
        public newForm()
        {
            InitializeComponent();
            // The lookup needs InitializeComponent to have run, because the resource comes from
            // the XAML.
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            // Every task except View starts as cancelled, and only a confirmed OK clears it.
            IsCancel = (StartUp.currActionTask != ActionTask.View);
            // View gets confirm ButtonType 1 here, and the View branch of newForm_Loaded sets it
            // again.
            if (StartUp.currActionTask == ActionTask.View)
                ConfirmGV.ButtonType = 1;
        }

        void LoadForm()
        {
            // Column metadata of StartUp.sqlTableName; each MaxLength below is the length that
            // GetLengthColumn reports for the matching column.
            DataTable tableInfo = ListFunc.GetSqlTableFieldList(StartUp.SysObj, StartUp.sqlTableName);
            txtma_ku.MaxLength = ListFunc.GetLengthColumn(tableInfo, "ma_ku");
            txtma_tra_cuu.MaxLength = ListFunc.GetLengthColumn(tableInfo, "ma_tra_cuu");
            txtten_ku.MaxLength = ListFunc.GetLengthColumn(tableInfo, "ten_ku");
            txtten_ku2.MaxLength = ListFunc.GetLengthColumn(tableInfo, "ten_ku2");
            txtso_ku.MaxLength = ListFunc.GetLengthColumn(tableInfo, "so_ku");
            txtghi_chu.MaxLength = ListFunc.GetLengthColumn(tableInfo, "ghi_chu");
            this.Title = StartUp.titleWindow;
        }

        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            // Number formats for the two amount fields come from system options before the row is
            // bound.
            txttien0.Format = JalroTra.Sys.Option.M_IP_TIEN;
            txttien_nt0.Format = JalroTra.Sys.Option.M_IP_TIEN_NT;

            LoadForm();
            // The key box is found by name, "txt" plus the key column, so a key column ma_ku
            // resolves to txtma_ku.
            TextBox txtSearch = LorlaNor.SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableKey);
            if (txtSearch != null)
            {
                txtSearch.SelectAll();
                txtSearch.Focus();
            }

            DataRow newRow;
            switch (StartUp.currActionTask)
            {
                case ActionTask.Add:
                    try
                    {
                        // Add builds a fresh row from the table that GetRow returns; the row has
                        // no values until defaults and the key are set below.
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        newRow = newDataTable.NewRow();
                        // A key is generated only when the option M_AUTO_LIST_NUM is exactly "1".
                        if (StartUp.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                        {
                            // The code is incremented from the current key only when there is one
                            // and the DmdmInfo entry for this table has increase_type 2.
                            if (!string.IsNullOrEmpty(StartUp.currSqlTableKey) && StartUp.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = 2").Length > 0)
                            {
                                string autoKey = LorlaNor.SysFunc.IncreaseCode(StartUp.SysObj, StartUp.currSqlTableKey, StartUp.SqlTableKey, StartUp.sqlTableName);
                                // A generated key is dropped if it is empty or longer than the key
                                // box allows, for example an 11-character key against a MaxLength
                                // of 10.
                                if (!string.IsNullOrEmpty(autoKey) && autoKey.Length <= txtma_ku.MaxLength)
                                    newRow[StartUp.SqlTableKey] = autoKey;
                            }
                            // Fallback when the key is still blank: GetNewMadm supplies a code for
                            // the table. Cancel and unsaved closes later call RollbackMadm for the
                            // same table.
                            if (string.IsNullOrEmpty(newRow[StartUp.SqlTableKey].ToString().Trim()))
                                newRow[StartUp.SqlTableKey] = LorlaNor.SysFunc.GetNewMadm(StartUp.SysObj, StartUp.sqlTableName);
                        }
                        // New rows default the currency to M_MA_NT0 and status1 to 1.
                        newRow["ma_nt"] = StartUp.M_MA_NT0;
                        newRow["status1"] = 1;
                        // NewRow does not attach the row, so without Rows.Add the Rows[0] accesses
                        // below would find no row.
                        newDataTable.Rows.Add(newRow);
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
                            // Copy of the row taken before the bindings change newDataTable; if no
                            // row came back, OldRow stays null and saveCustomer skips the update.
                            OldRow = newDataTable.Copy();
                        }

                        // The parameter name is built from the key column, e.g. @ma_ku. A result
                        // of zero or less makes the key box read-only.
                        SqlCommand cmd = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + StartUp.SqlTableKey);
                        cmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
                        cmd.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value = StartUp.currSqlTableKey;
                        // A scalar that is not an int makes the cast throw, which the catch below
                        // logs.
                        int existStt = (int)Sql.ExcuteScalar(cmd);

                        if (existStt <= 0)
                        {
                            if (txtSearch != null)
                                txtSearch.IsReadOnly = true;
                        }

                        // Focus moves to the name box first, then to the key box or txtma_tra_cuu
                        // below; the last Focus call wins.
                        TextBox txt = LorlaNor.SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableObjectName);
                        if (txt != null)
                        {
                            txt.SelectAll();
                            txt.Focus();
                        }

                        // The key box gets focus only when it stayed editable; otherwise focus
                        // goes to txtma_tra_cuu.
                        if (existStt > 0 && txtSearch != null)
                            txtSearch.Focus();
                        else
                            txtma_tra_cuu.Focus();
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
                case ActionTask.View:
                    try
                    {
                        // View clears LastEditTable so the caller finds no edited row from this
                        // session.
                        StartUp.LastEditTable = null;
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        ConfirmGV.ButtonType = 1;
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
                        // Copy keeps every field of the source row except so_ku, which is blanked,
                        // and regenerates the key under the same rules as Add. With auto-numbering
                        // off, the copied key is unchanged, and CheckValid's existence check
                        // rejects it.
                        newDataTable.Rows[0]["so_ku"] = "";
                        if (StartUp.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                        {
                            if(!string.IsNullOrEmpty(StartUp.currSqlTableKey) && StartUp.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = 2").Length > 0)
                            {
                                string autoKey = LorlaNor.SysFunc.IncreaseCode(StartUp.SysObj, StartUp.currSqlTableKey, StartUp.SqlTableKey, StartUp.sqlTableName);
                                if (!string.IsNullOrEmpty(autoKey) && autoKey.Length <= txtma_ku.MaxLength)
                                    newDataTable.Rows[0][StartUp.SqlTableKey] = autoKey;
                            }
                            if (string.IsNullOrEmpty(newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim()))
                                newDataTable.Rows[0][StartUp.SqlTableKey] = LorlaNor.SysFunc.GetNewMadm(StartUp.SysObj, StartUp.sqlTableName);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
            }
            // These defaults run after every task: blank tinh_tra and status become "0", matching
            // the LostFocus handlers below.
            if (newDataTable.Rows[0]["tinh_tra"].ToString().Trim() == "")
                newDataTable.Rows[0]["tinh_tra"] = "0";

            if (newDataTable.Rows[0]["status"].ToString().Trim() == "")
                newDataTable.Rows[0]["status"] = "0";
            // loai_ku is forced to "1" even for an edited row.
            newDataTable.Rows[0]["loai_ku"] = "1";
            // Binding happens after the defaults so the controls show them.
            gridMain.DataContext = newDataTable;

            // Background priority defers the lookups until binding has been processed. The
            // handlers ignore sender and e, so calling them with nulls just fills the name boxes
            // from the bound codes.
            base.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                txtma_hd.SearchInit();
                txtma_hdm.SearchInit();
                txtma_ku_me.SearchInit();
                txtma_hd_PreviewLostFocus(null, null);
                txtma_hdm_PreviewLostFocus(null, null);
                txtma_ku_me_LostFocus(null, null);
            }
            ));
        }

        #endregion Load Form

        private void saveCustomer()
        {
            // Cleared first so that the View return, or an exception during the write, leaves no
            // stale table for the caller.
            StartUp.LastEditTable = null;
            if (StartUp.currActionTask == ActionTask.View)
                return;
            // Commits pending edits inside the DataTable only; the database write happens through
            // ListFunc below.
            newDataTable.AcceptChanges();
            //// Set variable
            int userId = int.Parse(StartUp.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            string userName = StartUp.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();
            //// End set variable 
            if (newDataTable.Columns.Contains("search"))
                LorlaNor.SysFunc.SetStrSearch(StartUp.SysObj, StartUp.sqlTableName, ref newDataTable);
            // Edit stamps only the modification fields, while Add and Copy also set the creation
            // fields date0 to user_name0 to the same values.
            if (StartUp.currActionTask == ActionTask.Edit)
            {
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = userId;
                newDataTable.Rows[0]["user_name"] = userName;
                if (OldRow != null)
                {
                    // The update gets both the loaded row and the edited row, keyed by
                    // SqlTableKey, and is skipped when OldRow is null.
                    LordeVik.ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], newDataTable.Rows[0], StartUp.SysObj);
                }
            }
            else
            {
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = userId;
                newDataTable.Rows[0]["user_name"] = userName;
                newDataTable.Rows[0]["date0"] = DateTime.Now;
                newDataTable.Rows[0]["time0"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id0"] = userId;
                newDataTable.Rows[0]["user_name0"] = userName;
                LordeVik.ListFunc.inserRowInDataBase(StartUp.sqlTableName, newDataTable.Rows[0], StartUp.SysObj);               
            }
            // Published only after the insert or update has returned.
            StartUp.LastEditTable = newDataTable;
        }

        /// <summary>
        /// Checks run in a fixed order, and each failure shows a message, moves focus and clears
        /// returnBool. Both date checks can fire together, but later checks run only while
        /// returnBool is still true.
        /// </summary>
        private bool CheckValid()
        {
            bool returnBool = true;
            if (!txtngay_ku1.IsValueValid || txtngay_ku1.Value == null)
            {
                ExMessageBox.Show(1, StartUp.SysObj, "Ngày vay không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                txtngay_ku1.Focus();
                returnBool = false;
            }
            if (!txtngay_ku2.IsValueValid)
            {
                ExMessageBox.Show(2, StartUp.SysObj, "Ngày đáo hạn không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                txtngay_ku2.Focus();
                returnBool = false;
            }
            // The parent lookup is checked only if both dates passed.
            if (returnBool && !txtma_ku_me.CheckLostFocus())
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3655, "Mã dự án mẹ không hợp lệ!");
                returnBool = false;
                txtma_ku_me.IsFocus = true;
            }

            if (returnBool)
            {
                string oldCode = "";
                // M_CHECK_LONG equal to "1" turns the multi-level parent check off, and any other
                // value turns it on.
                bool checkMultiLevel = StartUp.SysObj.GetOption("M_CHECK_LONG").ToString().Trim() == "1" ? false : true;
                if (StartUp.currActionTask == ActionTask.Edit)
                {
                    // In Edit, a blank parent also skips the check, and oldCode carries the stored
                    // key; for Add and Copy it stays "".
                    if (string.IsNullOrEmpty(txtma_ku_me.Text.Trim()))
                        checkMultiLevel = false;
                    oldCode = OldRow.Rows[0]["ma_ku"].ToString().Trim();
                }

                if (checkMultiLevel)
                {
                    // CheckMakuMe gets the old code, the new code and the parent; this method
                    // shows no message when it fails.
                    if (!StartUp.CheckMakuMe(oldCode, txtma_ku.Text.Trim(), txtma_ku_me.Text.Trim()))
                    {
                        TabInfor.SelectedIndex = 0;
                        txtma_ku.Focus();
                        returnBool = false;
                    }
                }

                if ((txtma_ku.Text.Trim() == string.Empty) && returnBool)
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(1745, StartUp.SysObj, "Chưa vào mã [" + StartUp.TableName + "]!", "Xac nhan nhap lieu");
                    txtma_ku.Focus();
                    returnBool = false;
                }
                if ((txtma_ku.Text.Trim() != "") && returnBool)
                {
                    // CheckInValidCode returns the disallowed characters found, and an empty
                    // string means the code passed.
                    string invalidStr = LorlaNor.SysFunc.CheckInValidCode(StartUp.SysObj, txtma_ku.Text.Trim());
                    if (invalidStr != "" && returnBool)
                    {
                        TabInfor.SelectedIndex = 0;
                        ExMessageBox.Show(1750, StartUp.SysObj, "Mã không được chứa các ký tự [" + invalidStr + "]!", "Xac nhan nhap lieu");
                        txtma_ku.SelectAll();
                        txtma_ku.Focus();
                        returnBool = false;
                    }
                    if (returnBool)
                    {
                        try
                        {
                            // The existence check always applies to Add and Copy; in Edit it
                            // applies only when the key changed. Editing KU01 and keeping KU01
                            // skips it, while renaming it to an existing KU02 is rejected.
                            bool isInEd = true;
                            if (StartUp.currActionTask == ActionTask.Edit && returnBool)
                            {
                                isInEd = false;
                                if (OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim() != newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim())
                                    isInEd = true;
                            }
                            // A positive result means the code already exists or is nested, per
                            // the message below.
                            SqlCommand cmd = new SqlCommand("exec dbo.CheckExistListId @ma_dm, @" + StartUp.SqlTableKey);
                            cmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
                            cmd.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value = txtma_ku.Text.Trim();
                            int existStt = (int)Sql.ExcuteScalar(cmd);
                            if (existStt > 0 && isInEd)
                            {
                                TabInfor.SelectedIndex = 0;
                                ExMessageBox.Show(1755, StartUp.SysObj, "Mã đã có hoặc mã lồng nhau!", "Xac nhan nhap lieu");
                                txtma_ku.SelectAll();
                                txtma_ku.Focus();
                                returnBool = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any error during the check, including a non-int result, counts as
                            // invalid.
                            ErrorLog.CatchMessage(ex);
                            returnBool = false;
                        }
                    }
                }
            }

            // Required fields are checked in order, name, account, then contract number, each only
            // if everything before it passed.
            if (returnBool && (txtten_ku.Text.Trim() == ""))
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(1765, StartUp.SysObj, "Chưa vào tên khế ước!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtten_ku.Focus();
                returnBool = false;
            }
            if (returnBool && (txttk.Text.Trim() == ""))
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(1770, StartUp.SysObj, "Chưa vào tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txttk.IsFocus = true;
                returnBool = false;
            }
            if (returnBool && (txtso_ku.Text.Trim() == ""))
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(1780, StartUp.SysObj, "Chưa vào số khế ước!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtso_ku.Focus();
                returnBool = false;
            }
            return returnBool;
        }

        public void EnableEditMode(bool isEditMode)
        {
            // Sets the shared edit-mode flag held in the form's resources.
            FormInEditMode.IsEditMode = isEditMode;
        }

        #region Event
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
            {
                // The view closes with IsCancel false and runs no validation or save
                // here.
                IsCancel = false;
                this.Close();
                return;
            }
            // A failed validation keeps the dialog open. On success the task resets to None, so
            // FormList_Closed does not roll the key back.
            if (CheckValid())
            {
                saveCustomer();
                StartUp.currActionTask = ActionTask.None;
                IsCancel = false;
                this.Close();
            }
        }

        private void txtma_ku_GotFocus(object sender, RoutedEventArgs e)
        {
            // Surrounding spaces are trimmed before selecting, so the selection covers only the
            // code.
            txtma_ku.Text = txtma_ku.Text.Trim();
            txtma_ku.SelectAll();
        }

        private void txtma_tra_cuu_GotFocus(object sender, RoutedEventArgs e)
        {
            txtma_tra_cuu.Text = txtma_tra_cuu.Text.Trim();
            txtma_tra_cuu.SelectAll();
        }

        private void FormList_Closed(object sender, EventArgs e)
        {
            // The task is None only after a successful OK, so every other close rolls back the
            // table's code.
            if (StartUp.currActionTask != ActionTask.None)
                LorlaNor.SysFunc.RollbackMadm(StartUp.SysObj, StartUp.sqlTableName);
            StartUp.currActionTask = ActionTask.None;
        }

        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            // The task is not reset here, so FormList_Closed also calls RollbackMadm when the
            // window closes.
            LorlaNor.SysFunc.RollbackMadm(StartUp.SysObj, StartUp.sqlTableName);
            StartUp.LastEditTable = null;
            this.Close();
        }


        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Escape with no modifier keys closes; any rollback then comes only from
            // FormList_Closed.
            if ((Keyboard.Modifiers == ModifierKeys.None) && (e.Key == Key.Escape))
            {
                StartUp.LastEditTable = null;
                this.Close();
            }
        }

        private void txtlai_suat1_GotFocus(object sender, RoutedEventArgs e)
        {
            txtlai_suat1.SelectAll();
        }

        private void txtlai_suat2_GotFocus(object sender, RoutedEventArgs e)
        {
            txtlai_suat2.SelectAll();
        }

        /// <summary>
        /// Lookup pattern shared by the handlers below: with no RowResult the name box is cleared,
        /// otherwise it takes the Vietnamese column when M_LAN is "V" and the second-language
        /// column when it is not.
        /// </summary>
        private void txtma_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtma_kh.RowResult == null)
                txtten_kh.Text = "";
            else
                txtten_kh.Text = StartUp.M_LAN.Equals("V") ? txtma_kh.RowResult["ten_kh"].ToString() : txtma_kh.RowResult["ten_kh2"].ToString();
        }

        private void txttk_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txttk.RowResult == null)
                txtten_tk.Text = "";
            else
            {
                txtten_tk.Text = StartUp.M_LAN.Equals("V") ? txttk.RowResult["ten_tk"].ToString() : txttk.RowResult["ten_tk2"].ToString();
                // Choosing an account also copies its currency into txtma_nt.
                txtma_nt.Text = txttk.RowResult["ma_nt"].ToString();
            }
        }

        private void txtma_vv_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtma_vv.RowResult == null)
                txtten_vv.Text = "";
            else
                txtten_vv.Text = StartUp.M_LAN.Equals("V") ? txtma_vv.RowResult["ten_vv"].ToString() : txtma_vv.RowResult["ten_vv2"].ToString();
        }

        private void txtma_ku_LostFocus(object sender, RoutedEventArgs e)
        {
            // so_ku defaults to the contract code when it is still blank.
            if (string.IsNullOrEmpty(txtso_ku.Text.Trim()))
            {
                txtso_ku.Text = txtma_ku.Text;
            }
        }

        private void txtngay_ku1_GotFocus(object sender, RoutedEventArgs e)
        {
            // An empty loan date reads as DateTime.MinValue and is replaced by today before the
            // term in days is recomputed.
            DateTime firstTime = txtngay_ku1.dValue;
            if (firstTime == DateTime.MinValue)
            {
                txtngay_ku1.Value = DateTime.Today.Date;
            }
            DateTime secondTime = txtngay_ku2.dValue;
            int diff = ((txtngay_ku2.dValue) - (txtngay_ku1.dValue)).Days;
            // Negative spans clamp to 0; a due date ten days after the loan date gives 10.
            txtsn_vay.Value = diff < 0 ? 0 : diff;
        }

        private void txtsn_vay_LostFocus(object sender, RoutedEventArgs e)
        {
            // Reverse of the calculation above: the due date is the loan date plus the term in
            // days, so a term of 30 puts it 30 days later.
            txtngay_ku2.Value = txtngay_ku1.dValue.AddDays(Convert.ToDouble(txtsn_vay.nValue));
        }

        private void txtma_hdm_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtma_hdm.RowResult == null)
                txtten_hdm.Text = "";
            else
                txtten_hdm.Text = StartUp.M_LAN.Equals("V") ? txtma_hdm.RowResult["dien_giai"].ToString() : txtma_hdm.RowResult["dien_giai"].ToString();
        }

        private void txtma_hd_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtma_hd.RowResult == null)
                txtten_hd.Text = "";
            else
                txtten_hd.Text = StartUp.M_LAN.Equals("V") ? txtma_hd.RowResult["dien_giai"].ToString() : txtma_hd.RowResult["dien_giai"].ToString();
        }

        private void txttinh_tra_LostFocus(object sender, RoutedEventArgs e)
        {
            // A blank field falls back to "0", the same default that load applies.
            if (string.IsNullOrEmpty(txttinh_tra.Text)) txttinh_tra.Value = "0";
        }

        private void txtstatus_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtstatus.Text)) txtstatus.Value = "0";
        }

        private void txtngay_ku2_LostFocus(object sender, RoutedEventArgs e)
        {
            DateTime firstTime = txtngay_ku1.dValue;
            DateTime secondTime = txtngay_ku2.dValue;
            // Same calculation as txtngay_ku1_GotFocus, but written through Text as a string.
            int diff = ((txtngay_ku2.dValue) - (txtngay_ku1.dValue)).Days;
            txtsn_vay.Text = diff < 0 ? "0" : diff.ToString();
        }

        private void txtma_ku_me_LostFocus(object sender, RoutedEventArgs e)
        {
            // Also called with nulls at load to show the parent's name for the bound code.
            if (txtma_ku_me.RowResult == null)
                txtten_ku_me.Text = "";
            else
                txtten_ku_me.Text = StartUp.M_LAN == "V" ? txtma_ku_me.RowResult["ten_ku"].ToString() : txtma_ku_me.RowResult["ten_ku2"].ToString();
        }
        #endregion Event

    }
}
