/*
 * A WPF dialog for adding, editing, copying or viewing one record of the table named by
 * StartUp.sqlTableName, whose key column is StartUp.SqlTableKey. On load it sizes and formats the
 * inputs, fills newDataTable according to StartUp.currActionTask, binds that table to gridMain and
 * gridSub, and then queues setup of the lookup boxes. OK runs CheckValid and then saveCustomer,
 * which stamps audit columns, derives bac_vv from the parent record, and either updates the record
 * against the OldRow snapshot or inserts a new one. StartUp.LastEditTable passes the saved table
 * back to the caller and is cleared on view, cancel or Escape. Any close that does not follow a
 * successful save calls RollbackMadm for the table.
 */
namespace COVV
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Infragistics.Windows.Editors;
    using System.Data;
    using System.Data.SqlClient;
    using DalnoLio;
    using LorlaNor;
    using ZalsaNex;
    using ListFunc = LordeVik.ListFunc;
    using SmErrorLib;
    using SmDefine;
    using Smdmlog4;

    /// <summary>
    /// Interaction logic for newform.xaml
    /// </summary>
    public partial class newForm : DalnoLio.FormList
    {
        /// <summary>
        /// Resource object declared in the XAML; EnableEditMode toggles its IsEditMode flag, which
        /// the markup can bind to.
        /// </summary>
        EditModeBindingObject FormInEditMode;
        /// <summary>
        /// Single-row table bound to both grids. The handlers and saveCustomer index Rows[0], so
        /// they assume loading put at least one row in it.
        /// </summary>
        DataTable newDataTable = new DataTable();
        /// <summary>
        /// Before-image of the record, copied only in Edit mode and only when a row was loaded;
        /// otherwise it stays null. saveCustomer uses it for the update and the log, and CheckValid
        /// uses its key and bac_vv.
        /// </summary>
        DataTable OldRow = null;

        public newForm()
        {
            this.InitializeComponent();
            this.FormInEditMode = (DalnoLio.EditModeBindingObject)this.FindResource("IsInEditMode");

            // Every mode except View starts as cancelled; only the OK path sets IsCancel to false
            // before closing.
            this.IsCancel = (StartUp.currActionTask == ActionTask.View ? false : true);
            if (StartUp.currActionTask == ActionTask.View) ConfirmGV.ButtonType = 1;
        }

        /// <summary>
        /// Runs first in newForm_Loaded, before any data is bound. It caps each text box at its
        /// column length from the table's field list. It applies one format option to the money
        /// boxes and another to the quantity boxes. The Add and Copy numbering below depends on
        /// txtma_vv.MaxLength already being set here.
        /// </summary>
        void LoadForm()
        {
            // form load
            DataTable dt = ZalsaNex.ListFunc.GetSqlTableFieldList(StartUp.sqlTableName);
            string ip_tien = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();
            string ip_sl = StartupBase.SysObj.GetOption("M_IP_SL").ToString();
            
            txtma_vv.MaxLength = ZalsaNex.ListFunc.GetLengthColumn(dt, "ma_vv");
            txtten_vv.MaxLength = ZalsaNex.ListFunc.GetLengthColumn(dt, "ten_vv");
            txtten_vv2.MaxLength = ZalsaNex.ListFunc.GetLengthColumn(dt, "ten_vv2");
            txtma_tra_cuu.MaxLength = ZalsaNex.ListFunc.GetLengthColumn(dt, "ma_tra_cuu");
             
            txttien0.Format = ip_tien;
            txtthue.Format = ip_tien;
            txttien.Format = ip_tien;
            txttien_dt.Format = ip_tien;

            txtsl_td1.Format = ip_sl;
            txtsl_td2.Format = ip_sl;
            txtsl_td3.Format = ip_sl;

            txtghi_chu.MaxLength = ZalsaNex.ListFunc.GetLengthColumn(dt, "ghi_chu");
            // The window title is StartUp.titleWindow passed through Cat_Dau.
            this.Title = LorlaNor.SysFunc.Cat_Dau(StartUp.titleWindow);
        }

        /// <summary>
        /// Order matters here: LoadForm sets lengths and formats, the row is built or loaded for
        /// the current task, the grids are bound, and the lookup setup is queued to run afterwards.
        /// </summary>
        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            LoadForm();
            // focus text box đầu tiên
            TextBox txt0 = LorlaNor.SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableKey);
            if (txt0 != null)
            {
                txt0.SelectAll();
                txt0.Focus();
            }

            switch (StartUp.currActionTask)
            {
                // Add builds a fresh row. Money fields start at 0, and du_toan_nvl, loai_vv and
                // su_dung start at 1. The LostFocus handlers restore the same defaults for
                // loai_vv, du_toan_nvl, du_kh_yn and status when those boxes are cleared.
                case ActionTask.Add:
                    try
                    {
                        // Lay danh sach
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        DataRow currRow = newDataTable.NewRow();
                        currRow["tien_nt0"] = 0;
                        currRow["tien0"] = 0; ;
                        currRow["thue_nt"] = 0;
                        currRow["thue"] = 0;
                        currRow["tien_nt"] = 0;
                        currRow["tien"] = 0;
                        currRow["du_kh_yn"] = 0;
                        currRow["du_toan_nvl"] = 1;
                        currRow["loai_vv"] = 1;
                        currRow["status"] = 0;
                        currRow["su_dung"] = 1;
                        

                        // Automatic numbering applies only when DmdmInfo has a row for this table
                        // with increase_type 1 or 2. With type 2 and a current key, IncreaseCode
                        // derives the next code, which is kept only if it is non-empty and fits
                        // txtma_vv.MaxLength. If IncreaseCode returns 12 characters and MaxLength
                        // is 10, the code is discarded and GetNewMadm supplies one instead. Type 1
                        // goes straight to GetNewMadm.
                        DataRow[] rowFO = StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  (increase_type = 2 or increase_type = 1)");
                        if (rowFO.Length > 0)
                        {
                            if (!String.IsNullOrEmpty(StartUp.currSqlTableKey) && StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = 2").Length > 0)
                            {
                                string tempStr = LorlaNor.SysFunc.IncreaseCode(StartupBase.SysObj, StartUp.currSqlTableKey, StartUp.SqlTableKey, StartUp.sqlTableName);
                                if (!string.IsNullOrEmpty(tempStr) && tempStr.Length <= txtma_vv.MaxLength)
                                {
                                    currRow[StartUp.SqlTableKey] = tempStr;
                                }
                            }
                            // On a new row the key is still DBNull, whose ToString is "", so this
                            // falls through to GetNewMadm.
                            if (string.IsNullOrEmpty(currRow[StartUp.SqlTableKey].ToString().Trim()))
                                currRow[StartUp.SqlTableKey] = LorlaNor.SysFunc.GetNewMadm(StartupBase.SysObj, StartUp.sqlTableName);
                        }
                        // The row is added only after its key is assigned. If anything above
                        // throws, the table stays empty and the grids bind to it anyway.
                        newDataTable.Rows.Add(currRow);
                    }
                    catch (Exception ex)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                    break;
                case ActionTask.Edit:
                    try
                    {

                        // Lay danh sach
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        if (newDataTable.Rows.Count > 0)
                            OldRow = newDataTable.Copy();

                        //kiem tra xem key da duoc su dung o cac table khac hay chua
                        SqlCommand sqlCheck = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + StartUp.SqlTableKey);
                        sqlCheck.Parameters.Add("@ma_dm", System.Data.SqlDbType.Char).Value = StartUp.sqlTableName;
                        sqlCheck.Parameters.Add("@" + StartUp.SqlTableKey, System.Data.SqlDbType.Char).Value = StartUp.currSqlTableKey;
                        int number = (int)DalnoLio.Sql.ExcuteScalar(sqlCheck);
                        if (number <= 0)
                        {
                            if (txt0 != null) txt0.IsReadOnly = true;
                            TextBox txt = LorlaNor.SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableObjectName);
                            if (txt != null)
                            {
                                txt.SelectAll();
                                txt.Focus();
                            }
                        }
                        else txtma_vv.Text = txtma_vv.Text.Trim();
                    }
                    catch (Exception ex)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                    break;
                case ActionTask.View:
                    try
                    {
                        // Clearing this tells the caller that viewing changed nothing.
                        StartUp.LastEditTable = null;
                        //Lay danh sach
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);

                        ConfirmGV.ButtonType = 1;
                    }
                    catch (Exception ex)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                    break;
                // Copy loads the source record and replaces its key in Rows[0] with the same
                // numbering rules as Add. OldRow stays null, so saving goes through the insert
                // branch.
                case ActionTask.Copy:
                    try
                    {
                        // Lay danh sach
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);

                        DataRow[] rowFO = StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  (increase_type = 2 or increase_type = 1)");
                        if (rowFO.Length > 0)
                        {
                            if (!String.IsNullOrEmpty(StartUp.currSqlTableKey) && StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = 2").Length > 0)
                            {
                                string tempStr = LorlaNor.SysFunc.IncreaseCode(StartupBase.SysObj, StartUp.currSqlTableKey, StartUp.SqlTableKey, StartUp.sqlTableName);
                                if (!string.IsNullOrEmpty(tempStr) && tempStr.Length <= txtma_vv.MaxLength)
                                {
                                    newDataTable.Rows[0][StartUp.SqlTableKey] = tempStr;
                                }
                            }
                            if (string.IsNullOrEmpty(newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim()))
                                newDataTable.Rows[0][StartUp.SqlTableKey] = LorlaNor.SysFunc.GetNewMadm(StartupBase.SysObj, StartUp.sqlTableName);
                        }
                    }
                    catch (Exception ex)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                    break;
            }

            // Both grids share the same table, so edits in either tab land in the same row.
            gridMain.DataContext = newDataTable;
            gridSub.DataContext = newDataTable;

            // Queued at Background priority so it runs after the bindings have pushed values into
            // the lookup boxes. Each SearchInit is followed by that box's handler so the matching
            // name label is filled. Passing null arguments works because these handlers never read
            // them.
            this.Dispatcher.BeginInvoke(new Action(
            () =>
            {

                txtnh_vv1.SearchInit();
                txtnh_vv1_LostFocus(txtnh_vv1, null);

                txtnh_vv2.SearchInit();
                txtnh_vv2_PreviewLostFocus(txtnh_vv2, null);

                txtnh_vv3.SearchInit();
                txtnh_vv3_LostFocus(txtnh_vv3, null);

                txtma_dvcs.SearchInit();
                txtma_dvcs_PreviewKeyDown(txtma_dvcs, null);

            }
                          ), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Does nothing in View mode. Add and Copy insert the row with both creation and
        /// modification stamps; Edit updates it with modification stamps only. It has no try/catch,
        /// so an exception reaches ConfirmGridView_OnOk before that method can close the form.
        /// </summary>
        private void saveCustomer()
        {
            StartUp.LastEditTable = null;
            if (StartUp.currActionTask == ActionTask.View) return;
            // Commits the pending row edits in memory. The database write is done by the ListFunc
            // calls below.
            newDataTable.AcceptChanges();
            // The user id and name come from the first row of UserInfo and are written into the
            // audit columns.
            int v_user_id = Convert.ToInt16(StartupBase.SysObj.UserInfo.Rows[0]["user_id"]);
            string v_user_name = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();

            // The search string is computed only for tables that have a "search" column.
            if (newDataTable.Columns.Contains("search"))
                SysFunc.SetStrSearch(StartupBase.SysObj, StartUp.sqlTableName, ref newDataTable);

            // bac_vv is the level in the parent tree: 1 with no parent, otherwise the parent's
            // bac_vv plus 1, so a parent at level 2 gives 3.
            if (string.IsNullOrEmpty(newDataTable.Rows[0]["ma_vv_me"].ToString().Trim())) 
                newDataTable.Rows[0]["bac_vv"] = 1;
            else
            {
                string sql = string.Format("select bac_vv from {0} where ma_vv = @ma_vv_me", StartUp.sqlTableName);
                SqlCommand cmdBac = new SqlCommand(sql);
                cmdBac.Parameters.Add("@ma_vv_me", System.Data.SqlDbType.Char).Value = newDataTable.Rows[0]["ma_vv_me"].ToString().Trim();
                // If the scalar comes back as a plain null, Convert.ToInt32 yields 0 and the level
                // becomes 1.
                int bac = 1 + Convert.ToInt32(Sql.ExcuteScalar(cmdBac));
                newDataTable.Rows[0]["bac_vv"] = bac;
            }
            
            // vv_ct is 1 when a parent code is entered and 0 otherwise.
            if (string.IsNullOrEmpty(txtma_vv_me.Text.Trim())) newDataTable.Rows[0]["vv_ct"] = 0;
            else newDataTable.Rows[0]["vv_ct"] = 1;

            // The time column is stored separately as 24-hour text, for example "14:05:09".
            if (StartUp.currActionTask == ActionTask.Edit)
            {
                newDataTable.Rows[0]["date"] = System.DateTime.Now;
                newDataTable.Rows[0]["time"] = System.DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = v_user_id;
                newDataTable.Rows[0]["user_name"] = v_user_name;

                // The old and new rows are passed together to the update and then to
                // Dmlog.WriteF3, which records the change. With no OldRow, neither call is made.
                if (OldRow != null)
                {
                    ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], newDataTable.Rows[0], StartupBase.SysObj);
                    Dmlog.WriteF3(StartUp.sqlTableName, OldRow.Rows[0], newDataTable.Rows[0]);
                }
            }
            else
            {
                newDataTable.Rows[0]["date"] = System.DateTime.Now;
                newDataTable.Rows[0]["time"] = System.DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = v_user_id;
                newDataTable.Rows[0]["user_name"] = v_user_name;

                newDataTable.Rows[0]["date0"] = System.DateTime.Now;
                newDataTable.Rows[0]["time0"] = System.DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id0"] = v_user_id;
                newDataTable.Rows[0]["user_name0"] = v_user_name;

                // Reached for Add and Copy; the creation columns (date0, time0, user_id0,
                // user_name0) are filled only here.
                ListFunc.inserRowInDataBase(StartUp.sqlTableName, newDataTable.Rows[0], StartupBase.SysObj);
            }

            // Set only after the write calls return, so the caller sees the table only on a
            // completed save.
            StartUp.LastEditTable = newDataTable;
        }

        /// <summary>
        /// Checks run in a fixed order, and each one is guarded by isOk, so only the first failure
        /// is reported. A failure selects the first tab, shows a numbered message and focuses the
        /// offending field.
        /// </summary>
        private bool CheckValid()
        {
            bool isOk = true;
            #region check Valid

            #region MA_VV null
            if (isOk && txtma_vv.Text.Trim() == "")
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3595, "Chưa vào mã [" + StartUp.TableName + "]!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_vv.Focus();
                isOk = false;
            }
            #endregion

            #region Exists MA_VV
            if (isOk && txtma_vv.Text.Trim() != "")
            {
                // Returns the forbidden characters found in the code, or "" when there are none.
                string invalidCode = SysFunc.CheckInValidCode(StartupBase.SysObj, txtma_vv.Text.Trim());
                if (invalidCode != "" && isOk)
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(3600, "Mã không được chứa các ký tự [" + invalidCode + "]!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtma_vv.SelectAll();
                    txtma_vv.Focus();
                    isOk = false;
                }

                if (isOk)
                {
                    try
                    {
                        // For Add and Copy, any existing match counts as a duplicate. In Edit, a
                        // match counts only if the key differs from OldRow, so a record saved
                        // under its own unchanged key passes.
                        bool check = true;
                        if (isOk && StartUp.currActionTask == ActionTask.Edit)
                        {
                            check = false;
                            if (OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim() != newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim())
                                check = true;
                        }
                        // The query runs even when check is false; its result is then ignored.
                        SqlCommand sqlCheck = new SqlCommand("exec dbo.CheckExistListId @ma_dm, @" + StartUp.SqlTableKey);
                        sqlCheck.Parameters.Add("@ma_dm", System.Data.SqlDbType.Char).Value = StartUp.sqlTableName;
                        sqlCheck.Parameters.Add("@" + StartUp.SqlTableKey, System.Data.SqlDbType.Char).Value = txtma_vv.Text.Trim();
                        int number = (int)DalnoLio.Sql.ExcuteScalar(sqlCheck);
                        if (number > 0 && check)
                        {
                            TabInfor.SelectedIndex = 0;
                            ExMessageBox.Show(3605, "Mã đã có hoặc lồng nhau!", MessageBoxButton.OK,
                                              MessageBoxImage.Asterisk);
                            txtma_vv.SelectAll();
                            txtma_vv.Focus();
                            isOk = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A database error during the duplicate check blocks the save.
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                        isOk = false;
                    }
                }
            }
            #endregion

            #region TEN_VV null
            if (isOk && txtten_vv.Text.Trim() == "")
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3615, "Chưa vào tên [" + StartUp.TableName + "]!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtten_vv.Focus();
                isOk = false;
            }
            #endregion

            #region Check Ma_kh
            if (isOk && !txtma_kh.CheckLostFocus())
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3620, "Mã khách hàng không hợp lệ!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                isOk = false;
                txtma_kh.IsFocus = true;
            }
            #endregion

            #region Check Ma_bpkd
            if (isOk && !txtma_bpkd.CheckLostFocus())
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3625, "Bộ phận kinh doanh không hợp lệ!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                isOk = false;
                txtma_bpkd.IsFocus = true;
            }
            #endregion

            #region Check Ma_bpth
            if (isOk && !txtma_bpth.CheckLostFocus())
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3630, "Bộ phận thực hiện không hợp lệ!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                isOk = false;
                txtma_bpth.IsFocus = true;
            }
            #endregion

            #region Check ngay_vv1
            // A null value, or one whose text is not empty, must pass IsValueValid. A non-null
            // value with empty text skips this check.
            if (isOk && ((txtngay_vv1.Value == null || (txtngay_vv1.Value != null && txtngay_vv1.Value.ToString() != "")) && !txtngay_vv1.IsValueValid))
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3635, "Ngày bắt đầu không hợp lệ!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                isOk = false;
                txtngay_vv1.Focus();
                txtngay_vv1.SelectAll();
            }
            #endregion

            #region Check Ma_vv_me
            if (isOk && !txtma_vv_me.CheckLostFocus())
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3655, "Mã dự án mẹ không hợp lệ!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                isOk = false;
                txtma_vv_me.IsFocus = true;
            }

            // Kiem tra mã dự án mẹ
            if (isOk) 
            {
                // In Edit, a record that was level 1 and still has no parent skips CheckMavvMe.
                // Otherwise CheckMavvMe receives the old code (empty for Add and Copy), the new
                // code and the parent code. This block shows no message of its own.
                string old_ma = "";
                bool ok = true;
                if (StartUp.currActionTask == ActionTask.Edit)
                {
                    if (OldRow.Rows[0]["bac_vv"].ToString().Trim().Equals("1") && string.IsNullOrEmpty(txtma_vv_me.Text.Trim()))
                    ok = false;
                    old_ma = OldRow.Rows[0]["ma_vv"].ToString().Trim();
                }
                if (ok)
                    if (!StartUp.CheckMavvMe(old_ma, txtma_vv.Text.Trim(), txtma_vv_me.Text.Trim()))
                    {
                        TabInfor.SelectedIndex = 0;
                        txtma_vv_me.IsFocus = true;
                        isOk = false;
                    }
            }
            #endregion

            #region Check Nh_vv1
            if (isOk && !txtnh_vv1.CheckLostFocus())
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3660, "Phân nhóm 1 không hợp lệ!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                isOk = false;
                txtnh_vv1.IsFocus = true;
            }
            #endregion

            #region Check Nh_vv2
            if (isOk && !txtnh_vv2.CheckLostFocus())
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3665, "Phân nhóm 2 không hợp lệ!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                isOk = false;
                txtnh_vv2.IsFocus = true;
            }
            #endregion

            #region Check Nh_vv3
            if (isOk && !txtnh_vv3.CheckLostFocus())
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3670, "Phân nhóm 3 không hợp lệ!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                isOk = false;
                txtnh_vv3.IsFocus = true;
            }
            #endregion

            #endregion
            return isOk;
        }

        public void EnableEditMode(bool isEditMode)
        {
            this.FormInEditMode.IsEditMode = isEditMode;
        }

        /// <summary>
        /// View closes without saving. Other modes save only after CheckValid passes. Setting
        /// currActionTask to None before Close is what stops FormList_Closed from rolling the code
        /// back.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
            {
                this.IsCancel = false;
                this.Close();
            }
            else if (CheckValid())
            {
                saveCustomer();
                StartUp.currActionTask = ActionTask.None;
                this.IsCancel = false;
                this.Close();
            }
        }
        //Xuống dòng trong ghi chú
        private void txtghi_chu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.Return) && Keyboard.Modifiers == ModifierKeys.Alt)
            {
                var textbox = sender as TextBox;
                // Assigning SelectedText replaces the selection and leaves the new text selected.
                // The next two lines move the caret past it with nothing selected.
                textbox.SelectedText = Environment.NewLine;
                textbox.SelectionStart = textbox.SelectionStart + Environment.NewLine.Length;
                textbox.SelectionLength = 0;
            }
        }
        /// <summary>
        /// Enter normally moves focus to the next field. For the note box with Alt held, it returns
        /// false so the key stays with the box.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is TextBox && (sender as TextBox).Name == "txtghi_chu" &&
                Keyboard.Modifiers == ModifierKeys.Alt)
                return false;
            return base.IsEnterToPassObject(sender);
        }

        private void txtma_vv_GotFocus(object sender, RoutedEventArgs e)
        {
            // Trimming before SelectAll makes the selection cover just the code.
            txtma_vv.Text = txtma_vv.Text.Trim();
            txtma_vv.SelectAll();
        }

        private void txtma_tra_cuu_GotFocus(object sender, RoutedEventArgs e)
        {
            txtma_tra_cuu.Text = txtma_tra_cuu.Text.Trim();
            txtma_tra_cuu.SelectAll();
        }

        private void txtma_kh_LostFocus(object sender, RoutedEventArgs e)
        {
            // A null RowResult clears the label. Otherwise language "V" shows ten_kh and any other
            // language shows ten_kh2. The other lookup handlers below follow the same pattern with
            // their own columns.
            if (txtma_kh.RowResult == null) txtten_kh.Text = "";
            else txtten_kh.Text = StartupBase.M_LAN == "V" ? 
                txtma_kh.RowResult["ten_kh"].ToString()
                : txtma_kh.RowResult["ten_kh2"].ToString();
        }

        private void txtma_bpkd_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtma_bpkd.RowResult == null) txtten_bpkd.Text = "";
            else txtten_bpkd.Text = StartupBase.M_LAN == "V" ?
                                                      txtma_bpkd.RowResult["ten_bp"].ToString()
                                                      : txtma_bpkd.RowResult["ten_bp2"].ToString();
        }

        private void txtma_bpth_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtma_bpth.RowResult == null) txtten_bpth.Text = "";
            else txtten_bpth.Text = StartupBase.M_LAN == "V" ?
                                                      txtma_bpth.RowResult["ten_bpht"].ToString()
                                                      : txtma_bpth.RowResult["ten_bpht2"].ToString();
           
        }

        private void txtnh_vv1_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        private void txtnh_vv3_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        private void txtnh_vv2_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {

        }

        private void txtma_vv_me_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtma_vv_me.RowResult == null) txtten_vv_me.Text = "";
            else txtten_vv_me.Text = StartupBase.M_LAN == "V" ?
                                                      txtma_vv_me.RowResult["ten_vv"].ToString()
                                                      : txtma_vv_me.RowResult["ten_vv2"].ToString();
        }

        private void txttien0_LostFocus(object sender, RoutedEventArgs e)
        {
            // A cleared amount becomes 0 before the total is recomputed.
            if (txttien0.Value == null || txttien0.Value.ToString() == "") txttien0.Value = 0;
            UpdateMoney();
        }

        private void txtthue_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtthue.Value == null || txtthue.Value.ToString() == "") txtthue.Value = 0;
            UpdateMoney();
        }


        /// <summary>
        /// The total is amount plus tax, for example 1000 + 100 gives 1100. It is recomputed only
        /// from the LostFocus of these two boxes.
        /// </summary>
        private void UpdateMoney()
        {
            decimal tien0 = ParseDecimal(txttien0.Value, 0);
            decimal thue = ParseDecimal(txtthue.Value, 0);
            txttien.Value = tien0 + thue;
        }

        /// <summary>
        /// A null object parses the default's text. decimal.TryParse sets the result to 0 on
        /// failure, so unparsable text gives 0 rather than the default; callers pass 0, so both
        /// cases give 0.
        /// </summary>
        private decimal ParseDecimal(Object obj, decimal defaultvalue)
        {
            decimal valueDecimal = defaultvalue;
            decimal.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out valueDecimal);
            return valueDecimal;
        }

        private void txtdu_kh_yn_LostFocus(object sender, RoutedEventArgs e)
        {
            // Clearing the box restores the Add default of 0 in the row.
            if (txtdu_kh_yn.Text == "") newDataTable.Rows[0]["du_kh_yn"] = 0;
        }

        private void txtstatus_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtstatus.Text == "") newDataTable.Rows[0]["status"] = 0;
        }

        /// <summary>
        /// Any close that does not follow a successful save calls RollbackMadm, including closes
        /// from View, Cancel and Escape, because currActionTask is still set in those cases.
        /// </summary>
        private void FormList_Closed(object sender, EventArgs e)
        {
            if (StartUp.currActionTask != ActionTask.None)
                LorlaNor.SysFunc.RollbackMadm(StartupBase.SysObj, StartUp.sqlTableName);
            StartUp.currActionTask = ActionTask.None;
        }

        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            // Clearing LastEditTable tells the caller nothing was saved; Close then raises
            // FormList_Closed.
            LorlaNor.SysFunc.RollbackMadm(StartupBase.SysObj, StartUp.sqlTableName);
            StartUp.LastEditTable = null;
            this.Close();
        }



        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Escape is checked on key-up and only with no modifiers held. The form closes without
            // saving, and FormList_Closed still runs.
            if (Keyboard.Modifiers == ModifierKeys.None &&
                e.Key == Key.Escape)
            {
                StartUp.LastEditTable = null;
                this.Close();
            }
        }

        private void txtloai_vv_LostFocus(object sender, RoutedEventArgs e)
        {
            // Clearing the box restores the Add default of 1.
            if (txtloai_vv.Text == "") newDataTable.Rows[0]["loai_vv"] = 1;
        }

        private void txtdu_toan_nvl_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtdu_toan_nvl.Text == "") newDataTable.Rows[0]["du_toan_nvl"] = 1;
        }

        /// <summary>
        /// Fills the unit name label from RowResult and ignores its event arguments, which is why
        /// the load code can call it with null.
        /// </summary>
        private void txtma_dvcs_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (txtma_dvcs.RowResult == null) txtten_dvcs.Text = "";
            else txtten_dvcs.Text = StartupBase.M_LAN == "V" ?
                                                      txtma_dvcs.RowResult["ten_dvcs"].ToString()
                                                      : txtma_dvcs.RowResult["ten_dvcs2"].ToString();
        }

        private void btnDsDvcs_Click(object sender, RoutedEventArgs e)
        {
            // GetUnits receives the current text, and its result replaces the contents of the box.
            txtma_dvcs.Text = LorlaNor.SysFunc.GetUnits(txtma_dvcs.Text);
        }
    }
}
