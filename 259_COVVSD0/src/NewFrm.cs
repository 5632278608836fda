/*
 * A WPF dialog adds, edits or shows one row of StartUp.sqlTableName, identified by ma_dvcs, ma_kh,
 * ma_vv, tk and nam, together with eight du_no/du_co amounts. The constructor picks the grid
 * record to work on, and Form_Loaded fills the fields according to StartUp.currActionTask. While
 * the user types, the LostFocus handlers look up display names and keep the du_no and du_co sides
 * from both holding non-zero values. _confirmGridview_OnOk validates the input and checks for a
 * duplicate key through KeyFilter. It then runs a parameterized UPDATE or INSERT and copies the
 * result into the grid record or StartUp.dt. The *_old fields, captured only when Edit loads,
 * supply both the WHERE key of the UPDATE and the baseline for deciding whether the key changed.
 */
using System;
using System.Linq;

using System.Data;
using Sm;
using LorlaNor;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using System.Transactions;
using System.Windows.Controls;
using JalroTra;

namespace COVVSD0
{
    /// <summary>
    /// Interaction logic for NewFrm.xaml
    /// </summary>
    public partial class NewFrm : SmReport.FormFilter
    {
        /// <summary>
        /// The grid record the form reads in Edit and View, and writes back after a successful
        /// UPDATE. It is set only in the constructor and stays null when the browse grid has no
        /// records, so every record branch in Form_Loaded is skipped in that case.
        /// </summary>
        public Infragistics.Windows.DataPresenter.DataRecord currRecord{
            get { return (Infragistics.Windows.DataPresenter.DataRecord)GetValue(currRecordProperty); }
            set { SetValue(currRecordProperty, value); }
        }
        /// <summary>
        /// A default of null means "no record"; each reader in this form checks for null, a
        /// DataItem and RecordType.DataRecord before touching Cells.
        /// </summary>
        public static readonly DependencyProperty currRecordProperty = DependencyProperty.Register("currRecord", typeof(Infragistics.Windows.DataPresenter.DataRecord), typeof(COVVSD0.NewFrm), new UIPropertyMetadata(null));
        /// <summary>
        /// Resolved from the XAML resource "IsInEditMode" in the constructor; EnableEditMode only
        /// flips its IsEditMode flag.
        /// </summary>
        EditModeBindingObject FormInEditMode;
        /// <summary>
        /// The key values the row had when the form opened. They are filled only in the Edit branch
        /// of Form_Loaded and stay empty in Add and View. The UPDATE's WHERE clause uses them, so
        /// they must not be changed before saving.
        /// </summary>
        private string ma_kh_old = string.Empty; private string tk_old = string.Empty; private string vv_old = string.Empty; 
        private string ma_dvcs_old = string.Empty;
        /// <summary>
        /// Cached in Form_Loaded. "V" selects the ten_* name columns; any other value selects the
        /// ten_*2 columns. The LostFocus handlers depend on Load having set it first.
        /// </summary>
        private string M_LAN = string.Empty;
        public bool IsChanged = false;
        public NewFrm()
        {
            // InitializeComponent must come first because FindResource below looks up a resource
            // declared in the XAML.
            this.InitializeComponent();
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            BindingSysObj = StartupBase.SysObj;

            // Prefers the active record of StartUp.oBrowse, unless its Index is -1. Otherwise it
            // falls back to the first record of StartUp.oBrowse.frmBrw.oBrowse. With no records at
            // all, currRecord stays null.
            if (StartUp.oBrowse.ActiveRecord != null && StartUp.oBrowse.ActiveRecord.Index != -1)
            {
                currRecord = StartUp.oBrowse.ActiveRecord;
            }
            else
            {
                if (StartUp.oBrowse.frmBrw.oBrowse.Records.Count > 0)
                {
                    currRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0] as Infragistics.Windows.DataPresenter.DataRecord;
                    // The fallback record is also made active, so the grid's selection matches the
                    // record this form will update.
                    StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0];
                }
            }
            
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // GetOption returns an object, so ToString is needed before comparing it with "V".
            M_LAN = BindingSysObj.GetOption("M_LAN").ToString();
            // SearchInit is called before RowResult is read, as everywhere in this form. A null
            // RowResult leaves the name label empty.
            txtMaDVCS.SearchInit();
            tblTenDVCS.Text = txtMaDVCS.RowResult == null ? "" : 
                StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMaDVCS.RowResult["ten_dvcs"].ToString() : txtMaDVCS.RowResult["ten_dvcs2"].ToString();
            // Appends a condition to the account lookup's existing Filter text. For example,
            // StartUp.ma_tk "131" adds "loai_tk = 1 and tk like '131%'". An empty ma_tk leaves the
            // filter unchanged.
            if (StartUp.ma_tk.Length > 0) txtMaTaiKhoan.Filter += "loai_tk = 1 and tk like '" + StartUp.ma_tk + "%'";
            string M_IP_TIEN_NT = BindingSysObj.GetOption("M_IP_TIEN_NT").ToString() ?? "";
            string M_IP_TIEN = BindingSysObj.GetOption("M_IP_TIEN").ToString() ?? "";
            // The foreign-amount boxes (NT) use the M_IP_TIEN_NT format and the VND boxes use
            // M_IP_TIEN; the DN boxes follow the same split.
            txtDuCoNT.Format = txtDuNoDNNT.Format = txtDuCoDNNT.Format = txtDuNoNT.Format = M_IP_TIEN_NT;
            txtDuCoVND.Format = txtDuNoVND.Format = txtDuCoDNVND.Format = txtDuNoDNVND.Format = M_IP_TIEN;

            // When the period of StartUp.M_NGAY_KY1 is 1, the four DN boxes cannot be typed into
            // or tabbed to. Their values are then copied in by the LostFocus handlers of the
            // matching main boxes.
            if (NgayTC.GetPeriodOfDate(StartUp.M_NGAY_KY1) == 1)
            {
                txtDuCoDNNT.IsReadOnly = txtDuNoDNNT.IsReadOnly = txtDuCoDNVND.IsReadOnly = txtDuNoDNVND.IsReadOnly = true;
                txtDuCoDNNT.Focusable = txtDuNoDNNT.Focusable = txtDuCoDNVND.Focusable = txtDuNoDNVND.Focusable = false;
                txtDuCoDNNT.IsTabStop = txtDuNoDNNT.IsTabStop = txtDuCoDNVND.IsTabStop = txtDuNoDNVND.IsTabStop = false;
            }

