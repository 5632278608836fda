/*
 * Lets the user add, edit or view one row of the table named by StartUp.sqlTableName. A row is
 * keyed by unit code (ma_dvcs), customer code (ma_kh), free code (ma_td), account (tk) and a year
 * taken from StartUp.M_NGAY_KY1, and it holds four amounts: du_no00, du_co00, du_no_nt00 and
 * du_co_nt00. The constructor picks the grid record to work from, and Form_Loaded fills the
 * controls according to StartUp.currActionTask, saving the old key in Edit mode. The OK handler
 * then validates, checks the key for duplicates through AddKeyFilter, runs an UPDATE or an INSERT,
 * and copies the change into the grid record or into StartUp.dt. The LostFocus handlers refresh
 * the name labels, lock or unlock the customer field, and keep the no and co amount pairs from
 * both holding values.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Threading;
using LorlaNor;
using JalroTra;
using SmDefine;
using SmReport;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
namespace COTDSD0
{
    public partial class NewFrm : FormFilter
    {
        #region Biến

        /// <summary>
        /// Shared object taken from the window resource "IsInEditMode". EnableEditMode writes its
        /// IsEditMode flag.
        /// </summary>
        private EditModeBindingObject FormInEditMode;

        /// <summary>
        /// Grid record the form reads from in every mode and writes the saved values back to in
        /// Edit mode. It stays null when the browse grid has no usable record.
        /// </summary>
        public DataRecord currRecord
        {
            get { return (DataRecord)GetValue(currRecordProperty); }
            set { SetValue(currRecordProperty, value); }
        }

        /// <summary>
        /// Registered as a dependency property on NewFrm, so it can be a binding source or target.
        /// Get and set go through GetValue and SetValue, not through a field.
        /// </summary>
        public static readonly DependencyProperty currRecordProperty =
            DependencyProperty.Register("currRecord", typeof(DataRecord), typeof(NewFrm));

         /// <summary>
         /// The key of the row being edited. These stay empty in Add and View modes.
         /// </summary>
         private string ma_kh_old = String.Empty;
         private string tk_old = String.Empty;
         private string td_old = String.Empty;
         private string ma_dvcs_old = String.Empty;

         public Boolean IsChanged = false;
        #endregion
        public NewFrm()
        {
            InitializeComponent();
            // FindResource throws if no resource with this key exists, so the XAML must declare
            // "IsInEditMode" for the form to be built.
            FormInEditMode = (EditModeBindingObject)this.FindResource("IsInEditMode");
            // Every option lookup, query and message in this form goes through this system object.
            this.BindingSysObj = StartupBase.SysObj;
            // Index -1 marks a record not taken from the data rows. In that case the first record
            // is used and also made active, so Add can copy from it and Edit or View have a row
            // to load.
            if (StartUp.oBrowse.ActiveRecord != null && StartUp.oBrowse.ActiveRecord.Index != -1)
            {
                currRecord = StartUp.oBrowse.ActiveRecord;
            }
            else
            {
                // When the grid is empty, currRecord stays null. Every branch of Form_Loaded then
                // skips filling, and Add starts with empty fields.
                if (StartUp.oBrowse.frmBrw.oBrowse.Records.Count > 0)
                {
                    currRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0] as DataRecord;
                    // The fallback reads its record from StartUp.oBrowse.frmBrw.oBrowse, while the
                    // first test reads StartUp.oBrowse.ActiveRecord.
                    StartUp.oBrowse.frmBrw.oBrowse.ActiveRecord = StartUp.oBrowse.frmBrw.oBrowse.Records[0];
                }
            }
        }
        /// <summary>
        /// Sets up lookups, number formats and the free-code list, then fills the fields by action.
        /// Add copies the account and free code from the selected record. Edit copies the whole
        /// record and saves its key into the *_old fields. View copies the record and leaves only
        /// one confirm button. The OK handler depends on the *_old values set here.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
                string m_ip0_tien_nt, m_ip0_tien;
                txtMaDVCS.SearchInit();
                // The Vietnamese name column is used when option M_LAN is "V", otherwise the
                // second-language column. The label is empty when the unit code did not resolve.
                tblTenDVCS.Text = (txtMaDVCS.RowResult == null ? "" : (StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMaDVCS.RowResult["ten_dvcs"].ToString() : txtMaDVCS.RowResult["ten_dvcs2"].ToString()));
                if (StartUp.ma_tk.Length > 0)
                {
                    // The clause is appended to whatever Filter already holds. For example, ma_tk
                    // "131" adds "loai_tk = 1 and tk like '131%'", so only account codes starting
                    // with that prefix are offered.
                    txtMaTaiKhoan.Filter += "loai_tk = 1 and tk like '" + StartUp.ma_tk + "%'";
                }
                txtMaTaiKhoan.IsFocus = true;
                // Display formats come from system options. The NT option formats the two
                // foreign-currency fields, and M_IP_TIEN formats the two local-currency fields.
                m_ip0_tien_nt = (BindingSysObj.GetOption("M_IP_TIEN_NT").ToString() ?? "");
                m_ip0_tien = (BindingSysObj.GetOption("M_IP_TIEN").ToString() ?? "");
                txtDuCoNT.Format = txtDuNoNT.Format = m_ip0_tien_nt;
                txtDuCoVND.Format = txtDuNoVND.Format = m_ip0_tien;
                // Values 1, 2 and 3 pick lists "dmtd", "dmtd2" and "dmtd3". Any other value leaves
                // ListID as the markup set it.
                if (StartUp.CommandParameter == 1) txtMaTD.ListID = "dmtd";
                if (StartUp.CommandParameter == 2) txtMaTD.ListID = "dmtd2";
                if (StartUp.CommandParameter == 3) txtMaTD.ListID = "dmtd3";
            LorlaNor.SysFunc.LoadIcon(this);
           
            try
            {
                // Any exception while filling the fields is shown in a plain message box, and the
                // form stays open with whatever was filled so far.
                switch (StartUp.currActionTask)
                {
                    case ActionTask.Add:
                        // Add starts with the unit code from StartUp.Ma_dvcs. If a record was
                        // selected, this is replaced below with SysObj.M_ma_dvcs.
                        txtMaDVCS.Text = StartUp.Ma_dvcs;
                        txtMaDVCS.SearchInit();
                        tblTenDVCS.Text = (txtMaDVCS.RowResult == null ? "" : (StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMaDVCS.RowResult["ten_dvcs"].ToString() : txtMaDVCS.RowResult["ten_dvcs2"].ToString()));
                        // Only the account and free code are copied from the selected record. The
                        // customer and the amounts start empty, so a new row defaults to the
                        // account and free code of the current one.
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                        {
                            txtMaTaiKhoan.Text = currRecord.Cells["tk"].Value.ToString();
                            lbTenTaiKhoan.Text = StartupBase.M_LAN == "V" ? (currRecord.DataItem as DataRowView)["ten_tk"].ToString() : (currRecord.DataItem as DataRowView)["ten_tk2"].ToString();                            
                            txtMaTD.Text = currRecord.Cells["ma_td"].Value.ToString();
                            lbTenTD.Text = StartupBase.M_LAN == "V" ? (currRecord.DataItem as DataRowView)["ten_td"].ToString() : (currRecord.DataItem as DataRowView)["ten_td2"].ToString();                            
                            txtMaDVCS.Text = StartupBase.SysObj.M_ma_dvcs;
                            txtMaDVCS.SearchInit();
                            // The handler is called directly with null arguments. It reads only
                            // txtMaDVCS.RowResult, so this just refreshes the unit-name label
                            // after the SearchInit above.
                            txtMaDVCS_LostFocus(null, null);
                            txtMaTD.SearchInit();
                            if (txtMaTD.RowResult != null)
                            {
                                // A du_kh_yn value of "1" after trimming makes the customer code
                                // editable and reachable by Tab. Any other value locks it. If the
                                // free code does not resolve, the customer field keeps the state
                                // it had.
                                string duKHyn = txtMaTD.RowResult["du_kh_yn"].ToString().Trim();
                                if (duKHyn.Equals("1"))
                                {   //mo ma khach 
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


                        break;
                    case ActionTask.Edit:
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                        {
                            // The chained assignments fill each text box and save the original key
                            // part in one step. These *_old values later build key_old and the
                            // UPDATE's WHERE clause, so the row is found by its key before the
                            // user edits it.
                            tk_old = txtMaTaiKhoan.Text = currRecord.Cells["tk"].Value.ToString();
                            td_old = txtMaTD.Text = currRecord.Cells["ma_td"].Value.ToString();
                            ma_kh_old = txtMaKhach.Text = currRecord.Cells["ma_kh"].Value.ToString();
                            ma_dvcs_old = txtMaDVCS.Text = currRecord.Cells["ma_dvcs"].Value.ToString();
                            txtMaTD.SearchInit();
                            if (txtMaTD.RowResult != null)
                            {
                                string duKHyn = txtMaTD.RowResult["du_kh_yn"].ToString().Trim();
                                if (duKHyn.Equals("1"))
                                {   //mo ma khach 
                                    txtMaKhach.IsReadOnly = false;
                                    txtMaKhach.IsTabStop = true;
                                }
                                else
                                {
                                    txtMaKhach.IsReadOnly = true;
                                    txtMaKhach.IsTabStop = false;
                                }
                            }
                           
                            // In Edit mode the raw cell values go to Value, while View below
                            // assigns their string forms to Text.
                            txtDuCoVND.Value = currRecord.Cells["du_co00"].Value;
                            txtDuNoVND.Value = currRecord.Cells["du_no00"].Value;
                            txtDuCoNT.Value = currRecord.Cells["du_co_nt00"].Value;
                            txtDuNoNT.Value = currRecord.Cells["du_no_nt00"].Value;

                            // SearchInit resolves each code from its current Text into RowResult.
                            // Each name label is set only when its lookup found a row, and is
                            // otherwise left as it was.
                            txtMaTaiKhoan.SearchInit();
                            if (txtMaTaiKhoan.RowResult != null)
                                lbTenTaiKhoan.Text = StartupBase.M_LAN == "V" ? txtMaTaiKhoan.RowResult["ten_tk"].ToString() : txtMaTaiKhoan.RowResult["ten_tk2"].ToString();
                            txtMaKhach.SearchInit();
                            if (txtMaKhach.RowResult != null)
                                lbTenKhach.Text = StartupBase.M_LAN == "V" ? txtMaKhach.RowResult["ten_kh"].ToString() : txtMaKhach.RowResult["ten_kh2"].ToString();
                            // The free-code lookup runs again here before its name label is read.
                            // The earlier run at the top of this branch only decided the customer
                            // lock.
                            txtMaTD.SearchInit();

                            if (txtMaTD.RowResult != null)
                                lbTenTD.Text = StartupBase.M_LAN == "V" ? txtMaTD.RowResult["ten_td"].ToString() : txtMaTD.RowResult["ten_td2"].ToString();
                            txtMaDVCS.SearchInit();
                            if (txtMaDVCS.RowResult != null)
                                tblTenDVCS.Text = (StartupBase.M_LAN == "V" ? txtMaDVCS.RowResult["ten_dvcs"].ToString() : txtMaDVCS.RowResult["ten_dvcs2"].ToString());
                        }
                        break;

                    case ActionTask.View:
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == RecordType.DataRecord)
                        {
                            // View fills the same fields as Edit but does not save the *_old key,
                            // because the OK handler closes the form in View mode before any key
                            // is used.
                            txtMaTD.Text = currRecord.Cells["ma_td"].Value.ToString();
                            txtMaTaiKhoan.Text = currRecord.Cells["tk"].Value.ToString();
                            txtMaKhach.Text = currRecord.Cells["ma_kh"].Value.ToString();
                            txtMaDVCS.Text = currRecord.Cells["ma_dvcs"].Value.ToString();
                            txtDuCoVND.Text = currRecord.Cells["du_co00"].Value.ToString();
                            txtDuNoVND.Text = currRecord.Cells["du_no00"].Value.ToString();
                            txtDuCoNT.Text = currRecord.Cells["du_co_nt00"].Value.ToString();
                            txtDuNoNT.Text = currRecord.Cells["du_no_nt00"].Value.ToString();

                            txtMaTaiKhoan.SearchInit();
                            if (txtMaTaiKhoan.RowResult != null)
                                lbTenTaiKhoan.Text = StartupBase.M_LAN == "V" ? txtMaTaiKhoan.RowResult["ten_tk"].ToString() : txtMaTaiKhoan.RowResult["ten_tk2"].ToString();
                            txtMaKhach.SearchInit();
                            if (txtMaKhach.RowResult != null)
                                lbTenKhach.Text = StartupBase.M_LAN == "V" ? txtMaKhach.RowResult["ten_kh"].ToString() : txtMaKhach.RowResult["ten_kh2"].ToString();
                            txtMaTD.SearchInit();
                            if (txtMaTD.RowResult != null)
                                lbTenTD.Text = StartupBase.M_LAN == "V" ? txtMaTD.RowResult["ten_td"].ToString() : txtMaTD.RowResult["ten_td2"].ToString();
                            txtMaDVCS.SearchInit();
                            if (txtMaDVCS.RowResult != null)
                                tblTenDVCS.Text = (StartupBase.M_LAN == "V" ? txtMaDVCS.RowResult["ten_dvcs"].ToString() : txtMaDVCS.RowResult["ten_dvcs2"].ToString()).ToString();
                        }
                        // Queued at Background priority so the button change runs after the
                        // pending loading work on the dispatcher has finished.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => {
                                _confirmGridview.ButtonType = 1; // was ButtonType.Cancel (one button)
                        }));
                        break;
                }
            }
            catch (Exception exception)
            {
                // Only the exception message is shown. The form stays open.
                MessageBox.Show(exception.Message);
            }
        
        }
        /// <summary>
        /// The label shows the account name in the current language. It is cleared when the typed
        /// code does not resolve.
        /// </summary>
        private void txtMaTaiKhoan_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMaTaiKhoan.RowResult != null)
            {
                if (StartupBase.M_LAN == "V")
                    lbTenTaiKhoan.Text = txtMaTaiKhoan.RowResult["ten_tk"].ToString();
                else lbTenTaiKhoan.Text = txtMaTaiKhoan.RowResult["ten_tk2"].ToString();
            }
            else lbTenTaiKhoan.Text = string.Empty;
        }
        /// <summary>
        /// Same label refresh for the customer code, using ten_kh or ten_kh2.
        /// </summary>
        private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMaKhach.RowResult != null)
            {
                if (StartupBase.M_LAN == "V")
                    lbTenKhach.Text = txtMaKhach.RowResult["ten_kh"].ToString();
                else lbTenKhach.Text = txtMaKhach.RowResult["ten_kh2"].ToString();
            }
            else lbTenKhach.Text = string.Empty;
        }
        /// <summary>
        /// Switches the shared edit-mode flag fetched in the constructor.
        /// </summary>
        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }
       



        /// <summary>
        /// Save path. View mode just closes. Otherwise the order is: check the focused lookup box,
        /// check required fields, compare the new and old keys, query for a duplicate, then UPDATE
        /// for Edit or INSERT for Add. Each failed check shows a message and returns with the form
        /// still open. Any exception is shown by the catch at the end.
        /// </summary>
        private void _confirmGridview_OnOk(object sender, RoutedEventArgs e)
        {
            // Tranh truong hop dong form khi mat focus tren  textbox
            if (StartUp.currActionTask == ActionTask.View)
            {
                this.Close();
            }
            else
            {

                try
                {
                    // The exact runtime type is compared, so a subclass of TextBoxAutoComplete
                    // does not pass this check. If focus is in a lookup box whose parent reports a
                    // failed CheckLostFocus, its message is shown and the parent's grid is opened
                    // instead of saving.
                    if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                    {
                        TextBoxAutoComplete textbox = (TextBoxAutoComplete)Keyboard.FocusedElement;

                        if (textbox.ParentControl != null)
                        {

                            if (!textbox.ParentControl.CheckLostFocus())
                            {
                                #region text box messageCheck
                                // The parent control's Name is upper-cased before matching. A
                                // parent with any other name shows no message but still opens its
                                // grid and stops the save.
                                switch (textbox.ParentControl.Name.ToUpper())
                                {
                                    case "TXTMADVCS":
                                        ExMessageBox.Show(3986, BindingSysObj, "Chưa vào mã đơn vị cơ sở!", string.Format(("Module1 .NET")), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        break;
                                    case "TXTMATAIKHOAN":
                                        ExMessageBox.Show(3985, BindingSysObj, "Chưa vào tài khoản!", string.Format(("Module1 .NET")), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        break;
                                    case "TXTMATD":
                                        ExMessageBox.Show(3990, BindingSysObj, "Chưa vào mã tự do [" + StartUp.loai_td + "]!", string.Format(("Module1 .NET")), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        break;
                                    case "TXTMAKHACH":
                                        ExMessageBox.Show(3995, BindingSysObj, "Chưa vào mã khách!", string.Format(("Module1 .NET")), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        break;

                                }
                                #endregion
                                textbox.ParentControl.IsShowGrid = true;
                                return;
                            }
                        }
                    }
                    
                    #region text box messageChkInput

                    // Required fields are checked in the order unit, account, free code, customer,
                    // all on trimmed text. The first empty one gets a message and focus, and the
                    // save stops there.
                    if (string.IsNullOrEmpty(txtMaDVCS.Text.Trim().ToString()))
                    {
                        ExMessageBox.Show(4001, BindingSysObj, "Chưa vào mã đơn vị cơ sở!", string.Format(("Module1 .NET")), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtMaDVCS.IsFocus = true;
                        return;
                    }
                    if (string.IsNullOrEmpty(txtMaTaiKhoan.Text.Trim().ToString()))
                    {
                        ExMessageBox.Show(4000, BindingSysObj, "Chưa vào tài khoản!", string.Format(("Module1 .NET")), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtMaTaiKhoan.IsFocus = true;
                        return;
                    }
                    if (string.IsNullOrEmpty(txtMaTD.Text.Trim().ToString()))
                    {
                        ExMessageBox.Show(4005, BindingSysObj, "Chưa vào mã tự do [" + StartUp.loai_td + "]!", string.Format(("Module1 .NET")), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtMaTD.IsFocus = true;
                        return;
                    }
                    // The customer is required only when the free code's lookup row has du_kh_yn
                    // "1". Because of the && order, that row is read only when the customer text
                    // is empty.
                    if (string.IsNullOrEmpty(txtMaKhach.Text.Trim().ToString()) && txtMaTD.RowResult["du_kh_yn"].ToString().Trim().Equals("1"))
                    {
                        ExMessageBox.Show(4010, BindingSysObj, "Chưa vào mã khách!", string.Format(("Module1 .NET")), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtMaKhach.IsFocus = true;
                        return;
                    }
                    #endregion


                    String m_ma_dvcs = txtMaDVCS.Text;
                    // The new key joins the trimmed unit, customer, free code and account with ";"
                    // and appends the year. For example, unit "01", no customer, free code "X" and
                    // account "131" give "01;;X;131;" followed by the year.
                    String key = "";
                    key = txtMaDVCS.Text.Trim();
                    key += ";" + txtMaKhach.Text.Trim();
                    key += ";" + txtMaTD.Text.Trim();
                    key += ";" + txtMaTaiKhoan.Text.Trim();
                    key += ";" + LorlaNor.NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);

                    // The old key uses the same layout built from the *_old fields. In Add mode
                    // those are empty, so key_old starts with ";". The new key starts with the
                    // unit code, which was checked non-empty above, so the two never match in Add
                    // mode.
                    String key_old = "";
                    key_old += ma_dvcs_old.Trim();
                    key_old += ";" + ma_kh_old.Trim();
                    key_old += ";" + td_old.Trim();
                    key_old += ";" + tk_old.Trim();
                    key_old += ";" + LorlaNor.NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);

                    bool chkdk = true;
                    bool result = false;

                    // Matching keys mean an edit left the key unchanged. The only row with that
                    // key is the edited row itself, so the duplicate query is skipped.
                    if (key.Equals(key_old))
                    {
                        chkdk = false;
                    }
                    if (chkdk)
                    {
                        // Looks for any existing row with the new key in the current year. One or
                        // more rows found makes result false.
                        SqlCommand cmd = new SqlCommand();
                        string sql = "Select * from " + StartUp.sqlTableName + " WHERE ";
                        sql += AddKeyFilter(cmd, "", txtMaDVCS.Text.Trim(), txtMaKhach.Text.Trim(), txtMaTD.Text.Trim(), txtMaTaiKhoan.Text.Trim());
                        cmd.CommandText = sql;

                        // Rows are read from the first table of the returned set.
                        DataTable dt = this.BindingSysObj.ExcuteReader(cmd).Tables[0];
                        if (dt.Rows.Count != 0)
                        {
                            result = false;
                        }
                        else result = true;
                    }
                    else
                    {

                        result = true;

                    }

                    bool m_result = false;
                    switch (StartUp.currActionTask)
                    {

                        case ActionTask.View:
                            #region
                            this.Close();
                            #endregion

                            break;
                        case ActionTask.Edit:

                            #region
                            // When result is false, the new key belongs to another row. Message
                            // 4015 is shown and the form stays open for correction.
                            if (result)
                            {

                                // Every key column and amount is rewritten, and the last-change
                                // columns date, time, user_id and user_name are stamped.
                                string update = "Update " + StartUp.sqlTableName + " Set ";
                                update += "tk =@tk, ";
                                update += "ma_td =@ma_td, ";
                                update += "ma_kh =@ma_kh, ";
                                update += "ma_dvcs =@ma_dvcs, ";

                                update += "du_no00=@du_no00, ";
                                update += "du_co00=@du_co00, ";
                                update += "du_no_nt00=@du_no_nt00, ";
                                update += "du_co_nt00=@du_co_nt00, ";
                                update += "[date]=@date, ";
                                update += "[time]=@time, ";
                                update += "user_id=@user_id, ";
                                update += "user_name=@user_name ";

                                SqlCommand cmd = new SqlCommand();
                                // With the "_old" suffix the WHERE clause uses @k_ma_dvcs_old and
                                // the like. It matches the row by the key saved in Form_Loaded
                                // plus the current year, even if the user changed the key fields.
                                update += " WHERE " + AddKeyFilter(cmd, "_old", ma_dvcs_old.Trim(), ma_kh_old.Trim(), td_old.Trim(), tk_old.Trim());

                                cmd.CommandText = update;
                                cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = txtMaTaiKhoan.Text.Trim();
                                cmd.Parameters.Add("@ma_td", SqlDbType.VarChar).Value = txtMaTD.Text.Trim();
                                cmd.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = txtMaKhach.Text.Trim();
                                cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = txtMaDVCS.Text.Trim();
                                // nValue is used for the amounts, which are stored as decimals,
                                // rather than the formatted text.
                                cmd.Parameters.Add("@du_no00", SqlDbType.Decimal).Value = txtDuNoVND.nValue;
                                cmd.Parameters.Add("@du_co00", SqlDbType.Decimal).Value = txtDuCoVND.nValue;
                                cmd.Parameters.Add("@du_no_nt00", SqlDbType.Decimal).Value = txtDuNoNT.nValue;
                                cmd.Parameters.Add("@du_co_nt00", SqlDbType.Decimal).Value = txtDuCoNT.nValue;
                                // The date column gets the date part only, and the time column
                                // gets a 24-hour string such as "14:05:09".
                                cmd.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                                cmd.Parameters.Add("@time", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
                                cmd.Parameters.Add("@user_id", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();
                                // The user name is read from the first row of UserInfo.
                                cmd.Parameters.Add("@user_name", SqlDbType.VarChar).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                                // Grid cells are updated only when the database reports at least
                                // one affected row. The form closes either way after this block.
                                if (BindingSysObj.ExcuteNonQuery(cmd) > 0)
                                {
                                    #region
                                    // Only the account is trimmed before it goes back to the cell.
                                    // The other key cells receive the text as typed.
                                    currRecord.Cells["tk"].Value = txtMaTaiKhoan.Text.Trim();
                                    currRecord.Cells["ma_td"].Value = txtMaTD.Text;
                                    currRecord.Cells["ma_kh"].Value = txtMaKhach.Text;
                                    currRecord.Cells["ma_dvcs"].Value = txtMaDVCS.Text;
                                    // Only ten_kh is refreshed for the customer. For the free
                                    // code, only the name column of the current language is
                                    // written. The account and unit name cells are not touched
                                    // here.
                                    if (txtMaKhach.RowResult != null)
                                        currRecord.Cells["ten_kh"].Value = txtMaKhach.RowResult["ten_kh"].ToString().Trim();
                                    if (txtMaTD.RowResult != null)
                                        if (StartupBase.M_LAN.Equals("V"))
                                            currRecord.Cells["ten_td"].Value = txtMaTD.RowResult["ten_td"].ToString().Trim();
                                        else currRecord.Cells["ten_td2"].Value = txtMaTD.RowResult["ten_td2"].ToString().Trim();

                                    // The grid cell receives DateTime.Now.ToShortDateString(), a
                                    // string, while the database column above got a DateTime.
                                    currRecord.Cells["date"].Value = DateTime.Now.ToShortDateString();
                                    currRecord.Cells["time"].Value = DateTime.Now.ToString("HH:mm:ss");
                                    currRecord.Cells["user_name"].Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                                    currRecord.Cells["du_no00"].Value = txtDuNoVND.nValue;
                                    currRecord.Cells["du_co00"].Value = txtDuCoVND.nValue;
                                    currRecord.Cells["du_no_nt00"].Value = txtDuNoNT.nValue;
                                    currRecord.Cells["du_co_nt00"].Value = txtDuCoNT.nValue;
                                    m_result = true;
                                    #endregion
                                }

                                this.Close();
                            }
                            else
                            {
                                ExMessageBox.Show(4015, JalroTra.StartupBase.SysObj, "Trùng tài khoản, mã vụ việc và mã khách hàng!", string.Format("Module1 .NET"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                return;
                            }

                            #endregion
                            break;

                        // Add runs its own duplicate query on the new key instead of using result.
                        // An existing row shows message 4020 and leaves the form open.
                        case ActionTask.Add:
                            #region
                            SqlCommand cmd1 = new SqlCommand();
                            String sql1 = "Select * from " + StartUp.sqlTableName + " WHERE ";
                            sql1 += AddKeyFilter(cmd1, "", txtMaDVCS.Text.Trim(), txtMaKhach.Text.Trim(), txtMaTD.Text.Trim(), txtMaTaiKhoan.Text.Trim());
                            cmd1.CommandText = sql1;

                            DataTable dt1 = this.BindingSysObj.ExcuteReader(cmd1).Tables[0];
                            if (dt1.Rows.Count != 0)
                            {
                                ExMessageBox.Show(4020, StartupBase.SysObj, "Số dư đã có!", "Module1 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }
                            else
                            {
                                // These checks repeat those above on untrimmed text. The customer
                                // check here also requires the free code to have resolved.
                                if (string.IsNullOrEmpty(txtMaDVCS.Text))
                                {
                                    ExMessageBox.Show(4026, StartupBase.SysObj, "Chưa vào mã đơn vị cơ sở!", "Module1 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    txtMaDVCS.IsFocus = true;
                                    return;
                                }
                                if (string.IsNullOrEmpty(txtMaTD.Text))
                                {
                                    ExMessageBox.Show(4025, StartupBase.SysObj, "Chưa vào mã tự do [" + StartUp.loai_td + "]!", "Module1 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    txtMaTD.IsFocus = true;
                                    return;
                                }
                                if (txtMaTD.RowResult != null && txtMaTD.RowResult["du_kh_yn"].ToString().Equals("1") && string.IsNullOrEmpty(txtMaKhach.Text))
                                {
                                    ExMessageBox.Show(4030, StartupBase.SysObj, "Chưa vào mã khách hàng!", "Module1 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    txtMaKhach.IsFocus = true;
                                    return;
                                }


                                // The columns ending in 0 and their plain counterparts are set to
                                // the same current date, time and user on insert.
                                string insert = "Insert into " + StartUp.sqlTableName + " (nam,ma_dvcs,tk,ma_td,ma_kh,du_no00,du_co00,du_no_nt00,du_co_nt00,[date],[time],user_id,user_name,date0,time0,user_id0,user_name0) ";
                                insert += "VALUES ";
                                insert += " (@nam,@ma_dvcs,@tk,@ma_td,@ma_kh,@du_no00,@du_co00,@du_no_nt00,@du_co_nt00,@date,@time,@user_id,@user_name,@date0,@time0,@user_id0,@user_name0) ";
                                SqlCommand cmd = new SqlCommand();
                                cmd.CommandText = insert;
                                // The year column gets the string form of the year from
                                // StartUp.M_NGAY_KY1, the same value AddKeyFilter matches on.
                                cmd.Parameters.Add("@nam", SqlDbType.Char).Value = LorlaNor.NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1).ToString();
                                cmd.Parameters.Add("@ma_dvcs", SqlDbType.Char).Value = txtMaDVCS.Text.Trim();
                                cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = txtMaTaiKhoan.Text.Trim();
                                cmd.Parameters.Add("@ma_td", SqlDbType.VarChar).Value = txtMaTD.Text.Trim();
                                cmd.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = txtMaKhach.Text.Trim();
                                cmd.Parameters.Add("@du_no00", SqlDbType.Decimal).Value = txtDuNoVND.nValue;
                                cmd.Parameters.Add("@du_co00", SqlDbType.Decimal).Value = txtDuCoVND.nValue;
                                cmd.Parameters.Add("@du_no_nt00", SqlDbType.Decimal).Value = txtDuNoNT.nValue;
                                cmd.Parameters.Add("@du_co_nt00", SqlDbType.Decimal).Value = txtDuCoNT.nValue;
                                cmd.Parameters.Add("@date0", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                                cmd.Parameters.Add("@time0", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
                                cmd.Parameters.Add("@user_id0", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();
                                cmd.Parameters.Add("@user_name0", SqlDbType.VarChar).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                                cmd.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                                cmd.Parameters.Add("@time", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
                                cmd.Parameters.Add("@user_id", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();
                                cmd.Parameters.Add("@user_name", SqlDbType.VarChar).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                                // The local table is changed only after the database reports an
                                // inserted row. The form closes whether or not a row was inserted.
                                if (BindingSysObj.ExcuteNonQuery(cmd) > 0)
                                {

                                #region
                                    // The new row for the browse grid copies the saved values.
                                    // Each pair of name columns is filled only when its lookup
                                    // resolved, and otherwise keeps the column default.
                                    DataRow dtRow = StartUp.dt.NewRow();
                                    dtRow["nam"] = LorlaNor.NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);
                                    dtRow["ma_dvcs"] = txtMaDVCS.Text.Trim();
                                    dtRow["tk"] = txtMaTaiKhoan.Text;
                                    dtRow["ma_td"] = txtMaTD.Text;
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

                                    if (txtMaTD.RowResult != null)
                                    {
                                        dtRow["ten_td"] = txtMaTD.RowResult["ten_td"].ToString().Trim();
                                        dtRow["ten_td2"] = txtMaTD.RowResult["ten_td2"].ToString().Trim();
                                    }

                                    if (txtMaDVCS.RowResult != null)
                                    {
                                        dtRow["ten_dvcs"] = txtMaDVCS.RowResult["ten_dvcs"].ToString().Trim();
                                        dtRow["ten_dvcs2"] = txtMaDVCS.RowResult["ten_dvcs2"].ToString().Trim();
                                    }

                                    dtRow["du_no00"] = txtDuNoVND.nValue;
                                    dtRow["du_co00"] = txtDuCoVND.nValue;
                                    dtRow["du_no_nt00"] = txtDuNoNT.nValue;
                                    dtRow["du_co_nt00"] = txtDuCoNT.nValue;
                                    // Both the plain and the 0 audit columns get the same values,
                                    // mirroring the INSERT.
                                    dtRow["date"] = dtRow["date0"] = DateTime.Now.Date;
                                    dtRow["time"] = dtRow["time0"] = DateTime.Now.ToString("HH:mm:ss");
                                    dtRow["user_id"] = dtRow["user_id0"] = StartUp.M_User_Id;
                                    dtRow["user_name"] = dtRow["user_name0"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                                    // The row is added, the view is sorted by tk then ma_td, and
                                    // AcceptChanges marks the row as unchanged so the table does
                                    // not hold it as a pending insert.
                                    StartUp.dt.Rows.Add(dtRow);
                                    StartUp.dt.DefaultView.Sort = "tk, ma_td ASC";
                                    StartUp.dt.AcceptChanges();
                                    // Selection is queued at Background priority so the grid has
                                    // taken in the new row before it is made the active item.
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                    {
                                        StartUp.oBrowse.frmBrw.oBrowse.ActiveDataItem = dtRow;
                                    }));
                                m_result = true;
                                    #endregion
                                }
                                this.Close();
                            }
                            #endregion


                            break;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        private static string AddKeyFilter(SqlCommand cmd, string suffix, string ma_dvcs, string ma_kh, string ma_td, string tk)
        {
            cmd.Parameters.Add("@k_ma_dvcs" + suffix, SqlDbType.Char).Value = ma_dvcs;
            cmd.Parameters.Add("@k_ma_kh" + suffix, SqlDbType.VarChar).Value = ma_kh;
            cmd.Parameters.Add("@k_ma_td" + suffix, SqlDbType.VarChar).Value = ma_td;
            cmd.Parameters.Add("@k_tk" + suffix, SqlDbType.VarChar).Value = tk;
            cmd.Parameters.Add("@k_nam" + suffix, SqlDbType.Char).Value = LorlaNor.NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1).ToString();
            return "ma_dvcs = @k_ma_dvcs" + suffix + " AND ma_kh = @k_ma_kh" + suffix + " AND ma_td = @k_ma_td" + suffix
                + " AND tk = @k_tk" + suffix + " AND nam = @k_nam" + suffix;
        }

        private void COTDSD0_Closed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A non-zero local-currency no amount clears both co amounts, local and foreign. For
        /// example, leaving 500 here sets both co fields to 0. A zero or unparsable value leaves
        /// them unchanged.
        /// </summary>
        private void txtDuNoVND_LostFocus(object sender, RoutedEventArgs e)
        {
            double gia_tri;
            if (double.TryParse((sender as NumericTextBox).nValue.ToString(), out gia_tri))
            {
                if (gia_tri != 0)
                {
                    txtDuCoVND.Value = 0;
                    txtDuCoNT.Value = 0;
                }
            }
        }

        /// <summary>
        /// Mirror rule: a non-zero local-currency co amount clears both no amounts.
        /// </summary>
        private void txtDuCoVND_LostFocus(object sender, RoutedEventArgs e)
        {
            double gia_tri;
            if (double.TryParse((sender as NumericTextBox).nValue.ToString(), out gia_tri))
            {
                if (gia_tri != 0)
                {
                    txtDuNoVND.Value = 0;                   
                    txtDuNoNT.Value = 0;
                }
            }
        }

        /// <summary>
        /// A non-zero foreign-currency no amount clears both co amounts, the same as the
        /// local-currency handler.
        /// </summary>
        private void txtDuNoNT_LostFocus(object sender, RoutedEventArgs e)
        {
            double gia_tri;
            if (double.TryParse((sender as NumericTextBox).nValue.ToString(), out gia_tri))
            {
                if (gia_tri != 0)
                {
                    txtDuCoVND.Value = 0;
                    txtDuCoNT.Value = 0;
                }
            }
        }

        /// <summary>
        /// A non-zero foreign-currency co amount clears both no amounts.
        /// </summary>
        private void txtDuCoNT_LostFocus(object sender, RoutedEventArgs e)
        {
            double gia_tri;
            if (double.TryParse((sender as NumericTextBox).nValue.ToString(), out gia_tri))
            {
                if (gia_tri != 0)
                {
                    txtDuNoVND.Value = 0;
                    txtDuNoNT.Value = 0;
                }
            }
        }

        /// <summary>
        /// Escape closes the form without saving.
        /// </summary>
        private void COTDSD0_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
                this.Close();
        }

        /// <summary>
        /// Refreshes the free-code name and locks or unlocks the customer code by du_kh_yn, as
        /// Form_Loaded does. When the code does not resolve, only the label is cleared and the
        /// customer lock keeps its state.
        /// </summary>
        private void txtMaTD_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMaTD.RowResult != null)
            {
                if (StartupBase.M_LAN == "V")
                    lbTenTD.Text = txtMaTD.RowResult["ten_td"].ToString();
                else lbTenTD.Text = txtMaTD.RowResult["ten_td2"].ToString();
                string duKHyn = txtMaTD.RowResult["du_kh_yn"].ToString().Trim();
                if (duKHyn.Equals("1"))
                {   //mo ma khach 
                    txtMaKhach.IsReadOnly = false;
                    txtMaKhach.IsTabStop = true;
                }
                else
                {
                    txtMaKhach.IsReadOnly = true;
                    txtMaKhach.IsTabStop = false;
                }
            }
            else
            {
                lbTenTD.Text = string.Empty;
            }
        }

        /// <summary>
        /// While the customer field is locked, every key press in it is marked handled before the
        /// box sees it.
        /// </summary>
        private void txtMaKhach_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (txtMaKhach.IsReadOnly)
            {
                e.Handled = true;
            }
        }

       

        /// <summary>
        /// Closes without saving anything.
        /// </summary>
        private void _confirmGridview_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Selecting the whole value on focus lets typing replace the amount instead of adding to
        /// it. The same holds for the three handlers below.
        /// </summary>
        private void txtDuNoVND_GotFocus(object sender, RoutedEventArgs e)
        {
            txtDuNoVND.SelectAll();
        }

        private void txtDuNoNT_GotFocus(object sender, RoutedEventArgs e)
        {
            txtDuNoNT.SelectAll();
        }

        private void txtDuCoVND_GotFocus(object sender, RoutedEventArgs e)
        {
            txtDuCoVND.SelectAll();
        }

        private void txtDuCoNT_GotFocus(object sender, RoutedEventArgs e)
        {
            txtDuCoNT.SelectAll();
        }

        /// <summary>
        /// Refreshes the unit-name label in the current language, or clears it when the code does
        /// not resolve. Form_Loaded also calls this directly.
        /// </summary>
        private void txtMaDVCS_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMaDVCS.RowResult != null)
            {
                if (StartupBase.M_LAN == "V")
                    tblTenDVCS.Text = txtMaDVCS.RowResult["ten_dvcs"].ToString();
                else tblTenDVCS.Text = txtMaDVCS.RowResult["ten_dvcs2"].ToString();
            }
            else tblTenDVCS.Text = string.Empty;

        }

    }
}
