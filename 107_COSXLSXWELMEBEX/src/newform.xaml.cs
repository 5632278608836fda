/*
 * Backs a WPF dialog that adds, edits, copies or views one record of the list table named by
 * StartUp.sqlTableName, keyed by ma_ytcp. On load it fetches the row through StartUp.GetRow into
 * newDataTable and binds it to gridMain. Add seeds default codes, and Edit keeps an untouched copy
 * in OldRow. OK runs CheckValid, then saveCustomer, which inserts or updates the row, writes a log
 * and calls DataHelper.Save for the three list fields. Focus and text handlers fill name labels
 * and set the IsEditDs* flags, and those flags decide whether F11 may open the picker dialogs. The
 * static StartUp.currActionTask and StartUp.LastEditTable carry the mode in and the saved result
 * out.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Smdmlog4;

namespace COSXLSX.WELMEBEX
{
    public partial class newForm : DalnoLio.FormList
    {
        /// <summary>
        /// Holds the record being edited at Rows[0]; it is replaced on load and bound as
        /// DataContext, so control edits land in this row.
        /// </summary>
        DataTable newDataTable = new DataTable();
        /// <summary>
        /// Snapshot of the row as loaded in Edit mode, null in other modes; its key locates the
        /// stored record for update, delete, logging and duplicate checks.
        /// </summary>
        DataTable OldRow = null;
        public static DataSet ds = new DataSet();
        public static DataTable listBpPxNew = new DataTable();
        public static DataTable listYtcp = new DataTable();
        /// <summary>
        /// Static, so its contents outlive each form instance; Add mode clears it before building
        /// the new row.
        /// </summary>
        public static DataTable selectYtcp = new DataTable();
        DalnoLio.EditModeBindingObject FormInEditMode;
        /// <summary>
        /// These flags come from XAML resources; the handlers below set them and CheckValid and the
        /// picker methods read them.
        /// </summary>
        DalnoLio.CodeValueBindingObject IsEditDsYtcp, IsEditDsTkpb, IsEditDsBpht;

        public newForm()
        {
            InitializeComponent();

            // FindResource throws when a key is missing, so these names must match the resources
            // declared in the XAML.
            FormInEditMode = (DalnoLio.EditModeBindingObject)FindResource("IsInEditMode");
            IsEditDsYtcp = (DalnoLio.CodeValueBindingObject)FindResource("IsEditDsYtcp");
            IsEditDsTkpb = (DalnoLio.CodeValueBindingObject)FindResource("IsEditDsTkpb");
            IsEditDsBpht = (DalnoLio.CodeValueBindingObject)FindResource("IsEditDsBpht");
            // Defaults to true when editing so that any close other than a successful OK clears
            // StartUp.LastEditTable in FormList_Closed.
            IsCancel = StartUp.currActionTask != SmDefine.ActionTask.View ? true : false;
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
                this.ConfirmGV.ButtonType = 1; // Type.View: the close button only
        }


        private void LoadForm()
        {
            // Reads the table's column definitions so each text box cannot accept more characters
            // than its column holds.
            DataTable dt = ZalsaNex.ListFunc.GetSqlTableFieldList(StartUp.sqlTableName);
            txtma_ytcp.MaxLength = ZalsaNex.ListFunc.GetLengthColumn(dt, "ma_ytcp");
            txtten_ytcp.MaxLength = ZalsaNex.ListFunc.GetLengthColumn(dt, "ten_ytcp");
            txtten_ytcp2.MaxLength = ZalsaNex.ListFunc.GetLengthColumn(dt, "ten_ytcp2");
            txtghi_chu.MaxLength = ZalsaNex.ListFunc.GetLengthColumn(dt, "ghi_chu");
            Title = LorlaNor.SysFunc.Cat_Dau(StartUp.titleWindow);
        }

        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            LoadForm();
            switch (StartUp.currActionTask)
            {
                // Add mode builds a fresh row on the table returned for the view and fills the
                // type codes with defaults before binding.
                case SmDefine.ActionTask.Add:
                    try
                    {
                        selectYtcp.Clear();
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        DataRow theRow = newDataTable.NewRow();
                        // loai_cp "1" with loai_pb "0" is the pairing that txtloai_cp_TextChanged
                        // enforces, where type 1 locks loai_pb to 0.
                        theRow["loai_cp"] = "1";
                        theRow["loai_pb"] = "0";
                        theRow["ddck_ck"] = "0";
                        theRow["kc_ck"] = "0";
                        theRow["ytcp_nvl"] = "0";
                        newDataTable.Rows.Add(theRow);
                        txttk_no.IsFocus = true;
                    }
                    catch (Exception ex)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                    break;

                case SmDefine.ActionTask.Edit:
                    try
                    {
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        // The copy is taken only when a row came back; with no row OldRow stays
                        // null and saveCustomer skips the update.
                        if (newDataTable.Rows.Count > 0)
                            OldRow = newDataTable.Copy();
                        //CHECK inUse
                        SqlCommand sqlCommand = new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + StartUp.SqlTableKey);
                        sqlCommand.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlMaDM;
                        sqlCommand.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value = StartUp.currSqlTableKey;
                        int val = (int)DalnoLio.Sql.ExcuteScalar(sqlCommand);
                        txttk_no.IsFocus = true;
                    }
                    catch (Exception ex)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                    break;
                case SmDefine.ActionTask.View:
                    try
                    {
                        // Viewing clears the shared result so the caller sees no edited table.
                        StartUp.LastEditTable = null;
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);

                        // An empty result returns before the status default and the DataContext
                        // binding, leaving the form unbound.
                        if (newDataTable == null || newDataTable.Rows.Count == 0)
                            return;
                        txttk_no.IsFocus = false;

                    }
                    catch (Exception ex)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                    break;
                case SmDefine.ActionTask.Copy:
                    try
                    {
                        // Copy loads the existing row unchanged; because the task is not Edit,
                        // saveCustomer later inserts it as a new record.
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        txttk_no.IsFocus = true;
                    }
                    catch (Exception ex)
                    {
                        SmErrorLib.ErrorLog.CatchMessage(ex);
                    }
                    break;
            }
            // A blank status becomes "1" in every mode, including View, where the change stays in
            // memory only.
            if (newDataTable != null && newDataTable.Rows.Count > 0 && newDataTable.Rows[0]["status"].ToString().Trim() == "")
                newDataTable.Rows[0]["status"] = "1";
            gridMain.DataContext = newDataTable;
        }

        /// <summary>
        /// Expects CheckValid to have passed and Rows[0] to exist; writes the record, then the
        /// related lists, and publishes the table in LastEditTable.
        /// </summary>
        void saveCustomer()
        {
            // Cleared first, so LastEditTable only holds a table once the writes below have
            // finished without throwing.
            StartUp.LastEditTable = null;
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
                return;

            // SetStrSearch receives the table by ref and runs only when the table has a search
            // column.
            if (newDataTable.Columns.Contains("search"))
                LorlaNor.SysFunc.SetStrSearch(DalnoLio.StartupBase.SysObj, StartUp.sqlTableName, ref newDataTable);
            DataRow newRow = newDataTable.Rows[0];
            // The display names for both type codes are looked up from the codes currently typed,
            // in both languages.
            newRow["ten_lcp"] = StartUp.GetTen_lcp(txtloai_cp.Text.Trim());
            newRow["ten_lcp2"] = StartUp.GetTen_lcp2(txtloai_cp.Text.Trim());
            newRow["ten_lpb"] = StartUp.GetTen_lpb(txtloai_pb.Text.Trim());
            newRow["ten_lpb2"] = StartUp.GetTen_lpb2(txtloai_pb.Text.Trim());
            // Edit stamps only the last-change fields; the else branch (Add and Copy) also stamps
            // the creation fields ending in 0.
            if (StartUp.currActionTask == SmDefine.ActionTask.Edit)
            {
                newRow["date"] = DalnoLio.Sys.User.Date;
                newRow["time"] = DalnoLio.Sys.User.Time;
                newRow["user_id"] = DalnoLio.Sys.User.M_User_Id;
                newRow["user_name"] = DalnoLio.Sys.User.M_User_Name;

                // With no snapshot nothing is written in Edit mode, and neither the related-list
                // delete nor the log runs.
                if (OldRow != null)
                {
                    // The update locates the record by the old row's key, so it still finds the
                    // record when the key itself was changed.
                    LordeVik.ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], newRow, DalnoLio.StartupBase.SysObj);
                    // Runs before DataHelper.Save below, so entries stored under the old key are
                    // removed before those for the current key are saved.
                    DataHelper.Delete(OldRow.Rows[0]["ma_ytcp"].ToString().Trim());
                    Dmlog.WriteF3(StartUp.sqlMaDM, OldRow.Rows[0], newDataTable.Rows[0]);
                }
            }
            else
            {
                newRow["date"] = DalnoLio.Sys.User.Date;
                newRow["time"] = DalnoLio.Sys.User.Time;
                newRow["user_id"] = DalnoLio.Sys.User.M_User_Id;
                newRow["user_name"] = DalnoLio.Sys.User.M_User_Name;
                newRow["date0"] = DalnoLio.Sys.User.Date;
                newRow["time0"] = DalnoLio.Sys.User.Time;
                newRow["user_id0"] = DalnoLio.Sys.User.M_User_Id;
                newRow["user_name0"] = DalnoLio.Sys.User.M_User_Name;
                // Add and Copy both go through this insert.
                LordeVik.ListFunc.inserRowInDataBase(StartUp.sqlTableName, newRow, DalnoLio.StartupBase.SysObj);
            }

            StartUp.LastEditTable = newDataTable;

            // Saves the three list fields under the key as it now stands in the text box.
            DataHelper.Save(txtma_ytcp.Text.Trim(), txtDs_ytcp.Text.Trim(), txtds_bpht.Text.Trim(), txtds_tk_pb.Text.Trim());
        }

        /// <summary>
        /// Runs the checks in a fixed order; the first failure shows its message, moves focus to
        /// the offending control and returns false, so the form stays open.
        /// </summary>
        bool CheckValid()
        {

            if (txtma_ytcp.Text.Trim() == string.Empty)
            {
                TabInfor.SelectedIndex = 0;
                DalnoLio.ExMessageBox.Show(2979, "Chưa vào mã tập hợp phân bổ chi phí!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_ytcp.Focus();
                return false;
            }

            if (txtma_ytcp.Text.Trim() != "")
            {
                // A non-empty return means the key contains characters that are not allowed.
                string invalidCode = LorlaNor.SysFunc.CheckInValidCode(DalnoLio.StartupBase.SysObj, txtma_ytcp.Text.Trim());
                if (invalidCode != "")
                {
                    TabInfor.SelectedIndex = 0;
                    DalnoLio.ExMessageBox.Show(2375, "Mã không được chứa các ký tự đặc biệt!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtma_ytcp.SelectAll();
                    txtma_ytcp.Focus();
                    return false;
                }

                try
                {
                    // True when the key must be checked for existence: always for Add and Copy,
                    // and in Edit only when the key changed. Example: editing "621" to "6211" runs
                    // both checks, while keeping "621" skips them, since the stored record would
                    // match itself.
                    bool TruongMaKieuChuoi = true;
                    if (StartUp.currActionTask == SmDefine.ActionTask.Edit)
                    {
                        TruongMaKieuChuoi = false;
                        //check change Key
                        if (OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim() != newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim())
                            TruongMaKieuChuoi = true;
                    }
                    SqlCommand sqlCommand1 = new SqlCommand("exec dbo.CheckExistListId @ma_dm, @" + StartUp.SqlTableKey);
                    sqlCommand1.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlMaDM;
                    sqlCommand1.Parameters.Add("@" + StartUp.SqlTableKey, SqlDbType.Char).Value = txtma_ytcp.Text.Trim();
                    // A positive count means the key already exists.
                    int val1 = (int)DalnoLio.Sql.ExcuteScalar(sqlCommand1);
                    if (val1 > 0 && TruongMaKieuChuoi)
                    {
                        TabInfor.SelectedIndex = 0;
                        DalnoLio.ExMessageBox.Show(2380, "Mã đã có hoặc mã lồng nhau!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtma_ytcp.SelectAll();
                        txtma_ytcp.Focus();
                        return false;
                    }
                    if (TruongMaKieuChuoi)
                    {
                        // Passes the record's old key in Edit mode and an empty string otherwise
                        // to the containment check.
                        string oldField = "";
                        if (StartUp.currActionTask == SmDefine.ActionTask.Edit)
                            oldField = OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim();

                        //Check mã lồng nhau
                        if (LorlaNor.SysFunc.CheckStringContain(DalnoLio.StartupBase.SysObj, StartUp.sqlTableName, StartUp.SqlTableKey,
                                    txtma_ytcp.Text.Trim(), oldField))
                        {
                            TabInfor.SelectedIndex = 0;
                            DalnoLio.ExMessageBox.Show(2385, "Mã đã có hoặc mã lồng nhau!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtma_ytcp.SelectAll();
                            txtma_ytcp.Focus();
                            return false;
                        }
                    }

                    // The list is required only when IsEditDsYtcp is set, which happens for
                    // loai_pb 3 or 6.
                    if (IsEditDsYtcp.Value)
                    {
                        if (txtDs_ytcp.Text.Trim() == "")
                        {
                            DalnoLio.ExMessageBox.Show(3, "Chưa chọn danh sách yếu tố chi phí!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any database failure during these checks is logged and treated as invalid
                    // input.
                    SmErrorLib.ErrorLog.CatchMessage(ex);
                    return false;
                }
            }

            if (txttk_no.Text.Trim() == "")
            {
                TabInfor.SelectedIndex = 0;
                DalnoLio.ExMessageBox.Show(2395, "Chưa vào tài khoản nợ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txttk_no.IsFocus = true;
                return false;
            }

            // At least one of the two accounts must be entered.
            if (txttk_co.Text.Trim() == "" && txttk_dd.Text.Trim() == "")
            {
                DalnoLio.ExMessageBox.Show(30, "Chưa vào tài khoản có hoặc tài khoản chi phí dở dang!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txttk_co.IsFocus = true;
                return false;
            }

            string val = txtloai_cp.Text.Trim();
            // Types 2 and 4 need a bpht list that StartUp.IsChinhxacBpht accepts; for other types
            // the list is cleared, so a leftover value is not saved.
            if (val == "2" || val == "4")
            {
                if (txtds_bpht.Text.Trim() == "" || !StartUp.IsChinhxacBpht(txtloai_cp.Text.Trim(), txtds_bpht.Text.Trim()))
                {
                    DalnoLio.ExMessageBox.Show(135, "Chưa vào ds bpht hoặc chọn chưa đúng bpht trực tiếp hoặc gián tiếp!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtds_bpht.Focus();
                    return false;
                }
            }
            else
                txtds_bpht.Text = "";

            // In Edit the stored key is used, so KhaibaoTrung ignores rows that belong to this
            // record even after a rename. Example: renaming "621" to "622" still passes "621".
            string ma_ytcp = txtma_ytcp.Text.Trim();
            if (OldRow != null && OldRow.Rows.Count > 0)
                ma_ytcp = OldRow.Rows[0]["ma_ytcp"].ToString().Trim();
            if (KhaibaoTrung(ma_ytcp, txttk_no.Text.Trim(), txtds_tk_pb.Text.Trim(), txtds_bpht.Text.Trim()))
            {
                // Focus goes to whichever list box the user can actually edit.
                if (IsEditDsTkpb.Value) txtds_tk_pb.Focus();
                else txtds_bpht.Focus();
                return false;
            }

            if (txtNhom.Text.Trim() == "")
            {
                TabInfor.SelectedIndex = 0;
                DalnoLio.ExMessageBox.Show(2900, "Chưa vào mã yếu tố cp!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNhom.IsFocus = true;
                txtNhom.Focus();
                return false;
            }

            if (txtLoaiYT.Text.Trim() == "")
            {
                TabInfor.SelectedIndex = 0;
                DalnoLio.ExMessageBox.Show(2901, "Chưa vào mã loại cp!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtLoaiYT.IsFocus = true;
                return false;
            }
            return true;

        }
        /// <summary>
        /// Toggles the shared edit-mode resource that the XAML bindings observe.
        /// </summary>
        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        #region Event
        /// <summary>
        /// View just closes; the other modes close only after validation and saving succeed.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
            {
                IsCancel = false;
                Close();
            }
            else
                if (CheckValid())
            {
                saveCustomer();
                // Setting the task to None before Close stops FormList_Closed from rolling back,
                // and IsCancel false keeps LastEditTable as saveCustomer left it.
                StartUp.currActionTask = SmDefine.ActionTask.None;
                IsCancel = false;
                this.Close();
            }
        }

        private void txtghi_chu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Alt+Enter inserts a line break at the caret, replacing any selection, then moves the
            // caret past it.
            if (Keyboard.IsKeyDown(Key.Return) && Keyboard.Modifiers == ModifierKeys.Alt)
            {
                TextBox txtBox = sender as TextBox;
                txtBox.SelectedText = Environment.NewLine;
                txtBox.SelectionStart += Environment.NewLine.Length;
                txtBox.SelectionLength = 0;
            }
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            // Returns false for the note box while Alt is held, so that case skips the base
            // decision and the Alt+Enter handler above can insert a line break.
            if (sender is TextBox && (sender as TextBox).Name == "txtghi_chu" && Keyboard.Modifiers == ModifierKeys.Alt)
                return false;

            return base.IsEnterToPassObject(sender);
        }

        private void txtma_kh_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// A close that did not pass through a successful OK, such as the window button, still has
        /// a task set and therefore calls RollbackMadm.
        /// </summary>
        private void FormList_Closed(object sender, EventArgs e)
        {
            if (StartUp.currActionTask != SmDefine.ActionTask.None)
                LorlaNor.SysFunc.RollbackMadm(DalnoLio.StartupBase.SysObj, StartUp.sqlTableName);

            if (IsCancel)
                StartUp.LastEditTable = null;
            StartUp.currActionTask = SmDefine.ActionTask.None;
        }

        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            // Close then raises Closed; with currActionTask still set, that handler calls
            // RollbackMadm as well and resets the task.
            LorlaNor.SysFunc.RollbackMadm(DalnoLio.StartupBase.SysObj, StartUp.sqlTableName);

            StartUp.LastEditTable = null;
            this.Close();
        }

        /// <summary>
        /// Shared focus handler; the cast throws when the sender is not a MaskedTextBox, so it only
        /// suits those controls.
        /// </summary>
        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            DalnoLio.MaskedTextBox txtName = (DalnoLio.MaskedTextBox)sender;
            if (txtName == null)
                return;
            txtName.SelectAll();
        }

        private void txtloai_cp_GotFocus(object sender, RoutedEventArgs e)
        {
            txtloai_cp.SelectAll();
        }
        private void txtloai_pb_LostFocus(object sender, RoutedEventArgs e)
        {
            // Only loai_pb 3 and 6 keep the list; any other value clears it, in line with
            // IsEditDsYtcp being false for those codes.
            if (txtloai_pb.Text.Trim().Equals("3")
                                || txtloai_pb.Text.Trim().Equals("6"))
            { }
            else
                txtDs_ytcp.Text = "";
        }
        private void txttk_no_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // No matched account clears the name label and turns off the allocation-account list.
            if (txttk_no.RowResult == null)
            {
                tbltentk_no.Text = "";
                IsEditDsTkpb.Value = false;
                return;
            }
            DataRow theRow = txttk_no.RowResult;
            // M_LAN "V" selects ten_tk; any other language selects ten_tk2, and the same rule is
            // used by the label handlers below.
            if (DalnoLio.StartupBase.M_LAN == "V")
                tbltentk_no.Text = theRow["ten_tk"].ToString();
            else
                tbltentk_no.Text = theRow["ten_tk2"].ToString();
            // An account whose loai_tk is not "1" enables the allocation-account list; when that
            // column is absent the flag keeps its value.
            if (theRow.Table.Columns.Contains("loai_tk"))
                IsEditDsTkpb.Value = theRow["loai_tk"].ToString().Trim() != "1";
            // An empty key is filled from the debit account. Example: picking account "6271" with
            // no key sets ma_ytcp to "6271", along with both names.
            if (txtma_ytcp.Text.Trim() == "")
            {
                txtma_ytcp.Text = txttk_no.Text.Trim();
                txtten_ytcp.Text = theRow["ten_tk"].ToString().Trim();
                txtten_ytcp2.Text = theRow["ten_tk2"].ToString().Trim();
            }
        }

        private void txttk_co_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // In View the lock state of txttk_dd is left as it is.
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
                return;

            if (txttk_co.RowResult == null)
            {
                tblTentk_co.Text = "";
                this.txttk_dd.IsReadOnly = false;
                this.txttk_dd.IsTabStop = true;
                return;
            }

            if (DalnoLio.StartupBase.M_LAN == "V")
                tblTentk_co.Text = txttk_co.RowResult["ten_tk"].ToString();
            else
                tblTentk_co.Text = txttk_co.RowResult["ten_tk2"].ToString();

            // A matched credit account clears and locks txttk_dd, so only one of the two accounts
            // is kept; calling the handler with null args refreshes its label, and that handler
            // never reads its arguments.
            txttk_dd.Text = "";
            txttk_dd_PreviewLostFocus(txttk_dd, null);
            this.txttk_dd.IsReadOnly = true;
            this.txttk_dd.IsTabStop = false;
        }
        private void txttk_dd_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txttk_dd.RowResult == null)
                tblTentk_dd.Text = "";
            else
            {
                if (DalnoLio.StartupBase.M_LAN == "V")
                    tblTentk_dd.Text = txttk_dd.RowResult["ten_tk"].ToString();
                else
                    tblTentk_dd.Text = txttk_dd.RowResult["ten_tk2"].ToString();
            }
        }
        private void txtLoaiYT_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtLoaiYT.RowResult != null)
            {
                if (DalnoLio.StartupBase.M_LAN == "V")
                    tbltenLoaiYT.Text = txtLoaiYT.RowResult["ghi_chu"].ToString().Trim();
                else
                    tbltenLoaiYT.Text = txtLoaiYT.RowResult["ghi_chu2"].ToString().Trim();
            }
            else
                tbltenLoaiYT.Text = "";
        }

        private void txtNhom_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtNhom.RowResult == null)
                tbltennhom.Text = "";
            else
            {
                if (DalnoLio.StartupBase.M_LAN == "V")
                    tbltennhom.Text = txtNhom.RowResult["ten_nhom"].ToString();
                else
                    tbltennhom.Text = txtNhom.RowResult["ten_nhom2"].ToString();
            }
        }

        /// <summary>
        /// The picker opens only while the list is editable; it starts from the current text and
        /// writes back only when ShowDialog returns true.
        /// </summary>
        void Chon_YTCP()
        {
            if (!IsEditDsYtcp.Value)
                return;
            ChonYTCP dlgList = new ChonYTCP();
            dlgList.SetListYtcp(txtDs_ytcp.Text);
            if (dlgList.ShowDialog() != true)
                return;
            txtDs_ytcp.Text = dlgList.GetListYtcp();
        }

        void Chon_Bpht()
        {
            if (!IsEditDsBpht.Value)
                return;
            string loai_cp = txtloai_cp.Text.Trim();
            // Also requires the current loai_cp to be listed in StartUp.cpbhts, matching the rule
            // that sets IsEditDsBpht.
            if (!StartUp.cpbhts.Any(x => x == loai_cp))
                return;
            ChonBPHT dlgList = new ChonBPHT();
            dlgList.SetListBpht(txtloai_cp.Text.Trim(), txtds_bpht.Text);
            if (dlgList.ShowDialog() != true)
                return;
            txtds_bpht.Text = dlgList.GetListBpht();
        }

        void Chon_TKPB()
        {
            if (!IsEditDsTkpb.Value)
                return;

            ChonTKPB dlgList = new ChonTKPB();
            // The picker receives the debit account together with the current list.
            dlgList.SetListTKPB(txttk_no.Text.Trim(), txtds_tk_pb.Text);
            if (dlgList.ShowDialog() != true)
                return;
            txtds_tk_pb.Text = dlgList.GetListTKPB();
        }

        private void txtloai_cp_TextChanged(object sender, RoutedPropertyChangedEventArgs<string> e)
        {
            // Type "1" locks loai_pb to "0"; other types allow 1 to 6 and raise "0" to "1".
            // Example: changing loai_cp from "1" to "2" turns loai_pb "0" into "1", which fires
            // txtloai_pb_TextChanged and leaves IsEditDsYtcp false.
            string loai_cp = txtloai_cp.Text.Trim();
            if (loai_cp == "1")
            {
                txtloai_pb.InputMask = "0";
                txtloai_pb.Text = "0";
                txtloai_pb.IsEnabled = false;
            }
            else
            {
                txtloai_pb.InputMask = "1,2,3,4,5,6";
                if (txtloai_pb.Text.Trim() == "0")
                    txtloai_pb.Text = "1";
                txtloai_pb.IsEnabled = true;
            }

            IsEditDsBpht.Value = StartUp.cpbhts.Any(x => x == loai_cp);
        }

        private void txtytcp_nvl_GotFocus(object sender, RoutedEventArgs e)
        {
            txtytcp_nvl.SelectAll();
        }

        private void txttk_co_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
                return;

            // Repeats the lock rule of the credit account's lost-focus handler on every keystroke:
            // an empty credit account unlocks txttk_dd, any text clears and locks it.
            if (txttk_co.Text.Trim() == "")
            {
                this.txttk_dd.IsReadOnly = false;
                this.txttk_dd.IsTabStop = true;
            }
            else
            {
                txttk_dd.Text = "";
                txttk_dd_PreviewLostFocus(txttk_dd, null);
                this.txttk_dd.IsReadOnly = true;
                this.txttk_dd.IsTabStop = false;
            }

            // In Add and Copy every change here overwrites the key with the debit account text.
            if (StartUp.currActionTask == SmDefine.ActionTask.Add ||
                StartUp.currActionTask == SmDefine.ActionTask.Copy)
                txtma_ytcp.Text = txttk_no.Text;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
            {
                base.OnPreviewKeyDown(e);
                return;
            }


            // F11 with no modifiers opens the picker for whichever list box has focus; the base
            // handler is still called afterwards, so other key handling continues.
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.F11)
            {
                IInputElement focused = Keyboard.FocusedElement;
                if (focused != null)
                {
                    if (focused == txtDs_ytcp)
                        Chon_YTCP();

                    if (focused == txtds_bpht)
                        Chon_Bpht();

                    if (focused == txtds_tk_pb)
                        Chon_TKPB();
                }
            }
            base.OnPreviewKeyDown(e);
        }

        private void txtloai_pb_TextChanged(object sender, RoutedPropertyChangedEventArgs<string> e)
        {
            string loai_pb = txtloai_pb.Text.Trim();
            // Codes "3" and "6" enable the list field that Chon_YTCP and CheckValid depend on.
            IsEditDsYtcp.Value = (loai_pb == "3" || loai_pb == "6");
        }

        /// <summary>
        /// Returns true, after showing a message, when StartUp.GetTrung reports rows under any key
        /// other than ma_ytcp. Example: returned keys "621", "622", "622" with ma_ytcp "621" give
        /// "622" and true; only "621" rows give an empty string and false.
        /// </summary>
        public bool KhaibaoTrung(string ma_ytcp, string tk_no, string tkpb, string bppb)
        {
            DataTable tbl = StartUp.GetTrung("KB", ma_ytcp, tk_no, tkpb, bppb);
            if (tbl == null || tbl.Rows.Count == 0)
                return false;
            var maytcp = tbl.Rows.Cast<DataRow>().Where(x => x["ma_ytcp"].ToString().Trim() != ma_ytcp).Select(a => a["ma_ytcp"].ToString().Trim()).Distinct().ToArray();
            string str = String.Join(", ", maytcp);
            if (str == "") return false;

            DalnoLio.ExMessageBox.Show(3132, "Có tk hoặc mã bpht trùng nhau!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            return true;
        }
        #endregion
    }
}
