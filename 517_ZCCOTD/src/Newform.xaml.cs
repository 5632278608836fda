/*
 * A WPF form for adding, editing or viewing one record of the table named by StartUp.sqlTableName;
 * the caller supplies the record in newDataTable. On Loaded, it sizes and formats the input boxes
 * from the table's columns and the system options. For Add it builds a default row; for Edit and
 * View it keeps a detached copy of the first row in OldRow. The grid is then bound to
 * newDataTable. OK runs CheckValid, which checks required fields and asks the database whether the
 * key is already taken, and then save inserts the row or updates it by its old key. Focus handlers
 * keep sl_td3 equal to sl_td1 times sl_td2, and the _nt amount equal to sl_td1 times sl_td2_nt.
 */
using System;
using System.Data;
using System.Windows;
using JalroTra;
using LordeVik;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using SmReport;

namespace ZCCOTD
{
    public partial class newForm : FormList
    {
        /// <summary>
        /// Filled by the caller before the form loads. Add appends the new row to it, Edit and View
        /// work on Rows[0], and it is set to null after a successful save.
        /// </summary>
        public DataTable newDataTable;
        /// <summary>
        /// Stays null for Add. For Edit and View it holds the record's values as they were on load;
        /// CheckValid uses it to skip uniqueness queries when the key is unchanged, and save uses
        /// it as the old key.
        /// </summary>
        private DataRow OldRow = null;
        /// <summary>
        /// Taken from the resource "IsInEditMode"; the constructor sets IsEditMode to true and
        /// Loaded resets it from the current task.
        /// </summary>
        private EditModeBindingObject FormInEditMode;

        public newForm()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            DisplayLanguage = StartupBase.M_LAN;
            SysFunc.LoadIcon(this);
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            FormInEditMode.IsEditMode = true;
            // Shows the base currency code StartupBase.M_MA_NT0 next to the amount fields.
            tblvnd.Text = StartupBase.M_MA_NT0;
        }

        /// <summary>
        /// Each value is recorded by the matching GotFocus handler, and the LostFocus handlers
        /// compare against it so they recompute only when the field was actually changed.
        /// </summary>
        private decimal sl_td1;
        private decimal sl_td2;
        private decimal sl_td2_nt;
        private decimal sl_td3;
        private decimal sl_td3_nt;

        /// <summary>
        /// Treats a blank currency as the base currency. When the currency equals the base, the
        /// foreign price, amount and tax boxes become read-only. LoadForm calls this with txtma_nt
        /// as the sender, so the sender must be an AutoCompleteTextBox.
        /// </summary>
        private void newForm_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            string currentTrang_thai = (sender as AutoCompleteTextBox).Text.Trim();
            if (currentTrang_thai == "") currentTrang_thai = StartupBase.M_MA_NT0;

