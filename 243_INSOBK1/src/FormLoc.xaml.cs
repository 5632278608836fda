using System;
using System.Windows;
using System.Windows.Input;

using Infragistics.Windows.Editors;
using JalroTra;
using SmReport;

namespace INSOBK1
{
    /// <summary>
    /// Filter window of the sales-by-invoice list, in the Eldelor1_2dvt pattern: OK checks the
    /// dates, puts them in StartUp.dtInfo, and hands the plain filter and the search grid's clause
    /// to StartUp.QueryData; the window is hidden so Ctrl+R and Ctrl+L can use it again.
    /// </summary>
    public partial class FormLoc : FormFilter
    {
        public bool isFirstLoad = true;
        public FormLoc()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
        }
        #region LoadEvent

        /// <summary>
        /// Refills the name labels and the merge checkbox from values already held when the form is
        /// shown.
        /// </summary>
        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            this.TxtStartDateTime.Focus();

            //bo sung bang luu SQL
            this.GridSearch.SysObj = BindingSysObj;
            this.GridSearch.tableList = "v_ct70";

            // de gioi han nhang load nhanh hon
            if (!string.IsNullOrEmpty(this.txtMaKhach.Text))
                this.txtMaKhach.SearchInit();
            if (!string.IsNullOrEmpty(this.txtMaKho.Text))
                this.txtMaKho.SearchInit();
            if (!string.IsNullOrEmpty(this.txtMaVT.Text))
                this.txtMaVT.SearchInit();

            //xac nhan phan tim kiem theo tung truong ve ten vt, ten 
            if (this.txtMaKhach.RowResult != null)
                this.lblTenKhach.Text = StartupBase.M_LAN.Equals("V") ? this.txtMaKhach.RowResult["ten_kh"].ToString() : this.txtMaKhach.RowResult["ten_kh2"].ToString();
            if (this.txtMaKho.RowResult != null)
                this.lblTenKho.Text = StartupBase.M_LAN.Equals("V") ? this.txtMaKho.RowResult["ten_kho"].ToString() : this.txtMaKho.RowResult["ten_kho2"].ToString();
            if (this.txtMaVT.RowResult != null)
                this.lblTenVT.Text = StartupBase.M_LAN.Equals("V") ? this.txtMaVT.RowResult["ten_vt"].ToString() : this.txtMaVT.RowResult["ten_vt2"].ToString();

