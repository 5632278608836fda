/*
 * A filter dialog that validates the entered criteria and copies them into the shared
 * StartUp.dkloc object. It then hides itself and asks StartUp to build the report. The voucher
 * code and unit lookups show the matching name in a label, using the Vietnamese or second-language
 * column depending on the interface language.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using DalnoLio;
using SmReport4;
using SysLib;

namespace SmEditVcLog
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : FormFilter
    {
        /// <summary>
        /// Passed to StartUp.CallGridReport on every OK. Nothing in this form changes it.
        /// </summary>
        public bool isFirstLoad = true;
        public FrmLoc()
        {
            InitializeComponent();
        }

        private void frmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            txtCTTuNgay.Focus();
            // Calls the lost-focus handler directly so the unit name label is filled from the
            // preset code when the form opens. The handler does not use its arguments, so passing
            // nulls is harmless.
            txtMaDVCS_LostFocus(null, null);
        }

        #region Validation

        /// <summary>
        /// The checks run in order and stop at the first failure, which shows a message, focuses
        /// the offending box and returns false. Both dates must be present, valid, in order and
        /// within the years 1900 to 2078. The voucher code is required, while the user and unit are
        /// only checked when filled in.
        /// </summary>
        public bool validateInput()
        {
            if (string.IsNullOrEmpty(txtCTTuNgay.Text) || !txtCTTuNgay.IsValueValid)
            {
                // F9 Ngày lọc chứng từ từ không hợp lệ!
                ExMessageBox.Show(22, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtCTTuNgay.Focus();
                return false;
            }
            if (string.IsNullOrEmpty(txtCTDenNgay.Text) || !txtCTDenNgay.IsValueValid)
            {
                // F9 Ngày lọc chứng từ đến không hợp lệ!    
                ExMessageBox.Show(24, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtCTDenNgay.Focus();
                return false;
            }

            if ((DateTime)txtCTTuNgay.Value > (DateTime)txtCTDenNgay.Value)
            {
                // F9 Ngày lọc chứng từ chưa hợp lệ!
                ExMessageBox.Show(15, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtCTTuNgay.Focus();
                // The selection is queued through the dispatcher so it runs after the focus change
                // has been handled.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    txtCTTuNgay.SelectAll();
                }));
                return false;
            }
            if (((DateTime)txtCTTuNgay.Value).Year < 1900 || ((DateTime)txtCTTuNgay.Value).Year > 2078)
            {
                // Ngày lọc chứng từ từ không hợp lệ!
                ExMessageBox.Show(20, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtCTTuNgay.Focus();
                return false;
            }
            if (((DateTime)txtCTDenNgay.Value).Year < 1900 || ((DateTime)txtCTDenNgay.Value).Year > 2078)
            {
                // Ngày lọc chứng từ đến không hợp lệ!    
                ExMessageBox.Show(20, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtCTDenNgay.Focus();
                return false;
            }
            if (txtMa_ct.Text.Trim() == "")
            {
                // Chưa vào mã chứng từ!
                ExMessageBox.Show(30, "Chưa vào mã chứng từ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_ct.SetFocus();
                return false;
            }
            if (txtMa_ct.Text.Trim() != "" && !txtMa_ct.CheckLostFocus())
            {
                // Mã chứng từ không hợp lệ!
                ExMessageBox.Show(31, "Mã chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_ct.SetFocus();
                return false;
            }
            if (txtUser.Text.Trim() != "" && !txtUser.CheckLostFocus())
            {
                // Người sửa không hợp lệ!
                ExMessageBox.Show(40, "Người sửa không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtUser.SetFocus();
                return false;
            }
            if (txtMaDVCS.Text.Trim() != "" && !txtMaDVCS.CheckLostFocus())
            {
                // Mã đơn vị cơ sở không hợp lệ!
                ExMessageBox.Show(50, "Mã đơn vị cơ sở không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaDVCS.SetFocus();
                return false;
            }
            return true;
        }

        #endregion Validation

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!validateInput()) return;

            // The shared criteria object is changed in place, and StartUp reads these values once
            // the report is requested below.
            DkLoc dkLoc = StartUp.dkloc;

            // Tham số
            dkLoc.Ngay_ct1 = txtCTTuNgay.dValue;
            dkLoc.Ngay_ct2 = txtCTDenNgay.dValue;
            dkLoc.So_ct1 = txtSo_ct1.Text.Trim();
            dkLoc.So_ct2 = txtSo_ct2.Text.Trim();
            dkLoc.Nsd = txtUser.Text.Trim();
            dkLoc.Ma_ct = txtMa_ct.Text.Trim();
            dkLoc.Ma_dvcs = txtMaDVCS.Text.Trim();
            // "0" turns the user filter off. Any other value filters by the logged-in user's name.
            if (txtLocNSD.Text.Trim() == "0") dkLoc.Loc_theo_Nsd = ""; else dkLoc.Loc_theo_Nsd = Sys.User.M_User_Name;
            // The dialog is hidden before the report runs, so it is not in view while the report
            // runs.
            Hide();
            StartUp.CallGridReport(isFirstLoad);
        }

        private void txtMaCT_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMa_ct.Text))
            {
                // Shows the voucher name from the lookup's current row, or clears the label when
                // the code found no row.
                if (txtMa_ct.RowResult != null) lblTenCT.Text = StartupBase.M_LAN.Equals("V") ? txtMa_ct.RowResult["ten_ct"].ToString() : txtMa_ct.RowResult["ten_ct2"].ToString();
                else lblTenCT.Text = "";
            }
            else
            {
                lblTenCT.Text = string.Empty;
            }
        }

        private void txtMaDVCS_LostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblTenDVCS.Text = "";
            if (StartupBase.M_LAN.Equals("V"))
            {
                if (txtMaDVCS.RowResult != null) lblTenDVCS.Text = txtMaDVCS.RowResult["ten_dvcs"].ToString();
            }
            else
            {
                if (txtMaDVCS.RowResult != null) lblTenDVCS.Text = txtMaDVCS.RowResult["ten_dvcs2"].ToString();
            }
        }

        private void txtLocNSD_LostFocus(object sender, RoutedEventArgs e)
        {
            // A box left empty when focus leaves becomes "0", which ConfirmGridView_OnOk reads as
            // no user filter.
            if (string.IsNullOrEmpty(txtLocNSD.Text)) txtLocNSD.Value = "0";
        }
    }
}
