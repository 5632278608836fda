using System;
using System.Windows;
using System.Windows.Input;
using SmReport;
using JalroTra;
using LorlaNor;

namespace ELDELOR3TK_GG
{
    /// <summary>
    /// Filter of the report: dates, voucher numbers, customer, account, reduction and tax
    /// accounts, side, the counter-account lists (LorlaNor.DanhSachTk), unit, report form and the
    /// search grid. OK saves the accounts in StartUp, fills StartUp.tbInfo and calls
    /// StartUp.CallGridVouchers; Ctrl+R reads GetFilter again. Laid out as the sibling
    /// ELDELOR1FTK's FormLoc, whose StartUp has the same members.
    /// </summary>
    public partial class FormLoc : FormFilter
    {
        public bool isFirstLoad = true;
        DanhSachTk oDsTk_du = null;
        DanhSachTk oDsTk_ltdu = null;
        DanhSachTk oDsTk_duthue = null;

        public FormLoc()
        {
            this.InitializeComponent();
            this.BindingSysObj = StartupBase.SysObj;
        }

        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            // The command's parameter string gives the starting accounts and side.
            this.txtTk.Text = StartUp._TK;
            this.txtNoCo.Value = StartUp._NO_CO;
            this.txtTk_thue.Text = StartUp._TK_THUE;
            this.txtTk_ck.Text = StartUp._TK_CK;
            this.txtTk_du.Text = StartUp._TK_DU;
            this.txtTk_ltdu.Text = StartUp._TK_LTDU;
            this.txtTk_duthue.Text = StartUp._TK_DU_THUE;

            this.GridSearch.SysObj = this.BindingSysObj;
            this.GridSearch.tableList = StartUp.sqlTableView;
            LorlaNor.SysFunc.LoadIcon(this);
            this.txtMaKhach.SearchInit();
            this.txtTk.SearchInit();
            this.txtTk_thue.SearchInit();
            this.txtTk_ck.SearchInit();
            txtMaKhach_LostFocus(null, null);
            txtTk_PreviewLostFocus(null, null);
            txtTk_thue_PreviewLostFocus(null, null);
            txtTk_ck_PreviewLostFocus(null, null);
            this.TxtStartDateTime.Focus();
        }

        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            if (!this.CheckValid())
                return;

            string filter = GetFilter();
            StartUp._TK = this.txtTk.Text.Trim();
            StartUp._NO_CO = Convert.ToInt16(this.txtNoCo.Value);
            StartUp._TK_THUE = this.txtTk_thue.Text.Trim();
            StartUp._TK_CK = this.txtTk_ck.Text.Trim();
            StartUp._TK_DU = this.txtTk_du.Text.Trim();
            StartUp._TK_LTDU = this.txtTk_ltdu.Text.Trim();
            StartUp._TK_DU_THUE = this.txtTk_duthue.Text.Trim();

            // tbInfo holds one row, the dates as dd-MM-yyyy for the printed header.
            StartUp.tbInfo.TableName = "tbInfo";
            if (!StartUp.tbInfo.Columns.Contains("tu_ngay")) StartUp.tbInfo.Columns.Add("tu_ngay", typeof(string));
            if (!StartUp.tbInfo.Columns.Contains("den_ngay")) StartUp.tbInfo.Columns.Add("den_ngay", typeof(string));
            StartUp.tbInfo.Rows.Clear();
            StartUp.tbInfo.Rows.Add(new object[] { Convert.ToDateTime(this.TxtStartDateTime.Value).ToString("dd-MM-yyyy"), Convert.ToDateTime(this.TxtEndDateTime.Value).ToString("dd-MM-yyyy") });