            if (StartUp.isgop_ct == false)
                this.chkgop_ct.IsChecked = false;
            else
                this.chkgop_ct.IsChecked = true;
        }
        #endregion
        #region Event

        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                // The returned filter starts with " and ", so it must follow an existing condition
                // in the query.
                string filter = this.GetFilter();
                // A dValue of DateTime.MinValue marks an empty date; dtInfo then keeps whatever it
                // held before.
                if (TxtStartDateTime.dValue != DateTime.MinValue)
                    StartUp.dtInfo.Rows[0]["StartDate"] = Convert.ToDateTime(TxtStartDateTime.Value).Date;
                if (TxtEndDateTime.dValue != DateTime.MinValue)
                    StartUp.dtInfo.Rows[0]["EndDate"] = Convert.ToDateTime(TxtEndDateTime.Value).Date;
                // The transaction type is matched exactly, while the code fields in GetFilter
                // match by prefix.
                if (!string.IsNullOrEmpty(txtLoaiPN.Text.Trim().ToString()))
                    filter += (" and ma_gd = '" + txtLoaiPN.Text.ToString().Replace("'", "''") + "'");

                string filterext = "";
                /* FilterExt*/
                this.GridSearch._GenerateSQLString();
                // arrStrFilter may be null or hold an empty first entry; either case leaves
                // filterext empty, and only the first entry is used.
                if (this.GridSearch.arrStrFilter != null)
                {
                    if (!string.IsNullOrEmpty(this.GridSearch.arrStrFilter[0]))
                        filterext = this.GridSearch.arrStrFilter[0];
                }

                // Hiding rather than closing keeps the entered values in the controls.
                this.Hide();
                StartUp.QueryData(isFirstLoad, TxtStartDateTime.Value, TxtEndDateTime.Value, filter, filterext, Convert.ToInt32(cbKieuLoc.Value.ToString()), txtMaVT.Text.Trim(), int.Parse(cbMauBaoCao2.Value.ToString()), this.txtLoaiPN.Text);
            }
        }
        #endregion
        #region  Method

        /// <summary>
        /// Each check is guarded by valid, so only the first failure shows a message and takes
        /// focus. The date-order cast relies on both dates having passed the earlier checks.
        /// </summary>
        bool CheckValid()
        {
            bool valid = true;

            if (valid && (this.TxtStartDateTime.Value == null || this.TxtStartDateTime.Value.ToString() == ""))
            {
                ExMessageBox.Show(50, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                valid = false;
                this.TxtStartDateTime.Focus();
            }
            if (valid && !this.TxtStartDateTime.IsValueValid)
            {
                ExMessageBox.Show(55, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                valid = false;
                this.TxtStartDateTime.Focus();
                this.TxtStartDateTime.SelectAll();
            }

            if (valid && (this.TxtEndDateTime.Value == null || this.TxtEndDateTime.Value.ToString() == ""))
            {
                ExMessageBox.Show(65, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                valid = false;
                this.TxtEndDateTime.Focus();
            }
            if (valid && !this.TxtEndDateTime.IsValueValid)
            {
                ExMessageBox.Show(70, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                valid = false;
                this.TxtEndDateTime.Focus();
                this.TxtEndDateTime.SelectAll();
            }

            if (valid && ((DateTime)this.TxtStartDateTime.Value) > ((DateTime)this.TxtEndDateTime.Value))
            {
                ExMessageBox.Show(75, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                valid = false;
                this.TxtStartDateTime.Focus();
                this.TxtStartDateTime.SelectAll();
            }

            if (valid && !this.txtMaKhach.CheckLostFocus())
            {
                ExMessageBox.Show(80, "Mã khách không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                valid = false;
                this.txtMaKhach.IsFocus = true;
            }

            if (valid && !this.txtMaVT.CheckLostFocus())
            {
                ExMessageBox.Show(85, "Mã vật tư không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                valid = false;
                this.txtMaVT.IsFocus = true;
            }

            return valid;
        }

        public string GetFilter()
        {
            int length = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
            // "1=1" gives a neutral start, so each condition below can be appended with " and " in
            // any combination.
            string searchCondition = " and 1=1 ";

            if (!string.IsNullOrEmpty(this.txtSoCtBatDau.Text))
                searchCondition += " and so_ct >= '" + this.txtSoCtBatDau.Text.Trim().PadLeft(length, ' ').Replace("'", "''") + "'";

            if (!string.IsNullOrEmpty(this.txtSoCtKetThuc.Text))
                searchCondition += " and so_ct <= '" + this.txtSoCtKetThuc.Text.Trim().PadLeft(length, ' ').Replace("'", "''") + "'";

            if (!string.IsNullOrEmpty(this.txtMaKhach.Text))
                searchCondition += " and ma_kh Like '" + this.txtMaKhach.Text.Replace("'", "''") + "%'";

            if (!string.IsNullOrEmpty(this.txtMaKho.Text))
                searchCondition += " and ma_kho Like '" + this.txtMaKho.Text.Replace("'", "''") + "%'";

            if (!string.IsNullOrEmpty(this.txtMaVT.Text))
                searchCondition += " and ma_vt Like '" + this.txtMaVT.Text.Replace("'", "''") + "%'";

            if (!string.IsNullOrEmpty(this.txtMaDVCS.Text))
                searchCondition += " and ma_dvcs Like '" + this.txtMaDVCS.Text.Replace("'", "''") + "%'";

            return searchCondition;
        }

        private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
        {
            //xac nhan phan tim kiem theo tung truong ve ten vt, ten 
            this.lblTenKhach.Text = this.txtMaKhach.RowResult != null ? StartupBase.M_LAN.Equals("V") ? this.txtMaKhach.RowResult["ten_kh"].ToString() : this.txtMaKhach.RowResult["ten_kh2"].ToString() : "";
        }

        private void txtMaVT_LostFocus(object sender, RoutedEventArgs e)
        {
            //xac nhan phan tim kiem theo tung truong ve ten vt, ten 
            if (!string.IsNullOrEmpty(this.txtMaVT.Text))
                this.lblTenVT.Text = this.txtMaVT.RowResult != null ? StartupBase.M_LAN.Equals("V") ? this.txtMaVT.RowResult["ten_vt"].ToString() : this.txtMaVT.RowResult["ten_vt2"].ToString() : "";
            else
                this.lblTenVT.Text = string.Empty;
        }

        private void txtMaKho_LostFocus(object sender, RoutedEventArgs e)
        {
            //xac nhan phan tim kiem theo tung truong ve ten kho, ten 
            if (!string.IsNullOrEmpty(this.txtMaKho.Text))
                this.lblTenKho.Text = this.txtMaKho.RowResult != null ? StartupBase.M_LAN.Equals("V") ? this.txtMaKho.RowResult["ten_kho"].ToString() : this.txtMaKho.RowResult["ten_kho2"].ToString() : "";
            else
                this.lblTenKho.Text = string.Empty;
        }
        #endregion

        /// <summary>
        /// The merge choice reaches StartUp.isgop_ct only when keyboard focus leaves the checkbox;
        /// Loaded reads it back the next time the form loads.
        /// </summary>
        private void chkgop_ct_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (chkgop_ct.IsChecked.GetValueOrDefault() == true)
                StartUp.isgop_ct = true;
            else
                StartUp.isgop_ct = false;
        }

    }
}
