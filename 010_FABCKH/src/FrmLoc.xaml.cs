using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using LorlaNor;
using SmErrorLib;
using SmReport;

namespace FABCKH
{
    /// <summary>
    /// The filter window of the depreciation report: year and periods, asset type, asset card,
    /// unit, the two "stopped / fully depreciated" flags and the layout. OK hands them to
    /// StartUp.CallGridVouchers; Ctrl+L on the browse shows the window again.
    /// </summary>
    public partial class FrmLoc
    {
        public bool IsFirstLoad = true;

        public FrmLoc()
        {
            InitializeComponent();
            JalroTra.Form.LoadIcon(this);
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.tableList = "v_dmts";
            chkThoi_kh_ck.IsChecked = StartUp.thoi_kh_ck == "1";
            chkHet_kh_ck.IsChecked = StartUp.het_kh_ck == "1";
            txtnam.Text = Convert.ToDateTime(M_NGAY_CT1).Year.ToString();
            txtky1.Value = Convert.ToDateTime(M_NGAY_CT1).Month.ToString();
            txtky2.Value = Convert.ToDateTime(M_NGAY_CT2).Month.ToString();
            txtnam.Focus();
        }

        /// <summary>
        /// The asset filter handed to the procedure as @advance: type, card and unit as prefixes,
        /// then the extra conditions of the grid below. Quotes in the typed text are doubled.
        /// </summary>
        public string GetFilter()
        {
            string filter = " 1 = 1 ";
            if (!string.IsNullOrEmpty(txtLTS.Text.Trim()))
                filter += " and loai_ts like '" + txtLTS.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtso_the_ts.Text.Trim()))
                filter += " and so_the_ts like '" + txtso_the_ts.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtMaDVCS.Text.Trim()))
                filter += " and ma_dvcs like '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                filter += " and " + GridSearch.arrStrFilter[0];
            return filter;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(txtnam.Text))
                {
                    ExMessageBox.Show(50, StartupBase.SysObj, "Kỳ lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtnam.Focus();
                    return;
                }
                if (Convert.ToDecimal(txtnam.Value) < 1900 || Convert.ToDecimal(txtnam.Value) > 2078)
                {
                    ExMessageBox.Show(75, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtnam.Focus();
                    return;
                }
                if (Convert.ToDecimal(txtky1.Value) < 1 || Convert.ToDecimal(txtky1.Value) > 12)
                {
                    ExMessageBox.Show(60, StartupBase.SysObj, "Từ kỳ phải từ 1 đến 12!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtky1.Focus();
                    return;
                }
                if (Convert.ToDecimal(txtky2.Value) < 1 || Convert.ToDecimal(txtky2.Value) > 12)
                {
                    ExMessageBox.Show(65, StartupBase.SysObj, "Đến kỳ phải từ 1 đến 12!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtky2.Focus();
                    return;
                }
                if (Convert.ToDecimal(txtky1.Value) > Convert.ToDecimal(txtky2.Value))
                {
                    ExMessageBox.Show(70, StartupBase.SysObj, "Từ kỳ phải nhỏ hơn hoặc bằng đến kỳ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtky1.Focus();
                    return;
                }

                // tbInfo holds the printed header: the F7 handler fills one row in this order.
                StartUp.DataSourceReport.Tables.Clear();
                DataTable table = new DataTable("tbInfo");
                table.Columns.Add("Nam");
                table.Columns.Add("Ky1");
                table.Columns.Add("Ky2");
                table.Columns.Add("t_nguyen_gia", typeof(decimal));
                table.Columns.Add("t_gt_kh_ky", typeof(decimal));
                table.Columns.Add("t_gt_da_kh", typeof(decimal));
                table.Columns.Add("t_gt_cl", typeof(decimal));
                StartUp.DataSourceReport.Tables.Add(table);

                string filter = GetFilter();
                Hide();

                StartUp.thoi_kh_ck = chkThoi_kh_ck.IsChecked == true ? "1" : "0";
                StartUp.het_kh_ck = chkHet_kh_ck.IsChecked == true ? "1" : "0";
                int nam = Convert.ToInt32(txtnam.Text.Trim());
                StartupBase.SysObj.SetSysvar("M_ngay_ct1", NgayTC.StartOfPeriod(nam, Convert.ToInt32(txtky1.Text.Trim())));
                StartupBase.SysObj.SetSysvar("M_ngay_ct2", NgayTC.EndOfPeriod(nam, Convert.ToInt32(txtky2.Text.Trim())));
                Report.Properties["M_NAM"] = txtnam.Value;
                Report.Properties["M_KY1"] = txtky1.Value;
                Report.Properties["M_KY2"] = txtky2.Value;

                // "1" is the second layout (Vbrowse2/Ebrowse2).
                bool kindReport = !cbMauBaoCao2.Value.ToString().Equals("1");
                StartUp.CallGridVouchers(IsFirstLoad, txtnam.Text, txtky1.Text, txtky2.Text, filter, kindReport);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void NamKy1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            int nam, ky;
            if (int.TryParse(txtnam.Text.Trim(), out nam) && nam >= 1900 && nam <= 2079
                && int.TryParse(txtky1.Text.Trim(), out ky) && ky >= 1 && ky <= 12)
                lblTuDen1.Text = NgayTC.StartOfPeriod(nam, ky).ToShortDateString();
        }

        private void NamKy2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            int nam, ky;
            if (int.TryParse(txtnam.Text.Trim(), out nam) && nam >= 1900 && nam <= 2079
                && int.TryParse(txtky2.Text.Trim(), out ky) && ky >= 1 && ky <= 12)
                lblTuDen2.Text = NgayTC.EndOfPeriod(nam, ky).ToShortDateString();
        }

        /// <summary>The year feeds both dates, so both labels are refreshed.</summary>
        private void NamKy_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            NamKy1_ValueChanged(sender, e);
            NamKy2_ValueChanged(sender, e);
        }

        private void NamKy_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as Infragistics.Windows.Editors.XamMaskedEditor).SelectAll();
        }

        private void txtLTS_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            txtten_plts.Text = txtLTS.RowResult == null ? "" : txtLTS.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_loai" : "ten_loai2"].ToString();
        }

        private void txtso_the_ts_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            txtten_ts.Text = txtso_the_ts.RowResult == null ? "" : txtso_the_ts.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_ts" : "ten_ts2"].ToString();
        }
    }
}
