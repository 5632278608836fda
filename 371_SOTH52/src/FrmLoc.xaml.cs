// The filter window of SOTH5_2, written from the window of the twin module SOTH5
// (341_SOTH5/src/frmloc.xaml.cs): no copy of SOTH5_2's own is in the source. SOTH5_2's
// StartUp.CallGridVouchers takes no quantity type and no report template.
namespace SOTH5_2
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    using JalroTra;

    using LorlaNor;
    using Infragistics.Windows.Editors;
    /// <summary>
    /// Interaction logic for frmloc.xaml
    /// </summary>
    public partial class FrmLoc : SmReport.FormFilter
    {
        public bool isFirstLoad = true;

        public FrmLoc()
        {
            try
            {
                DalnoLio.BindingErrorTraceListener.SetTrace();

                InitializeComponent();
                SysFunc.LoadIcon(this);

                this.BindingSysObj = StartupBase.SysObj;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "v_CT70";
            // The warehouse lookup is limited to warehouses of the current unit's ma_dvcs.
            txtMaKho.Filter = "dbo.trim(ma_dvcs) ='" + StartupBase.SysObj.M_ma_dvcs.Trim() + "'";
            // The period count starts at 4, as in the family's period filters (585_COPHITH1TG txtSoKyBaoCao).
            txtSokyBc.Text = "4";
            TxtStartDateTime.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                this.Hide();
                string filterSql = this.GetStringCondition();
                // The form is hidden, not closed, before the report runs, and isFirstLoad is
                // passed on unchanged.
                StartUp.CallGridVouchers(this.isFirstLoad, TxtStartDateTime.Value, txtKieuBc.Value.ToString().Trim(), txtSokyBc.Text.Trim(), filterSql);

            }
        }

        /// <summary>
        /// Starts from "1=1" so every condition can be appended with " and ". Empty fields add
        /// nothing, so no input yields just "1=1". Each code is a prefix match with single quotes
        /// doubled: item A'B gives "ma_vt like 'A''B%'".
        /// </summary>
        public string GetStringCondition()
        {
            int _MaVtLength_2 = BindingSysObj.GetDatabaseFieldLength("so_ct");
            string filterSql = "1=1";
            if (!string.IsNullOrEmpty(txtMavt.Text.Trim()))
            {
                filterSql += " and ma_vt like '" + txtMavt.Text.Trim().Replace("'", "''") + "%'";
            }

            if (!string.IsNullOrEmpty(txtMaKho.Text.Trim()))
            {
                filterSql += " and ma_kho like '" + txtMaKho.Text.Trim().Replace("'", "''") + "%'";
            }

            if (!string.IsNullOrEmpty(txtMaDVCS.Text.Trim()))
            {
                filterSql += " and ma_dvcs like '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";
            }
            // Must run before arrStrFilter[0] is read, since it fills that array.
            GridSearch._GenerateSQLString();
            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
            {
                filterSql += " and " + GridSearch.arrStrFilter[0];
            }
            return filterSql;
        }

        #region Kiểm tra và thông báo
        /// <summary>
        /// ham xay ra khi thao tac voi cac so lieu nhap vao cua form
        /// </summary>

        private bool CheckValid()
        {
            bool valid = true;

            // Kiem tra ngay bat dau neu nhap
            if (valid && (!TxtStartDateTime.IsValueValid || TxtStartDateTime.Value == null || TxtStartDateTime.Value.ToString() == ""))
            {
                ExMessageBox.Show(85, StartupBase.SysObj, "Ngày bắt đầu không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false;
                this.TxtStartDateTime.Focus();
            }

            // Kiem tra ngay bat dau so voi ky mo so
            if (valid && ((DateTime)TxtStartDateTime.Value < NgayTC.GetStartDate(StartUp.M_ngay_ct0)))
            {
                ExMessageBox.Show(95, StartupBase.SysObj, "Ngày bắt đầu phải lớn hơn hoặc bằng ngày của kỳ mở sổ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                valid = false;
                this.TxtStartDateTime.Focus();

            }
            return valid;
        }


        #endregion
        #region Xử lý nhập liệu

        private void txtKieuBc_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty report kind defaults to 1.
            if (txtKieuBc.Text == "") txtKieuBc.Value = 1;
            txtSokyBc_ValueChanged(null, null);
        }

        private void txtMavt_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtMavt.RowResult != null)
            {
                lbTenvt.Text = txtMavt.RowResult["ten_vt"].ToString().Trim();
                // Languages other than "V" show ten_vt2 in place of ten_vt.
                if (StartupBase.M_LAN != "V")
                    lbTenvt.Text = txtMavt.RowResult["ten_vt2"].ToString().Trim();
            }
            else
                lbTenvt.Text = "";
        }

        private void txtMaKho_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtMaKho.RowResult != null)
            {
                lbTenMaKho.Text = txtMaKho.RowResult["ten_kho"].ToString().Trim();
                if (StartupBase.M_LAN != "V")
                    lbTenMaKho.Text = txtMaKho.RowResult["ten_kho2"].ToString().Trim();
            }
            else
                lbTenMaKho.Text = "";
        }
        #endregion

        private void txtSokyBc_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {

        }

        private void cboKieu_bc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }

        private void txtSokyBc_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting all lets typed digits replace the old period count.
            txtSokyBc.SelectAll();
        }
    }
}
