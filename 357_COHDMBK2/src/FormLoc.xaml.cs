/*
 * Filter dialog. On load it fills in defaults and the looked-up names. On accept it checks the
 * date range, builds two SQL WHERE fragments from the inputs, hides itself, and hands the
 * fragments, the dates and the chosen template index to StartUp.QueryData. The two fragments share
 * the customer, item, warehouse and unit conditions and the grid's extra filter, but each adds its
 * own fields. The lost-focus handlers keep the name labels in step with the code boxes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LorlaNor;
using DalnoLio;

namespace COHDMBK2
{
    /// <summary>
    /// Interaction logic for FormLoc.xaml
    /// </summary>
    public partial class FormLoc : SmReport4.FormFilter
    {
        #region Khai báo thuộc tính

        /// <summary>
        /// Passed unchanged to StartUp.QueryData; nothing in this form changes it after
        /// construction.
        /// </summary>
        public bool isFirstLoad = true;  //kiểm tra lần đầu tiên load form

        #endregion

        #region Khai báo hàm

        public FormLoc()
        {
            InitializeComponent();
        }

        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            // The deadline box starts from the inherited M_NGAY_CT2 value.
            TxtHan_gd.Value = M_NGAY_CT2;

            // The lookups are initialised before their RowResult is read just below.
            txtMaKhach.SearchInit();
            txtMaKho.SearchInit();
            txtMaVT.SearchInit();

            // Language "V" reads the ten_* columns; any other language reads the matching *2
            // columns.
            if (StartupBase.M_LAN.Equals("V"))
            {
                if (txtMaKhach.RowResult != null) lblTenKhach.Text = txtMaKhach.RowResult["ten_kh"].ToString();
                if (txtMaKho.RowResult != null) lblTenKho.Text = txtMaKho.RowResult["ten_kho"].ToString();
                if (txtMaVT.RowResult != null) lblTenVT.Text = txtMaVT.RowResult["ten_vt"].ToString();
            }
            else
            {
                if (txtMaKhach.RowResult != null) lblTenKhach.Text = txtMaKhach.RowResult["ten_kh2"].ToString();
                if (txtMaKho.RowResult != null) lblTenKho.Text = txtMaKho.RowResult["ten_kho2"].ToString();
                if (txtMaVT.RowResult != null) lblTenVT.Text = txtMaVT.RowResult["ten_vt2"].ToString();
            }

            TxtStartDateTime.Focus();
            // Set on load, so it is in place before GetFilterDh and GetFilterPs call
            // GridSearch._GenerateSQLString.
            GridSearch.tableList = "v_ct70hd";
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            // When focus is still in an autocomplete box, its parent's CheckLostFocus must succeed
            // first; otherwise the click does nothing.
            if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
            {
                TextBoxAutoComplete txt = Keyboard.FocusedElement as TextBoxAutoComplete;
                if (txt.ParentControl != null)
                {
                    if (!txt.ParentControl.CheckLostFocus()) return;
                }
            }
            // Only the first failing check is reported: each one shows its own message code and
            // moves focus. For example, start 10th and end 5th passes the first four checks, then
            // shows 2485 and focuses the end date.
            if (!TxtStartDateTime.IsValueValid)
            {
                ExMessageBox.Show(2460, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtStartDateTime.Focus();
            }
            else if (!TxtEndDateTime.IsValueValid)
            {
                ExMessageBox.Show(2465, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
            }
            else if (TxtStartDateTime.Value == null || TxtStartDateTime.Value == DBNull.Value)
            {
                ExMessageBox.Show(2470, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtStartDateTime.Focus();
            }
            else if (TxtEndDateTime.Value == null || TxtEndDateTime.Value == DBNull.Value)
            {
                ExMessageBox.Show(2475, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
            }
            else if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
            {
                ExMessageBox.Show(2485, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
            }
            else
            {
                // dtInfo is cleared first, so it always holds exactly one row with the two date
                // texts.
                StartUp.dtInfo.Rows.Clear();
                StartUp.dtInfo.Rows.Add(TxtStartDateTime.Text, TxtEndDateTime.Text);

                this.Hide();
                StartUp.QueryData(isFirstLoad, TxtStartDateTime.Value, TxtEndDateTime.Value, GetFilterDh(), GetFilterPs(), cbMauBaoCao2.SelectedIndex);
            }
        }

        private static string EscapeSql(string value)
        {
            // Doubles single quotes so a value stays inside its quoted literal, e.g. O'Neil
            // becomes O''Neil; null comes back as null.
            return value == null ? value : value.Replace("'", "''");
        }

        public string GetFilterDh()
        {
            // Both the column and the input are left-padded to the field length so that text
            // comparison orders right-aligned codes. With length 8, "9" becomes "       9" and
            // sorts below "      12", whereas unpadded "12" < "9".
            int iLength = StartupBase.SysObj.GetDatabaseFieldLength("ma_hdm");
            // Starting with " 1=1 " lets every condition be appended as " and ..." and still gives
            // valid SQL when nothing is filled in.
            string SQL = " 1=1 ";
            if (!string.IsNullOrEmpty(txtSo_dh1.Text)) SQL += " and dbo.PadL(RTRIM(ma_hdm), " + iLength.ToString() + ", ' ') >= '" + EscapeSql(txtSo_dh1.Text.Trim().PadLeft(iLength, ' ')) + "'";
            if (!string.IsNullOrEmpty(txtSo_dh2.Text)) SQL += " and dbo.PadL(RTRIM(ma_hdm), " + iLength.ToString() + ", ' ') <= '" + EscapeSql(txtSo_dh2.Text.Trim().PadLeft(iLength, ' ')) + "'";
            
            // Code boxes filter by prefix: "KH" matches "KH01" and "KH02".
            if (!string.IsNullOrEmpty(txtMaKhach.Text.Trim())) SQL += " and ma_kh LIKE '" + EscapeSql(txtMaKhach.Text.Trim()) + "%'";
            if (!string.IsNullOrEmpty(txtMaVT.Text.Trim())) SQL += " and ma_vt LIKE '" + EscapeSql(txtMaVT.Text.Trim()) + "%'";
            if (!string.IsNullOrEmpty(txtMaKho.Text.Trim())) SQL += " and ma_kho LIKE '" + EscapeSql(txtMaKho.Text.Trim()) + "%'";
            if (!string.IsNullOrEmpty(txtMa_dvcs.Text.Trim())) SQL += " and ma_dvcs LIKE '" + EscapeSql(txtMa_dvcs.Text.Trim()) + "%'";
            if (!string.IsNullOrEmpty(txtMa_qs.Text.Trim())) SQL += " and ma_qs LIKE '" + EscapeSql(txtMa_qs.Text.Trim()) + "%'";

            // "*" means no filter on this field; any other text, including empty, is matched
            // exactly.
            if (txtLoai_hd.Text.Trim() != "*")  SQL += " and loai_hd = '" + EscapeSql(txtLoai_hd.Text.Trim()) + "'";
            if (txtStatus.Text.Trim() != "*") SQL += " and status2 = '" + EscapeSql(txtStatus.Text.Trim()) + "'";

            // Rows with no han_gh are kept. The date is written as yyyyMMdd, e.g. '20240105'.
            if (TxtHan_gd.Value != null && TxtHan_gd.Value != DBNull.Value && TxtHan_gd.IsValueValid) SQL += " and (han_gh IS NULL OR han_gh <= '" + string.Format("{0:yyyyMMdd}", TxtHan_gd.Value) + "')";
            
            //Điều kiện cho tab ngoài
            GridSearch._GenerateSQLString();
            // Only the first entry of the grid's generated filter array is appended.
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0])) SQL += " and " + GridSearch.arrStrFilter[0];
            }

            return SQL;
        }

        /// <summary>
        /// Builds the second fragment. It uses the same customer, item, warehouse and unit
        /// conditions but has no order-number range, ma_qs, loai_hd or status; instead it bounds
        /// ngay_ct by the two optional dates.
        /// </summary>
        public string GetFilterPs()
        {
            string SQL = " 1=1 ";
            int iLength = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");

            if (!string.IsNullOrEmpty(txtMaKhach.Text.Trim())) SQL += " and ma_kh LIKE '" + EscapeSql(txtMaKhach.Text.Trim()) + "%'";
            if (!string.IsNullOrEmpty(txtMaVT.Text.Trim())) SQL += " and ma_vt LIKE '" + EscapeSql(txtMaVT.Text.Trim()) + "%'";
            if (!string.IsNullOrEmpty(txtMaKho.Text.Trim())) SQL += " and ma_kho LIKE '" + EscapeSql(txtMaKho.Text.Trim()) + "%'";
            if (!string.IsNullOrEmpty(txtMa_dvcs.Text.Trim())) SQL += " and ma_dvcs LIKE '" + EscapeSql(txtMa_dvcs.Text.Trim()) + "%'";

            // Each bound is applied on its own, so filling in only one date gives an open-ended
            // range.
            if (TxtNgay_hd1.Value != null && TxtNgay_hd1.Value != DBNull.Value && TxtNgay_hd1.IsValueValid) SQL += " and ngay_ct >= '" + string.Format("{0:yyyyMMdd}", TxtNgay_hd1.Value) + "'";
            if (TxtNgay_hd2.Value != null && TxtNgay_hd2.Value != DBNull.Value && TxtNgay_hd2.IsValueValid) SQL += " and ngay_ct <= '" + string.Format("{0:yyyyMMdd}", TxtNgay_hd2.Value) + "'";

            //Điều kiện cho tab ngoài
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0])) SQL += " and " + GridSearch.arrStrFilter[0];
            }

            return SQL;
        }

        #endregion

        /// <summary>
        /// When no row matched, the customer code is blanked. The label keeps its last text unless
        /// PreviewLostFocus cleared it.
        /// </summary>
        private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMaKhach.RowResult != null)
            {
                if (StartupBase.M_LAN.Equals("V")) lblTenKhach.Text = txtMaKhach.RowResult["ten_kh"].ToString();
                else lblTenKhach.Text = txtMaKhach.RowResult["ten_kh2"].ToString();
            }
            else txtMaKhach.Text = "";
        }
        
        /// <summary>
        /// Blank text clears the label; text with no matching row leaves the label as it was.
        /// </summary>
        private void txtMaVT_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMaVT.Text))
            {
                if (txtMaVT.RowResult != null)
                {
                    if (StartupBase.M_LAN.Equals("V")) lblTenVT.Text = txtMaVT.RowResult["ten_vt"].ToString();
                    else lblTenVT.Text = txtMaVT.RowResult["ten_vt2"].ToString();
                }
            }
            else
            {
                lblTenVT.Text = string.Empty;
            }
        }

        private void txtMaKho_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMaKho.Text))
            {
                if (txtMaKho.RowResult != null)
                {
                    if (StartupBase.M_LAN.Equals("V")) lblTenKho.Text = txtMaKho.RowResult["ten_kho"].ToString();
                    else lblTenKho.Text = txtMaKho.RowResult["ten_kho2"].ToString();
                }
            }
            else
            {
                lblTenKho.Text = string.Empty;
            }
        }

        /// <summary>
        /// Runs before LostFocus: it refreshes or clears the label while the text is still what the
        /// user typed.
        /// </summary>
        private void txtMaKhach_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMaKhach.Text))
            {
                if (txtMaKhach.RowResult != null)
                {
                    if (StartupBase.M_LAN.Equals("V")) lblTenKhach.Text = txtMaKhach.RowResult["ten_kh"].ToString();
                    else lblTenKhach.Text = txtMaKhach.RowResult["ten_kh2"].ToString();
                }
            }
            else lblTenKhach.Text = "";
        }

        /// <summary>
        /// Shared by several masked boxes through sender; a blank box is reset to "1".
        /// </summary>
        private void txtMasked_LostFocus(object sender, RoutedEventArgs e)
        {
            MaskedTextBox txt = sender as MaskedTextBox;
            if (string.IsNullOrEmpty(txt.Text.Trim())) txt.Text = "1";
        }
    }
}
