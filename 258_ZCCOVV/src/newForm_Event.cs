/*
 * Drives a window that edits one record of a list table. On load it sizes and formats the input
 * boxes from the table's column metadata and system options. It then fills a one-row DataTable
 * according to the current action task (Add, Edit, View or Copy) and binds that table to the tab
 * control. Per-field handlers keep derived totals, lookup names and the currency box in step as
 * focus leaves each box. OK runs CheckValid, then saveCustomer writes the row and publishes it
 * through StartUp.LastEditTable. The action task is then reset, so FormList_Closed can tell a
 * saved close from an abandoned one.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using LordeVik;
using System.Data.SqlClient;
using System.Windows.Threading;
using Infragistics.Windows.Editors;

namespace ZCCOVV
{
    public partial class newForm : FormList
    {
        #region Khoi tao
        /// <summary>
        /// The table the form binds to. The load handler replaces it, and validation and saving
        /// read its first row.
        /// </summary>
        private DataTable newDataTable = new DataTable();
        /// <summary>
        /// A copy of the row as Edit loaded it, taken before any change. It stays null in the other
        /// modes and when the Edit load fails or finds no row. It supplies the stored key for the
        /// update and the old code and level for validation.
        /// </summary>
        private DataTable OldRow;
        /// <summary>
        /// The IsInEditMode resource object, looked up once in the constructor and later changed by
        /// EnableEditMode.
        /// </summary>
        private EditModeBindingObject FormInEditMode;

        public newForm()
        {
            InitializeComponent();
            // This must follow InitializeComponent so the resources declared in markup exist.
            // FindResource throws if the key is not found.
            FormInEditMode = (EditModeBindingObject)this.FindResource("IsInEditMode");
            // In View mode only an OK button is shown. The load handler sets this again.
            if (StartUp.currActionTask == ActionTask.View)
                ConfirmGV.ButtonType = ConfirmButtonType.Ok;
        }
        #endregion

        #region FormLoad
        /// <summary>
        /// Caps each text box at its column's length so typed values fit the table. Local amount
        /// boxes share the M_IP_TIEN format and the _nt boxes share M_IP_TIEN_NT.
        /// </summary>
        private void LoadForm()
        {
            DataTable tableInfo = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.sqlTableName);

            string m_ip_tien = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();
            string m_ip_tien_nt = StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString();
            
            txtma_vv.MaxLength = ListFunc.GetLengthColumn(tableInfo, "ma_vv");
            txtten_vv.MaxLength = ListFunc.GetLengthColumn(tableInfo, "ten_vv");
            txtten_vv2.MaxLength = ListFunc.GetLengthColumn(tableInfo, "ten_vv2");
            txtma_tra_cuu.MaxLength = ListFunc.GetLengthColumn(tableInfo, "ma_tra_cuu");
            txttien0.Format = m_ip_tien;
            txttien_nt0.Format = m_ip_tien_nt;
            txtthue.Format = m_ip_tien;
            txtthue_nt.Format = m_ip_tien_nt;
            txttien.Format = m_ip_tien;
            txttien_nt.Format = m_ip_tien_nt;
            txtghi_chu.MaxLength = ListFunc.GetLengthColumn(tableInfo, "ghi_chu");            

            this.Title = SysFunc.Cat_Dau(StartUp.titleWindow);
            // The label next to the local amounts shows the M_MA_NT0 option value.
            tbltien0.Text = StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
        }
        #endregion

        #region FormEvent
        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            // This must run before the Add and Copy branches, because they compare generated codes
            // against txtma_vv.MaxLength.
            LoadForm();

            // Finds the key box by the name "txt" plus the key column. The result is null when no
            // control has that name, which is why every later use is guarded.
            TextBox txtMaSt = SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableKey);
            if (txtMaSt != null)
            {
                txtMaSt.SelectAll();
                txtMaSt.Focus();
            }

            #region Process xml File
            // Each branch loads data through StartUp.GetRow and logs any exception instead of
            // rethrowing. The form therefore still opens and binds whatever newDataTable holds at
            // that point, which is the empty initial table if GetRow threw.
            switch (StartUp.currActionTask)
            {
                case ActionTask.Add:
                    try
                    {
                        // GetRow supplies the column schema. The new row is built from it and is
                        // only added to the table at the end of this branch.
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        DataRow newRow = newDataTable.NewRow();

                        // Amounts and flags start at 0, and su_dung starts at 1, so the bound
                        // boxes show numbers rather than empty values.
                        newRow["tien_nt0"] = 0;
                        newRow["tien0"] = 0;
                        newRow["thue_nt"] = 0;
                        newRow["thue"] = 0;
                        newRow["tien_nt"] = 0;
                        newRow["tien"] = 0;
                        newRow["du_kh_yn"] = 0;
                        newRow["status"] = 0;
                        newRow["su_dung"] = 1;
                        newRow["t_dt_sd"] = newRow["t_so_ch"] = 0;

                        // Automatic numbering runs only when the M_AUTO_LIST_NUM option is exactly
                        // "1". IncreaseCode is tried only when there is a current key and the
                        // DmdmInfo row for this table has increase_type 2. If the key is still
                        // blank after that, GetNewMadm assigns one.
                        if (StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                        {
                            if (!String.IsNullOrEmpty(StartUp.currSqlTableKey) &&
                                StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = 2").Length > 0)
                            {
                                string val = SysFunc.IncreaseCode(StartupBase.SysObj, StartUp.currSqlTableKey, StartUp.SqlTableKey,
                                    StartUp.sqlTableName);
                                // A generated code longer than the box is dropped. For example, 12
                                // characters against a MaxLength of 10 leaves the key empty, so
                                // the following blank check falls back to GetNewMadm.
                                if (!String.IsNullOrEmpty(val) && val.Length <= txtma_vv.MaxLength)
                                    newRow[StartUp.SqlTableKey] = val;
                            }
                            //Danh lai ma moi
                            if (String.IsNullOrEmpty(newRow[StartUp.SqlTableKey].ToString().Trim()))
                                newRow[StartUp.SqlTableKey] = SysFunc.GetNewMadm(StartupBase.SysObj,
                                    StartUp.sqlTableName);
                        }
                        // If any step above throws, this line is skipped and the table is bound
                        // with no row.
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
                            // The snapshot is taken before ma_vv is trimmed, so the later update
                            // is keyed on the value exactly as stored.
                            OldRow = newDataTable.Copy();
                            newDataTable.Rows[0]["ma_vv"] = newDataTable.Rows[0]["ma_vv"].ToString().Trim();
                        }
                        // Asks CheckDeleteListId for a count for this table and the current key.
                        // The cast to int throws if the scalar is not an int; the catch below logs
                        // that.
                        SqlCommand spCheckKeyInDetail =
                            new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + StartUp.SqlTableKey);
                        spCheckKeyInDetail.Parameters.Add("@ma_dm", SqlDbType.Char).Value =
                            StartUp.sqlTableName;
                        spCheckKeyInDetail.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value =
                            StartUp.currSqlTableKey;
                        int count = (int)StartupBase.SysObj.ExcuteScalar(spCheckKeyInDetail);

                        // When the count is zero or less, the key box becomes read-only and focus
                        // moves to txtma_tra_cuu. Otherwise the code stays editable.
                        if (count <= 0)
                        {
                            if (txtMaSt != null)
                                txtMaSt.IsReadOnly = true;
                            txtma_tra_cuu.SelectAll();
                            txtma_tra_cuu.Focus();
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
                        // Cleared so the caller sees no edited row after a view.
                        StartUp.LastEditTable = null;
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        // Covers the case where the task is set to View after construction.
                        ConfirmGV.ButtonType = ConfirmButtonType.Ok;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
                // The source row is kept with all its values and only its key is renumbered, under
                // the same rules as Add. OldRow is not set, so saveCustomer takes the insert path.
                // With automatic numbering off the copy keeps the source key, which CheckValid
                // checks with CheckExistListId.
                case ActionTask.Copy:
                    try
                    {
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        if (StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                        {
                            if (!String.IsNullOrEmpty(StartUp.currSqlTableKey) &&
                                StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = 2").Length > 0)
                            {
                                string val = SysFunc.IncreaseCode(StartupBase.SysObj, StartUp.currSqlTableKey, StartUp.SqlTableKey,
                                    StartUp.sqlTableName);
                                if (!String.IsNullOrEmpty(val) && val.Length <= txtma_vv.MaxLength)
                                    newDataTable.Rows[0][StartUp.SqlTableKey] = val;
                            }
                            //Danh lai ma moi
                            if (String.IsNullOrEmpty(newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim()))
                                newDataTable.Rows[0][StartUp.SqlTableKey] = SysFunc.GetNewMadm(StartupBase.SysObj,
                                    StartUp.sqlTableName);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
            }
            #endregion

            // gán DataRow vào các control bằng cách gán datacontext của main container
            TabInfor.DataContext = newDataTable;

            // Runs at Background priority, after the binding above has been applied. SearchInit
            // and the name handlers can therefore read the bound codes. The handlers are called
            // directly with null event arguments, which they never read, to fill the name labels.
            // EnableMaNTe then sets the currency box from the loaded amounts.
            this.Dispatcher.BeginInvoke(
                new Action(
                    delegate
                    {
                        txtnh_vv1.SearchInit();
                        txtnh_vv1_LostFocus(txtnh_vv1, null);
                        txtnh_vv2.SearchInit();
                        txtnh_vv2_PreviewLostFocus(txtnh_vv2, null);
                        txtnh_vv3.SearchInit();
                        txtnh_vv3_LostFocus(txtnh_vv3, null);
                        
                        EnableMaNTe();
                    }), System.Windows.Threading.DispatcherPriority.Background
            );

        }
        #endregion

        #region Save data

        /// <summary>
        /// LastEditTable is cleared first and assigned only after the database write succeeds. A
        /// View call or an exception partway through therefore leaves it null.
        /// </summary>
        private void saveCustomer()
        {
            StartUp.LastEditTable = null;
            if (StartUp.currActionTask == ActionTask.View)
                return;
            newDataTable.AcceptChanges();

            // Convert.ToInt16 throws an OverflowException for a user_id above 32767.
            int user_id = Convert.ToInt16(StartupBase.SysObj.UserInfo.Rows[0]["user_id"]);
            string user_name = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();

            // The search text is filled only when the table has a search column.
            if (newDataTable.Columns.Contains("search"))
                SysFunc.SetStrSearch(StartupBase.SysObj, StartUp.sqlTableName, ref newDataTable);

            // bac_vv is the record's level. With no parent it is 1; otherwise it is the parent's
            // level plus one, so a parent at level 2 gives 3. A null scalar converts to 0, which
            // gives level 1.
            if (String.IsNullOrEmpty(newDataTable.Rows[0]["ma_vv_me"].ToString().Trim()))
            {
                newDataTable.Rows[0]["bac_vv"] = 1;
            }
            else
            {
                // The table name is formatted into the SQL text, while the parent code is passed
                // as a parameter.
                string sql2 = string.Format("select bac_vv from {0} where ma_vv = @ma_vv_me", StartUp.sqlTableName);
                SqlCommand cmdBacVv = new SqlCommand(sql2);
                cmdBacVv.Parameters.Add("@ma_vv_me", SqlDbType.Char).Value =
                    newDataTable.Rows[0]["ma_vv_me"].ToString().Trim();
                int bac_vv = 1 + Convert.ToInt32(StartupBase.SysObj.ExcuteScalar(cmdBacVv));
                newDataTable.Rows[0]["bac_vv"] = bac_vv;
            }
            // An edit stamps only the change date, time and user. The update is located by
            // OldRow's key, so a row whose code was changed is still found. The update is skipped
            // when OldRow is null.
            if (StartUp.currActionTask == ActionTask.Edit)
            {
                //cập nhật ngưoi đọc thay đổi dữ liệu
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = user_id;
                newDataTable.Rows[0]["user_name"] = user_name;
               
                if (OldRow != null)
                    ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey,
                        OldRow.Rows[0], newDataTable.Rows[0], StartupBase.SysObj);
            }
            else
            {
                // An insert stamps both the change columns and the creation columns ending in 0
                // with the same moment and user.
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = user_id;
                newDataTable.Rows[0]["user_name"] = user_name;
                newDataTable.Rows[0]["date0"] = DateTime.Now;
                newDataTable.Rows[0]["time0"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id0"] = user_id;
                newDataTable.Rows[0]["user_name0"] = user_name;

                ListFunc.inserRowInDataBase(StartUp.sqlTableName, newDataTable.Rows[0], StartupBase.SysObj);
            }
            StartUp.LastEditTable = newDataTable;
        }

        #endregion

        #region Kiểm tra dữ liệu nhập
        /// <summary>
        /// Checks run in a fixed order, and each is guarded by valid, so only the first failure
        /// shows a message. Every failure switches to the first tab and focuses the offending box.
        /// The method returns true only when all checks pass.
        /// </summary>
        private bool CheckValid()
        {
            bool valid = true;

            if (valid && txtma_vv.Text.Trim() == "")
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3595, StartupBase.SysObj, "Chưa vào mã [" + StartUp.TableName + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                txtma_vv.Focus();
                valid = false;
            }

            if (valid && txtma_vv.Text.Trim() != "")
            {
                // A non-empty result lists the characters in the code that are not allowed, and it
                // is shown in the message.
                string checkCharacters = SysFunc.CheckInValidCode(StartupBase.SysObj, txtma_vv.Text);
                if (checkCharacters != "")
                {
                    if (valid)
                    {
                        TabInfor.SelectedIndex = 0;
                        ExMessageBox.Show(3600, StartupBase.SysObj, "Mã không được chứa các ký tự [" + checkCharacters + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtma_vv.SelectAll();
                        txtma_vv.Focus();
                        valid = false;
                    }
                }
                if (valid)
                {
                    try
                    {
                        // Add and Copy always reject a code that CheckExistListId reports. Edit
                        // rejects it only when the trimmed code differs from OldRow's, so
                        // re-saving an unchanged code does not collide with the record itself. The
                        // query still runs in Edit even when its result will be ignored.
                        bool mustCheck = true;
                        if (valid && StartUp.currActionTask == ActionTask.Edit)
                        {
                            mustCheck = false;
                            if (OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim() != newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim())
                                mustCheck = true;
                        }
                        SqlCommand spCheckKeyExist =
                                new SqlCommand("exec dbo.CheckExistListId @ma_dm, @" + StartUp.SqlTableKey);
                        spCheckKeyExist.Parameters.Add("@ma_dm", SqlDbType.Char).Value =
                            StartUp.sqlTableName;
                        spCheckKeyExist.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value =
                            txtma_vv.Text.Trim();
                        int count = (int)StartupBase.SysObj.ExcuteScalar(spCheckKeyExist);
                        if (count > 0)
                        {
                            if (mustCheck)
                            {
                                TabInfor.SelectedIndex = 0;
                                ExMessageBox.Show(3605, StartupBase.SysObj, "Mã đã có hoặc lồng nhau!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                                txtma_vv.SelectAll();
                                txtma_vv.Focus();
                                valid = false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A database error here is logged and counts as a validation failure, so
                        // nothing is saved.
                        ErrorLog.CatchMessage(ex);
                        valid = false;
                    }
                }
            }
            if (valid && txtten_vv.Text.Trim() == "")
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3615, StartupBase.SysObj, "Chưa vào tên [" + StartUp.TableName + "]!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtten_vv.Focus();
                valid = false;
            }
            // The lookup boxes (customer, two departments, currency, parent and the three groups)
            // are checked through their own CheckLostFocus.
            if (valid && !txtma_kh.CheckLostFocus())
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3620, StartupBase.SysObj, "Mã khách hàng không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                valid = false;
                txtma_kh.IsFocus = true;
            }

            if (valid && !txtma_bpkd.CheckLostFocus())
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3625, StartupBase.SysObj, "Bộ phận kinh doanh không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                valid = false;
                txtma_bpkd.IsFocus = true;
            }

            if (valid && !txtma_bpth.CheckLostFocus())
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3630, StartupBase.SysObj, "Bộ phận thực hiện không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                valid = false;
                txtma_bpth.IsFocus = true;
            }

            if (valid)
            {
                if ((txtngay_vv1.Value == null) || (txtngay_vv1.Value != null && txtngay_vv1.Value.ToString() != ""))
                    if (!txtngay_vv1.IsValueValid)
                    {
                        TabInfor.SelectedIndex = 0;
                        ExMessageBox.Show(3635, StartupBase.SysObj, "Ngày bắt đầu không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                        valid = false;
                        txtngay_vv1.Focus();
                        txtngay_vv1.SelectAll();
                    }
            }
            if (valid)
            {
                if ((txtngay_vv2.Value == null) || (txtngay_vv2.Value != null && txtngay_vv2.Value.ToString() != ""))
                    if (!txtngay_vv2.IsValueValid)
                    {
                        TabInfor.SelectedIndex = 0;
                        ExMessageBox.Show(3640, StartupBase.SysObj, "Ngày kết thúc không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                        valid = false;
                        txtngay_vv2.Focus();
                        txtngay_vv2.SelectAll();
                    }
            }
            //Nếu có dữ liệu phát sinh thì phải nhập mã ngoại tệ
            if (valid && txtma_nt.IsEnabled && txtma_nt.Text.Trim() == "")
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3645, StartupBase.SysObj, "Chưa vào mã ngoại tệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                valid = false;
                txtma_nt.IsFocus = true;
            }
            // A currency code that is enabled fails only when it has no matched row and
            // CheckLostFocus also fails.
            if (valid && txtma_nt.IsEnabled && txtma_nt.RowResult == null && !txtma_nt.CheckLostFocus())
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3650, StartupBase.SysObj, "Mã ngoại tệ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                valid = false;
                txtma_nt.IsFocus = true;
            }
            if (valid && !txtma_vv_me.CheckLostFocus())
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3655, StartupBase.SysObj, "Mã dự án mẹ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                valid = false;
                txtma_vv_me.IsFocus = true;
            }

            if (valid)
            {
                // ma_vv_old stays empty outside Edit.
                string ma_vv_old = "";
                bool checkMaMe = true;
                if (StartUp.currActionTask == ActionTask.Edit)
                {
                    // In Edit, a record that was at level 1 and still has no parent skips the
                    // parent check. Otherwise CheckMavvMe judges the old code, the new code and
                    // the parent together.
                    if (OldRow.Rows[0]["bac_vv"].ToString().Trim().Equals("1") 
                        && string.IsNullOrEmpty(txtma_vv_me.Text.Trim()))
                        checkMaMe = false;

                    ma_vv_old = OldRow.Rows[0]["ma_vv"].ToString().Trim();
                }
                   
                // This method shows no message for this failure itself; it only moves focus to the
                // parent box.
                if (checkMaMe && !StartUp.CheckMavvMe(ma_vv_old, txtma_vv.Text.Trim(), txtma_vv_me.Text.Trim()))
                {
                    TabInfor.SelectedIndex = 0;
                    txtma_vv_me.IsFocus = true;
                    valid = false;
                }

            }
            //Phan nhom 1
            if (valid && !txtnh_vv1.CheckLostFocus())
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3660, StartupBase.SysObj, "Phân nhóm 1 không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                valid = false;
                txtnh_vv1.IsFocus = true;
            }

            //Phan nhom 2
            if (valid && !txtnh_vv2.CheckLostFocus())
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3665, StartupBase.SysObj, "Phân nhóm 2 không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                valid = false;
                txtnh_vv2.IsFocus = true;
            }

            //Phan nhom 3
            if (valid && !txtnh_vv3.CheckLostFocus())
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(3670, StartupBase.SysObj, "Phân nhóm 3 không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                valid = false;
                txtnh_vv3.IsFocus = true;
            }
            return valid;
        }
        #endregion

        #region ConfirmGridView Control

        /// <summary>
        /// Sets the flag on the shared IsInEditMode resource object fetched in the constructor.
        /// </summary>
        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
            {
                // View mode only confirms. Nothing is saved, and currActionTask stays View, so
                // FormList_Closed rolls the code back.
                this.Close();
                return;
            }

            // If validation fails the window stays open with focus on the failing box.
            if (this.CheckValid())
            {
                this.saveCustomer();
                // Resetting the task here tells FormList_Closed that the record was saved, so it
                // skips RollbackMadm.
                StartUp.currActionTask = ActionTask.None; //Clear action
                this.Close();
            }
        }
        #endregion

        #region Các sự kiện mất lọc tiêu điểm
        /// <summary>
        /// Trims the padding from the code and selects it all, so typing replaces the whole code.
        /// </summary>
        private void txtma_vv_GotFocus(object sender, RoutedEventArgs e)
        {
            txtma_vv.Text = txtma_vv.Text.Trim();
            txtma_vv.SelectAll();
        }

        private void txtma_tra_cuu_GotFocus(object sender, RoutedEventArgs e)
        {
            txtma_tra_cuu.Text = txtma_tra_cuu.Text.Trim();
            txtma_tra_cuu.SelectAll();
        }

        /// <summary>
        /// Keeps the name label in step with the lookup. A null RowResult clears the label. M_LAN
        /// "V" shows ten_kh, and any other value shows ten_kh2.
        /// </summary>
        private void txtma_kh_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtma_kh.RowResult == null)
            {
                txtten_kh.Text = "";
                return;
            }

            txtten_kh.Text = StartupBase.M_LAN == "V" ? txtma_kh.RowResult["ten_kh"].ToString() : txtma_kh.RowResult["ten_kh2"].ToString();
        }

        /// <summary>
        /// Uses the same pattern as the customer name, reading the ten_bp or ten_bp2 column.
        /// </summary>
        private void txtma_bpkd_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtma_bpkd.RowResult == null)
            {
                txtten_bpkd.Text = "";
                return;
            }

            txtten_bpkd.Text = StartupBase.M_LAN == "V" ? txtma_bpkd.RowResult["ten_bp"].ToString() : txtma_bpkd.RowResult["ten_bp2"].ToString();
        }

        private void txtma_bpth_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtma_bpth.RowResult == null)
            {
                txtten_bpth.Text = "";
                return;
            }

            txtten_bpth.Text = StartupBase.M_LAN == "V" ? txtma_bpth.RowResult["ten_bp"].ToString() : txtma_bpth.RowResult["ten_bp2"].ToString();
        }

        /// <summary>
        /// Also called from the deferred load step to fill the group 1 name label.
        /// </summary>
        private void txtnh_vv1_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtnh_vv1.RowResult == null)
            {
                txtten_nh_vv1.Text = "";
                return;
            }

            txtten_nh_vv1.Text = StartupBase.M_LAN == "V" ? txtnh_vv1.RowResult["ten_nh"].ToString() : txtnh_vv1.RowResult["ten_nh2"].ToString();
        }

        private void txtnh_vv3_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtnh_vv3.RowResult == null)
            {
                txtten_nh_vv3.Text = "";
                return;
            }

            txtten_nh_vv3.Text = StartupBase.M_LAN == "V" ? txtnh_vv3.RowResult["ten_nh"].ToString() : txtnh_vv3.RowResult["ten_nh2"].ToString();
        }

        /// <summary>
        /// Wired as a preview handler, unlike the other group boxes; the deferred load step calls
        /// it directly as well.
        /// </summary>
        private void txtnh_vv2_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtnh_vv2.RowResult == null)
            {
                txtten_nh_vv2.Text = "";
                return;
            }
            txtten_nh_vv2.Text = StartupBase.M_LAN == "V" ? txtnh_vv2.RowResult["ten_nh"].ToString() : txtnh_vv2.RowResult["ten_nh2"].ToString();
        }
        /// <summary>
        /// Shows the parent record's ten_vv or ten_vv2.
        /// </summary>
        private void txtma_vv_me_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtma_vv_me.RowResult == null)
            {
                txtten_vv_me.Text = "";
                return;
            }

            txtten_vv_me.Text = StartupBase.M_LAN == "V" ? txtma_vv_me.RowResult["ten_vv"].ToString() : txtma_vv_me.RowResult["ten_vv2"].ToString();
        }
        #endregion

        #region Tính toán công thực

        /// <summary>
        /// A cleared amount becomes 0 before the total is recomputed. Foreign amounts also
        /// re-evaluate whether a currency code is required.
        /// </summary>
        private void txttien_nt0_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txttien_nt0.Value == null || txttien_nt0.Value.ToString() == "")
                txttien_nt0.Value = 0;

            UpdateMoney_NT();
            EnableMaNTe();
        }

        /// <summary>
        /// Local amounts only recompute the local total; they do not affect the currency box.
        /// </summary>
        private void txttien0_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txttien0.Value == null || txttien0.Value.ToString() == "")
                txttien0.Value = 0;

            UpdateMoney();
        }

        private void txtthue_nt_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtthue_nt.Value == null || txtthue_nt.Value.ToString() == "")
                txtthue_nt.Value = 0;

            UpdateMoney_NT();
            EnableMaNTe();
        }

        private void txtthue_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtthue.Value == null || txtthue.Value.ToString() == "")
                txtthue.Value = 0;

            UpdateMoney();
        }

        /// <summary>
        /// The foreign total is recomputed from its parts elsewhere, so leaving it only
        /// re-evaluates the currency box.
        /// </summary>
        private void txttien_nt_LostFocus(object sender, RoutedEventArgs e)
        {

            EnableMaNTe();
        }

        /// <summary>
        /// Nếu dữ liệu phát sinh có phát sinh thì ngoại tệ 
        /// phải được kích hoạt để nhập vào
        /// </summary>
        private void EnableMaNTe()
        {
            // The three foreign amounts are summed, including the total. For example, 0 + 0 + 0
            // disables the currency box and clears its text, while 100 + 10 + 110 enables it.
            // CheckValid then requires a code only while the box is enabled.
            decimal keyvalue = txttien_nt0.nValue + txtthue_nt.nValue + txttien_nt.nValue;

            txtma_nt.IsEnabled = keyvalue != 0;
            if (keyvalue == 0)
                txtma_nt.Text = "";
        }

        /// <summary>
        /// Tinh thành tiền
        /// </summary>
        private void UpdateMoney()
        {
            // For example, an amount of 1000 and tax of 100 give a total of 1100.
            decimal amount0 = ParseDecimal(txttien0.Value, 0);
            decimal vat = ParseDecimal(txtthue.Value, 0);
            txttien.Value = amount0 + vat;
        }

        /// <summary>
        /// Tinh thành tiền NT
        /// </summary>
        private void UpdateMoney_NT()
        {
            decimal amount0 = ParseDecimal(txttien_nt0.Value, 0);
            decimal vat = ParseDecimal(txtthue_nt.Value, 0);
            txttien_nt.Value = amount0 + vat;
        }

        /// <summary>
        /// Chuyển đổi obj sang decimal nếu không được trả về giá trị mặc định
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="defaultvalue"></param>
        /// <returns></returns>
        private decimal ParseDecimal(object obj, decimal defaultvalue)
        {

            decimal result = defaultvalue;
            // For a null object the default's own text is parsed. For text that does not parse,
            // TryParse writes 0 into result, so 0 is returned whatever default is given.
            Decimal.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out result);
            return result;
        }

        #endregion     

        #region Sự kiện lost focus
        /// <summary>
        /// An empty box writes 0 straight into the bound row, so the flag column holds a number.
        /// </summary>
        private void txtdu_kh_yn_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtdu_kh_yn.Text == "")
                newDataTable.Rows[0]["du_kh_yn"] = 0;
        }

        private void txtstatus_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtstatus.Text == "")
                newDataTable.Rows[0]["status"] = 0;
        }

        private void FormList_Closed(object sender, EventArgs e)
        {
			// This covers Escape, View and the window's close box. Cancel has already rolled
			// back and still reaches this point.
			if (StartUp.currActionTask != ActionTask.None)
				SysFunc.RollbackMadm(StartupBase.SysObj, StartUp.sqlTableName);

            // Runs after every close, so the next action starts from None.
            StartUp.currActionTask = ActionTask.None; //Clear action
        }

		/// <summary>
		/// Rolls back the generated code and clears the published row before closing. The Closed
		/// handler still runs afterwards.
		/// </summary>
		private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
		{
		    SysFunc.RollbackMadm(StartupBase.SysObj, StartUp.sqlTableName);
		    StartUp.LastEditTable = null;
			this.Close();
		}

	    /// <summary>
	    /// A window-level preview handler, so it sees Escape even while a child box has focus.
	    /// </summary>
	    private void FormList_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Nếu chỉ có Escape được bấm xuống
			if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None 
                && e.Key == System.Windows.Input.Key.Escape)
			{
			    // Escape closes without saving. The task is still set, so FormList_Closed performs
			    // the rollback.
			    StartUp.LastEditTable = null;
				this.Close();
			}
		}

        private void txtma_nt_LostFocus(object sender, RoutedEventArgs e)
        {
            // An exact, case-sensitive match against M_MA_NT0 disables both foreign amount boxes
            // and zeroes all three foreign amounts.
            bool isMaNte0 = txtma_nt.Text.Equals(StartupBase.M_MA_NT0);
            
            txttien_nt0.IsEnabled = (isMaNte0 ? false : true);
            txtthue_nt.IsEnabled = (isMaNte0 ? false : true);
            if (isMaNte0)
                txttien_nt0.Value = txtthue_nt.Value = txttien_nt.Value = 0;
        }

        private void txtsu_dung_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty su_dung box becomes "0" rather than staying blank.
            if (String.IsNullOrEmpty(txtsu_dung.Text.Trim()))
                txtsu_dung.Text = "0";
        }

        #endregion
    }
}
