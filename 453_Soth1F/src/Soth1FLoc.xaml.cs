using System;
using System.Windows;
using DalnoLio;

namespace Soth1F
{
    /// <summary>
    /// Filter of the sales summary by item: the period, customer and item (bound to StartUp's
    /// Filter table), site and unit, the report form (1 local currency, 2 foreign currency) and
    /// the lookup tab, whose condition StartUp reads as AdvanceFilter.
    /// </summary>
    public partial class Soth1FLoc : SmReport4.FormFilter
    {
        /// <summary>The lookup tab's condition at OK, "1=1" when it has none.</summary>
        public string AdvanceFilter = "1=1";
        private bool isOK = false;

        public Soth1FLoc()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            LorlaNor.SysFunc.LoadIcon(this);
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "v_ct70";
            txtMa_kh.SearchInit();
            txtMa_kh_LostFocus(txtMa_kh, null);
            txtMa_vt.SearchInit();
            txtMa_vt_LostFocus(txtMa_vt, null);
            txtNgay_ct1.Focus();
        }

        /// <summary>True only when OK closed the window.</summary>
        public new bool ShowDialog()
        {
            base.ShowDialog();
            return isOK;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!CheckValid()) return;
            GridSearch._GenerateSQLString();
            AdvanceFilter = GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]) ? GridSearch.arrStrFilter[0] : "1=1";
            isOK = true;
            Close();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private bool CheckValid()
        {
            if (!txtNgay_ct1.IsValueValid || txtNgay_ct1.Value == null || txtNgay_ct1.Value == DBNull.Value)
            {
                ExMessageBox.Show(10, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
                return false;
            }
            if (!txtNgay_ct2.IsValueValid || txtNgay_ct2.Value == null || txtNgay_ct2.Value == DBNull.Value)
            {
                ExMessageBox.Show(15, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                return false;
            }
            if ((DateTime)txtNgay_ct1.Value > (DateTime)txtNgay_ct2.Value)
            {
                ExMessageBox.Show(35, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                return false;
            }
            return true;
        }

        private void txtMau_bc_LostFocus(object sender, RoutedEventArgs e)
        {
            // Only forms 1 and 2 exist; anything else goes back to 1.
            string mau = txtMau_bc.Text.Trim();
            if (mau != "1" && mau != "2") txtMau_bc.Value = "1";
        }

        private static string Name(AutoCompleteTextBox box, string field)
        {
            if (box.RowResult == null) return "";
            return box.RowResult[StartupBase.M_LAN.Equals("V") ? field : field + "2"].ToString();
        }

        private void txtMa_kh_LostFocus(object sender, RoutedEventArgs e)
        {
            lblTen_kh.Text = Name(txtMa_kh, "ten_kh");
        }

        private void txtMa_vt_LostFocus(object sender, RoutedEventArgs e)
        {
            lblTen_vt.Text = Name(txtMa_vt, "ten_vt");
        }

        private void txtMaKho_LostFocus(object sender, RoutedEventArgs e)
        {
            lblTenKho.Text = Name(txtMaKho, "ten_kho");
        }
    }
}
