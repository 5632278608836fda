/*
 * Filter dialog for the report. It collects the voucher date range, report date, day interval,
 * account, customer, unit and report kind, and checks them. It then writes a one-row tbInfo table
 * into StartUp.DataSourceReport and builds a SQL WHERE fragment, which it passes to
 * StartUp.CallGridVouchers. The form is hidden rather than closed, so one instance serves every
 * run. isFirstLoad tells it whether the browse grid and tbInfo already exist.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

using DalnoLio;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using Sys = DalnoLio.Sys;
using SmReport4;
using Sql = DalnoLio.Sql;
using StartupBase = DalnoLio.StartupBase;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;


namespace Arttbk3
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc
    {
        /// <summary>
        /// Starts as the always-true 1=1 so each filter can be appended with AND without checking
        /// whether it is the first; it is public because StartUp's CTRL+R handler reruns with the
        /// last fragment built here.
        /// </summary>
        public string condition = "1=1";
        /// <summary>
        /// True until StartUp reopens this form from the browse window; while true, OK creates the
        /// browse grid, and afterwards it refreshes the existing one.
        /// </summary>
        public bool isFirstLoad = true;
        public FrmLoc()
        {
            InitializeComponent();
        }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Resolves a customer code already in the box when the form opens, so the name label
            // is filled without the user leaving the field; M_LAN "V" reads ten_kh, any other
            // value reads ten_kh2.
            if (!string.IsNullOrEmpty(txtCustomer.Text.Trim()))
            {
                txtCustomer.SearchInit();
                if (txtCustomer.RowResult != null)
                {
                    if (StartupBase.M_LAN.Equals("V")) lblNameCustomer.Text = txtCustomer.RowResult["ten_kh"].ToString();
                    else lblNameCustomer.Text = txtCustomer.RowResult["ten_kh2"].ToString();
                }
            }
            // Points the extra-filter grid at v_arttbk3 and defaults the interval to 30 days and
            // the report date to M_NGAY_CT2.
            GridSearch.tableList = "v_arttbk3";
            TxtSo_ngay.Value = 30;
            TxtNgay_ptt.Value = M_NGAY_CT2;
            TxtNgay_ptt.Focus();
        }
        private void txtCustomer_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtCustomer.Text.Trim()) && txtCustomer.RowResult != null)
            {
                if (StartupBase.M_LAN.Equals("V")) lblNameCustomer.Text = txtCustomer.RowResult["ten_kh"].ToString();
                else lblNameCustomer.Text = txtCustomer.RowResult["ten_kh2"].ToString();
            }
            else lblNameCustomer.Text = "";
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // If focus is still in an autocomplete box, its parent control must accept the typed
            // text first; otherwise OK is abandoned so an unresolved code is not used.
            if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
            {

                var txt = Keyboard.FocusedElement as TextBoxAutoComplete;
                if (txt != null && txt.ParentControl != null)
                {
                    if (!txt.ParentControl.CheckLostFocus()) return;
                }
            }
            if (TxtNgay_ct2.Value == DBNull.Value || TxtNgay_ct2.Value == null)
            {
                ExMessageBox.Show(1165, "Ngày lọc chứng từ không hợp lệ!",
                              MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtNgay_ct2.Focus();
                return;
            }
            if (TxtNgay_ptt.Value == DBNull.Value || TxtNgay_ptt.Value == null)
            {
                ExMessageBox.Show(1166, "Ngày báo cáo không hợp lệ!",
                              MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtNgay_ptt.Focus();
                return;
            }
            int so_ngay;
            // The interval must parse as an integer because CallGridVouchers and GetTableShow both
            // int.Parse it; an invalid value only returns focus to the box, with no message.
            if (TxtSo_ngay.Value == null || TxtSo_ngay.Value == DBNull.Value || !int.TryParse(TxtSo_ngay.Value.ToString(), out so_ngay))
            {
                TxtSo_ngay.Focus();
                return;
            }
            // On later runs the previous tbInfo is removed first, because a DataSet rejects a
            // second table with the same name.
            if (!isFirstLoad)
            {
                StartUp.DataSourceReport.Tables.Remove("tbInfo");               
            }
            condition = "1=1";
            var tbInfo = new DataTable("tbInfo");
            tbInfo.Columns.Add("ngay_ct1", typeof(DateTime));
            tbInfo.Columns.Add("ngay_ct2", typeof(DateTime));
            tbInfo.Columns.Add("ngay_ptt", typeof(DateTime));
            tbInfo.Columns.Add("so_ngay");
            tbInfo.Columns.Add("Ma_nt0");
            tbInfo.Rows.Add(new object[] { TxtNgay_ct1.Value, TxtNgay_ct2.Value, TxtNgay_ptt.Value, TxtSo_ngay.Value, StartupBase.M_MA_NT0 });          
            StartUp.DataSourceReport.Tables.Add(tbInfo);
            bool kindreport = true;
            // Value "1" of cbMauBaoCao2 selects rows whose ma_nt differs from M_MA_NT0 (kindreport
            // false); any other value keeps rows in M_MA_NT0.
            if (cbMauBaoCao2.Value.ToString().Equals("1")) kindreport = false;
            // Hidden, not closed, so StartUp can show the same instance again with its values
            // intact.
            Hide();
            // Single quotes are doubled before each value is inserted; account and unit match by
            // prefix and customer matches exactly. Example: account 131 and customer K'1 give 1=1
            // AND tk LIKE '131%' and ma_kh = 'K''1', followed by the currency clause.
            if (!string.IsNullOrEmpty(txtTk.Text)) condition += " AND tk LIKE '" + txtTk.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtCustomer.Text)) condition += $" and ma_kh = '{txtCustomer.Text.Trim().Replace("'", "''")}'";
            if (!string.IsNullOrEmpty(txtMa_dvcs.Text)) condition += $" and ma_dvcs Like '{txtMa_dvcs.Text.Trim().Replace("'", "''")}%'";
            if (kindreport) condition += $" and ma_nt = '{StartupBase.M_MA_NT0}'";
            else condition += $" and ma_nt != '{StartupBase.M_MA_NT0}'";
            // Appends any condition the user built in GridSearch, taken from the first element of
            // arrStrFilter.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                    condition += " and " + GridSearch.arrStrFilter[0];
            StartUp.CallGridVouchers(isFirstLoad, TxtNgay_ct1.Value, TxtNgay_ct2.Value, TxtNgay_ptt.Value, int.Parse(TxtSo_ngay.Value.ToString()), condition, kindreport);
        }
        private void TxtSo_ngay_GotFocus(object sender, RoutedEventArgs e)
        {
            TxtSo_ngay.SelectAll();
        }

        /// <summary>
        /// Shows the account name in the selected language, or clears it when the code did not
        /// resolve; a lookup failure is only written to the debug output.
        /// </summary>
        private void txtTk_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var txt = sender as AutoCompleteTextBox;
            if (txt.RowResult == null)
            {
                txtTen_tk.Text = "";
                return;
            }
            try
            {
                txtTen_tk.Text = StartupBase.M_LAN.Equals("V") ? txt.RowResult["ten_tk"].ToString() : txt.RowResult["ten_tk2"].ToString();
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }           
        }      
    }
}
