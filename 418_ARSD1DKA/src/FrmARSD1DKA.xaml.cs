/*
 * Filter dialog for the report: it collects account, end date, customer, unit and grid-search
 * filters, checks them and hands them to StartUp.CallGridARSD1DKA. On OK it empties dsReport, adds
 * a one-row tbInfo table of header values, builds the filter and condition strings, hides itself
 * and starts the load. isFirstLoad decides whether that load opens a new browse or refreshes the
 * open one. On load the unit field becomes editable only when more than one unit exists, and the
 * lost-focus handlers show the chosen account and customer names in the current language.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LorlaNor;
using System.Data.SqlClient;
using System.Data.OleDb;
using SmReport;
using LorlaNor.SM.FormBrowse;
using System.Windows.Media.Effects;
using JalroTra;
using Infragistics.Windows.Editors;
using LorlaNor.SM.SMFormBrowse;
using Infragistics.Windows.DataPresenter;
using System.Data;
using ARSD1DKA.Properties;

namespace ARSD1DKA
{
    /// <summary>
    /// Interaction logic for FrmARSD1DKA.xaml
    /// </summary>
    public partial class FrmARSD1DKA : SmReport.FormFilter
    {
        /// <summary>
        /// Starts true; the browse's CTRL+L handler sets it to false, so the next OK refreshes the
        /// existing grid.
        /// </summary>
        public bool isFirstLoad = true;

        /// <summary>
        /// Registered under the name ReadOnlyMaDVCS, owned by Window, default true; MaDVCS wraps it
        /// and is set in formFilter_Loaded.
        /// </summary>
        public static readonly DependencyProperty MaDVCSProperty = DependencyProperty.Register("ReadOnlyMaDVCS", typeof(bool), typeof(Window)
                                                                    , new PropertyMetadata(true));
        public bool MaDVCS
        {
            get { return (bool)GetValue(MaDVCSProperty); }
            set { SetValue(MaDVCSProperty, value); }
        }

        public FrmARSD1DKA()
        {
          
            this.InitializeComponent();
            // Gives the form the shared system object that application startup connected.
            this.BindingSysObj = JalroTra.StartupBase.SysObj;
            LorlaNor.SysFunc.LoadIcon(this);
        }

        private void formFilter_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtTaiKhoan.IsFocus = true;
            GridSearch.SysObj = JalroTra.StartupBase.SysObj;
            // Grid search builds its filter against the table list kept in StartUp.
            GridSearch.tableList = StartUp.tableList;
           
            // With more than one unit the unit box is editable and reachable by Tab; with one or
            // none it is read-only and skipped.
            if (StartUp.GetCountDVCS() > 1)
            {
                this.MaDVCS = false;
                this.txtma_dvcs.IsTabStop = true;
            }
            else
            {
                this.MaDVCS = true;
                this.txtma_dvcs.IsTabStop = false;
            }
        }

        /// <summary>
        /// Checks in order: account, then empty date, then invalid date; it stops at the first
        /// failure, shows its message and focuses that field.
        /// </summary>
        public bool validateInput()
        {

            if (string.IsNullOrEmpty(this.txtTaiKhoan.Text.Trim().ToString()))
            {
                ExMessageBox.Show(1975, JalroTra.StartupBase.SysObj, "Chưa vào tài khoản!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtTaiKhoan.IsFocus = true;
                return false;

            }
            else
                if (this.txtDenNgay.Value == null || string.IsNullOrEmpty(this.txtDenNgay.Value.ToString()))
                {
                    ExMessageBox.Show(1980, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "Fast Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    this.txtDenNgay.Focus();
                    return false;

                }
                else
                    if (!this.txtDenNgay.IsValueValid)
                    {
                        ExMessageBox.Show(1985, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        this.txtDenNgay.Focus();
                        return false;

                    }

            return true;
        }

        public string getFilter()
        {
            // Starts with 1=1 so each added clause can begin with and; with no grid-search filter
            // the result is just 1=1.
            string strFilter = " 1=1 ";

            // Must run before arrStrFilter is read; only its first entry is used.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    strFilter += " and " + GridSearch.arrStrFilter[0];
                }

            }
            return strFilter;
        }


        public string getCondition()
        {
            // Example: account 131 and customer K01 give " 1=1  and tk like '131%' and ma_kh =
            // 'K01'"; account and unit match by prefix and customer exactly, single quotes are
            // doubled, and the unit text is not trimmed.
            string strCondition = " 1=1 ";

            if (!string.IsNullOrEmpty(this.txtTaiKhoan.Text.ToString()))
            {

                strCondition += " and tk like '" + this.txtTaiKhoan.Text.ToString().Trim().Replace("'", "''") + "%'";
            }

            if (!string.IsNullOrEmpty(this.txtMaKhach.Text.ToString()))
            {

                strCondition += " and ma_kh = '" + this.txtMaKhach.Text.ToString().Trim().Replace("'", "''") + "'";
            }

          
            if (!string.IsNullOrEmpty(this.txtma_dvcs.Text.ToString()))
            {
                strCondition += " and ma_dvcs like '" + this.txtma_dvcs.Text.ToString().Replace("'", "''") + "%'";
            }

            return strCondition;
        }

        /// <summary>
        /// Quotes a value for SQL text by the given type's full name: strings get doubled single
        /// quotes, DateTime becomes yyyyMMdd, any other value uses its ToString; for example O'Hara
        /// becomes 'O''Hara'.
        /// </summary>
        public string ConvertDataToSql(object value, System.Type ValueType)
        {
            string strSql = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    strSql = string.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;

                case "System.DateTime":
                    strSql = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;

                default:
                    strSql = string.Format("'{0}'", value);
                    break;
            }

            return strSql;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // When focus is in an autocomplete box, its parent control may reject the lost
                // focus, and then OK does nothing.
                if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                {
                    TextBoxAutoComplete t = Keyboard.FocusedElement as TextBoxAutoComplete;
                    if (t.ParentControl != null)
                        if (t.ParentControl.CheckLostFocus() == false)
                            return;

                }

                if (validateInput())
                {
                   // dsReport is emptied so that tbInfo and the tbDetail added by CallGridARSD1DKA
                   // are the only tables in it.
                   StartUp.dsReport.Tables.Clear();

                    DataTable tbMaster = new DataTable("tbInfo");
                    tbMaster.Columns.Add("EndDateTime");
                    tbMaster.Columns.Add("Ma_TK");
                    tbMaster.Columns.Add("Ten_TK");
                    tbMaster.Columns.Add("Ten_TK2");
                    tbMaster.Columns.Add("Ma_nt0");

                    // Needs a looked-up account, since RowResult supplies both name columns for
                    // the header row.
                    tbMaster.Rows.Add(new object[] {this.txtDenNgay.Text, this.txtTaiKhoan.Text.ToString().Trim(),this.txtTaiKhoan.RowResult["ten_tk"].ToString().Trim(),this.txtTaiKhoan.RowResult["ten_tk2"].ToString().Trim(), 
                                                       StartUp.M_ma_nt0});
                    
                    StartUp.dsReport.Tables.Add(tbMaster);
                                                     


                    string strFilter, strCondition;

                    strFilter = this.getFilter();
                    strCondition = this.getCondition();

                    // Hidden rather than closed: on first load the browse opens inside
                    // CallGridARSD1DKA, and this form is closed only after the browse returns.
                    this.Hide();
                    
                    // The report-style value is parsed as a bool and chooses between styles 1 and
                    // 2.
                    StartUp.CallGridARSD1DKA(this.isFirstLoad, this.txtTaiKhoan.Text.ToString().Trim(), this.txtDenNgay.Value, strFilter,
                                             strCondition, bool.Parse(this.cbMau_bc.Value.ToString()));
                    
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }

        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();

        }


        /// <summary>
        /// Empty name when no account row was found, otherwise ten_tk for language V and ten_tk2
        /// for any other; the browse title reads this text.
        /// </summary>
        private void txtTaiKhoan_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtTaiKhoan.RowResult == null)
            {
                this.tblTen_tk.Text = "";
            }
            else
                this.tblTen_tk.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? this.txtTaiKhoan.RowResult["ten_tk"].ToString() :
                                                                                          this.txtTaiKhoan.RowResult["ten_tk2"].ToString();
        }

        /// <summary>
        /// Same rule for the customer: ten_kh for language V, ten_kh2 for any other, empty when no
        /// row was found.
        /// </summary>
        private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMaKhach.RowResult == null)
            {
                this.tblTen_kh.Text = "";
            }
            else
                this.tblTen_kh.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? this.txtMaKhach.RowResult["ten_kh"].ToString() :
                                                                                         this.txtMaKhach.RowResult["ten_kh2"].ToString();
        }


        
    }
}
