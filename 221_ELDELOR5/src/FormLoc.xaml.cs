using System;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using LorlaNor;

namespace ELDELOR5
{
    /// <summary>
    /// Filter window of the sales listing: the period, customer, item, unit, the two options
    /// (discount differences only, invoices that are also delivery notes) and the layout. OK hides
    /// the window and hands the values to StartUp.QueryData; Cancel and Esc close it, which ends
    /// the application.
    /// </summary>
    public partial class FormLoc : SmReport.FormFilter
    {
        public bool isFirstLoad = true;

        public FormLoc()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
        }

        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = BindingSysObj;
            GridSearch.tableList = StartUp.sqlTableView;
            SysFunc.LoadIcon(this);
            TxtStartDateTime.Value = Convert.ToDateTime(BindingSysObj.GetSysVar("M_NGAY_CT1"));
            TxtEndDateTime.Value = Convert.ToDateTime(BindingSysObj.GetSysVar("M_NGAY_CT2"));
            txtMaKhach.SearchInit();
            txtMaVT.SearchInit();
            txtMaKhach_LostFocus(null, null);
            txtMaVT_LostFocus(null, null);
            TxtStartDateTime.Focus();
        }

        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckValid()) return;
            string sFilter = GetFilter();
            // The report header takes the period without its time part.
            StartUp.dtInfo.Rows[0]["StartDate"] = Convert.ToDateTime(TxtStartDateTime.Value).Date;
            StartUp.dtInfo.Rows[0]["EndDate"] = Convert.ToDateTime(TxtEndDateTime.Value).Date;
            // Hide, not Close: closing ends the application, and CTRL_L shows the form again.
            Hide();
            StartUp.QueryData(isFirstLoad, TxtStartDateTime.Value, TxtEndDateTime.Value, sFilter,
                ChkChi_cl_ck.IsChecked == true ? 1 : 0, ckbHienPXK.IsChecked == true ? 1 : 0,
                txtMaVT.Text.Trim(), int.Parse(cbMauBaoCao2.Value.ToString()));
        }

        /// <summary>
        /// Both dates valid and in order, customer and item codes matching their lookups; the first
        /// failure shows its message and takes focus.
        /// </summary>
        private bool CheckValid()
        {
            if (TxtStartDateTime.Value == null || TxtStartDateTime.Value.ToString() == "" || !TxtStartDateTime.IsValueValid)
            {
                ExMessageBox.Show(50, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtStartDateTime.Focus();
                return false;
            }
            if (TxtEndDateTime.Value == null || TxtEndDateTime.Value.ToString() == "" || !TxtEndDateTime.IsValueValid)
            {
                ExMessageBox.Show(65, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
                return false;
            }
            if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
            {
                ExMessageBox.Show(75, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtStartDateTime.Focus();
                TxtStartDateTime.SelectAll();
                return false;
            }
            if (!txtMaKhach.CheckLostFocus())
            {
                ExMessageBox.Show(80, StartupBase.SysObj, "Mã khách không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaKhach.IsFocus = true;
                return false;
            }
            if (!txtMaVT.CheckLostFocus())
            {
                ExMessageBox.Show(85, StartupBase.SysObj, "Mã vật tư không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaVT.IsFocus = true;
                return false;
            }
            return true;
        }

        /// <summary>
        /// " and 1=1 " plus a prefix match for each filled code (quotes doubled) and the search
        /// grid's clause.
        /// </summary>
        public string GetFilter()
        {
            string sFilter = " and 1=1 ";
            if (!string.IsNullOrEmpty(txtMaKhach.Text.Trim()))
                sFilter += " and ma_kh like '" + txtMaKhach.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtMaVT.Text.Trim()))
                sFilter += " and ma_vt like '" + txtMaVT.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtMaDVCS.Text.Trim()))
                sFilter += " and ma_dvcs like '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                sFilter += " and " + GridSearch.arrStrFilter[0];
            return sFilter;
        }

        private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
        {
            lblTenKhach.Text = txtMaKhach.RowResult == null ? "" : txtMaKhach.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_kh" : "ten_kh2"].ToString();
        }

        private void txtMaVT_LostFocus(object sender, RoutedEventArgs e)
        {
            lblTenVT.Text = txtMaVT.RowResult == null ? "" : txtMaVT.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_vt" : "ten_vt2"].ToString();
        }

        private void TransactionFrm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape)) Close();
        }

        private void TransactionFrm_Closed(object sender, EventArgs e)
        {
            // Closing the filter ends the application, as the browse's closing does.
            Application.Current.Shutdown();
        }
    }
}