            SysFunc.LoadIcon(this);
            
            // Any exception while filling the form is shown in a message box, and the form stays
            // open with whatever was filled so far.
            try
            {
                switch (StartUp.currActionTask)
                {
                    // Add starts from the default ma_dvcs in StartUp.Ma_dvcs and resolves its
                    // name. The record branch below may replace it with SysObj.M_ma_dvcs.
                    case SmDefine.ActionTask.Add:
                        txtMaDVCS.Text = StartUp.Ma_dvcs;
                        txtMaDVCS.SearchInit();
                        tblTenDVCS.Text = txtMaDVCS.RowResult == null ? "" :
                            StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMaDVCS.RowResult["ten_dvcs"].ToString() : txtMaDVCS.RowResult["ten_dvcs2"].ToString(); 

                        // With a current record, the new row is prefilled with that record's tk
                        // and ma_vv and their names. ma_kh and the amounts are left blank for
                        // entry.
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                        {
                            txtMaTaiKhoan.Text = currRecord.Cells["tk"].Value.ToString();
                            lbTenTaiKhoan.Text = M_LAN == "V" ? (currRecord.DataItem as DataRowView)["ten_tk"].ToString() :
                                (currRecord.DataItem as DataRowView)["ten_tk2"].ToString();
                            txtMaVV.Text = currRecord.Cells["ma_vv"].Value.ToString();
                            lbTenVV.Text = M_LAN == "V" ? (currRecord.DataItem as DataRowView)["ten_vv"].ToString() :
                                (currRecord.DataItem as DataRowView)["ten_vv2"].ToString();

                            txtMaDVCS.Text = StartupBase.SysObj.M_ma_dvcs;
                            txtMaDVCS.SearchInit();
                            // The LostFocus handler is called directly to refresh tblTenDVCS.
                            // Passing null is fine because the handler uses neither sender nor e.
                            txtMaDVCS_LostFocus(null, null);

                            // du_kh_yn on the selected ma_vv decides whether ma_kh can be entered.
                            // "1" enables it and puts it in the tab order; anything else makes it
                            // read-only and skips it.
                            txtMaVV.SearchInit();
                            if (txtMaVV.RowResult != null)
                            {
                                string tempKH = txtMaVV.RowResult["du_kh_yn"].ToString().Trim();
                                if (tempKH.Equals("1"))
                                {
                                    txtMaKhach.IsReadOnly = false;
                                    txtMaKhach.IsTabStop = true;
                                }
                                else
                                {
                                    txtMaKhach.IsReadOnly = true;
                                    txtMaKhach.IsTabStop = false;
                                }

                            }
                        }
                        
                        // Focus goes to the account box whether or not a record was found.
                        txtMaTaiKhoan.IsFocus = true;
                        break;
                    case SmDefine.ActionTask.Edit:
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                        {
                            // Each chained assignment sets the box and the *_old key at once. If
                            // the user leaves the key unchanged, s1 equals s2 on save and the
                            // duplicate check is skipped.
                            tk_old = txtMaTaiKhoan.Text = currRecord.Cells["tk"].Value.ToString();
                            vv_old = txtMaVV.Text = currRecord.Cells["ma_vv"].Value.ToString();
                            ma_kh_old = txtMaKhach.Text = currRecord.Cells["ma_kh"].Value.ToString();
                            ma_dvcs_old = txtMaDVCS.Text = currRecord.Cells["ma_dvcs"].Value.ToString();

                            // The same du_kh_yn rule as in Add, applied to the loaded ma_vv. This
                            // way, editing a row whose ma_vv does not use ma_kh keeps that box
                            // locked.
                            txtMaVV.SearchInit();
                            if (txtMaVV.RowResult != null)
                            {
                                string tempKH = txtMaVV.RowResult["du_kh_yn"].ToString().Trim();
                                if (tempKH.Equals("1"))
                                {
                                    txtMaKhach.IsReadOnly = false;
                                    txtMaKhach.IsTabStop = true;
                                }
                                else
                                {
                                    txtMaKhach.IsReadOnly = true;
                                    txtMaKhach.IsTabStop = false;
                                }

                            }

                            // The amounts are passed as the cell objects through Value, so the
                            // boxes format them with the formats set above.
                            txtDuCoVND.Value = currRecord.Cells["du_co00"].Value;
                            txtDuNoVND.Value = currRecord.Cells["du_no00"].Value;
                            txtDuCoNT.Value = currRecord.Cells["du_co_nt00"].Value;
                            txtDuNoNT.Value = currRecord.Cells["du_no_nt00"].Value;
                            txtDuCoDNVND.Value = currRecord.Cells["du_co1"].Value;
                            txtDuNoDNVND.Value = currRecord.Cells["du_no1"].Value;
                            txtDuCoDNNT.Value = currRecord.Cells["du_co_nt1"].Value;
                            txtDuNoDNNT.Value = currRecord.Cells["du_no_nt1"].Value;

                            // In Edit and View the names come from the grid row's own ten_*
                            // columns rather than a fresh lookup.
                            lbTenTaiKhoan.Text = M_LAN == "V" ? (currRecord.DataItem as DataRowView)["ten_tk"].ToString() :
                                (currRecord.DataItem as DataRowView)["ten_tk2"].ToString();
                            lbTenKhach.Text = M_LAN == "V" ? (currRecord.DataItem as DataRowView)["ten_kh"].ToString() :
                                (currRecord.DataItem as DataRowView)["ten_kh2"].ToString();
                            lbTenVV.Text = M_LAN == "V" ? (currRecord.DataItem as DataRowView)["ten_vv"].ToString() :
                                (currRecord.DataItem as DataRowView)["ten_vv2"].ToString();
                            tblTenDVCS.Text = M_LAN == "V" ? (currRecord.DataItem as DataRowView)["ten_dvcs"].ToString() :
                                (currRecord.DataItem as DataRowView)["ten_dvcs2"].ToString();

                            txtMaTaiKhoan.IsFocus = true;  
                        }
                        break;
                    // View fills the same fields but leaves the *_old keys empty and does not
                    // apply the du_kh_yn rule. Every LostFocus and GotFocus handler returns early
                    // in View, and OK just closes.
                    case SmDefine.ActionTask.View:
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                        {
                            txtMaTaiKhoan.Text = currRecord.Cells["tk"].Value.ToString();
                            txtMaVV.Text = currRecord.Cells["ma_vv"].Value.ToString();
                            txtMaKhach.Text = currRecord.Cells["ma_kh"].Value.ToString();
                            txtMaDVCS.Text = currRecord.Cells["ma_dvcs"].Value.ToString();
                            // The 00 amounts are set through Text from the cell's string form,
                            // while the DN amounts below use Value as in Edit.
                            txtDuCoVND.Text = currRecord.Cells["du_co00"].Value.ToString();
                            txtDuNoVND.Text = currRecord.Cells["du_no00"].Value.ToString();
                            txtDuCoNT.Text = currRecord.Cells["du_co_nt00"].Value.ToString();
                            txtDuNoNT.Text = currRecord.Cells["du_no_nt00"].Value.ToString();
                            txtDuCoDNVND.Value = currRecord.Cells["du_co1"].Value;
                            txtDuNoDNVND.Value = currRecord.Cells["du_no1"].Value;
                            txtDuCoDNNT.Value = currRecord.Cells["du_co_nt1"].Value;
                            txtDuNoDNNT.Value = currRecord.Cells["du_no_nt1"].Value;

                            lbTenTaiKhoan.Text = M_LAN == "V" ? (currRecord.DataItem as DataRowView)["ten_tk"].ToString() :
                                (currRecord.DataItem as DataRowView)["ten_tk2"].ToString();
                            lbTenKhach.Text = M_LAN == "V" ? (currRecord.DataItem as DataRowView)["ten_kh"].ToString() :
                                (currRecord.DataItem as DataRowView)["ten_kh2"].ToString();
                            lbTenVV.Text = M_LAN == "V" ? (currRecord.DataItem as DataRowView)["ten_vv"].ToString() :
                                (currRecord.DataItem as DataRowView)["ten_vv2"].ToString(); 
                            tblTenDVCS.Text = M_LAN == "V" ? (currRecord.DataItem as DataRowView)["ten_dvcs"].ToString() :
                                (currRecord.DataItem as DataRowView)["ten_dvcs2"].ToString();
                        }
                        break; 
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Refreshes lbTenTaiKhoan from the lookup result, or clears it when the code did not
        /// resolve to a row.
        /// </summary>
        private void txtMaTaiKhoan_LostFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
                return; 
            if (txtMaTaiKhoan.RowResult != null)
            {
                if (M_LAN == "V") lbTenTaiKhoan.Text = txtMaTaiKhoan.RowResult["ten_tk"].ToString();
                else lbTenTaiKhoan.Text = txtMaTaiKhoan.RowResult["ten_tk2"].ToString();
            }
            else
                lbTenTaiKhoan.Text = string.Empty;
        }

        /// <summary>
        /// Public switch for the XAML-bound edit-mode flag; nothing in this form calls it.
        /// </summary>
        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        /// <summary>
        /// The save path. It validates, computes flag_cnt (true when the new key does not collide
        /// with another row), then runs UPDATE in Edit or INSERT in Add and mirrors the change into
        /// the grid data. It returns early, with the form still open, at each failed check.
        /// </summary>
        private void _confirmGridview_OnOk(object sender, RoutedEventArgs e)
        {
            // View has nothing to save, so OK just closes the form.
            if(StartUp.currActionTask == SmDefine.ActionTask.View)
            {
                this.Close();
                return;
            }

            try
            {
                // The type match is exact, so only a focused TextBoxAutoComplete itself is
                // checked, not a subclass. If its ParentControl's CheckLostFocus fails, the user
                // sees a message chosen by the parent's uppercased Name, and the lookup grid
                // reopens instead of saving.
                if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                {
                    TextBoxAutoComplete currControl = Keyboard.FocusedElement as TextBoxAutoComplete;

                    if (currControl.ParentControl != null)
                        if (!currControl.ParentControl.CheckLostFocus())
                        {
                            switch (currControl.ParentControl.Name.ToUpper())
                            {
                                case "TXTMADVCS":
                                    ExMessageBox.Show(3986, BindingSysObj, "Chưa vào mã đơn vị cơ sở!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    break;
                                case "TXTMATAIKHOAN":
                                    ExMessageBox.Show(3985, BindingSysObj, "Chưa vào tài khoản!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    break;
                                case "TXTMAVV":
                                    ExMessageBox.Show(3990, BindingSysObj, "Chưa vào mã dự án!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    break;
                                case "TXTMAKHACH":
                                    ExMessageBox.Show(3995, BindingSysObj, "Chưa vào mã khách!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    break;
                            }
                            // Reopening the lookup grid lets the user pick a valid code; the
                            // return keeps the save from going ahead with the unresolved code.
                            currControl.ParentControl.IsShowGrid = true;
                            return;
                        }
                }

                // Required fields are checked in order: ma_dvcs, tk, ma_vv, then ma_kh only when
                // the chosen ma_vv has du_kh_yn "1". Focus moves to the first missing one.
                if (string.IsNullOrEmpty(txtMaDVCS.Text.Trim().ToString()))
                {
                    ExMessageBox.Show(4001, BindingSysObj, "Chưa vào mã đơn vị cơ sở!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtMaDVCS.IsFocus = true;
                    return;
                }

                if (string.IsNullOrEmpty(txtMaTaiKhoan.Text.Trim().ToString()))
                {
                    ExMessageBox.Show(4000, BindingSysObj, "Chưa vào tài khoản!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtMaTaiKhoan.IsFocus = true;
                    return;
                }

                if (string.IsNullOrEmpty(txtMaVV.Text.Trim().ToString()))
                {
                    ExMessageBox.Show(4005, BindingSysObj, "Chưa vào mã dự án!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtMaVV.IsFocus = true;
                    return;
                }

                // This reads txtMaVV.RowResult, which must be non-null at this point. ma_vv is
                // known to be non-empty here.
                if ((string.IsNullOrEmpty(txtMaKhach.Text.Trim().ToString())) && (txtMaVV.RowResult["du_kh_yn"].ToString().Trim().Equals("1")))
                {
                    ExMessageBox.Show(4010, BindingSysObj, "Chưa vào mã khách!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtMaKhach.IsFocus = true;
                    return;
                }

                #region Khóa để lưu dữ liệu
                // s1 joins the current key values with ';' and ends with the year of
                // StartUp.M_NGAY_KY1. For example, dvcs "CT", an empty ma_kh, ma_vv "VV01" and tk
                // "131" give "CT;;VV01;131;" followed by the year.
                string s1 = "";
                s1 = txtMaDVCS.Text.Trim();
                s1 = s1 + ";" + txtMaKhach.Text.Trim();
                s1 = s1 + ";" + txtMaVV.Text.Trim();
                s1 = s1 + ";" + txtMaTaiKhoan.Text.Trim();
                s1 = s1 + ";" + NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);

                // s2 is the same shape built from the *_old keys. In Add they are empty, so s2 is
                // ";;;;" plus the year. That can never match s1 once ma_dvcs, tk and ma_vv passed
                // the required checks.
                string s2 = "";
                s2 += ma_dvcs_old.Trim();
                s2 = s2 + ";" + ma_kh_old.Trim();
                s2 = s2 + ";" + vv_old.Trim();
                s2 = s2 + ";" + tk_old.Trim();
                s2 = s2 + ";" + NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);


                // nam is the year as a string, used for every key filter in this method.
                string nam = NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1).ToString();
                bool isNewCondition = true;
                bool flag_cnt = false;
                // An unchanged key means an Edit that keeps its own row. Querying would find that
                // row and wrongly report a duplicate, so the check is skipped and flag_cnt is set
                // true.
                if (s1.Equals(s2))
                {
                    isNewCondition = false;
                }
                    
                if (isNewCondition)
                {
                    // Looks for any row already holding the new key. KeyFilter adds the @k_
                    // parameters to _cmd and returns the matching WHERE text. One or more rows
                    // means a duplicate, so flag_cnt becomes false.
                    SqlCommand _cmd = new SqlCommand();
                    string strSQL_KT = "Select * from " + StartUp.sqlTableName + " WHERE ";
                    strSQL_KT += KeyFilter(_cmd, "@k_", txtMaDVCS.Text.Trim(), txtMaKhach.Text.Trim(), txtMaVV.Text.Trim(), txtMaTaiKhoan.Text.Trim(), nam);
                    _cmd.CommandText = strSQL_KT;
                    DataTable _tempDT = BindingSysObj.ExcuteReader(_cmd).Tables[0];
                    if (_tempDT.Rows.Count != 0)
                    {
                        flag_cnt = false; //Trùng
                    }
                    else flag_cnt = true;
                }
                else
                {
                    flag_cnt = true;
                }
                #endregion

                switch (StartUp.currActionTask)
                {
                    case SmDefine.ActionTask.View:
                        this.Close();
                        break; 
                    case SmDefine.ActionTask.Edit:
                        // Updates only when the key is unchanged or free. Otherwise the duplicate
                        // message shows and the form stays open.
                        if (flag_cnt == true)
                        {
                            // The SET list includes the key columns, so changing tk, ma_vv, ma_kh
                            // or ma_dvcs rewrites the row's key. The WHERE clause still finds it
                            // by the old key.
                            string strSQL = "Update " + StartUp.sqlTableName + " Set ";
                            strSQL += "tk =@tk, ";
                            strSQL += "ma_vv =@ma_vv, ";
                            strSQL += "ma_kh =@ma_kh, ";
                            strSQL += "ma_dvcs =@ma_dvcs, ";

                            strSQL += "du_no00=@du_no00, ";
                            strSQL += "du_co00=@du_co00, ";
                            strSQL += "du_no_nt00=@du_no_nt00, ";
                            strSQL += "du_co_nt00=@du_co_nt00, ";

                            strSQL += "du_no1=@du_no1, ";
                            strSQL += "du_co1=@du_co1, ";
                            strSQL += "du_no_nt1=@du_no_nt1, ";
                            strSQL += "du_co_nt1=@du_co_nt1, ";
                            
                            strSQL += "[date]=@date, ";
                            strSQL += "[time]=@time, ";
                            strSQL += "user_id=@user_id ";


                            SqlCommand _cmd = new SqlCommand();
                            // The "@old_" prefix keeps the WHERE parameters apart from the SET
                            // parameters (@tk, @ma_vv, @ma_kh, @ma_dvcs) in the same command;
                            // reusing a name would collide.
                            strSQL += " WHERE " + KeyFilter(_cmd, "@old_", ma_dvcs_old.Trim(), ma_kh_old.Trim(), vv_old.Trim(), tk_old.Trim(), nam);
                            _cmd.CommandText = strSQL;

                            _cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = txtMaTaiKhoan.Text.Trim();
                            _cmd.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = txtMaVV.Text.Trim();
                            _cmd.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = txtMaKhach.Text.Trim();
                            _cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = txtMaDVCS.Text.Trim();

                            // Amounts are sent as nValue, the boxes' decimal value, for all eight
                            // columns.
                            _cmd.Parameters.Add("@du_no00", SqlDbType.Decimal).Value = txtDuNoVND.nValue;
                            _cmd.Parameters.Add("@du_co00", SqlDbType.Decimal).Value = txtDuCoVND.nValue;
                            _cmd.Parameters.Add("@du_no_nt00", SqlDbType.Decimal).Value = txtDuNoNT.nValue;
                            _cmd.Parameters.Add("@du_co_nt00", SqlDbType.Decimal).Value = txtDuCoNT.nValue;

                            _cmd.Parameters.Add("@du_no1", SqlDbType.Decimal).Value = txtDuNoDNVND.nValue;
                            _cmd.Parameters.Add("@du_co1", SqlDbType.Decimal).Value = txtDuCoDNVND.nValue;
                            _cmd.Parameters.Add("@du_no_nt1", SqlDbType.Decimal).Value = txtDuNoDNNT.nValue;
                            _cmd.Parameters.Add("@du_co_nt1", SqlDbType.Decimal).Value = txtDuCoDNNT.nValue;

                            // [date] gets midnight of today and [time] gets the clock as
                            // "HH:mm:ss", so the two columns together carry the moment of the
                            // change.
                            _cmd.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                            _cmd.Parameters.Add("@time", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
                            _cmd.Parameters.Add("@user_id", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();
                            // The grid is patched only if the UPDATE reported at least one
                            // affected row. The form closes either way.
                            if (BindingSysObj.ExcuteNonQuery(_cmd) > 0)
                            {
                                #region Cập nhật lại dữ liệu trên lưới hoặc trên datatable
                                // The new key is written into the record's cells. Only tk is
                                // trimmed here, while the database received trimmed values for all
                                // four.
                                currRecord.Cells["tk"].Value = txtMaTaiKhoan.Text.Trim();
                                currRecord.Cells["ma_vv"].Value = txtMaVV.Text;
                                currRecord.Cells["ma_kh"].Value = txtMaKhach.Text;
                                currRecord.Cells["ma_dvcs"].Value = txtMaDVCS.Text;

                                // The lookups are re-resolved so the name cells match the saved
                                // codes. An unresolved code blanks its names.
                                txtMaKhach.SearchInit();
                                txtMaVV.SearchInit();
                                if (txtMaKhach.RowResult != null)
                                {
                                    // A name cell is written only when the record's FieldLayout
                                    // contains that field, so a layout without ten_kh2 or ten_vv2
                                    // is skipped rather than indexed.
                                    if (currRecord.FieldLayout.Fields.Any(x => x.Name == "ten_kh"))
                                        currRecord.Cells["ten_kh"].Value = txtMaKhach.RowResult["ten_kh"].ToString().Trim();
                                    if (currRecord.FieldLayout.Fields.Any(x => x.Name == "ten_kh2"))
                                        currRecord.Cells["ten_kh2"].Value = txtMaKhach.RowResult["ten_kh2"].ToString().Trim();
                                }
                                else
                                {
                                    if (currRecord.FieldLayout.Fields.Any(x => x.Name == "ten_kh"))
                                        currRecord.Cells["ten_kh"].Value = "";
                                    if (currRecord.FieldLayout.Fields.Any(x => x.Name == "ten_kh2"))
                                        currRecord.Cells["ten_kh2"].Value = "";
                                }

                                if (txtMaVV.RowResult != null)
                                {
                                    if (currRecord.FieldLayout.Fields.Any(x => x.Name == "ten_vv"))
                                        currRecord.Cells["ten_vv"].Value = txtMaVV.RowResult["ten_vv"].ToString().Trim();
                                    if (currRecord.FieldLayout.Fields.Any(x => x.Name == "ten_vv2"))
                                        currRecord.Cells["ten_vv2"].Value = txtMaVV.RowResult["ten_vv2"].ToString().Trim();
                                }
                                else
                                {
                                    if (currRecord.FieldLayout.Fields.Any(x => x.Name == "ten_vv"))
                                        currRecord.Cells["ten_vv"].Value = "";
                                    if (currRecord.FieldLayout.Fields.Any(x => x.Name == "ten_vv2"))
                                        currRecord.Cells["ten_vv2"].Value = "";
                                }

                                // The date cell gets the full DateTime.Now, unlike the date-only
                                // value sent to the database.
                                currRecord.Cells["date"].Value = DateTime.Now;
                                currRecord.Cells["time"].Value = DateTime.Now.ToString("HH:mm:ss");
                                (currRecord.DataItem as DataRowView)["user_id"] = StartUp.M_User_Id;
                                (currRecord.DataItem as DataRowView)["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();

                                // The 00 amounts come from nValue, and the DN amounts from the
                                // boxes' Value object.
                                currRecord.Cells["du_no00"].Value = txtDuNoVND.nValue;
                                currRecord.Cells["du_co00"].Value = txtDuCoVND.nValue;
                                currRecord.Cells["du_no_nt00"].Value = txtDuNoNT.nValue;
                                currRecord.Cells["du_co_nt00"].Value = txtDuCoNT.nValue;
                                currRecord.Cells["du_no1"].Value = txtDuNoDNVND.Value;
                                currRecord.Cells["du_co1"].Value = txtDuCoDNVND.Value;
                                currRecord.Cells["du_no_nt1"].Value = txtDuNoDNNT.Value;
                                currRecord.Cells["du_co_nt1"].Value = txtDuCoDNNT.Value;
                                #endregion
                            }
                            // Closing happens after the attempt even when no row was affected;
                            // only the duplicate branch keeps the form open.
                            this.Close();
                        }
                        else
                        {
                            // The key collides with another row. Nothing is written, and the user
                            // can change the key and press OK again.
                            ExMessageBox.Show(4015, StartupBase.SysObj, "Trùng tài khoản, mã dự án và mã khách hàng!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                        break;
                    case SmDefine.ActionTask.Add:
                        // Add checks the new key against the table once more, independently of
                        // flag_cnt. A match shows the message; the form stays open and execution
                        // falls through to the button update below.
                        SqlCommand _cmdCheck = new SqlCommand();
                        string strSQL_KT2 = "Select * from " + StartUp.sqlTableName + " WHERE ";
                        strSQL_KT2 += KeyFilter(_cmdCheck, "@k_", txtMaDVCS.Text.Trim(), txtMaKhach.Text.Trim(), txtMaVV.Text.Trim(), txtMaTaiKhoan.Text.Trim(), nam);
                        _cmdCheck.CommandText = strSQL_KT2;
                        DataTable _tempDT2 = BindingSysObj.ExcuteReader(_cmdCheck).Tables[0];
                        if (_tempDT2.Rows.Count != 0)
                        {
                            ExMessageBox.Show(4020, StartupBase.SysObj, "Số dư đã có!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                        else
                        {
                            // These checks use untrimmed text, unlike those above. The ma_kh check
                            // here also requires a resolved ma_vv RowResult. The else-if chain
                            // ensures the INSERT runs only when all checks pass.
                            if (string.IsNullOrEmpty(txtMaDVCS.Text))
                            {
                                ExMessageBox.Show(4026, StartupBase.SysObj, "Chưa vào mã đơn vị cơ sở!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                txtMaDVCS.IsFocus = true;
                                return;
                            }
                            if (string.IsNullOrEmpty(txtMaVV.Text))
                            {
                                ExMessageBox.Show(4025, StartupBase.SysObj, "Chưa vào mã dự án!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                txtMaVV.IsFocus = true;
                            }
                            else if ((txtMaVV.RowResult != null) && (txtMaVV.RowResult["du_kh_yn"].ToString().Equals("1")) && (string.IsNullOrEmpty(txtMaKhach.Text)))
                            {
                                ExMessageBox.Show(4030, StartupBase.SysObj, "Chưa vào mã khách hàng!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                txtMaKhach.IsFocus = true;
                            }
                            else
                            {
                                // The INSERT stamps both the creation columns (date0, time0,
                                // user_id0) and the last-change columns ([date], [time], user_id)
                                // with the same moment and user.
                                string strSQL = "Insert into " + StartUp.sqlTableName + " (nam,ma_dvcs,tk,ma_vv,ma_kh,du_no00,du_co00,du_no_nt00,du_co_nt00,du_co1, du_no1, du_co_nt1, du_no_nt1,[date],[time],user_id,date0,time0,user_id0) ";
                                strSQL += "VALUES ";
                                strSQL += " (@nam,@ma_dvcs,@tk,@ma_vv,@ma_kh,@du_no00,@du_co00,@du_no_nt00,@du_co_nt00,@du_co1, @du_no1, @du_co_nt1, @du_no_nt1,@date,@time,@user_id,@date0,@time0,@user_id0) ";

                                SqlCommand sqlCommand = new SqlCommand();
                                sqlCommand.CommandText = strSQL;
                                // nam is the year of StartUp.M_NGAY_KY1 as text, the same value
                                // used by KeyFilter, so a later duplicate check finds this row.
                                sqlCommand.Parameters.Add("@nam", SqlDbType.Char).Value = NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1).ToString() ;
                                sqlCommand.Parameters.Add("@ma_dvcs", SqlDbType.Char).Value = txtMaDVCS.Text.Trim();
                                sqlCommand.Parameters.Add("@tk", SqlDbType.VarChar).Value = txtMaTaiKhoan.Text.Trim();
                                sqlCommand.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = txtMaVV.Text.Trim();
                                sqlCommand.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = txtMaKhach.Text.Trim();

                                sqlCommand.Parameters.Add("@du_no00", SqlDbType.Decimal).Value = txtDuNoVND.nValue;
                                sqlCommand.Parameters.Add("@du_co00", SqlDbType.Decimal).Value = txtDuCoVND.nValue;
                                sqlCommand.Parameters.Add("@du_no_nt00", SqlDbType.Decimal).Value = txtDuNoNT.nValue;
                                sqlCommand.Parameters.Add("@du_co_nt00", SqlDbType.Decimal).Value = txtDuCoNT.nValue;

                                sqlCommand.Parameters.Add("@du_no1", SqlDbType.Decimal).Value = txtDuNoDNVND.nValue;
                                sqlCommand.Parameters.Add("@du_co1", SqlDbType.Decimal).Value = txtDuCoDNVND.nValue;
                                sqlCommand.Parameters.Add("@du_no_nt1", SqlDbType.Decimal).Value = txtDuNoDNNT.nValue;
                                sqlCommand.Parameters.Add("@du_co_nt1", SqlDbType.Decimal).Value = txtDuCoDNNT.nValue;
                                 
                                sqlCommand.Parameters.Add("@date0", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                                sqlCommand.Parameters.Add("@time0", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
                                sqlCommand.Parameters.Add("@user_id0", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();

                                sqlCommand.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                                sqlCommand.Parameters.Add("@time", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
                                sqlCommand.Parameters.Add("@user_id", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();
                                // On success a matching DataRow is added to StartUp.dt so the grid
                                // shows the new row without reloading. Name columns are filled
                                // only for lookups that resolved, and ten_dvcs2 is not set.
                                if (BindingSysObj.ExcuteNonQuery(sqlCommand) > 0)
                                {
                                    #region Cập nhật lại dữ liệu trên lưới
                                    DataRow dtRow = StartUp.dt.NewRow(); 
                                    dtRow["nam"] = NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);
                                    dtRow["ma_dvcs"] = txtMaDVCS.Text.Trim();
                                    dtRow["tk"] = txtMaTaiKhoan.Text;
                                    dtRow["ma_vv"] = txtMaVV.Text;
                                    dtRow["ma_kh"] = txtMaKhach.Text;

                                    if (txtMaKhach.RowResult != null)
                                    {
                                        dtRow["ten_kh"] = txtMaKhach.RowResult["ten_kh"].ToString().Trim();
                                        dtRow["ten_kh2"] = txtMaKhach.RowResult["ten_kh2"].ToString().Trim();
                                    }
                                    if (txtMaTaiKhoan.RowResult != null)
                                    {
                                        dtRow["ten_tk"] = txtMaTaiKhoan.RowResult["ten_tk"].ToString().Trim();
                                        dtRow["ten_tk2"] = txtMaTaiKhoan.RowResult["ten_tk2"].ToString().Trim();
                                    }
                                    if (txtMaVV.RowResult != null)
                                    {
                                        dtRow["ten_vv"] = txtMaVV.RowResult["ten_vv"].ToString().Trim();
                                        dtRow["ten_vv2"] = txtMaVV.RowResult["ten_vv2"].ToString().Trim();
                                    }
                                    if (txtMaDVCS.RowResult != null)
                                    {
                                        dtRow["ten_dvcs"] = txtMaDVCS.RowResult["ten_dvcs"].ToString().Trim();
                                    }

                                    dtRow["du_no00"] = txtDuNoVND.nValue;
                                    dtRow["du_co00"] = txtDuCoVND.nValue;
                                    dtRow["du_no_nt00"] = txtDuNoNT.nValue;
                                    dtRow["du_co_nt00"] = txtDuCoNT.nValue;

                                    dtRow["du_no1"] = txtDuNoDNVND.Value;
                                    dtRow["du_co1"] = txtDuCoDNVND.Value;
                                    dtRow["du_no_nt1"] = txtDuNoDNNT.Value;
                                    dtRow["du_co_nt1"] = txtDuCoDNNT.Value;
                                    // The chained assignments give the creation and last-change
                                    // columns identical values, as in the INSERT.
                                    dtRow["date"] =
                                        dtRow["date0"] = DateTime.Now.Date;
                                    dtRow["time"] =
                                    dtRow["time0"] = DateTime.Now.ToString("HH:mm:ss");
                                    dtRow["user_id"] =
                                        dtRow["user_id0"] = StartUp.M_User_Id;
                                    dtRow["user_name"] =
                                    dtRow["user_name0"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();

                                    // After adding, the view is re-sorted by tk, then ma_vv.
                                    // AcceptChanges marks the row Unchanged, since it already
                                    // exists in the database.
                                    StartUp.dt.Rows.Add(dtRow);
                                    StartUp.dt.DefaultView.Sort = "tk, ma_vv ASC";
                                    StartUp.dt.AcceptChanges();

                                    // Activating the row is queued at Background priority so the
                                    // grid has processed the new row before it is made active.
                                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
                                        () => { StartUp.oBrowse.frmBrw.oBrowse.ActiveDataItem = dtRow; }));
                                    #endregion
                                }
                                // The form closes after the INSERT attempt whatever its
                                // affected-row count.
                                this.Close();
                            }
                        }
                        
                        break; 
                }
                // btnF11 is enabled once StartUp.dt's view has at least one row; this also runs
                // when Add found a duplicate.
                if (StartUp.dt.DefaultView.Count > 0)  StartUp.btnF11.IsEnabled = true;
            }
            catch (Exception ex)
            {
                // Database and lookup errors end up here as a message box, and the form stays
                // open.
                MessageBox.Show(ex.Message);
            }

        }

        private static string KeyFilter(SqlCommand cmd, string prefix, string ma_dvcs, string ma_kh, string ma_vv, string tk, string nam)
        {
            cmd.Parameters.Add(prefix + "ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
            cmd.Parameters.Add(prefix + "ma_kh", SqlDbType.VarChar).Value = ma_kh;
            cmd.Parameters.Add(prefix + "ma_vv", SqlDbType.VarChar).Value = ma_vv;
            cmd.Parameters.Add(prefix + "tk", SqlDbType.VarChar).Value = tk;
            cmd.Parameters.Add(prefix + "nam", SqlDbType.Char).Value = nam;
            return "ma_dvcs = " + prefix + "ma_dvcs AND ma_kh = " + prefix + "ma_kh AND ma_vv = " + prefix + "ma_vv AND tk = " + prefix + "tk AND nam = " + prefix + "nam";
        }

        private void COVVSD0_Closed(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// A non-zero du_no00 clears the du_co side: du_co00 and du_co_nt00, plus du_co1 and
        /// du_co_nt1 in period 1. In period 1, once focus has left this box, the value is copied
        /// into du_no1. For example, entering 500 in period 1 gives du_co00 = du_co_nt00 = du_co1 =
        /// du_co_nt1 = 0 and du_no1 = 500.
        /// </summary>
        private void txtDuNoVND_LostFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
                return; 

            decimal _temp;
            if (decimal.TryParse((sender as NumericTextBox).Value.ToString(), out _temp))
            {
                // A zero value leaves the du_co side untouched, so clearing this box does not
                // reset the other side.
                if (_temp != 0)
                {
                    txtDuCoVND.Value = 0;
                    txtDuCoNT.Value = 0;

                    if (NgayTC.GetPeriodOfDate(StartUp.M_NGAY_KY1) == 1)
                    {
                        txtDuCoDNNT.Value = 0;
                        txtDuCoDNVND.Value = 0;
                    }
                }

                // IsFocusWithin guards against the handler firing while focus is still inside this
                // box's own parts; the copy is made only when focus has truly left.
                if (NgayTC.GetPeriodOfDate(StartUp.M_NGAY_KY1) == 1 && !txtDuNoVND.IsFocusWithin)
                {
                    txtDuNoDNVND.Value = _temp;
                }
            }
            else
                txtDuNoVND.Value = 0;
        }

        /// <summary>
        /// Mirror of txtDuNoVND_LostFocus. A non-zero du_co00 clears the du_no side (du_no00 and
        /// du_no_nt00, plus du_no1 and du_no_nt1 in period 1), and in period 1 its value is copied
        /// into du_co1.
        /// </summary>
        private void txtDuCoVND_LostFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
                return; 
            decimal _temp;
            if (decimal.TryParse((sender as NumericTextBox).Value.ToString(), out _temp))
            {
                if (_temp != 0)
                {
                    txtDuNoVND.Value = 0;
                    txtDuNoNT.Value = 0;

                    if (NgayTC.GetPeriodOfDate(StartUp.M_NGAY_KY1) == 1)
                    {
                        txtDuNoDNNT.Value = 0;
                        txtDuNoDNVND.Value = 0;
                    }
                }

                if (NgayTC.GetPeriodOfDate(StartUp.M_NGAY_KY1) == 1 && !txtDuCoVND.IsFocusWithin)
                {
                    txtDuCoDNVND.Value = _temp;
                }
            }
            else
                txtDuCoVND.Value = 0;
        }

        /// <summary>
        /// Same rule for du_no_nt00. A non-zero value clears both du_co boxes, VND and NT, and in
        /// period 1 also the DN du_co boxes. In period 1 the value is copied into du_no_nt1, not
        /// du_no1.
        /// </summary>
        private void txtDuNoNT_LostFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
                return; 
            decimal _temp;
            if (decimal.TryParse((sender as NumericTextBox).Value.ToString(), out _temp))
            {
                if (_temp != 0)
                {
                    txtDuCoVND.Value = 0;
                    txtDuCoNT.Value = 0;
                    if (NgayTC.GetPeriodOfDate(StartUp.M_NGAY_KY1) == 1)
                    {
                        txtDuCoDNNT.Value = 0;
                        txtDuCoDNVND.Value = 0;
                    }
                }

                if (NgayTC.GetPeriodOfDate(StartUp.M_NGAY_KY1) == 1 && !txtDuNoNT.IsFocusWithin)
                {
                    txtDuNoDNNT.Value = _temp;
                }
            }
            else
                txtDuNoNT.Value = 0;
        }

        /// <summary>
        /// Mirror for du_co_nt00. A non-zero value clears the du_no boxes, VND and NT plus DN in
        /// period 1. In period 1 the value is copied into du_co_nt1.
        /// </summary>
        private void txtDuCoNT_LostFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
                return; 
            decimal _temp;
            if (decimal.TryParse((sender as NumericTextBox).Value.ToString(), out _temp))
            {
                if (_temp != 0)
                {
                    txtDuNoVND.Value = 0;
                    txtDuNoNT.Value = 0;

                    if (NgayTC.GetPeriodOfDate(StartUp.M_NGAY_KY1) == 1)
                    {
                        txtDuNoDNNT.Value = 0;
                        txtDuNoDNVND.Value = 0;
                    }
                }

                if (NgayTC.GetPeriodOfDate(StartUp.M_NGAY_KY1) == 1 && !txtDuCoNT.IsFocusWithin)
                {
                    txtDuCoDNNT.Value = _temp;
                }
            }
            else
                txtDuCoNT.Value = 0;
        }

        /// <summary>
        /// The DN boxes follow a narrower rule. A non-zero du_no1 clears only du_co1 and du_co_nt1,
        /// and the main boxes are not touched. An unparseable value resets the sender to 0.
        /// </summary>
        private void txtDuNoDNVND_LostFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
                return; 
            decimal _temp;
            if (decimal.TryParse((sender as NumericTextBox).Value.ToString(), out _temp))
            {
                if (_temp != 0)
                {
                    txtDuCoDNNT.Value = 0;
                    txtDuCoDNVND.Value = 0;
                }
            }
            else
                (sender as NumericTextBox).Value = 0;
        }

        /// <summary>
        /// A non-zero du_co1 clears only du_no1 and du_no_nt1; a value that does not parse is reset
        /// to 0.
        /// </summary>
        private void txtDuCoDNVND_LostFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
                return; 
            decimal _temp;
            if (decimal.TryParse((sender as NumericTextBox).Value.ToString(), out _temp))
            {
                if (_temp != 0)
                {
                    txtDuNoDNNT.Value = 0;
                    txtDuNoDNVND.Value = 0;
                }
            }
            else
                (sender as NumericTextBox).Value = 0;
        }

        /// <summary>
        /// A non-zero du_no_nt1 clears du_co1 and du_co_nt1, with the same parse fallback to 0.
        /// </summary>
        private void txtDuNoDNNT_LostFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
                return;
            decimal _temp;
            if (decimal.TryParse((sender as NumericTextBox).Value.ToString(), out _temp))
            {
                if (_temp != 0)
                {
                    txtDuCoDNNT.Value = 0;
                    txtDuCoDNVND.Value = 0;
                }
            }
            else
                (sender as NumericTextBox).Value = 0;
        }

        /// <summary>
        /// A non-zero du_co_nt1 clears du_no1 and du_no_nt1, with the same parse fallback to 0.
        /// </summary>
        private void txtDuCoDNNT_LostFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
                return; 
            decimal _temp;
            if (decimal.TryParse((sender as NumericTextBox).Value.ToString(), out _temp))
            {
                if (_temp != 0)
                {
                    txtDuNoDNNT.Value = 0;
                    txtDuNoDNVND.Value = 0;
                }
            }
            else
                (sender as NumericTextBox).Value = 0;
        }

        /// <summary>
        /// Escape closes the form without saving, in any mode.
        /// </summary>
        private void COVVSD0_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key.Equals(System.Windows.Input.Key.Escape))
                this.Close();
        }

        /// <summary>
        /// Refreshes the ma_vv name and applies the du_kh_yn rule. When ma_kh is not allowed, it is
        /// locked, cleared, and its name label refreshed through a direct call with null arguments.
        /// An unresolved ma_vv only clears lbTenVV and leaves ma_kh as it was.
        /// </summary>
        private void txtMaVV_LostFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
                return; 
            if (txtMaVV.RowResult != null)
            {
                if (M_LAN == "V") lbTenVV.Text = txtMaVV.RowResult["ten_vv"].ToString();
                else lbTenVV.Text = txtMaVV.RowResult["ten_vv2"].ToString();

                string tempKH = txtMaVV.RowResult["du_kh_yn"].ToString().Trim();
                if (tempKH.Equals("1"))
                {
                    txtMaKhach.IsReadOnly = false;
                    txtMaKhach.IsTabStop = true;
                }
                else
                {
                    txtMaKhach.IsReadOnly = true;
                    txtMaKhach.IsTabStop = false;
                    txtMaKhach.Text = "";
                    txtMaKhach_PreviewLostFocus(null, null);
                }
            }
            else
                lbTenVV.Text = string.Empty;
        }

        /// <summary>
        /// Chan xoa mã khách mặc dù mình đã set Is Readonly = true
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtMaKhach_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Handled is set for every key, not only deleting ones, whenever the box is read-only.
            if (txtMaKhach.IsReadOnly)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Closes without writing anything to the database or grid.
        /// </summary>
        private void _confirmGridview_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Selecting all text on focus lets a typed amount replace the old one instead of being
        /// inserted into it. View mode skips this.
        /// </summary>
        private void txtDuNoVND_GotFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
                return;
            txtDuNoVND.SelectAll();
        }

        /// <summary>
        /// Same select-all behaviour for du_no1.
        /// </summary>
        private void txtDuNoDNVND_GotFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
                return;
            txtDuNoDNVND.SelectAll();
        }

        /// <summary>
        /// Same select-all behaviour for du_co00.
        /// </summary>
        private void txtDuCoVND_GotFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
                return;
            txtDuCoVND.SelectAll();
        }

        /// <summary>
        /// Same select-all behaviour for du_co1.
        /// </summary>
        private void txtDuCoDNVND_GotFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
                return;
            txtDuCoDNVND.SelectAll();
        }

        /// <summary>
        /// Same select-all behaviour for du_no_nt00.
        /// </summary>
        private void txtDuNoNT_GotFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
                return;
            txtDuNoNT.SelectAll();
        }

        /// <summary>
        /// Same select-all behaviour for du_no_nt1.
        /// </summary>
        private void txtDuNoDNNT_GotFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
                return;
            txtDuNoDNNT.SelectAll();
        }

        /// <summary>
        /// Same select-all behaviour for du_co_nt00.
        /// </summary>
        private void txtDuCoNT_GotFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
                return;
            txtDuCoNT.SelectAll();
        }

        /// <summary>
        /// Same select-all behaviour for du_co_nt1.
        /// </summary>
        private void txtDuCoDNNT_GotFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
                return;
            txtDuCoDNNT.SelectAll();
        }

        /// <summary>
        /// Updates tblTenDVCS from the lookup result. Form_Loaded calls it directly with null
        /// arguments, which is fine because neither is read.
        /// </summary>
        private void txtMaDVCS_LostFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
                return;
            if (txtMaDVCS.RowResult != null)
            {
                if (M_LAN == "V") tblTenDVCS.Text = txtMaDVCS.RowResult["ten_dvcs"].ToString();
                else tblTenDVCS.Text = txtMaDVCS.RowResult["ten_dvcs2"].ToString();
            }
            else
                tblTenDVCS.Text = string.Empty;
        }

        /// <summary>
        /// Runs SearchInit on the current ma_kh text, then shows its name or clears the label.
        /// txtMaVV_LostFocus calls it with null arguments after blanking ma_kh.
        /// </summary>
        private void txtMaKhach_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
                return; 

            txtMaKhach.SearchInit();
            if (txtMaKhach.RowResult != null)
            {
                if (M_LAN == "V") lbTenKhach.Text = txtMaKhach.RowResult["ten_kh"].ToString();
                else lbTenKhach.Text = txtMaKhach.RowResult["ten_kh2"].ToString();
            }
            else
                lbTenKhach.Text = string.Empty;
        }
    }
}
