/*
 * Collects the filter for a document list: a document code, a unit code and an optional date
 * range, and checks them before use. On load the code box is seeded from startup parameters and
 * its name label is filled; on OK the inputs are validated in a fixed order and, if all pass,
 * written into shared StartUp fields together with a SQL filter text. The form is then hidden
 * rather than closed, so its public filter and isClose stay readable. Cancelling or closing the
 * window sets isClose instead.
 */
using System;
using System.Data.SqlClient;
using System.Windows;

using JalroTra;
using SmReport;

namespace INPXTT
{
    public partial class frmLoc : FormFilter
    {
        /// <summary>
        /// Stays false only when OK succeeds; the Cancel button and the Closed event both set it to
        /// true, so a caller can tell a confirmed filter from an abandoned one.
        /// </summary>
        public bool isClose = false;
        public string filter = string.Empty;
        
        public frmLoc()
        {
            InitializeComponent();
        }

        private void FrmfrmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.tableList = "v_ct70";
            txtMa_dvcs.SearchInit();

            // The code comes from StartUp._Para and falls back to "PXD" when that is empty;
            // SearchInit then resolves it, and RowResult supplies the label: ten_ct when M_LAN is
            // "V", ten_ct2 otherwise.
            txtMaCT.Text = StartUp._Para;
            if (string.IsNullOrEmpty(txtMaCT.Text)) txtMaCT.Text = "PXD";
            txtMaCT.SearchInit();
            if (txtMaCT.RowResult != null)
                lblTenCT.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? txtMaCT.RowResult["ten_ct"].ToString() : txtMaCT.RowResult["ten_ct2"].ToString();

            TxtNgay_tt1.Focus();
        }
        /// <summary>
        /// Checks run in order and stop at the first failure, focusing the offending box: each
        /// non-empty date must be valid, then the range order, then the document code, then the
        /// unit code.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(TxtNgay_tt1.Text))
            {
                if (!TxtNgay_tt1.IsValueValid)
                {
                    ExMessageBox.Show(55, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtNgay_tt1.Focus();
                    return;
                }
            }
            if (!String.IsNullOrEmpty(TxtNgay_tt2.Text))
            {
                if (!TxtNgay_tt2.IsValueValid)
                {
                    ExMessageBox.Show(55, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtNgay_tt2.Focus();
                    return;
                }
            }
            // Only checked when both bounds are entered; a start later than the end is rejected,
            // while equal dates pass because the comparison is strict.
            if (!string.IsNullOrEmpty(TxtNgay_tt1.Text) && !string.IsNullOrEmpty(TxtNgay_tt2.Text))
                if ((DateTime)TxtNgay_tt1.Value > (DateTime)TxtNgay_tt2.Value)
                {
                    ExMessageBox.Show(55, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtNgay_tt1.Focus();
                    return;
                }
            // The document code must be non-empty and also pass CheckLostFocus, whereas the unit
            // code is checked only for emptiness.
            if (string.IsNullOrEmpty(txtMaCT.Text) || !txtMaCT.CheckLostFocus())
            {
                ExMessageBox.Show(45, "Mã chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaCT.IsFocus = true;
            }
            else if (string.IsNullOrEmpty(txtMa_dvcs.Text))
            {
                ExMessageBox.Show(65, "Mã đơn vị cơ sở không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_dvcs.IsFocus = true;
            }
            else
            {
                StartupBase.SysObj.SetSysvar("M_MA_CT", txtMaCT.Text);
                StartUp.MA_CT = txtMaCT.Text.Trim();
                StartUp.M_DVCS = txtMa_dvcs.Text.Trim();
                // With code PXD and unit U the text becomes "1=1 and ma_ct = " plus PXD as a SQL
                // literal, then "and ma_dvcs=" plus U as a literal; each entered date adds an
                // inclusive bound on ngay_ct1.
                filter = string.Format("1=1 and ma_ct = {0} and ma_dvcs={1}", StartUp.ConvertDataToSql(StartUp.MA_CT, typeof(string)), StartUp.ConvertDataToSql(txtMa_dvcs.Text, typeof(string)));
                if (!string.IsNullOrEmpty(TxtNgay_tt1.Text)) filter += string.Format(" AND ngay_ct1 >= {0}", StartUp.ConvertDataToSql(TxtNgay_tt1.Value, typeof(DateTime)));
                if (!string.IsNullOrEmpty(TxtNgay_tt2.Text)) filter += string.Format(" AND ngay_ct1 <= {0}", StartUp.ConvertDataToSql(TxtNgay_tt2.Value, typeof(DateTime)));
                // Codes other than these three leave StartUp.tableNum at its previous value.
                switch (StartUp.MA_CT)
                {
                    case "PXD":
                        StartUp.tableNum = 84;
                        break;
                    case "PXE":
                        StartUp.tableNum = 85;
                        break;
                    case "PXV":
                        StartUp.tableNum = 95;
                        break;
                }
                // Hiding keeps the instance alive with isClose still false, which marks a
                // confirmed filter.
                this.Hide();
            }
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isClose = true;
            this.Close();
        }

        /// <summary>
        /// Refreshes the name label from the lookup result, clearing it when the box is empty or
        /// nothing matched.
        /// </summary>
        private void txtMaCT_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMaCT.Text))
            {
                if (txtMaCT.RowResult != null)
                    lblTenCT.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? txtMaCT.RowResult["ten_ct"].ToString() : txtMaCT.RowResult["ten_ct2"].ToString();
                else
                    lblTenCT.Text = "";
            }
            else
            {
                lblTenCT.Text = string.Empty;
            }
        }

        /// <summary>
        /// Closing the window by any route counts as cancelling.
        /// </summary>
        private void FrmLoc_Closed(object sender, EventArgs e)
        {
            isClose = true;
            this.Close();
        }

    }
}
