using System;
using System.Windows;
using JalroTra;

// The filter window of Inth3N, written from the window of the twin module Inth3
// (284_Inth3/src/Inth3Loc.xaml.cs): no copy of Inth3N's own is in the source.

namespace Inth3N
{
    public partial class Inth3NLoc
    {
        private bool bResult = false;
        public Inth3NLoc()
        {
            InitializeComponent();
        }
        public String AdvanceFilter
        {
            get
            {
                // The filter is rebuilt on every read, so it reflects the criteria grid at that
                // moment; only the first generated string is returned.
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                bResult = true;
                // Hide rather than Close ends the modal loop but keeps the window, so it can be
                // shown again.
                Hide();
            }

        }

        /// <summary>
        /// Returns true only after OK passed CheckValid; closing the window any other way leaves
        /// bResult unchanged.
        /// </summary>
        public Boolean ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        private void FrmInth3NLoc_Loaded(object sender, RoutedEventArgs e)
        {
            txtMa_kh.SearchInit();
            txtMa_vt.SearchInit();
            txtMaKho.SearchInit();
            // "V" picks ten_kho, any other language picks ten_kho2; with no looked-up row the
            // label is blank.
            lblTenKho.Text = txtMaKho.RowResult == null ? "" : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMaKho.RowResult["ten_kho"].ToString() : txtMaKho.RowResult["ten_kho2"].ToString();
            txtTen_kh.Text = txtMa_kh.RowResult == null ? "" : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMa_kh.RowResult["ten_kh"].ToString() : txtMa_kh.RowResult["ten_kh2"].ToString();
            txtTen_vt.Text = txtMa_vt.RowResult == null ? "" : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMa_vt.RowResult["ten_vt"].ToString() : txtMa_vt.RowResult["ten_vt2"].ToString();
            txtNgay_ct1.Focus();

            // GridSearch must be set up here before AdvanceFilter is read.
            GridSearch.SysObj = base.BindingSysObj;
            GridSearch.filterID = "Inth3N";
            GridSearch.tableList = "v_Inth3N";

        }
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is Infragistics.Windows.Editors.XamComboEditor) return true;
            return base.IsEnterToPassObject(sender);
        }

        /// <summary>
        /// Checks run in order and each runs only if all earlier ones passed, so just the first
        /// failure is reported and focused.
        /// </summary>
        private bool CheckValid()
        {
            bool b1 = true;
            if (b1)
            {
                // A null value and an empty string both count as a missing date.
                if (txtNgay_ct1.Value == null || (txtNgay_ct1.Value != null && txtNgay_ct1.Value.ToString() == ""))
                {
                    ExMessageBox.Show(2130, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    b1 = false;
                    txtNgay_ct1.Focus();
                }
            }
            if (b1 && !(txtNgay_ct1.IsValueValid))
            {
                ExMessageBox.Show(2135, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                b1 = false;
                txtNgay_ct1.SelectAll();
                txtNgay_ct1.Focus();
            }
            if (b1)
            {
                if (txtNgay_ct2.Value == null || (txtNgay_ct2.Value != null && txtNgay_ct2.Value.ToString() == ""))
                {
                    ExMessageBox.Show(2140, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    b1 = false;
                    txtNgay_ct2.Focus();
                }
            }
            if (b1 && !(txtNgay_ct2.IsValueValid))
            {
                ExMessageBox.Show(2145, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                b1 = false;
                txtNgay_ct2.SelectAll();
                txtNgay_ct2.Focus();
            }

            // Equal dates are allowed; only a start after the end is rejected.
            if (b1 && Convert.ToDateTime(txtNgay_ct1.Value) > Convert.ToDateTime(txtNgay_ct2.Value))
            {
                ExMessageBox.Show(2150, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                b1 = false;
                txtNgay_ct1.Focus();
            }


            // Convert.ToInt16 turns a null value into 0, so two empty combos count as equal and
            // are rejected.
            if (b1 && Convert.ToInt16(cboloai_bc.Value) == Convert.ToInt16(cbCt_theo.Value))
            {
                ExMessageBox.Show(2165, StartupBase.SysObj, "Nhóm theo và chi tiết theo không được trùng!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                b1 = false;
                cbCt_theo.Focus();
            }
            return b1;
        }

        private void txtMa_kh_LostFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox tb = sender as AutoCompleteTextBox;
            if (tb.RowResult == null)
            {
                txtTen_kh.Text = "";
                return;
            }
            // If the row lacks the name column, the exception is swallowed and the previous name
            // stays.
            try
            {
                txtTen_kh.Text = StartupBase.M_LAN.Equals("V") ? tb.RowResult["ten_kh"].ToString() : tb.RowResult["ten_kh2"].ToString();
            }
            catch (Exception ex)
            { }
        }

        private void txtMa_vt_LostFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox tb = sender as AutoCompleteTextBox;
            if (tb.RowResult == null)
            {
                txtTen_vt.Text = "";
                return;
            }
            try
            {
                txtTen_vt.Text = StartupBase.M_LAN.Equals("V") ? tb.RowResult["ten_vt"].ToString() : tb.RowResult["ten_vt2"].ToString();
            }
            catch (Exception ex)
            { }
        }

        private void txtMaKho_LostFocus(object sender, RoutedEventArgs e)
        {
            // Unlike the customer and item handlers, non-empty text with no looked-up row leaves
            // the old warehouse name showing.
            if (!string.IsNullOrEmpty(txtMaKho.Text))
            {
                if (txtMaKho.RowResult != null)
                {
                    lblTenKho.Text = StartupBase.M_LAN.Equals("V") ? txtMaKho.RowResult["ten_kho"].ToString() : txtMaKho.RowResult["ten_kho2"].ToString();
                }
                return;
            }
            lblTenKho.Text = String.Empty;
        }
    }
}
