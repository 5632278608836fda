/*
 * Filter dialog for a report. On load it fills the list field from the command parameter, hands
 * the grid search the shared system object and table list, and shows names for any preset
 * warehouse, material and customer codes. On OK it checks the list field and start date, builds a
 * SQL WHERE fragment from every non-empty field plus the grid search's first generated clause,
 * hides itself and passes that fragment, the period settings and a print-zero flag to
 * StartUp.CallGridVouchers. Lost-focus handlers refresh the name shown beside each code field.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Reporting;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
namespace Poth1_NK
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : SmReport.FormFilter
    {
        /// <summary>
        /// Registered under the name ReadOnlyMaDVCS with owner type Window and default true; MaDVCS
        /// reads and writes it through GetValue and SetValue.
        /// </summary>
        public static readonly DependencyProperty MaDVCSProperty = DependencyProperty.Register("ReadOnlyMaDVCS", typeof(bool), typeof(System.Windows.Window), new PropertyMetadata(true));
        public static string loai_pn="";
        /// <summary>
        /// Passed unchanged to CallGridVouchers; nothing in this class sets it to false.
        /// </summary>
        public bool isFirstLoad = true;
        public FrmLoc()
        {
            InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);
            // GetFilter reads the so_ct field length through this object.
            BindingSysObj = StartupBase.SysObj;
            
           
        }
        public bool MaDVCS
        {
            get { return (bool)GetValue(MaDVCSProperty); }
            set { SetValue(MaDVCSProperty, value); }
        }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
              
                // Prefilling from the command parameter lets OK's required-list check pass without
                // typing.
                txtDsManx.Text = StartUp.CommandInfo["parameter"].ToString();
                txtDsManx.Focus();
                // GridSearch needs both of these set before GetFilter calls _GenerateSQLString.
                GridSearch.SysObj = StartupBase.SysObj;
                GridSearch.tableList = StartUp.TableList;

                
                txtMaKho.SearchInit();

                // No row gives an empty label; otherwise option M_LAN equal to "V" picks ten_kho
                // and any other value picks ten_kho2.
                lblTenKho.Text = txtMaKho.RowResult == null ? "" : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMaKho.RowResult["ten_kho"].ToString() : txtMaKho.RowResult["ten_kho2"].ToString();

                txtMaterial.SearchInit();

                txtTenVT.Text = txtMaterial.RowResult == null ? "" : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMaterial.RowResult["ten_vt"].ToString() : txtMaterial.RowResult["ten_vt2"].ToString();

                txtCustomer.SearchInit();
                // Called directly with a null event argument; the handler never reads it.
                txtCustomer_PreviewLostFocus(txtCustomer, null);

              
        }

        /// <summary>
        /// Doubles single quotes so input stays inside the SQL literal, e.g. O'Hara becomes
        /// O''Hara; null is returned as is.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        public string GetFilter()
        {
            int vSo_ct = BindingSysObj.GetDatabaseFieldLength("so_ct");
            // Seeding with "1=1" lets every condition start with AND; a blank form with m_Tinh_dc
            // equal to 1 returns just "1=1".
            string filter = "1=1";
            // Any m_Tinh_dc other than 1 keeps only rows whose ct_dc is 0.
            if (StartUp.m_Tinh_dc != 1)
            {
                filter += " AND ct_dc = 0";
            }
            if (!string.IsNullOrEmpty(txtDsManx.Text.Trim()))
            {
              // Passes the typed comma-separated list to the database InList function with "," as
              // separator and keeps rows where it returns 1 for ma_nx.
              filter += " and dbo.[InList](ma_nx,'" + SqlEscape(txtDsManx.Text.Trim()) + "',',') = 1";
            }
            if (!string.IsNullOrEmpty(txtCustomer.Text.Trim()))
            {
                // Prefix match: typing KH0 yields ma_kh LIKE 'KH0%'.
                filter += "  AND ma_kh LIKE '" + SqlEscape(txtCustomer.Text.Trim()) + "%'";
            }
            if (!string.IsNullOrEmpty(txtMaterial.Text.Trim()))
            {
                filter += "  AND ma_vt LIKE '" + SqlEscape(txtMaterial.Text.Trim()) + "%'";
            }
            if (!string.IsNullOrEmpty(txtAccMaterial.Text.Trim()))
            {
                filter += "  AND tk_vt_dmvt LIKE '" + SqlEscape(txtAccMaterial.Text.Trim()) + "%'";
            }
            if (!string.IsNullOrEmpty(txtGroupMaterial1.Text.Trim()))
            {
                // The group codes get no trailing %, so they match exactly unless the user types
                // wildcards.
                filter += "  AND nh_vt1 LIKE '" + SqlEscape(txtGroupMaterial1.Text.Trim())  + "'";
            }
            if (!string.IsNullOrEmpty(txtGroupMaterial2.Text.Trim()))
            {
                filter += "  AND nh_vt2 LIKE '" + SqlEscape(txtGroupMaterial2.Text.Trim())  + "'";
            }
            if (!string.IsNullOrEmpty(txtGroupMaterial3.Text.Trim()))
            {
                filter += "  AND nh_vt3 LIKE '" + SqlEscape(txtGroupMaterial3.Text.Trim())  + "'";
            }
            if (!string.IsNullOrEmpty(txtMaKho.Text.Trim()))
            {
                filter += "  AND ma_kho LIKE '" + SqlEscape(txtMaKho.Text.Trim()) + "%'";
            }

            if (!string.IsNullOrEmpty(txtma_dvcs.Text.Trim()))
            {
                filter = filter + "  AND ma_dvcs LIKE '" + SqlEscape(txtma_dvcs.Text.Trim()) + "%'";
            }

            // Must run first so arrStrFilter holds the grid's current conditions; only its first
            // element is appended.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    filter = filter + " and " + GridSearch.arrStrFilter[0];
                }
            }

            return filter;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // The list field is checked before the start date, so with both invalid only the
                // list message appears.
                if (string.IsNullOrEmpty(txtDsManx.Text.Trim()))
                {
                    ExMessageBox.Show(1544, StartupBase.SysObj, "Chưa vào danh sách mã nx (tài khoản có)!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtDsManx.Focus();
                    return;
                }
                if (!TxtStartDateTime.IsValueValid)
                {
                    ExMessageBox.Show(1545, StartupBase.SysObj, "Ngày bắt đầu không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                    return;
                }

                string filter = GetFilter();

                // The dialog is hidden, not closed, before the report runs.
                Hide();
                bool print_zero = true;
                // A report-form value of "1" turns print_zero off; any other value leaves it on.
                if (cbmau_bc.Value.ToString().Equals("1")) print_zero = false;
                StartUp.CallGridVouchers(isFirstLoad,TxtStartDateTime.Value,cbKybc.Value.ToString(),txtSokyBc.nValue, filter, print_zero);
            }
            catch (Exception ex)
            {
                // Errors from validation, filtering or the report call are logged here instead of
                // propagating.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        private void txtCustomer_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Both non-blank text and a resolved row are needed; otherwise the name is cleared.
            // M_LAN is trimmed and uppercased, so " v" still selects ten_kh.
            if (!string.IsNullOrEmpty(txtCustomer.Text.Trim()) && txtCustomer.RowResult != null)
            {
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    txtten_kh.Text = txtCustomer.RowResult["ten_kh"].ToString();
                }
                else
                {
                    txtten_kh.Text = txtCustomer.RowResult["ten_kh2"].ToString();
                }
            }
            else txtten_kh.Text = "";

        }

        private void txtMaterial_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMaterial.Text.Trim()) && txtMaterial.RowResult != null)
            {
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    txtTenVT.Text = txtMaterial.RowResult["ten_vt"].ToString();
                }
                else
                {
                    txtTenVT.Text = txtMaterial.RowResult["ten_vt2"].ToString();
                }
            }
            else txtTenVT.Text = "";
        }

        private void txtMaKho_LostFocus(object sender, RoutedEventArgs e)
        {
            // Unlike the customer handler, text with no resolved row leaves the label unchanged,
            // and M_LAN is compared to "V" without trimming or case change.
            if (!string.IsNullOrEmpty(txtMaKho.Text))
            {
                if (txtMaKho.RowResult != null) if (StartupBase.M_LAN == "V") lblTenKho.Text = txtMaKho.RowResult["ten_kho"].ToString(); else lblTenKho.Text = txtMaKho.RowResult["ten_kho2"].ToString();
            }
            else { lblTenKho.Text = string.Empty; }
        }

        private void txtAccMaterial_PreviewLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Same rule as the warehouse field: only empty text clears the account name.
            if (!string.IsNullOrEmpty(txtAccMaterial.Text))
            {
                if (txtAccMaterial.RowResult != null)
                {
                    if (StartupBase.M_LAN == "V") txtTenTKVT.Text = txtAccMaterial.RowResult["ten_tk"].ToString(); else txtTenTKVT.Text = txtAccMaterial.RowResult["ten_tk2"].ToString();
                }
            }
            else { txtTenTKVT.Text = string.Empty; }
        }

        private void txtSokyBc_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void txtSokyBc_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }
    }
}
