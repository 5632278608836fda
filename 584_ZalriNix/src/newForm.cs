/*
 * Runs a WPF dialog that adds, edits, copies or views one invoice-template row. The row is held in
 * newDataTable and bound to gridMain. newForm_Loaded picks or builds the row according to
 * StartUp.currActionTask. While the user types, the focus handlers on the type, copies, mode and
 * stt fields keep the derived mau_hd column and the ten_lien columns consistent. btnOk_Click runs
 * CheckValid and then SaveNewForm, which updates by key on Edit or inserts on Add and Copy, and
 * may open the print preview through xemHD. StartUp holds the state shared with the caller: the
 * current action, the table names and keys, LastEditRow and IsCancel.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using JalroTra;
using LordeVik;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using Infragistics.Windows.Controls;

namespace ZalriNix
{
    /// <summary>
    /// Interaction logic for newForm.xaml
    /// </summary>
    public partial class newForm
    {
        /// <summary>
        /// Resource object taken from the XAML in the constructor. Setting its IsEditMode switches
        /// the bound controls between editable and locked.
        /// </summary>
        private EditModeBindingObject FormInEditMode;
        /// <summary>
        /// Holds the single row being worked on. Every handler reads and writes Rows[0], so the
        /// table must already hold a row by the time any field handler runs.
        /// </summary>
        private DataTable newDataTable = new DataTable();

        #region Constructor & Delegate
        /// <summary>
        /// InitializeComponent has to run before FindResource, because the IsInEditMode resource is
        /// only created once the XAML has loaded.
        /// </summary>
        public newForm()
        {
            DalnoLio.BindingErrorTraceListener.SetTrace();
            InitializeComponent();
            DisplayLanguage = SmVoucherLib.StartUpTrans.M_LAN;
            BindingSysObj = StartupBase.SysObj;
            SysFunc.LoadIcon(this);
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            // In View the dialog only closes, so the OK button is hidden.
            if (StartUp.currActionTask == ActionTask.View)
                btnOk.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Sizes the inputs from the SQL column lengths. txtstt_mau_hd.MaxLength then sets the
        /// zero-padding width in txtstt_mau_hd_LostFocus and the exact length that CheckValid
        /// requires.
        /// </summary>
        private void LoadForm()
        {
            DataTable sqlTableInfor = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.sqlTableName);
            txtstt_mau_hd.MaxLength = ListFunc.GetLengthColumn(sqlTableInfor, "stt_mau_hd");
            txtky_hieu_mau_hd.MaxLength = ListFunc.GetLengthColumn(sqlTableInfor, "ky_hieu_mau_hd");
            Title = StartUp.titleWindow;
        }

        /// <summary>
        /// Returns true for any DigitalTextBox and leaves every other sender to the base rule.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is DigitalTextBox)
                return true;
            return base.IsEnterToPassObject(sender);
        }
        #endregion

        #region Events

        /// <summary>
        /// Copy of the row as it was loaded for Edit. Despite its name it is a whole DataTable, and
        /// SaveNewForm passes its first row as the old values so the update can locate the record
        /// by key. It stays null for the other actions.
        /// </summary>
        private DataTable OldRow = null;
        /// <summary>
        /// Display text of txtmau when focus entered it, compared on lost focus to detect a mode
        /// change.
        /// </summary>
        private string OldMau = "";
        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            LoadForm();
            switch (StartUp.currActionTask)
            {
                case ActionTask.Add:
                    try
                    {
                        // Add starts from the table shape returned by GetRow and appends a fresh
                        // row with defaults: 2 copies, status 0, stt "001" and mode "1".
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        DataRow newRow = newDataTable.NewRow();
                        newRow["so_lien_hd"] = 2;
                        newRow["status"] = 0;
                        newRow["stt_mau_hd"] = "001";
                        newRow["mau_tu_in"] = "1";
                        // A new key is generated only when the M_AUTO_LIST_NUM option equals "1".
                        // Otherwise the key column is left for the user to fill in.
                        if (StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                        {
                            newRow[StartUp.SqlTableKey] = SysFunc.GetNewMadm(StartupBase.SysObj, StartUp.sqlTableName);
                        }
                        newDataTable.Rows.Add(newRow);
                        // There is no saved ma_file yet, so preview stays off until SaveNewForm
                        // turns it back on.
                        btnXemMauHD.IsEnabled = false;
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
                            // The copy is taken before binding, so later edits to newDataTable
                            // leave the original key values intact for the update.
                            OldRow = newDataTable.Copy();
                            // A status of "1" locks the form but keeps the copies field writable.
                            // Focus is queued at ApplicationIdle so it lands after loading
                            // finishes and after the txtloai_hd_thue focus request further down.
                            if (((DataTable)OldRow).Rows[0]["status"].ToString() == "1")
                            {
                                FormInEditMode.IsEditMode = false;
                                txtso_lien.IsReadOnly = false;

                                Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(delegate
                                {
                                    txtso_lien.Focus();
                                }));
                            }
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
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        btnClose.Focus();
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
                case ActionTask.Copy:
                    try
                    {
                        // Copy works on the row from GetRow just as it is and saves it later
                        // through the insert branch, so a new mau_hd and ma_file are built from
                        // the current fields.
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        btnXemMauHD.IsEnabled = false;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
            }
            // Binding happens after the switch, so even when GetRow throws and the error is
            // logged, whatever table newDataTable holds at that point is bound.
            gridMain.DataContext = newDataTable;

            if (StartUp.currActionTask != ActionTask.View)
                txtloai_hd_thue.IsFocus = true;
        }

        /// <summary>
        /// Persists the row for every action except View. Callers must run CheckValid first,
        /// because nothing here re-validates.
        /// </summary>
        private void SaveNewForm()
        {
            // Cleared first so that View, which returns early, reports no edited row.
            StartUp.LastEditRow = null;

            if (StartUp.currActionTask == ActionTask.View)
                return;

            // AcceptChanges commits the bound edits into the row's current values before they are
            // read and saved.
            newDataTable.AcceptChanges();
            if (newDataTable.Columns.Contains("search"))
                SysFunc.SetStrSearch(StartupBase.SysObj, StartUp.sqlTableName, ref newDataTable);
            
            if (StartUp.currActionTask == ActionTask.Edit)
            {
                //Update tất cả các mẫu_hd trong bảng dmqs theo điều kiện cùng loại (cùng mẫu_hd)
                if (OldRow != null)
                {
                    // Updates the record found by SqlTableKey3, comparing OldRow's values with the
                    // new ones. Only when a row was affected are the copies and liên names pushed
                    // to every dmqs row with the same mau_hd.
                    int q = ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey3, OldRow.Rows[0], newDataTable.Rows[0], StartupBase.SysObj);

                    if (q>0) UpdateDmQs(newDataTable.Rows[0]["search"].ToString().Trim());
                }
                // Edit ends here. Closing also fires FormList_Closed, which sets the action to
                // None again.
                StartUp.currActionTask = ActionTask.None;
                Close();
            }
            else
            {
                //Thêm mẫu hóa đơn
                if ((txtmau).Text == "2")//không tự in
                    newDataTable.Rows[0]["mau_hd"] = txtloai_hd_thue.Text.Trim() + "0/" + txtstt_mau_hd.Text.Trim();
                else
                    newDataTable.Rows[0]["mau_hd"] = txtloai_hd_thue.Text.Trim() + txtso_lien.Text + "/" + txtstt_mau_hd.Text.Trim();
                // mau_hd is rebuilt here in the same way as in the focus handlers, so the saved
                // value is right even if no handler ran after the last change. ma_file must exist
                // before the insert and before InsertDmbcFromDmmauhd reads it back.
                newDataTable.Rows[0]["ma_file"] = CreateMaFile();
                ListFunc.inserRowInDataBase(StartUp.sqlTableName, newDataTable.Rows[0], StartupBase.SysObj);
                StartUp.InsertDmbcFromDmmauhd(newDataTable.Rows[0]["ma_file"].ToString(), txtstt_mau_hd.Text);

                // Preview is enabled as soon as the row is saved. Answering Yes opens xemHD, which
                // closes the form once the preview dialog returns.
                btnXemMauHD.IsEnabled = true;//Cho phép xem mẫu vừa mới lưu.
                if (ExMessageBox.Show(505, StartupBase.SysObj, "Có sửa mẫu in không?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                {
                    xemHD();
                }
                else
                {
                    StartUp.currActionTask = ActionTask.None;
                    Close();
                }
            }
            // This runs after Close() too, because Close does not leave the method. The caller
            // then receives the saved row.
            StartUp.LastEditRow = newDataTable.Select()[0];
        }

        /// <summary>
        /// Joins characters 4 to 6 of ma_file_dmloaihdthue with the type, copies and stt. For
        /// example, "ABCD123XY", type 01GTKT, 3 copies and stt 001 give "12301GTKT3001". The source
        /// value needs at least seven characters, or Substring throws.
        /// </summary>
        private string CreateMaFile()
        {
            string temp = "";
            string ma_file_dmloaihdthue = newDataTable.Rows[0]["ma_file_dmloaihdthue"].ToString().Trim();
            temp = ma_file_dmloaihdthue.Substring(4, 3);//Số us
            temp += txtloai_hd_thue.Text.Trim();
            temp += txtso_lien.Text.Trim();
            temp += txtstt_mau_hd.Text.Trim();
            return temp;
        }

        /// <summary>
        /// Builds a one-column-pair table whose column defaults carry user_id and the row's ma_qs.
        /// NewRow therefore picks up both values, and that single row is inserted into dmuserqs.
        /// </summary>
        private void CreatePermissionQS(int user_id) {
            DataTable tempTable = new DataTable();
            DataColumn tempColumn = new DataColumn("user_id", typeof(int));
            tempColumn.DefaultValue = user_id;
            tempTable.Columns.Add(tempColumn);

            tempColumn = new DataColumn("ma_qs", typeof(string));
            tempColumn.DefaultValue = newDataTable.Rows[0]["ma_qs"].ToString().Trim();
            tempTable.Columns.Add(tempColumn);

            DataRow tempRow = tempTable.NewRow();
            tempTable.Rows.Add(tempRow);
            ListFunc.inserRowInDataBase("dmuserqs", tempTable.Rows[0], StartupBase.SysObj);
        }

        /// <summary>
        /// Checks the fields in order and stops at the first failure. Each failure moves to the
        /// first tab, shows a message and focuses the field at fault.
        /// </summary>
        private bool CheckValid()
        {
            if (!txtloai_hd_thue.CheckLostFocus())
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(510, StartupBase.SysObj, "Loại hóa đơn không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtloai_hd_thue.IsFocus = true;
                return false;
            }

            if (txtstt_mau_hd.Text.Trim() == "")
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(515, StartupBase.SysObj, "Chưa vào stt mẫu hóa đơn!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtstt_mau_hd.Focus();
                return false;
            }
            // stt must fill the column width exactly and must not be "000". With MaxLength 3, "01"
            // fails and "001" passes. The lost-focus padding usually supplies the leading zeros.
            if (txtstt_mau_hd.Text.Length != txtstt_mau_hd.MaxLength || txtstt_mau_hd.Text == "000")
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(520, StartupBase.SysObj, "Stt mẫu hóa đơn không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtstt_mau_hd.Focus();
                return false;
            }
            bool temp = false;
            // Edit skips the duplicate check, since the row's own mau_hd already exists in
            // dmmauhd.
            if (StartUp.currActionTask == ActionTask.Edit)
            {
                temp = true;
            }
            if (!temp)
            {
                if (!CheckValidStt_mau_hd())
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(525, StartupBase.SysObj, "Stt mẫu hóa đơn này đã tồn tại!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtstt_mau_hd.Focus();
                    return false;
                }
            }
            if ((txtmau).Text.Equals("1"))
            {
                 newDataTable.AcceptChanges();
                // Only in mode "1" must each of ten_lien1 to ten_lienN be filled, where N is the
                // copies count. With 3 copies, ten_lien1 to ten_lien3 are checked and the first
                // empty one is focused through the switch.
                for (int i = Convert.ToInt16(txtso_lien.Value), x = 1; x <= i; x++)
                {
                    if (newDataTable.Rows[0]["ten_lien" + x.ToString()].ToString() == "")
                    {
                        TabInfor.SelectedIndex = 0;
                        ExMessageBox.Show(530, StartupBase.SysObj, "Chưa vào liên [" + x.ToString() + "]!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        switch (x)
                        {
                            case 1:
                                txtlien1.Focus();
                                break;
                            case 2:
                                txtlien2.Focus();
                                break;
                            case 3:
                                txtlien3.Focus();
                                break;
                            case 4:
                                txtlien4.Focus();
                                break;
                            case 5:
                                txtlien5.Focus();
                                break;
                            case 6:
                                txtlien6.Focus();
                                break;
                            case 7:
                                txtlien7.Focus();
                                break;
                            case 8:
                                txtlien8.Focus();
                                break;
                            case 9:
                                txtlien9.Focus();
                                break;
                        }
                        return false;
                    }
                }
            }
            if (!CheckKHHD(txtky_hieu_mau_hd.Text, txtmau.Text)) {
                txtky_hieu_mau_hd.Focus();
                return false;
            }
            return true;
        }
        // kiểm tra ký hiệu hoá đơn có hợp lệ hay không?
        public bool CheckKHHD(
            string strkh_hd,
            string mau_tu_in)
        {
            // Only six-character values are tested. The pattern allows two letters from the listed
            // set, a slash, a digit from 1 to 9, a digit from 0 to 9, then P when mau_tu_in is "0"
            // or T when it is "1". For example, "AA/12T" passes in mode "1".
            if (strkh_hd.Length == 6)
            {
                string mauIn = "";
                // For any mau_tu_in other than "0" or "1" the pattern stays empty. An empty regex
                // matches every string, so any six-character value passes, including the "2" that
                // CheckValid can send.
                if (mau_tu_in == "0")
                    mauIn = "(^[a|b|c|d|e|g|h|k|l|m|n|p|q|r|s|t|u|v|x|y|A|B|C|D|E|G|H|K|L|M|N|P|Q|R|S|T|U|V|X|Y]{2}\\/[1-9]{1}[0-9]{1}[p|P]{1}$)";
                else if (mau_tu_in == "1")
                    mauIn = "(^[a|b|c|d|e|g|h|k|l|m|n|p|q|r|s|t|u|v|x|y|A|B|C|D|E|G|H|K|L|M|N|P|Q|R|S|T|U|V|X|Y]{2}\\/[1-9]{1}[0-9]{1}[t|T]{1}$)";

                System.Text.RegularExpressions.Regex pattern = new System.Text.RegularExpressions.Regex(mauIn);

                if (!pattern.IsMatch(strkh_hd))
                {
                    ExMessageBox.Show(540, StartupBase.SysObj,
                            "Ký hiệu hoá đơn có dạng AA/XYZ" + "\n" +
                            "Trong đó:" + "\n" +
                            "AA là 2 ký tự thuộc ABCDEGHKLMNPQRSTUVXY" + "\n" +
                            "X là chữ số từ 1 đến 9" + "\n" +
                            "Y là chữ số từ 0 đến 9" + "\n" +
                            "Z là T (tự in) hoặc P (in sẵn)", "Ledger Suite",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }
            else
            {
                ExMessageBox.Show(550, StartupBase.SysObj,
                               "Ký hiệu hoá đơn có dạng AA/XYZ" + "\n" +
                               "Trong đó:" + "\n" +
                               "AA là 2 ký tự thuộc ABCDEGHKLMNPQRSTUVXY" + "\n" +
                               "X là chữ số từ 1 đến 9" + "\n" +
                               "Y là chữ số từ 0 đến 9" + "\n" +
                               "Z là T (tự in) hoặc P (in sẵn)", "Ledger Suite",
                               MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Lets code outside the form lock or unlock the bound controls through the shared
        /// IsInEditMode resource.
        /// </summary>
        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }
        #endregion

        #region Buttons Eventhandler

        /// <summary>
        /// In View, OK just closes. Otherwise IsCancel is cleared and the row saved only after
        /// CheckValid passes. A failed check leaves the dialog open.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
            {
                StartUp.IsCancel = false;
                Close();
            }
            else
            {
                if (CheckValid())
                {
                    StartUp.IsCancel = false;
                    SaveNewForm();
                }
            }
        }

        /// <summary>
        /// Runs on every close, whether from OK, Close, Escape or preview, so the shared action
        /// never outlives the dialog.
        /// </summary>
        private void FormList_Closed(object sender, EventArgs e)
        {
            StartUp.currActionTask = ActionTask.None;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Only a bare Escape counts, so a key combination with modifiers does not close the
            // form. LastEditRow is cleared so the caller sees nothing as saved.
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                if (e.Key == Key.Escape)
                {
                    StartUp.LastEditRow = null;
                    Close();
                }
            }
        }

        #endregion

        //    Update tất cả các bản ghi trong bảng dmqs có cùng mẫu hóa đơn
        private void UpdateDmQs(string search) {
            // Copies the form's copies count, all nine liên names and the search text onto each
            // dmqs row whose mau_hd matches txtmau_hd. Only SqlException is caught and logged;
            // other exceptions reach the caller.
            try {
                SqlCommand cmd = new SqlCommand("UPDATE dmqs SET so_lien_hd = @so_lien_hd, ten_lien1 = @ten_lien1, ten_lien2 = @ten_lien2, ten_lien3 = @ten_lien3, ten_lien4 = @ten_lien4, ten_lien5 = @ten_lien5, ten_lien6 = @ten_lien6, ten_lien7 = @ten_lien7, ten_lien8 = @ten_lien8, ten_lien9 = @ten_lien9, search = @search WHERE mau_hd LIKE @mau_hd");
                cmd.Parameters.Add("@so_lien_hd", SqlDbType.Int).Value = txtso_lien.Text;
                cmd.Parameters.Add("@ten_lien1", SqlDbType.NVarChar).Value = txtlien1.Text.Trim();
                cmd.Parameters.Add("@ten_lien2", SqlDbType.NVarChar).Value = txtlien2.Text.Trim();
                cmd.Parameters.Add("@ten_lien3", SqlDbType.NVarChar).Value = txtlien3.Text.Trim();
                cmd.Parameters.Add("@ten_lien4", SqlDbType.NVarChar).Value = txtlien4.Text.Trim();
                cmd.Parameters.Add("@ten_lien5", SqlDbType.NVarChar).Value = txtlien5.Text.Trim();
                cmd.Parameters.Add("@ten_lien6", SqlDbType.NVarChar).Value = txtlien6.Text.Trim();
                cmd.Parameters.Add("@ten_lien7", SqlDbType.NVarChar).Value = txtlien7.Text.Trim();
                cmd.Parameters.Add("@ten_lien8", SqlDbType.NVarChar).Value = txtlien8.Text.Trim();
                cmd.Parameters.Add("@ten_lien9", SqlDbType.NVarChar).Value = txtlien9.Text.Trim();
                cmd.Parameters.Add("@search", SqlDbType.VarChar).Value = search;
                cmd.Parameters.Add("@mau_hd", SqlDbType.VarChar).Value = txtmau_hd.Text.Trim();
                StartupBase.SysObj.ExcuteNonQuery(cmd);
            }
            catch (SqlException ex) {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Renames ma_qs from the old value to the new one in the table named by
        /// StartUp.sqlTableName, across every matching row.
        /// </summary>
        private void UpdateDmUserQs(string ma_qs_new, string ma_qs_old) {
            try {
                SqlCommand cmd = new SqlCommand("UPDATE " + StartUp.sqlTableName + " SET ma_qs = @ma_qs_new WHERE ma_qs = @ma_qs_old");
                cmd.Parameters.Add("@ma_qs_new", SqlDbType.VarChar).Value = ma_qs_new;
                cmd.Parameters.Add("@ma_qs_old", SqlDbType.VarChar).Value = ma_qs_old;
                StartupBase.SysObj.ExcuteNonQuery(cmd);
            }
            catch (SqlException ex) {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void txtso_lien_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty copies field falls back to 2. The same handler is also called from
            // txtmau_LostFocus with null event args, so it must not use e.
            if (string.IsNullOrEmpty(txtso_lien.Text.Trim().ToString()))
                txtso_lien.Value = 2;
            // mau_hd is the type, then the copies, then "/" and stt. In mode 2 (Không tự in) the
            // copies are written as 0. For example, type 01GTKT with 3 copies and stt 001 gives
            // 01GTKT3/001, or 01GTKT0/001 in mode 2. It is rebuilt only for Add and Copy, so Edit
            // keeps the stored value.
            if (StartUp.currActionTask == ActionTask.Add || StartUp.currActionTask == ActionTask.Copy)
            {
                //Gán lại mẫu nếu thay đổi mẫu hoặc số liên.
                if ((txtmau).Text == "2")
                    newDataTable.Rows[0]["mau_hd"] = txtloai_hd_thue.Text.Trim() + "0/" + txtstt_mau_hd.Text.Trim();
                else
                    newDataTable.Rows[0]["mau_hd"] = txtloai_hd_thue.Text.Trim() + txtso_lien.Text + "/" + txtstt_mau_hd.Text.Trim();
            }

            // Clears the liên names above the copies count. With 3 copies, ten_lien4 to ten_lien9
            // become empty, and with 0 (mode 2) all nine do.
            int so_lien_hd = Convert.ToInt32(txtso_lien.Value);
            for (int i = so_lien_hd + 1; i <= 9; i++)
                newDataTable.Rows[0]["ten_lien" + i.ToString()] = "";
        }

        /// <summary>
        /// Nhấn vào nút xem mẫu hoá đơn
        /// gọi form FrmIn để xem mẫu hoá đơn
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnXemMauHD_Click(object sender, RoutedEventArgs e)
        {
            xemHD();
        }

        private void xemHD()
        {
            // Table 0 of the shared dataset is a copy of the form row. Table 1 has no columns and
            // gets FrmIn.sodi empty rows, which are added after FrmIn is built because its sodi
            // sets the count.
            StartUp.dsSource = new DataSet();
            StartUp.dsSource.Tables.Add(newDataTable.Copy());
            DataTable Table2 = new DataTable();
            StartUp.dsSource.Tables.Add(Table2.Copy());
            FrmIn MauHoaDon = new FrmIn(StartUp.dsSource.Tables[0].Rows[0]["ma_file"].ToString().Trim());
            for (int i = 0; i < MauHoaDon.sodi; i++)
            {
                DataRow newRow = StartUp.dsSource.Tables[1].NewRow();
                StartUp.dsSource.Tables[1].Rows.Add(newRow);
            }
            MauHoaDon.ShowDialog();
            // The form closes once the preview dialog returns, so from the save path the Yes
            // choice also ends the dialog.
            Close();
        }
        private void txtloai_hd_thue_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // View never changes the row, so lookup side effects are skipped.
            if (StartUp.currActionTask == ActionTask.View)
                return;
            if (txtloai_hd_thue.RowResult == null)
                tblten_loai_hd_thue.Text = "";
            else
            {
                // Shows ten_loai_hd_thue when M_LAN is "V" and ten_loai_hd_thue2 otherwise.
                tblten_loai_hd_thue.Text = SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? txtloai_hd_thue.RowResult["ten_loai_hd_thue"].ToString() : txtloai_hd_thue.RowResult["ten_loai_hd_thue2"].ToString();
                if (StartUp.currActionTask == ActionTask.Add || StartUp.currActionTask == ActionTask.Copy)
                {
                    //Gán lại mẫu nếu thay đổi loại hóa đơn.
                    if ((txtmau).Text == "2")
                        newDataTable.Rows[0]["mau_hd"] = txtloai_hd_thue.Text.Trim() + "0/" + txtstt_mau_hd.Text.Trim();
                    else
                        newDataTable.Rows[0]["mau_hd"] = txtloai_hd_thue.Text.Trim() + txtso_lien.Text + "/" + txtstt_mau_hd.Text.Trim();
                }
                // Copies the looked-up type's file code and related fields into the row.
                // ma_file_dmloaihdthue is what CreateMaFile later slices.
                newDataTable.Rows[0]["ma_file_dmloaihdthue"] = txtloai_hd_thue.RowResult["ma_file"];
                newDataTable.Rows[0]["ma_ct"] = txtloai_hd_thue.RowResult["ma_ct"];
                newDataTable.Rows[0]["v_phdbf"] = txtloai_hd_thue.RowResult["v_phdbf"];
                newDataTable.Rows[0]["v_ctdbf"] = txtloai_hd_thue.RowResult["v_ctdbf"];
                newDataTable.Rows[0]["v_ctgtdbf"] = txtloai_hd_thue.RowResult["v_ctgtdbf"];
                // The first two liên names are replaced only when the type value changed, so
                // leaving the field untouched keeps names the user already typed.
                if (txtloai_hd_thue.IsDataChanged)
                {
                    newDataTable.Rows[0]["ten_lien1"] = txtloai_hd_thue.RowResult["ten_lien1"];
                    newDataTable.Rows[0]["ten_lien2"] = txtloai_hd_thue.RowResult["ten_lien2"];
                }
            }
        }

        /// <summary>
        /// Returns true when dmmauhd holds no row with the form's mau_hd. A null dataset or an
        /// empty result also counts as free.
        /// </summary>
        private bool CheckValidStt_mau_hd()
        {
            string strSql = "SELECT 1 FROM dmmauhd WHERE mau_hd = @mau_hd ";
            SqlCommand cmd = new SqlCommand(strSql);
            cmd.Parameters.Add("@mau_hd", SqlDbType.VarChar).Value = txtmau_hd.Text.Trim();
            DataSet ds = StartupBase.SysObj.ExcuteReader(cmd);
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return true;
            return false;
        }

        /// <summary>
        /// Left-pads stt with zeros up to MaxLength, and an empty value becomes "001". With
        /// MaxLength 3, "7" becomes "007". A value already at or over MaxLength is left as it is.
        /// </summary>
        private void txtstt_mau_hd_LostFocus(object sender, RoutedEventArgs e)
        {
            int MaxLength = txtstt_mau_hd.MaxLength;
            string temp = txtstt_mau_hd.Text.Trim();
            if (temp == "")
                temp = "001";
            int nsize_ma_hd = temp.Length;
            if (MaxLength != nsize_ma_hd)
            {
                for (int i = 0; i < MaxLength - nsize_ma_hd; i++)
                    temp = "0" + temp;
            }
            txtstt_mau_hd.Text = temp;
            if (StartUp.currActionTask == ActionTask.Add || StartUp.currActionTask == ActionTask.Copy)
            {
                //Gán lại mẫu nếu thay đổi số thứ tự mẫu.
                if ((txtmau).Text == "2")
                    newDataTable.Rows[0]["mau_hd"] = txtloai_hd_thue.Text.Trim() + "0/" + txtstt_mau_hd.Text.Trim();
                else
                    newDataTable.Rows[0]["mau_hd"] = txtloai_hd_thue.Text.Trim() + txtso_lien.Text + "/" + txtstt_mau_hd.Text.Trim();
            }
        }

        /// <summary>
        /// The sender is cast with as, so this handler only works when attached to TextBox
        /// controls. Any other sender gives a null reference.
        /// </summary>
        private void txt_GotFocus(object sender, RoutedEventArgs e) {
            TextBox txt = sender as TextBox;
            txt.SelectAll();
        }

        private void txtso_lien_GotFocus(object sender, RoutedEventArgs e) {
            txtso_lien.SelectAll();
        }

        /// <summary>
        /// An empty mode defaults to "1". In mode "1" the type lookup is started again if no type
        /// row has been found yet.
        /// </summary>
        private void txtmau_LostFocus(object sender, RoutedEventArgs e) {
            if (string.IsNullOrEmpty(txtmau.Text.Trim().ToString()))
                txtmau.Text = "1";
            if(txtmau.Text == "1")
            {
                if (txtloai_hd_thue.RowResult == null)//Chưa tìm thấy dữ liệu trên danh mục loại hóa đơn
                    txtloai_hd_thue.SearchInit();
            }
            // On a mode change, mode "2" forces the copies to 0. The copies handler then rebuilds
            // mau_hd and clears the surplus liên names.
            if(OldMau != txtmau.DisplayText)
            {
                if (txtmau.Text == "2")
                    txtso_lien.Text = "0";
                txtso_lien_LostFocus(txtso_lien, null);
            }
        }

        /// <summary>
        /// The baseline is captured only when focus comes from outside txtmau, so moving between
        /// its inner parts does not overwrite it.
        /// </summary>
        private void txtmau_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
            if(!txtmau.IsFocusWithin)
                OldMau = txtmau.DisplayText;
        }
    }
}
