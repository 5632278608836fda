namespace Poth3
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using SmReport;
    using JalroTra;

    public partial class Poth3Loc : SmReport.FormFilter
    {
        /// <summary>
        /// Only a successful OK sets this; Cancel and closing leave it as it was.
        /// </summary>
        bool bResult = false;

        public Poth3Loc()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilds the filter text on every read and returns only the first generated entry.
        /// </summary>
        public string AdvanceFilter
        {
            get
            {
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // A failed check keeps the dialog open; the check has already shown the message and
            // moved focus.
            if (CheckValid())
            {
                bResult = true;
                this.Hide();
            }
        }

        /// <summary>
        /// Show form loc du lieu
        /// </summary>
        /// <returns>true neu nguoi dung chon OK</returns>
        public new bool ShowDialog()
        {
            // Blocks until OK or Cancel hides the form, so the result comes from bResult and not
            // from the base call.
            base.ShowDialog();
            return bResult;
        }

        private void FrmPoth3Loc_Loaded(object sender, RoutedEventArgs e)
        {
            // Lookups are initialised before RowResult is read for the name labels below.
            txtMa_kh.SearchInit();
            txtMa_vt.SearchInit();
            txtMaKho.SearchInit();

            // Vietnamese uses the ten_* columns, every other language the ten_*2 columns.
            if (JalroTra.StartupBase.SysObj.GetOption("M_LAN").ToString() == "V")
            {
                txtTen_kh.Text = txtMa_kh.RowResult == null ? "" : txtMa_kh.RowResult["ten_kh"].ToString();
                txtTen_vt.Text = txtMa_vt.RowResult == null ? "" : txtMa_vt.RowResult["ten_vt"].ToString();
                lblTenKho.Text = txtMaKho.RowResult == null ? "" : txtMaKho.RowResult["ten_kho"].ToString();
            }
            else
            {
                txtTen_kh.Text = txtMa_kh.RowResult == null ? "" : txtMa_kh.RowResult["ten_kh2"].ToString();
                txtTen_vt.Text = txtMa_vt.RowResult == null ? "" : txtMa_vt.RowResult["ten_vt2"].ToString();
                lblTenKho.Text = txtMaKho.RowResult == null ? "" : txtMaKho.RowResult["ten_kho2"].ToString();
            }
            // The report-form caption names the base currency and comes from the StartUp.
            lblMau_bc.Text = StartUp.ReportTypeCaption;
            cboloai_bc.Focus();
            GridSearch.SysObj = BindingSysObj;
            GridSearch.filterID = "Poth3";
            GridSearch.tableList = "v_Poth3";
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            // Enter on any XamComboEditor is treated as passing on; other controls follow the base
            // rule.
            if (sender is Infragistics.Windows.Editors.XamComboEditor) return true;
            else return base.IsEnterToPassObject(sender);
        }

        /// <summary>
        /// Every check is gated by bRes, so only the first failure shows a message and takes focus.
        /// </summary>
        private bool CheckValid()
        {
            bool bRes = true;
            DateTime lockDate = Convert.ToDateTime(JalroTra.StartupBase.SysObj.GetSysVar("M_NGAY_KY1"));

            // Both null and an empty value count as a missing date.
            if (bRes && (this.txtNgay_ct1.Value == null || this.txtNgay_ct1.Value != null && this.txtNgay_ct1.Value.ToString() == ""))
            {
                ExMessageBox.Show(2610, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                bRes = false; this.txtNgay_ct1.Focus();
            }
            if (bRes && !this.txtNgay_ct1.IsValueValid)
            {
                ExMessageBox.Show(2615, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                bRes = false; this.txtNgay_ct1.Focus(); this.txtNgay_ct1.SelectAll();
            }
            if (bRes && (this.txtNgay_ct2.Value == null || this.txtNgay_ct2.Value != null && this.txtNgay_ct2.Value.ToString() == ""))
            {
                ExMessageBox.Show(2625, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                bRes = false; this.txtNgay_ct2.Focus();
            }
            if (bRes && !this.txtNgay_ct2.IsValueValid)
            {
                ExMessageBox.Show(2630, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                bRes = false; this.txtNgay_ct2.Focus(); this.txtNgay_ct2.SelectAll();
            }
            // Equal dates pass, so a one-day range is allowed.
            if (bRes && Convert.ToDateTime(this.txtNgay_ct1.Value) > Convert.ToDateTime(this.txtNgay_ct2.Value))
            {
                ExMessageBox.Show(2640, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                bRes = false; this.txtNgay_ct1.Focus(); this.txtNgay_ct1.SelectAll();
            }
            // Blank boxes become "1" on leaving, so two untouched boxes give 1 and 1 and fail
            // here.
            if (bRes && Convert.ToInt16(this.cboloai_bc.Value) == Convert.ToInt16(this.cbCt_theo.Value))
            {
                ExMessageBox.Show(2655, JalroTra.StartupBase.SysObj, "Nhóm theo và chi tiết theo không được trùng!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                bRes = false; this.cbCt_theo.Focus();
            }

            return bRes;
        }

        private void txtMa_vt_LostFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox txt = sender as AutoCompleteTextBox;
            if (txt.RowResult == null)
            {
                txtTen_vt.Text = "";
            }
            else
            {
                // A missing column or a null value is only written to debug output and keeps the
                // previous name.
                try
                {
                    txtTen_vt.Text = StartupBase.M_LAN.Equals("V") ? txt.RowResult["ten_vt"].ToString() : txt.RowResult["ten_vt2"].ToString();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex.Message);
                }

            }
        }

        private void txtMaKho_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMaKho.Text))
            {
                // Text without a matched row leaves the previous warehouse name shown.
                if (txtMaKho.RowResult != null)
                    lblTenKho.Text = StartupBase.M_LAN.Equals("V") ? txtMaKho.RowResult["ten_kho"].ToString() : txtMaKho.RowResult["ten_kho2"].ToString();
            }
            else
            {
                lblTenKho.Text = string.Empty;
            }
        }

        private void txtMa_kh_LostFocus(object sender, RoutedEventArgs e)
        {
            txtTen_kh.Text = txtMa_kh.RowResult == null ? "" : StartupBase.M_LAN.Equals("V") ? txtMa_kh.RowResult["ten_kh"].ToString() : txtMa_kh.RowResult["ten_kh2"].ToString();
        }

        private void txtPS_LostFocus(object sender, RoutedEventArgs e)
        {
            // Keeps the grouping and detail choices from staying blank.
            if (string.IsNullOrEmpty((sender as MaskedTextBox).Text)) (sender as MaskedTextBox).Value = "1";
        }

        /// <summary>
        /// Xử lý sự kiên click nut Cancel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }
    }
}
