/*
 * Edit dialog for one account's opening balance row, chosen from the browse grid in
 * StartUp.oBrowse. The constructor picks the grid record, and Form_Loaded copies its cells into
 * the debit and credit boxes in local and foreign currency. The LostFocus handlers keep each pair
 * one-sided, so entering a debit clears the matching credit. In period 1 they also mirror values
 * into the DN boxes, which are then read-only. On OK in EditSDD mode, the handler checks that a
 * changed account code is free for the year, runs one UPDATE keyed by the old account code, year
 * and unit, and copies the new values back into the grid record.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using LorlaNor;
using SmDefine;
using System.Diagnostics;
using SmErrorLib;
using Infragistics;
using System.Globalization;
using Infragistics.Windows.DataPresenter;

namespace GLSD0
{
    /// <summary>
    /// Interaction logic for NewFrm.xaml
    /// </summary>
    public partial class NewFrm : Form
    {
        /// <summary>
        /// Shared edit-mode flag object taken from the XAML resources; EnableEditMode writes to it.
        /// </summary>
        EditModeBindingObject FormInEditMode;
        /// <summary>
        /// Resource flag set when the chosen account's ma_nt matches StartUp.M_MA_NT0 after
        /// trimming and upper-casing; it is assigned in Form_Loaded before any handler reads it.
        /// </summary>
        CodeValueBindingObject IsMaNT0;
        /// <summary>
        /// Dependency property holding the grid record being edited, so XAML bindings can reach its
        /// cells.
        /// </summary>
        public static readonly DependencyProperty currRecordProperty = 
            DependencyProperty.Register("currRecord", typeof(Infragistics.Windows.DataPresenter.DataRecord), typeof(NewFrm),
            new UIPropertyMetadata(null));

        public DataRecord currRecord
        {
            set { SetValue(currRecordProperty, value); }
            get { return (DataRecord)GetValue(currRecordProperty); }
        }

        /// <summary>
        /// The record must be fixed here, before Form_Loaded runs, because the load and save paths
        /// read and write currRecord's cells.
        /// </summary>
        public NewFrm()
        {
            InitializeComponent();

            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            this.BindingSysObj = StartupBase.SysObj;

            // An index of -1 is treated as no usable record, so the first grid record is edited
            // instead and also made the grid's active record, keeping grid and form in step.
            if (StartUp.oBrowse.ActiveRecord != null && StartUp.oBrowse.ActiveRecord.Index != -1)
            {
                currRecord = StartUp.oBrowse.ActiveRecord;
            }
            else
            {
                currRecord = StartUp.oBrowse.DataGrid.Records[0] as DataRecord;
                StartUp.oBrowse.DataGrid.ActiveRecord = StartUp.oBrowse.DataGrid.Records[0];
            }
        }

        /// <summary>
        /// Only the "MONTH" code is answered here, from StartUp.M_NGAY_KY1; every other code goes
        /// to the base form.
        /// </summary>
        public override string GetLanguageString(string code, string language)
        {
            if (code == "MONTH")
            {
                // With M_LAN "V" the month comes back as two digits, for example "03" for a date
                // in March.
                if (StartupBase.M_LAN == "V")
                    return string.Format("{0:MM}", StartUp.M_NGAY_KY1);
                else
                {
                    // The en-us "M" pattern gives month name then day, for example "March 15";
                    // splitting on the space and taking item 0 leaves "March".
                    string v = string.Format(CultureInfo.CreateSpecificCulture("en-us"), "{0:M}", StartUp.M_NGAY_KY1);
                    return v.Split(' ')[0];
                }
            }
            else
                return base.GetLanguageString(code, language);
        }

        /// <summary>
        /// Account code as it was when the record was loaded in EditSDD mode. It is the old key
        /// used both for the duplicate check and for the UPDATE's WHERE clause. The Edit branch
        /// leaves it empty.
        /// </summary>
        private string tk_old = string.Empty;
        /// <summary>
        /// Holds the M_LAN option read in Form_Loaded; the language checks in this class read
        /// StartupBase.M_LAN instead.
        /// </summary>
        private string M_LAN = string.Empty;

        /// <summary>
        /// Runs after the constructor has picked currRecord, so the EditSDD and Edit branches below
        /// read from the record already chosen in the browse grid.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtMa_dvcs.Text = StartUp.strMa_dvcs;
            M_LAN = BindingSysObj.GetOption("M_LAN").ToString();

            // Number formats for foreign-currency boxes (the NT fields) and local-currency boxes
            // (the VND fields) come from system options.
            string M_IP_TIEN_NT = BindingSysObj.GetOption("M_IP_TIEN_NT").ToString() ?? ""; 
            string M_IP_TIEN = BindingSysObj.GetOption("M_IP_TIEN").ToString() ?? ""; 

            txtDuNoDNNT.Format = txtDuCoDNNT.Format = txtDuNoNT.Format = txtDuCoNT.Format = M_IP_TIEN_NT;
            txtDuNoDNVND.Format = txtDuCoDNVND.Format = txtDuNoVND.Format = txtDuCoVND.Format = M_IP_TIEN;

            // In period 1 the four DN boxes are locked and taken out of tab order, with tab index
            // 999. Their values then come only from the LostFocus handlers copying the matching
            // 00-side box.
            if (LorlaNor.NgayTC.GetPeriodOfDate(StartUp.M_NGAY_KY1) == 1)
            {
                txtDuNoDNVND.IsReadOnly = txtDuNoDNNT.IsReadOnly = txtDuCoDNVND.IsReadOnly = txtDuCoDNNT.IsReadOnly = true;
                txtDuNoDNVND.Focusable = txtDuNoDNNT.Focusable = txtDuCoDNVND.Focusable = txtDuCoDNNT.Focusable = false;
                txtDuNoDNVND.IsTabStop = txtDuNoDNNT.IsTabStop = txtDuCoDNVND.IsTabStop = txtDuCoDNNT.IsTabStop = false;
                txtDuNoDNVND.TabIndex = txtDuNoDNNT.TabIndex = txtDuCoDNVND.TabIndex = txtDuCoDNNT.TabIndex = 999;
            }

            this.IsMaNT0 = (CodeValueBindingObject)FindResource("IsMaNT0");
            //Add Icon
            LorlaNor.SysFunc.LoadIcon(this);
            try
            {

                // Only EditSDD and Edit fill the boxes from the record; any other task leaves them
                // at their XAML defaults.
                switch (StartUp.currActionTask)
                {
                    case SmDefine.ActionTask.EditSDD:
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                        {
                            // EditSDD keeps the loaded account code in tk_old so the save can find
                            // the row even if the user changes the account.
                            this.txtMaTaiKhoan.Text = tk_old = currRecord.Cells["tk"].Value.ToString();
                            this.txtDuCoVND.Value = currRecord.Cells["du_co00"].Value;
                            this.txtDuNoVND.Value = currRecord.Cells["du_no00"].Value;
                            this.txtDuCoNT.Value = currRecord.Cells["du_co_nt00"].Value;
                            this.txtDuNoNT.Value = currRecord.Cells["du_no_nt00"].Value;
                            this.txtDuCoDNVND.Value = currRecord.Cells["du_co1"].Value;
                            this.txtDuNoDNVND.Value = currRecord.Cells["du_no1"].Value;
                            this.txtDuCoDNNT.Value = currRecord.Cells["du_co_nt1"].Value;
                            this.txtDuNoDNNT.Value = currRecord.Cells["du_no_nt1"].Value;
                            // This label text is provisional; the lookup after the switch
                            // overwrites it when the account resolves.
                            this.lbTenTaiKhoan.Text = (currRecord.DataItem as DataRowView)["ten_tk"].ToString();
                            txtDuNoVND.Focus();
                        }
                        break;
                    case SmDefine.ActionTask.Edit:
                        if (currRecord != null && currRecord.DataItem != null && currRecord.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                        {
                            // Unlike EditSDD, this branch fills the 00-side boxes through Text as
                            // strings and does not set tk_old.
                            this.txtMaTaiKhoan.Text = currRecord.Cells["tk"].Value.ToString();
                            this.txtDuCoVND.Text = currRecord.Cells["du_co00"].Value.ToString();
                            this.txtDuNoVND.Text = currRecord.Cells["du_no00"].Value.ToString();
                            this.txtDuCoNT.Text = currRecord.Cells["du_co_nt00"].Value.ToString();
                            this.txtDuNoNT.Text = currRecord.Cells["du_no_nt00"].Value.ToString();
                            this.txtDuCoDNVND.Value = currRecord.Cells["du_co1"].Value;
                            this.txtDuNoDNVND.Value = currRecord.Cells["du_no1"].Value;
                            this.txtDuCoDNNT.Value = currRecord.Cells["du_co_nt1"].Value;
                            this.txtDuNoDNNT.Value = currRecord.Cells["du_no_nt1"].Value;
                            this.lbTenTaiKhoan.Text = (currRecord.DataItem as DataRowView)["ten_tk"].ToString();
                            // When StartUp.IsTkCn is set, focus goes to the OK button rather than
                            // an input box.
                            if (StartUp.IsTkCn)
                            {
                                this._confirmGridview.pnlButton.btnOk.Focus(); 
                            }
                        }
                        break;
                    default:
                        break;
                }

                // SearchInit resolves the account code now in the box, so RowResult can give the
                // localized name and currency. This is the same logic as
                // txtMaTaiKhoan_PreviewLostFocus.
                this.txtMaTaiKhoan.SearchInit();
                if (this.txtMaTaiKhoan.RowResult != null)
                {
                    lbTenTaiKhoan.Text = StartupBase.M_LAN == "V" ? txtMaTaiKhoan.RowResult["ten_tk"].ToString() : txtMaTaiKhoan.RowResult["ten_tk2"].ToString();
                    // Example: ma_nt " usd " and M_MA_NT0 "USD" both become "USD", so IsMaNT0 is
                    // true.
                    IsMaNT0.Value = txtMaTaiKhoan.RowResult["ma_nt"].ToString().Trim().ToUpper().Equals(StartUp.M_MA_NT0.Trim().ToUpper()) ? true : false;
                }
                else
                {
                    lbTenTaiKhoan.Text = string.Empty;
                    IsMaNT0.Value = false;
                }
            }
            catch (Exception ex)
            {
                // Any failure while loading is logged and the form stays open with whatever was
                // filled so far.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Pushes the flag into the shared resource object, so XAML bindings on it can react.
        /// </summary>
        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        private string CreateFilter()
        {
            string result = string.Empty;
            if (!string.IsNullOrEmpty(this.txtMaTaiKhoan.Text))
            {
                result = " tk = @tk_old and nam = @nam and ma_dvcs = @ma_dvcs";
            }
            return result;
        }    
        private void _confirmGridview_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                Debug.WriteLine("_confirmGridview_OnOk: " + DateTime.Now.ToString("HH:mm:ss"));
                // If focus is still in an autocomplete box whose parent reports a failed
                // lost-focus check, OK does nothing and the form stays open.
                if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                {
                    TextBoxAutoComplete t = Keyboard.FocusedElement as TextBoxAutoComplete;
                    if (t.ParentControl != null)
                    {
                        if (!t.ParentControl.CheckLostFocus())
                            return;
                    }
                }

                string sqlfilter = "";

                // Keys are "account;year", built the same way for the new and old account. With
                // the year equal on both sides, only the account text decides, for example
                // "1311;Y" against "131;Y" differ.
                sqlfilter += this.txtMaTaiKhoan.Text.Trim()+";";
                sqlfilter += LorlaNor.NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);

                string sqlfilter_old = "";

                sqlfilter_old += this.tk_old.Trim() + ";";
                sqlfilter_old += LorlaNor.NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1);

                bool check_change_key = true;
                bool valid = false;

                // An unchanged key skips the database lookup and counts as valid, since the row
                // being edited may keep its own account.
                if (sqlfilter.Equals(sqlfilter_old))
                {
                    check_change_key = false;
                }

                if (check_change_key)
                {
                    // A changed key is valid only if no row for that account and year exists yet.
                    // Any match, whatever its unit, marks it as a duplicate.
                    string sqlDoituong = "Select * from " + StartUp.sqlTableName + " WHERE ";
                    sqlDoituong += "tk = @tk and nam = @nam";
                    SqlCommand cmdDoituong = new SqlCommand(sqlDoituong);
                    cmdDoituong.Parameters.Add("@tk", SqlDbType.VarChar).Value = this.txtMaTaiKhoan.Text.Trim();
                    cmdDoituong.Parameters.AddWithValue("@nam", LorlaNor.NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1));
                    DataTable dt = BindingSysObj.ExcuteReader(cmdDoituong).Tables[0];

                    if (dt.Rows.Count != 0)
                    {
                        valid = false;

                    }
                    else
                        valid = true;
                }
                else
                {
                    valid = true;
                }

                // Only EditSDD writes to the database; Edit closes straight away.
                switch (StartUp.currActionTask)
                {
                    // In Edit mode nothing is written here. The form just closes.
                    case SmDefine.ActionTask.Edit:

                        this.Close();
                        break;

                    case SmDefine.ActionTask.EditSDD:
                        if (valid)
                        {


                            // The WHERE text comes from CreateFilter, while this method supplies
                            // all of its parameters below.
                            string sqlfilter2 = CreateFilter();
                            SqlCommand cmd2 = new SqlCommand();
                            string sqlText = "Update " + StartUp.sqlTableName + " Set ";
                            sqlText += "tk =@tk, ";
                            sqlText += "du_no00=@du_no00, ";
                            sqlText += "du_co00=@du_co00, ";
                            sqlText += "du_no_nt00=@du_no_nt00, ";
                            sqlText += "du_co_nt00=@du_co_nt00, ";
                            sqlText += "du_no1=@du_no1, ";
                            sqlText += "du_co1=@du_co1, ";
                            sqlText += "du_no_nt1=@du_no_nt1, ";
                            sqlText += "du_co_nt1=@du_co_nt1, ";
                            sqlText += "[date]=@date, ";
                            sqlText += "[time]=@time, ";
                            sqlText += "user_id=@user_id ";

                            sqlText += " WHERE " + sqlfilter2;

                            cmd2.CommandText = sqlText;

                            cmd2.Parameters.Add("@tk", SqlDbType.VarChar).Value = this.txtMaTaiKhoan.Text.Trim();
                            // The database gets each box's nValue as a decimal, while the grid
                            // cells below receive Value.
                            cmd2.Parameters.Add("@du_no00", SqlDbType.Decimal).Value = this.txtDuNoVND.nValue;
                            cmd2.Parameters.Add("@du_co00", SqlDbType.Decimal).Value = this.txtDuCoVND.nValue;
                            cmd2.Parameters.Add("@du_no_nt00", SqlDbType.Decimal).Value = this.txtDuNoNT.nValue;
                            cmd2.Parameters.Add("@du_co_nt00", SqlDbType.Decimal).Value = this.txtDuCoNT.nValue;
                            cmd2.Parameters.Add("@du_no1", SqlDbType.Decimal).Value = this.txtDuNoDNVND.nValue;
                            cmd2.Parameters.Add("@du_co1", SqlDbType.Decimal).Value = this.txtDuCoDNVND.nValue;
                            cmd2.Parameters.Add("@du_no_nt1", SqlDbType.Decimal).Value = this.txtDuNoDNNT.nValue;
                            cmd2.Parameters.Add("@du_co_nt1", SqlDbType.Decimal).Value = this.txtDuCoDNNT.nValue;
                            // Date and time are stored apart: @date as the date part only, @time
                            // as an "HH:mm:ss" string.
                            cmd2.Parameters.Add("@date", SqlDbType.SmallDateTime).Value = DateTime.Now.Date;
                            cmd2.Parameters.Add("@time", SqlDbType.Char).Value = DateTime.Now.ToString("HH:mm:ss");
                            cmd2.Parameters.Add("@user_id", SqlDbType.VarChar).Value = StartUp.M_User_Id.ToString();
                            cmd2.Parameters.Add("@tk_old", SqlDbType.VarChar).Value = this.tk_old.Trim();
                            // AddWithValue infers the SQL type from whatever GetYearOfDate
                            // returns, and this must match how the duplicate check above bound
                            // @nam.
                            cmd2.Parameters.AddWithValue("@nam", LorlaNor.NgayTC.GetYearOfDate(StartUp.M_NGAY_KY1));
                            cmd2.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = StartUp.strMa_dvcs ?? string.Empty;

                            // The grid record is updated only when at least one row changed. With
                            // zero rows the grid keeps its old values, yet the form still closes
                            // below.
                            if (StartupBase.SysObj.ExcuteNonQuery(cmd2) > 0)
                            {
                                currRecord.Cells["tk"].Value = this.txtMaTaiKhoan.Text.Trim();
                                // The grid cell gets the short date string for the current
                                // culture, not the DateTime sent to the database.
                                currRecord.Cells["date"].Value = DateTime.Now.ToShortDateString();
                                currRecord.Cells["time"].Value = DateTime.Now.ToString("HH:mm:ss");
                                currRecord.Cells["user_id"].Value = StartUp.M_User_Id;
                                currRecord.Cells["du_no00"].Value = this.txtDuNoVND.Value;
                                currRecord.Cells["du_co00"].Value = this.txtDuCoVND.Value;
                                currRecord.Cells["du_no_nt00"].Value = this.txtDuNoNT.Value;
                                currRecord.Cells["du_co_nt00"].Value = this.txtDuCoNT.Value;
                                currRecord.Cells["du_no1"].Value = this.txtDuNoDNVND.Value;
                                currRecord.Cells["du_co1"].Value = this.txtDuCoDNVND.Value;
                                currRecord.Cells["du_no_nt1"].Value = this.txtDuNoDNNT.Value;
                                currRecord.Cells["du_co_nt1"].Value = this.txtDuCoDNNT.Value;
                            }
                        }
                        else
                        {
                            // A duplicate account shows message 1630 and returns before Close, so
                            // the user can correct the code.
                            ExMessageBox.Show(1630, StartupBase.SysObj, "Trùng tài khoản và mã khách hàng !", "FK.NET 11");
                            return;
                        }
                        break;
                }

                // Reached after a successful EditSDD path, whether or not a row was updated.
                this.Close();

            }
            catch (Exception ex)
            {
                // Exceptions from the lookup or the UPDATE are logged and leave the form open.
                ErrorLog.CatchMessage(ex);
            }
        }

        #region Event
        /// <summary>
        /// Keeps the local-currency balance one-sided. A non-zero debit zeroes the credit boxes,
        /// and in period 1 their DN partners too. Example in period 1: entering 500 clears
        /// txtDuCoVND, txtDuCoNT, txtDuCoDNVND and txtDuCoDNNT, and sets txtDuNoDNVND to 500.
        /// </summary>
        private void txtDuNoVND_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal d;
            if (decimal.TryParse(((NumericTextBox)(sender as NumericTextBox)).Value.ToString(), out d))
            {
                if (d != 0)
                {
                    this.txtDuCoVND.Value = 0;
                    this.txtDuCoNT.Value = 0;
                    if (LorlaNor.NgayTC.GetPeriodOfDate(StartUp.M_NGAY_KY1) == 1)
                    {
                        this.txtDuCoDNNT.Value = 0;
                        this.txtDuCoDNVND.Value = 0;
                    }
                }

                // The mirror copy runs even when d is 0, so clearing the debit also clears
                // txtDuNoDNVND. It is skipped if focus is still inside the box.
                if (LorlaNor.NgayTC.GetPeriodOfDate(StartUp.M_NGAY_KY1) == 1 && !this.txtDuNoVND.IsFocusWithin)
                {
                    this.txtDuNoDNVND.Value = d;
                }
            }
            else
            {
                // A value that does not parse as decimal, such as null, is reset to 0.
                this.txtDuNoVND.Value = 0;
            }
        }



        /// <summary>
        /// Counterpart for the DN debit box: a non-zero value clears both DN credit boxes and
        /// touches nothing else. It does no mirroring.
        /// </summary>
        private void txtDuNoDNVND_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal d;
            if (decimal.TryParse(((NumericTextBox)(sender as NumericTextBox)).Value.ToString(), out d))
            {
                if (d != 0)
                {
                    this.txtDuCoDNNT.Value = 0;
                    this.txtDuCoDNVND.Value = 0;
                }
            }
            else
            {
                this.txtDuNoDNVND.Value = 0;
            }
        }

        /// <summary>
        /// Mirror of txtDuNoVND_LostFocus for the credit side. A non-zero credit zeroes the debit
        /// boxes, and in period 1 copies into txtDuCoDNVND.
        /// </summary>
        private void txtDuCoVND_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal d;
            if (decimal.TryParse(((NumericTextBox)(sender as NumericTextBox)).Value.ToString(), out d))
            {
                if (d != 0)
                {

                    this.txtDuNoVND.Value = 0;
                    this.txtDuNoNT.Value = 0;
                    if (LorlaNor.NgayTC.GetPeriodOfDate(StartUp.M_NGAY_KY1) == 1)
                    {
                        this.txtDuNoDNNT.Value = 0;
                        this.txtDuNoDNVND.Value = 0;
                    }

                }
                if (LorlaNor.NgayTC.GetPeriodOfDate(StartUp.M_NGAY_KY1) == 1 && !this.txtDuCoVND.IsFocusWithin)
                {
                    this.txtDuCoDNVND.Value = d;
                }
            }
            else
            {
                this.txtDuCoVND.Value = 0;
            }

        }

        /// <summary>
        /// A non-zero DN credit clears the two DN debit boxes; text that does not parse resets this
        /// box to 0.
        /// </summary>
        private void txtDuCoDNVND_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal d;
            if (decimal.TryParse(((NumericTextBox)(sender as NumericTextBox)).Value.ToString(), out d))
            {
                if (d != 0)
                {
                    this.txtDuNoDNNT.Value = 0;
                    this.txtDuNoDNVND.Value = 0;
                }
            }
            else
            {
                this.txtDuCoDNVND.Value = 0;
            }
        }

        /// <summary>
        /// Same rule as txtDuNoVND_LostFocus, applied to the foreign-currency debit. It also clears
        /// the VND and NT credit boxes, and in period 1 copies into txtDuNoDNNT.
        /// </summary>
        private void txtDuNoNT_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal d;
            if (decimal.TryParse(((NumericTextBox)(sender as NumericTextBox)).Value.ToString(), out d))
            {
                if (d != 0)
                {
                    this.txtDuCoVND.Value = 0;
                    this.txtDuCoNT.Value = 0;
                    if (LorlaNor.NgayTC.GetPeriodOfDate(StartUp.M_NGAY_KY1) == 1)
                    {
                        this.txtDuCoDNNT.Value = 0;
                        this.txtDuCoDNVND.Value = 0;
                    }
                }
                if (LorlaNor.NgayTC.GetPeriodOfDate(StartUp.M_NGAY_KY1) == 1 && !this.txtDuNoNT.IsFocusWithin)
                {
                    this.txtDuNoDNNT.Value = d;
                }
            }
            else
            {
                this.txtDuNoNT.Value = 0;
            }
        }

        /// <summary>
        /// A non-zero DN foreign-currency debit clears both DN credit boxes.
        /// </summary>
        private void txtDuNoDNNT_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal d;
            if (decimal.TryParse(((NumericTextBox)(sender as NumericTextBox)).Value.ToString(), out d))
            {
                if (d != 0)
                {
                    this.txtDuCoDNNT.Value = 0;
                    this.txtDuCoDNVND.Value = 0;
                }
            }
            else
            {
                this.txtDuNoDNNT.Value = 0;
            }
        }

        /// <summary>
        /// A non-zero foreign-currency credit clears the debit boxes. In period 1 the value,
        /// including 0, is copied into txtDuCoDNNT once focus has left the box.
        /// </summary>
        private void txtDuCoNT_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal d;
            if (decimal.TryParse(((NumericTextBox)(sender as NumericTextBox)).Value.ToString(), out d))
            {
                if (d != 0)
                {
                    this.txtDuNoVND.Value = 0;
                    this.txtDuNoNT.Value = 0;
                    if (LorlaNor.NgayTC.GetPeriodOfDate(StartUp.M_NGAY_KY1) == 1)
                    {
                        this.txtDuNoDNNT.Value = 0;
                        this.txtDuNoDNVND.Value = 0;
                    }
                }
                if (LorlaNor.NgayTC.GetPeriodOfDate(StartUp.M_NGAY_KY1) == 1 && !this.txtDuCoNT.IsFocusWithin)
                {
                    this.txtDuCoDNNT.Value = d;
                }

            }
            else
            {
                this.txtDuCoNT.Value = 0;
            }
        }

        /// <summary>
        /// A non-zero DN foreign-currency credit clears both DN debit boxes; text that does not
        /// parse resets this box to 0.
        /// </summary>
        private void txtDuCoDNNT_LostFocus(object sender, RoutedEventArgs e)
        {
            decimal d;
            if (decimal.TryParse(((NumericTextBox)(sender as NumericTextBox)).Value.ToString(), out d))
            {
                if (d != 0)
                {
                    this.txtDuNoDNNT.Value = 0;
                    this.txtDuNoDNVND.Value = 0;
                }
            }
            else
            {
                this.txtDuCoDNNT.Value = 0;
            }
        }

        /// <summary>
        /// Returns DefaultValue only for a null input. For a non-null input that does not parse,
        /// TryParse writes 0 into d, so ParseDecimal("abc", 5) returns 0.
        /// </summary>
        private decimal ParseDecimal(object Obj, decimal DefaultValue)
        {
            decimal d = DefaultValue;
            if (Obj != null)
            {
                decimal.TryParse(Obj.ToString(), out d);
            }
            return d;
        }

        /// <summary>
        /// Cancel closes without saving; nothing has been written to the grid or database before
        /// OK.
        /// </summary>
        private void _confirmGridview_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion

        /// <summary>
        /// Refreshes the account name, in the language set by StartupBase.M_LAN, and the IsMaNT0
        /// flag each time focus leaves the account box. An unresolved code blanks the label and
        /// sets the flag to false.
        /// </summary>
        private void txtMaTaiKhoan_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMaTaiKhoan.RowResult!=null)
            {
                lbTenTaiKhoan.Text = StartupBase.M_LAN=="V"? txtMaTaiKhoan.RowResult["ten_tk"].ToString() : txtMaTaiKhoan.RowResult["ten_tk2"].ToString();
                IsMaNT0.Value = txtMaTaiKhoan.RowResult["ma_nt"].ToString().Trim().ToUpper().Equals(StartUp.M_MA_NT0.Trim().ToUpper()) ? true : false;
            }
            else
            {
                lbTenTaiKhoan.Text = string.Empty;
                IsMaNT0.Value = false;
            }
        }

        /// <summary>
        /// Handled in the preview phase, so Escape closes the form before any child control can
        /// consume the key.
        /// </summary>
        private void GLSD0_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Selects all text on focus only if focus was not already within the box.
        /// </summary>
        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox v = sender as NumericTextBox;
            if (v.IsFocusWithin) return; 
            v.SelectAll();
        }

        /// <summary>
        /// Shows the unit name from the resolved lookup row, or blanks it when the code did not
        /// resolve. A missing ten_dvcs column is logged rather than thrown.
        /// </summary>
        private void txtMa_dvcs_LostFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox txtSender = sender as AutoCompleteTextBox;
            if (txtSender.RowResult == null)
            {
                txtTen_dvcs.Text = "";
            }
            else
            {
                try
                {
                    txtTen_dvcs.Text = txtSender.RowResult["ten_dvcs"].ToString();
                }
                catch (Exception ex)
                { ErrorLog.CatchMessage(ex); }
            }
        }
    }
}
