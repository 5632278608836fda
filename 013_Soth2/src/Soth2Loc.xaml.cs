using System;
using System.Windows;
using System.Windows.Input;
using JalroTra;

namespace Soth2
{
    /// <summary>
    /// Filter of the sales summary. Its DataContext is StartUp's dtFilter, whose row 0 the
    /// report kind, the codes and the report form are bound to; the dates, the transaction code
    /// and AdvanceFilter are read from the form after ShowDialog returns true.
    /// </summary>
    public partial class Soth2Loc : SmReport.FormFilter
    {
        public Soth2Loc()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The search grid's condition, regenerated on every read; only its first string is used.
        /// </summary>
        public string AdvanceFilter
        {
            get
            {
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter == null ? null : GridSearch.arrStrFilter[0];
            }
        }

        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.filterID = "Soth2";
            // The search view follows the sibling Soth3 (v_Soth3).
            GridSearch.tableList = "v_Soth2";
            txtNgay_ct1.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!txtNgay_ct1.IsValueValid || txtNgay_ct1.Value == null || txtNgay_ct1.Value == DBNull.Value)
            {
                ExMessageBox.Show(75, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
                return;
            }
            if (!txtNgay_ct2.IsValueValid || txtNgay_ct2.Value == null || txtNgay_ct2.Value == DBNull.Value)
            {
                ExMessageBox.Show(80, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                return;
            }
            if (Convert.ToDateTime(txtNgay_ct1.Value) > Convert.ToDateTime(txtNgay_ct2.Value))
            {
                ExMessageBox.Show(85, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
                return;
            }
            // An empty kind or form falls back to the defaults StartUp puts in the row.
            if (txtLoai_bc.Text.Trim() == "") txtLoai_bc.Text = "1";
            if (txtMau_bc.Text.Trim() == "") txtMau_bc.Text = "1";
            this.DialogResult = true;
        }

        private void txtMa_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblTen_kh.Text = txtMa_kh.RowResult == null ? "" : txtMa_kh.RowResult[StartupBase.M_LAN == "V" ? "ten_kh" : "ten_kh2"].ToString();
        }

        private void txtMa_vt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblTen_vt.Text = txtMa_vt.RowResult == null ? "" : txtMa_vt.RowResult[StartupBase.M_LAN == "V" ? "ten_vt" : "ten_vt2"].ToString();
        }

        private void txtMaKho_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblTenKho.Text = txtMaKho.RowResult == null ? "" : txtMaKho.RowResult[StartupBase.M_LAN == "V" ? "ten_kho" : "ten_kho2"].ToString();
        }
    }
}
