using System;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using JalroTra;
using LorlaNor;

namespace SOHD11
{
    /// <summary>
    /// Filter window of the sales invoice browse: OK checks the dates, puts them in the report
    /// header (StartUp.dtInfo), builds the filter and hands it to StartUp.QueryData; the window is
    /// hidden so Ctrl+R and Ctrl+L can use it again.
    /// </summary>
    public partial class FormLoc : SmReport.FormFilter
    {
        public bool isFirstLoad = true;

        public FormLoc()
        {
            InitializeComponent();
            this.BindingSysObj = StartupBase.SysObj;
        }

        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            SysFunc.LoadIcon(this);
            TxtStartDateTime.Value = StartUp.M_ngay_ct0;
            TxtEndDateTime.Value = DateTime.Now.Date;
            GridSearch.SysObj = BindingSysObj;
            GridSearch.tableList = "v_" + StartUp.TableName;

            txtMaKhach.SearchInit();
            txtMaKhach_LostFocus(txtMaKhach, null);
            txtMaVT.SearchInit();
            txtMaVT_LostFocus(txtMaVT, null);
            TxtStartDateTime.Focus();
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is XamComboEditor) return true;

            return base.IsEnterToPassObject(sender);
        }

        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckValid()) return;

            string sFilter = GetFilter();
            StartUp.dtInfo.Rows.Clear();
            StartUp.dtInfo.Rows.Add(TxtStartDateTime.Text, TxtEndDateTime.Text);

            Hide();
            StartUp.QueryData(isFirstLoad, TxtStartDateTime.Value, TxtEndDateTime.Value, sFilter,
                int.Parse(cbMauBaoCao2.Value.ToString()), cbKieuloc.Value.ToString().Trim());
        }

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
        /// Starts with " and 1=1 " like the family's other filters; the procedure appends it to its
        /// own condition. Quotes are doubled.
        /// </summary>
        public string GetFilter()
        {
            int so_ct_length = BindingSysObj.GetDatabaseFieldLength("so_ct");
            string filter = " and 1=1 ";
            if (!string.IsNullOrEmpty(txtSoCtBatDau.Text))
                filter += " and so_ct >= '" + txtSoCtBatDau.Text.Trim().PadLeft(so_ct_length, ' ').Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtSoCtKetThuc.Text))
                filter += " and so_ct <= '" + txtSoCtKetThuc.Text.Trim().PadLeft(so_ct_length, ' ').Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtMaKhach.Text))
                filter += " and ma_kh Like '" + txtMaKhach.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtMaVT.Text))
                filter += " and ma_vt Like '" + txtMaVT.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtMaDVCS.Text))
                filter += " and ma_dvcs Like '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";

            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                filter += " and " + GridSearch.arrStrFilter[0];
            return filter;
        }

        private void TransactionFrm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape)) Close();
        }

        private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMaKhach.Text) && txtMaKhach.RowResult != null)
                lblTenKhach.Text = txtMaKhach.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_kh" : "ten_kh2"].ToString();
            else
                lblTenKhach.Text = "";
        }

        private void txtMaVT_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMaVT.Text) && txtMaVT.RowResult != null)
                lblTenVT.Text = txtMaVT.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_vt" : "ten_vt2"].ToString();
            else
                lblTenVT.Text = "";
        }
    }
}
