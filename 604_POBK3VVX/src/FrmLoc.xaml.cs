using System;
using System.Windows;
using JalroTra;

namespace POBK3VVX
{
    /// <summary>
    /// Filter of the purchase book by job: the date range and the job, supplier, item, site and
    /// unit codes, plus the lookup tab on v_ct70. OK hands them to StartUp.CallGridVouchers;
    /// Ctrl+R and the browse's filter button read them again through GetStringAdvance.
    /// </summary>
    public partial class FrmLoc : SmReport.FormFilter
    {
        public bool isFirstLoad = true;

        public FrmLoc()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            LorlaNor.SysFunc.LoadIcon(this);
        }

        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "v_ct70";
            TxtStartDateTime.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!CheckValid()) return;
            Hide();
            StartUp.CallGridVouchers(isFirstLoad, TxtStartDateTime.Value, TxtEndDateTime.Value, GetStringAdvance());
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The condition passed as @sKey: "1=1" and one "and ..." term per filled box, quotes
        /// doubled; codes match by prefix.
        /// </summary>
        public string GetStringAdvance()
        {
            string condition = "1=1";
            if (txtMavv.Text.Trim() != "")
                condition += " and ma_vv like '" + txtMavv.Text.Trim().Replace("'", "''") + "%'";
            if (txtMaKhach.Text.Trim() != "")
                condition += " and ma_kh like '" + txtMaKhach.Text.Trim().Replace("'", "''") + "%'";
            if (txtMaVT.Text.Trim() != "")
                condition += " and ma_vt like '" + txtMaVT.Text.Trim().Replace("'", "''") + "%'";
            if (txtMaKho.Text.Trim() != "")
                condition += " and ma_kho like '" + txtMaKho.Text.Trim().Replace("'", "''") + "%'";
            if (txtma_dvcs.Text.Trim() != "")
                condition += " and ma_dvcs like '" + txtma_dvcs.Text.Trim().Replace("'", "''") + "%'";

            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                condition += " and " + GridSearch.arrStrFilter[0];
            return condition;
        }

        private bool CheckValid()
        {
            if (!TxtStartDateTime.IsValueValid || TxtStartDateTime.Value == null || TxtStartDateTime.Value == DBNull.Value)
            {
                ExMessageBox.Show(10, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtStartDateTime.Focus();
                return false;
            }
            if (!TxtEndDateTime.IsValueValid || TxtEndDateTime.Value == null || TxtEndDateTime.Value == DBNull.Value)
            {
                ExMessageBox.Show(15, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
                return false;
            }
            if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
            {
                ExMessageBox.Show(35, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
                return false;
            }
            return true;
        }

        private static string Name(AutoCompleteTextBox box, string field)
        {
            if (box.RowResult == null) return "";
            return box.RowResult[StartupBase.M_LAN == "V" ? field : field + "2"].ToString();
        }

        private void txtMavv_LostFocus(object sender, RoutedEventArgs e)
        {
            lblTenVV.Text = Name(txtMavv, "ten_vv");
        }

        private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
        {
            lblTenKhach.Text = Name(txtMaKhach, "ten_kh");
        }

        private void txtMaVT_LostFocus(object sender, RoutedEventArgs e)
        {
            lblTenVT.Text = Name(txtMaVT, "ten_vt");
        }

        private void txtMaKho_LostFocus(object sender, RoutedEventArgs e)
        {
            lblTenKho.Text = Name(txtMaKho, "ten_kho");
        }
    }
}
