/*
 * Filter dialog that turns report criteria into an SQL WHERE fragment and passes it to
 * StartUp.CallGridReport. On load it links the search grid to the shared system object and table
 * list and fills the account name label. On OK, validateInput must pass before getFilter runs. The
 * form then hides and the report is called with the dates, the filter, the txtNoCo text and the
 * template number.
 */
using System;
using JalroTra;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Input;
using SmReport;
using Infragistics.Windows.Editors;
using System.Windows;

namespace COHDBK1
{
    public partial class FrmLoc : FormFilter, IComponentConnector
    {
        /// <summary>
        /// Passed unchanged to CallGridReport; nothing in this class changes it.
        /// </summary>
        public bool isFirstLoad = true;
        public string no_co = "*";
        public FrmLoc()
        {
            InitializeComponent();
            // Binds to the shared SysObj that Application_Startup fills through remoting.
            BindingSysObj = StartupBase.SysObj;
            LorlaNor.SysFunc.LoadIcon(this);
        }

        void frmLoc_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            txtNoCo.Text = "*";
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.tableList;
            txtTaiKhoan.IsFocus = true;
            txtTaiKhoan.SearchInit();
            // Called directly with null event args so the account name label is filled on load,
            // not only after focus leaves the field.
            txtTaiKhoan_PreviewLostFocus(txtTaiKhoan, null);
        }
        public bool validateInput()
        {
            // When CheckLostFocus rejects the account, the user is told and focus returns to the
            // field, so OK goes no further.
            if (!txtTaiKhoan.CheckLostFocus())
            {
                ExMessageBox.Show(11, StartupBase.SysObj, "Chưa vào tài khoản!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);

                txtTaiKhoan.IsFocus = true;
                return false;
            }
            return true;
        }
        public string getCondition()
        {
            // Always the no-op " 1=1 ", so callers can append " and ..." clauses.
            string filter = " 1=1 ";

            return filter;
        }
        public string getFilter()
        {
            string fvalue = "";
            string filter = " 1=1 ";
            // Fills arrStrFilter from the search grid, and its first entry becomes a clause; every
            // criterion below is added only when arrStrFilter is not null.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    filter += " and " + GridSearch.arrStrFilter[0];
                }
                // Text criteria double single quotes and use a prefix match, e.g. "A'1" gives
                // ma_dvcs like 'A''1%'.
                if (!string.IsNullOrEmpty(txtMDVCS.Text.Trim())) filter += " and ma_dvcs like '" + txtMDVCS.Text.Trim().Replace("'", "''") + "%'";
                if (!string.IsNullOrEmpty(txtChungTuTuSo.Text.Trim()))
                {
                    // Left-pads the number to the so_ct column size via dbo.padl and dbo.fsize so
                    // the string comparison lines up; the final parenthesis closes the "(so_ct >=
                    // " group.
                    fvalue = "dbo.padl('" + txtChungTuTuSo.Text.Trim().Replace("'", "''") + "', dbo.fsize('ct00', 'so_ct'), ' '))";
                    filter += " and (so_ct >= " + fvalue;
                }
                if (!string.IsNullOrEmpty(txtChungTuDenSo.Text.Trim()))
                {
                    fvalue = "dbo.padl('" + txtChungTuDenSo.Text.Trim().Replace("'", "''") + "', dbo.fsize('ct00', 'so_ct'), ' '))";
                    filter += " and (so_ct <= " + fvalue;
                }
                if (!string.IsNullOrEmpty(txtTaiKhoan.Text.Trim())) filter += " and tk like '" + txtTaiKhoan.Text.Trim().Replace("'", "''") + "%'";
                if (!string.IsNullOrEmpty(txttkdoiung.Text.Trim())) filter += " and tk_du like '" + txttkdoiung.Text.Trim().Replace("'", "''") + "%'";
                // "1" keeps rows with nonzero ps_no or ps_no_nt, and "2" keeps rows with nonzero
                // ps_co or ps_co_nt. Any other value, such as the default "*", adds no clause.
                if (txtNoCo.Value.ToString() == "1")
                {
                    filter += " and (ps_no != 0 OR ps_no_nt != 0)";
                }
                else if (txtNoCo.Value.ToString() == "2")
                {
                    filter += " and (ps_co != 0 OR ps_co_nt != 0)";
                }
            }
            return filter;
        }
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string fValue = "";
            // Every case yields a quoted literal: strings with doubled quotes ("a'b" becomes
            // 'a''b'), DateTime as 'yyyyMMdd', anything else in its default string form.
            switch (ValueType.ToString())
            {
                case "System.String":
                    fValue = string.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    fValue = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    fValue = string.Format("'{0}'", value);
                    break;
            }
            return fValue;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (validateInput())
                {
                    string filter = getFilter();
                    this.Hide();
                    int mau = 0;
                    // If cbMau_bc holds no integer, mau stays 0.
                    Int32.TryParse(cbMau_bc.Value.ToString(), out mau);
                    StartUp.CallGridReport(isFirstLoad, txtCTTuNgay.Value, txtCTDenNgay.Value, filter, txtNoCo.Text.Trim().ToString(), mau);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from validation, filter building or the report call are logged here
                // instead of propagating.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        private void gridMain_OnCancel(object sender, RoutedEventArgs e)
        {
           
            this.Close();
        }

        private void txtNam_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {

        }

        private void txtTuKy_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {

        }

        private void txtTuKy_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {

        }

        private void txtDenKy_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {

        }

        private void txtDenKy_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {

        }

        private void txtNam_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {

        }

        private void txtTinhChiPhi_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {

        }

        private void txttkdoiung_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            {
                // With no matching account the label is cleared; otherwise M_LAN "V" shows ten_tk
                // and any other value shows ten_tk2.
                if (txttkdoiung.RowResult == null) lblTenTkDu.Text = "";
                else
                {
                    if (StartupBase.M_LAN == "V")
                        lblTenTkDu.Text = txttkdoiung.RowResult["ten_tk"].ToString();
                    else
                        lblTenTkDu.Text = txttkdoiung.RowResult["ten_tk2"].ToString();
                }
            }
        }

        private void txtTaiKhoan_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            {
                // Same lookup as for txttkdoiung, applied to the main account and tblTenTk.
                if (txtTaiKhoan.RowResult == null) tblTenTk.Text = "";
                else
                {
                    if (StartupBase.M_LAN == "V")
                        tblTenTk.Text = txtTaiKhoan.RowResult["ten_tk"].ToString();
                    else
                        tblTenTk.Text = txtTaiKhoan.RowResult["ten_tk2"].ToString();
                }
            }
        }
    }
}