            txtsl_td2_nt.IsReadOnly = currentTrang_thai == StartupBase.M_MA_NT0;
            txtsl_td3_nt.IsReadOnly = currentTrang_thai == StartupBase.M_MA_NT0;
            txtthue_nt.IsReadOnly = currentTrang_thai == StartupBase.M_MA_NT0;
        }

        private void LoadForm()
        {
            // The options hold display format strings for money, foreign money, quantity, price
            // and foreign price, which are assigned to the numeric boxes below.
            var m_ip_tien = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();
            var m_ip_tien_nt = StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString();
            var m_ip_sl = StartupBase.SysObj.GetOption("M_IP_SL").ToString();
            var m_ip_gia = StartupBase.SysObj.GetOption("M_IP_GIA").ToString();
            var m_ip_gia_nt = StartupBase.SysObj.GetOption("M_IP_GIA_NT").ToString();
            var dt = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.sqlTableName);
            // The upper bound is made of as many 9s as the column length; for a length of 4 the
            // mask string becomes {number:1-9999}.
            txtma_tra_cuu.Mask = "{number:1-" + new string('9', ListFunc.GetLengthColumn(dt, "ma_tra_cuu")) + "}";
            txtma_td.MaxLength = ListFunc.GetLengthColumn(dt, "ma_td4");
            txtten_td.MaxLength = ListFunc.GetLengthColumn(dt, "ten_td");
            txtten_td2.MaxLength = ListFunc.GetLengthColumn(dt, "ten_td2");
            txtdvt.MaxLength = ListFunc.GetLengthColumn(dt, "ten_td2");
            txtsl_td1.Format = m_ip_sl;
            txtthue_tt_nt.Format = txttien_nt.Format = txtthue_nt.Format = txtsl_td3_nt.Format = m_ip_tien_nt;
            txtsl_td2_nt.Format =
                m_ip_gia_nt;
            txtthue_tt.Format = txttien.Format = txtthue.Format = txtsl_td3.Format = m_ip_tien;
            txtsl_td2.Format = m_ip_gia;
            // Sets the read-only state for whatever currency the form opens with.
            newForm_PreviewLostFocus(txtma_nt, null);
            // This is queued at Background priority while Loaded is still running, so it runs
            // after gridMain gets its DataContext and the bound values appear. The sl_* baselines
            // then match the loaded row, and the first LostFocus does not recompute anything.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                this.txtsl_td1_GotFocus(null, null);
                this.txtsl_td2_GotFocus(null, null);
                this.txtsl_td2_nt_GotFocus(null, null);
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Loaded: configures the boxes, prepares the row for the current task, binds the grid, and
        /// then fills the lookup descriptions.
        /// </summary>
        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            // Fields stay editable for Add and Edit; only View turns edit mode off.
            FormInEditMode.IsEditMode = StartUp.currActionTask != ActionTask.View;
            LoadForm();
            try
            {
                txtma_tra_cuu.Focus();
                switch (StartUp.currActionTask)
                {
                    case ActionTask.Add:
                    {
                        var newRow = newDataTable.NewRow();
                        // Takes the highest ma_tra_cuu, as an int, among rows whose ma_vv starts
                        // with StartUp.ma_td1. With no such rows the result is DBNull and the
                        // number is 1; a maximum of 7 gives 8.
                        var sqlSecond = new System.Data.SqlClient.SqlCommand("select max(cast(ma_tra_cuu as int)) from " +
                                                                             StartUp.sqlTableName + " WHERE ma_vv LIKE @ma_vv");
                        sqlSecond.Parameters.AddWithValue("@ma_vv", StartUp.ma_td1.Trim() + "%");
                        var maxId = StartupBase.SysObj.ExcuteScalar(sqlSecond);
                        if (maxId == DBNull.Value)
                            newRow["ma_tra_cuu"] = 1;
                        else
                        {
                            int i = 1;
                            // If the text does not parse, TryParse sets i to 0, so the new number
                            // becomes 1.
                            int.TryParse(maxId.ToString(), out i);
                            newRow["ma_tra_cuu"] = i + 1;
                        }
                        // When M_AUTO_LIST_NUM is "1", an automatic code is tried for ma_td4.
                        // IncreaseCode is used only when dmtd4 has increase_type 2, with quotes
                        // doubled inside its filter. Its result is kept only if it is non-empty
                        // and fits txtma_td.MaxLength.
                        if (StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                        {
                            if (StartupBase.SysObj.DmdmInfo.Select("ma_dm like 'dmtd4' and  increase_type = 2").Length > 0)
                            {
                                var crMadm = SysFunc.IncreaseCode(StartupBase.SysObj, StartUp.currSqlTableKey, "ma_td4", "dmtd4", string.Format("ma_vv = N'{0}' AND ma_dvcs LIKE N'{1}%'", StartUp.ma_td1.Trim().Replace("'", "''"), StartUp.Ma_dvcs.Trim().Replace("'", "''")));
                                if (!string.IsNullOrEmpty(crMadm) && crMadm.Length <= txtma_td.MaxLength) newRow["ma_td4"] = crMadm;
                            }
                            // If IncreaseCode did not fill ma_td4, the code falls back to
                            // GetNewMadm.
                            if (string.IsNullOrEmpty(newRow["ma_td4"].ToString().Trim()))
                                newRow["ma_td4"] = SysFunc.GetNewMadm(StartupBase.SysObj, StartUp.sqlTableName);
                        }
                        newRow["ma_vv"] = StartUp.ma_td1;
                        newRow["ma_dvcs"] = StartUp.Ma_dvcs;

                        object _zero;
                        // The assignments chain from right to left, so _zero takes the value 0 and
                        // every column on these lines gets that value. The last assignment changes
                        // _zero to 1, so only kieu_ct and status start at 1.
                        newRow["sl_td1"] = newRow["sl_td2"] = newRow["sl_td3"] = newRow["thue"] = _zero = 0;
                        newRow["sl_td2_nt"] = newRow["sl_td3_nt"] = newRow["thue_nt"] = _zero;
                        newRow["sl_th"] = newRow["tien"] = newRow["thue_tt"] = _zero;
                        newRow["tien_nt"]=newRow["thue_tt_nt"] = _zero;
                        newRow["kieu_ct"] = newRow["status"] = _zero=1;

                        // save writes Rows[0], which is this row only if newDataTable arrived
                        // empty.
                        newDataTable.Rows.Add(newRow);
                        OldRow = null;
                        break;
                    }
                    case ActionTask.Edit:
                        // The code is trimmed before the snapshot, so the bound box and OldRow
                        // both hold the code without padding.
                        newDataTable.Rows[0]["ma_td4"] = newDataTable.Rows[0]["ma_td4"].ToString().Trim();
                        // Copying the whole table detaches the snapshot, so edits to the bound row
                        // do not reach OldRow.
                        OldRow = newDataTable.Copy().Rows[0];
                        // In Edit, the quantity, price, amount, currency, date and note fields are
                        // locked, while the sequence, code and name fields stay editable.
                        txtsl_td1.IsReadOnly = true;
                        txtsl_td2_nt.IsReadOnly = true;
                        txtsl_td2.IsReadOnly = true;
                        txtma_nt.IsReadOnly = true;
                        txtsl_td3_nt.IsReadOnly = true;
                        txtsl_td3.IsReadOnly = true;
                        txtngay_hl.IsReadOnly = true;
                        txtghi_chu.IsReadOnly = true;

                        break;
                    case ActionTask.View:
                        newDataTable.Rows[0]["ma_td4"] = newDataTable.Rows[0]["ma_td4"].ToString().Trim();
                        OldRow = newDataTable.Copy().Rows[0];
                        txtsl_td1.IsReadOnly = true;
                        txtsl_td2_nt.IsReadOnly = true;
                        txtsl_td2.IsReadOnly = true;
                        txtma_nt.IsReadOnly = true;
                        txtsl_td3_nt.IsReadOnly = true;
                        txtsl_td3.IsReadOnly = true;
                        txtngay_hl.IsReadOnly = true;
                        txtghi_chu.IsReadOnly = true;
                        ConfirmGV.ButtonType = 1;
                        // Runs after the pending focus on txtma_tra_cuu, so in view mode focus
                        // ends on the confirm buttons.
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            ConfirmGV.ButtonType = 1;
                            ConfirmGV.Focus();
                        }), System.Windows.Threading.DispatcherPriority.Background);
                        break;
                }

                // The grid is bound only after the row has been prepared, so the controls see the
                // defaults or the trimmed code.
                gridMain.DataContext = newDataTable;
                // Deferred so SearchInit runs after binding has put the codes into the lookup
                // boxes. The handlers then fill the project and unit description labels.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(() =>
                    {
                        txtma_td1.SearchInit();
                        txtma_td1_LostFocus(txtma_td1, null);
                        txtma_dvcs.SearchInit();
                        txtma_dvcs_PreviewLostFocus(txtma_dvcs, null);
                    }));

            }
            catch (Exception ex)
            {
                // Any exception during loading is logged, and the form stays open.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// SetStrSearch runs on the table before AcceptChanges. In Edit the row is found in the
        /// database by OldRow's ma_td4 and ma_vv, so a changed key still locates the stored record;
        /// if OldRow is null nothing is written. Every other task inserts Rows[0].
        /// </summary>
        private void save()
        {
            SysFunc.SetStrSearch(StartupBase.SysObj, "dmtd4", ref newDataTable);
            newDataTable.AcceptChanges();
            if (StartUp.currActionTask == ActionTask.Edit)
            {
                if (OldRow != null)
                {
                    ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, "ma_td4;ma_vv", OldRow, newDataTable.Rows[0], StartupBase.SysObj);
                }
            }
            else
                ListFunc.inserRowInDataBase(StartUp.sqlTableName, newDataTable.Rows[0], StartupBase.SysObj);
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure. Each failure switches to the
        /// first tab, shows a numbered message, focuses the field, and returns false.
        /// </summary>
        private bool CheckValid()
        {
            if (txtma_tra_cuu.Text.Trim() == "")
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(30, StartupBase.SysObj, "Chưa vào số thứ tự!", 
                    "Xac nhan nhap lieu",MessageBoxButton.OK,MessageBoxImage.Asterisk);
                txtma_tra_cuu.Focus();
                return false;
            }
            if (txtma_td.Text.Trim() == "")
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(41, StartupBase.SysObj, "Chưa vào mã dự toán!", 
                    "Xac nhan nhap lieu",MessageBoxButton.OK,MessageBoxImage.Asterisk);
                txtma_td.Focus();
                return false;
            }
            if (txtten_td.Text.Trim() == "")
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(50, StartupBase.SysObj, "Chưa vào tên chỉ tiêu dự toán!", 
                    "Xac nhan nhap lieu",MessageBoxButton.OK,MessageBoxImage.Asterisk);
                txtten_td.Focus();
                return false;
            }
            if (txtma_td1.Text.Trim() == "")
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(60, StartupBase.SysObj, "Chưa vào mã dự án!", 
                    "Xac nhan nhap lieu",MessageBoxButton.OK,MessageBoxImage.Asterisk);
                txtma_td1.IsFocus = true; 
                return false;
            }
            // The currency is required only when AllowEmty is false, which txtma_nt_GotFocus sets
            // whenever a foreign amount is non-zero.
            if (!txtma_nt.AllowEmty && string.IsNullOrEmpty(txtma_nt.Text.Trim()))
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(70, StartupBase.SysObj, "Chưa vào mã ngoại tệ!",
                    "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_nt.IsFocus = true; 
                return false;
            }
            if(!txtngay_hl.IsValueValid)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(71, StartupBase.SysObj, "Ngày bắt đầu không hợp lệ!",
                    "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_hl.Focus();
                return false;
            }

            string sttNew = txtma_tra_cuu.Text.Trim();
            string ma_azipNew = txtma_td1.Text.Trim();
            // The database is queried only for a new row, or when the sequence number or project
            // differs from OldRow. For example, an Edit that keeps sequence 5 under the same
            // project skips the query, which would otherwise count the record itself.
            if (OldRow == null || !(sttNew.Equals(OldRow["ma_tra_cuu"].ToString().Trim()) && ma_azipNew.Equals(OldRow["ma_vv"].ToString().Trim())))
            {
                string sqlFirstStt =
                    "select count(1) from " + StartUp.sqlTableName + " where ma_tra_cuu = @ma_tra_cuu" +
                    " and ma_vv = @ma_vv";
                var cmdStt = new System.Data.SqlClient.SqlCommand(sqlFirstStt);
                cmdStt.Parameters.AddWithValue("@ma_tra_cuu", sttNew);
                cmdStt.Parameters.AddWithValue("@ma_vv", ma_azipNew);
                // A count above zero means another row already uses this sequence number in the
                // project.
                int countStt = Convert.ToInt32(StartupBase.SysObj.ExcuteScalar(cmdStt));
                if (countStt > 0)
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(80, StartupBase.SysObj, "Số thứ tự đã có!", "Xac nhan nhap lieu",MessageBoxButton.OK,MessageBoxImage.Asterisk);
                    txtma_tra_cuu.Focus();
                    return false;
                }
            }
            string maAzipNew = txtma_td.Text.Trim();
            // The same rule applies to the code ma_td4 within the project: the query runs only for
            // a new row or a changed code or project.
            if (OldRow == null || !(maAzipNew.Equals(OldRow["ma_td4"].ToString().Trim()) && ma_azipNew.Equals(OldRow["ma_vv"].ToString().Trim())))
            {
                string sqlFirst =
                    "select count(1) from " + StartUp.sqlTableName + " where ma_td4 = @ma_td4 AND ma_vv LIKE @ma_vv";
                var cmdMa = new System.Data.SqlClient.SqlCommand(sqlFirst);
                cmdMa.Parameters.AddWithValue("@ma_td4", maAzipNew);
                cmdMa.Parameters.AddWithValue("@ma_vv", ma_azipNew);
                int countMa = Convert.ToInt32(StartupBase.SysObj.ExcuteScalar(cmdMa));
                if (countMa > 0)
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(90, StartupBase.SysObj, "Mã đã có!", "Xac nhan nhap lieu",MessageBoxButton.OK,MessageBoxImage.Asterisk);
                    txtma_td.Focus();
                    return false;
                }
            }

            // Uses the untrimmed currency text, so this check applies regardless of AllowEmty. It
            // rejects foreign amounts when no currency has been entered.
            if (txtma_nt.Text.Equals("") &&
                (txtsl_td2_nt.nValue != 0 || txtsl_td3_nt.nValue != 0 || txtthue_nt.nValue != 0 ||
                 txttien_nt.nValue != 0 || txtthue_tt_nt.nValue != 0))
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(100, StartupBase.SysObj, "Chưa vào mã ngoại tệ!", "Xac nhan nhap lieu",MessageBoxButton.OK,MessageBoxImage.Asterisk);
                txtma_nt.IsFocus = true; 
                return false;
            }
            return true;
        }
        #region ========== EVENTS ==========


        #region ========== BUTTON CLICK EVENTS ==========

        #region --- btn Ok & Cancel ---

        /// <summary>
        /// In View the form just closes. Otherwise it saves only after validation passes, then
        /// clears currActionTask and newDataTable before closing.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // View returns before validation and save, leaving currActionTask and newDataTable
            // unchanged.
            if (StartUp.currActionTask == ActionTask.View)
            {
                this.Close();
                return;
            }
            if (CheckValid())
            {
                save();
                StartUp.currActionTask = ActionTask.None;
                newDataTable = null;
                this.Close();
            }
        }

        /// <summary>
        /// Closes without saving. Any edits, and the appended Add row, stay in newDataTable.
        /// </summary>
        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion --- btn Ok & Cancel ---

        #endregion ========== BUTTON CLICK EVENTS ==========

        #region ========== GotFocus & LostFocus ==========

        private void txtstt_GotFocus(object sender, RoutedEventArgs e)
        {
            txtma_tra_cuu.SelectAll();
        }

        private void txtma_td1_LostFocus(object sender, RoutedEventArgs e)
        {
            // Chooses the ten_vv column when the language is "V" and ten_vv2 otherwise; with no
            // lookup row the label is cleared.
            tblma_td1_des.Text = txtma_td1.RowResult == null ? "" : txtma_td1.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_vv" : "ten_vv2"].ToString();
        }

        /// <summary>
        /// Entering the currency box makes it required whenever any foreign field holds a non-zero
        /// value.
        /// </summary>
        private void txtma_nt_GotFocus(object sender, RoutedEventArgs e)
        {
            if (txtsl_td2_nt.nValue != 0 || txtsl_td3_nt.nValue != 0 || txtthue_nt.nValue != 0 ||
                txttien_nt.nValue != 0 || txtthue_tt_nt.nValue != 0) txtma_nt.AllowEmty = false; else txtma_nt.AllowEmty = true;
        }

        /// <summary>
        /// Fills the unit name label from the lookup row in the display language, or clears it if
        /// there is no row.
        /// </summary>
        private void txtma_dvcs_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            tblten_dvcs.Text = txtma_dvcs.RowResult == null ? "" : txtma_dvcs.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_dvcs" : "ten_dvcs2"].ToString();
        }
        #endregion ========== GotFocus & LostFocus ==========


        #region ========== MASKED TEXTBOX ==========
        #region --- txtkieu_ct ---

        /// <summary>
        /// A blank kieu_ct is put back to 1, the same value Add uses.
        /// </summary>
        private void txtkieu_ct_PreviewLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtkieu_ct.Text.Trim()))
            {
                txtkieu_ct.Text = "1";
            }
        }

        #endregion --- txtkieu_ct ---

        #region --- txtstatus ---

        /// <summary>
        /// A blank status is put back to 1, the same value Add uses.
        /// </summary>
        private void txtstatus_PreviewLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtstatus.Text.Trim()))
            {
                txtstatus.Text = "1";
            }
        }

        #endregion --- txtstatus ---
        #endregion ========== MASKED TEXTBOX ==========

        #region ========== GRID ==========

        /// <summary>
        /// When the base currency is chosen, the five foreign fields are disabled, taken out of the
        /// tab order and set to zero. Any other currency enables them again but leaves their values
        /// as they are.
        /// </summary>
        private void txtma_nt_PreviewLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtma_nt.Text.Equals(StartupBase.M_MA_NT0))
            {
                txtsl_td2_nt.IsEnabled = false;
                txtsl_td3_nt.IsEnabled = false;
                txtthue_nt.IsEnabled = false;
                txttien_nt.IsEnabled = false;
                txtthue_tt_nt.IsEnabled = false;
                txtsl_td2_nt.IsTabStop = false;
                txtsl_td3_nt.IsTabStop = false;
                txtthue_nt.IsTabStop = false;
                txttien_nt.IsTabStop = false;
                txtthue_tt_nt.IsTabStop = false;
                txtsl_td2_nt.Value = 0;
                txtsl_td3_nt.Value = 0;
                txtthue_nt.Value = 0;
                txttien_nt.Value = 0;
                txtthue_tt_nt.Value = 0;
            }
            else
            {
                txtsl_td2_nt.IsEnabled = true;
                txtsl_td3_nt.IsEnabled = true;
                txtthue_nt.IsEnabled = true;
                txttien_nt.IsEnabled = true;
                txtthue_tt_nt.IsEnabled = true;
                txtsl_td2_nt.IsTabStop = true;
                txtsl_td3_nt.IsTabStop = true;
                txtthue_nt.IsTabStop = true;
                txttien_nt.IsTabStop = true;
                txtthue_tt_nt.IsTabStop = true;
            }
        }

        /// <summary>
        /// Skipped if the quantity is unchanged since focus, so a hand-entered amount survives.
        /// Otherwise both amounts are recomputed: for example, a quantity of 3 at a price of 12.5
        /// gives 37.5 before rounding with M_ROUND, and the foreign amount is rounded with
        /// M_ROUND_NT.
        /// </summary>
        private void txtsl_td1_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtsl_td1.nValue == sl_td1) return;
            txtsl_td3.Value = txtsl_td1.nValue * txtsl_td2.nValue;
            txtsl_td3.Value = SysFunc.Round(txtsl_td3.nValue, StartUp.M_ROUND);
            txtsl_td3_nt.Value = txtsl_td1.nValue * txtsl_td2_nt.nValue;
            txtsl_td3_nt.Value = SysFunc.Round(txtsl_td3_nt.nValue, StartUp.M_ROUND_NT);
        }

        /// <summary>
        /// A change to the foreign price recomputes only the foreign amount.
        /// </summary>
        private void txtsl_td2_nt_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtsl_td2_nt.nValue == sl_td2_nt) return;
            txtsl_td3_nt.Value = txtsl_td1.nValue * txtsl_td2_nt.nValue;
            txtsl_td3_nt.Value = SysFunc.Round(txtsl_td3_nt.nValue, StartUp.M_ROUND_NT);
        }

        /// <summary>
        /// A change to the base price recomputes only the base amount.
        /// </summary>
        private void txtsl_td2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtsl_td2.nValue == sl_td2) return;
            txtsl_td3.Value = txtsl_td1.nValue * txtsl_td2.nValue;
            txtsl_td3.Value = SysFunc.Round(txtsl_td3.nValue, StartUp.M_ROUND);
        }

        /// <summary>
        /// Records the value on entry; txtsl_td1_LostFocus compares against it.
        /// </summary>
        private void txtsl_td1_GotFocus(object sender, RoutedEventArgs e)
        {
            sl_td1 = txtsl_td1.nValue;
        }

        private void txtsl_td2_nt_GotFocus(object sender, RoutedEventArgs e)
        {
            sl_td2_nt = txtsl_td2_nt.nValue;
        }

        private void txtsl_td2_GotFocus(object sender, RoutedEventArgs e)
        {
            sl_td2 = txtsl_td2.nValue;
        }

        #endregion ========== GRID ==========

        #endregion ========== EVENTS ==========
    }
}