            this.Hide();
            StartUp.CallGridVouchers(isFirstLoad, this.TxtStartDateTime.Value, this.TxtEndDateTime.Value, filter, Convert.ToInt16(cbMauBaoCao2.Value));
        }

        /// <summary>
        /// Only the first failing check is shown and focused.
        /// </summary>
        private bool CheckValid()
        {
            bool isValid = true;
            if (isValid && (this.TxtStartDateTime.Value == null || this.TxtStartDateTime.Value.ToString() == "" || !this.TxtStartDateTime.IsValueValid))
            {
                ExMessageBox.Show(50, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                isValid = false;
                this.TxtStartDateTime.Focus();
            }
            if (isValid && (this.TxtEndDateTime.Value == null || this.TxtEndDateTime.Value.ToString() == "" || !this.TxtEndDateTime.IsValueValid))
            {
                ExMessageBox.Show(65, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                isValid = false;
                this.TxtEndDateTime.Focus();
            }
            if (isValid && (DateTime)this.TxtStartDateTime.Value > (DateTime)this.TxtEndDateTime.Value)
            {
                ExMessageBox.Show(75, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                isValid = false;
                this.TxtStartDateTime.Focus();
            }
            if (isValid && !this.txtMaKhach.CheckLostFocus())
            {
                ExMessageBox.Show(80, StartupBase.SysObj, "Mã khách không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                isValid = false;
                this.txtMaKhach.IsFocus = true;
            }
            if (isValid && !this.txtTk.CheckLostFocus())
            {
                ExMessageBox.Show(85, StartupBase.SysObj, "Chưa vào tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                isValid = false;
                this.txtTk.IsFocus = true;
            }
            return isValid;
        }

        /// <summary>
        /// The "@Condition": starts with " and 1=1 "; voucher numbers are padded to the so_ct
        /// width so text comparison orders them; customer and unit are prefix matches; the search
        /// grid's condition is appended.
        /// </summary>
        public string GetFilter()
        {
            int so_ct_length = this.BindingSysObj.GetDatabaseFieldLength("so_ct");
            string filter = " and 1=1 ";
            if (!String.IsNullOrEmpty(txtSoCtBatDau.Text.Trim()))
                filter += " and so_ct >= '" + txtSoCtBatDau.Text.Trim().PadLeft(so_ct_length, ' ').Replace("'", "''") + "'";
            if (!String.IsNullOrEmpty(txtSoCtKetThuc.Text.Trim()))
                filter += " and so_ct <= '" + txtSoCtKetThuc.Text.Trim().PadLeft(so_ct_length, ' ').Replace("'", "''") + "'";
            if (!String.IsNullOrEmpty(this.txtMaKhach.Text.Trim()))
                filter += " and ma_kh Like '" + this.txtMaKhach.Text.Trim().Replace("'", "''") + "%'";
            if (!String.IsNullOrEmpty(this.txtMaDVCS.Text.Trim()))
                filter += " and ma_dvcs Like '" + this.txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";
            this.GridSearch._GenerateSQLString();
            if (this.GridSearch.arrStrFilter != null && !String.IsNullOrEmpty(this.GridSearch.arrStrFilter[0]))
                filter += " and " + this.GridSearch.arrStrFilter[0];
            return filter;
        }

        private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
        {
            this.lblTenKhach.Text = this.txtMaKhach.RowResult == null ? "" : this.txtMaKhach.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_kh" : "ten_kh2"].ToString();
        }

        private void TransactionFrm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape)) this.Close();
        }

        private void txtNoCo_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty side falls back to 2 (credit), as in the sibling.
            if (string.IsNullOrEmpty(this.txtNoCo.Text)) this.txtNoCo.Value = 2;
        }

        private void txtTk_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.lblTenTk.Text = this.txtTk.RowResult == null ? "" : this.txtTk.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
        }

        private void txtTk_thue_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.lblTenTk_thue.Text = this.txtTk_thue.RowResult == null ? "" : this.txtTk_thue.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
        }

        private void txtTk_ck_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.lblTenTk_ck.Text = this.txtTk_ck.RowResult == null ? "" : this.txtTk_ck.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
        }

        private void btndstk_du_Click(object sender, RoutedEventArgs e)
        {
            oDsTk_du = new DanhSachTk();
            oDsTk_du.strAccounts = this.txtTk_du.Text.Trim();
            oDsTk_du.Closed += (s, a) => { this.txtTk_du.Text = oDsTk_du.strAccounts; StartUp._TK_DU = oDsTk_du.strAccounts; };
            oDsTk_du.ShowDialog();
        }

        private void btndstk_ltdu_Click(object sender, RoutedEventArgs e)
        {
            oDsTk_ltdu = new DanhSachTk();
            oDsTk_ltdu.strAccounts = this.txtTk_ltdu.Text.Trim();
            oDsTk_ltdu.Closed += (s, a) => { this.txtTk_ltdu.Text = oDsTk_ltdu.strAccounts; StartUp._TK_LTDU = oDsTk_ltdu.strAccounts; };
            oDsTk_ltdu.ShowDialog();
        }

        private void btndstk_duthue_Click(object sender, RoutedEventArgs e)
        {
            oDsTk_duthue = new DanhSachTk();
            oDsTk_duthue.strAccounts = this.txtTk_duthue.Text.Trim();
            oDsTk_duthue.Closed += (s, a) => { this.txtTk_duthue.Text = oDsTk_duthue.strAccounts; StartUp._TK_DU_THUE = oDsTk_duthue.strAccounts; };
            oDsTk_duthue.ShowDialog();
        }

        /// <summary>
        /// The start date gets focus again whenever the form is shown after being hidden.
        /// </summary>
        private void TransactionFrm_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.TxtStartDateTime.Focus();
        }
    }
}
