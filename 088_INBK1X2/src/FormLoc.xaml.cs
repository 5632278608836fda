/*
 * Filter dialog for a report: on load it wires the lookup boxes and the criteria grid to the
 * shared SysObj. When confirmed, it checks the date range, turns the other criteria into a SQL
 * condition string through GetFilter, and hands everything to StartUp.CallGridVouchers. The form
 * is hidden rather than closed after confirming, because StartUp calls GetFilter and reads these
 * controls again when the browse grid is refreshed, and closing the form shuts down the whole
 * application. MyNumberBox is a currency editor fixed to a vi-VN number format with no currency
 * symbol.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;

namespace INBK1X2
{
    /// <summary>
    /// Interaction logic for FormLoc.xaml
    /// </summary>
    public partial class FormLoc : SmReport.FormFilter
    {
        /// <summary>
        /// BindingSysObj is taken from the shared StartupBase.SysObj so that the Loaded handler can
        /// hand the same object to both lookup boxes and the criteria grid.
        /// </summary>
        public FormLoc()
        {
            InitializeComponent();
            
            BindingSysObj = StartupBase.SysObj;
        }

        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            txtMaKhach.SysObj = txtMaVT.SysObj = BindingSysObj;
            txtMaVT.SearchInit();
            txtMaKhach.SearchInit();
            // Shows the name of any item already matched in the lookup box: ten_vt when option
            // M_LAN is "V", otherwise ten_vt2, and an empty label when the box has no matched row;
            // the customer label below follows the same rule with ten_kh and ten_kh2.
            lblTenVT.Text = txtMaVT.RowResult == null ? "" : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMaVT.RowResult["ten_vt"].ToString() : txtMaVT.RowResult["ten_vt2"].ToString();
            lblTenKhach.Text = txtMaKhach.RowResult == null ? "" : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMaKhach.RowResult["ten_kh"].ToString() : txtMaKhach.RowResult["ten_kh2"].ToString();
            TxtStartDateTime.Focus();
            GridSearch.SysObj = BindingSysObj;
            // The criteria grid works against v_ct70, and GetFilter later appends the condition
            // this grid generates.
            GridSearch.tableList = "v_ct70";
            LorlaNor.SysFunc.LoadIcon(this);
        }        
        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// The checks run in a fixed order, and each one stops at the first failure with a message
        /// and focus on the offending date box: invalid start, invalid end, empty start, empty end,
        /// then a start later than the end.
        /// </summary>
        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            //Do the logic here before branch out
            if (TxtStartDateTime.IsValueValid == false)
            {
                ExMessageBox.Show(35, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtStartDateTime.Focus();
                return;
            }

            if (TxtEndDateTime.IsValueValid == false)
            {
                ExMessageBox.Show(40, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
                return;
            }

            // Both null and DBNull count as an empty box, and either one would break the DateTime
            // casts further down, so they are rejected here.
            if (TxtStartDateTime.Value == null || TxtStartDateTime.Value == DBNull.Value)
            {
                ExMessageBox.Show(45, StartupBase.SysObj, "Chưa vào Từ ngày!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtStartDateTime.Focus();
                return;
            }

            if (TxtEndDateTime.Value == null || TxtEndDateTime.Value == DBNull.Value)
            {
                ExMessageBox.Show(50, StartupBase.SysObj, "Chưa vào Đến ngày!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
                return;
            }

            // Equal dates pass; only a start later than the end is rejected, and focus then goes
            // to the end date.
            if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
            {
                ExMessageBox.Show(60, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
                return;
            }

            string filter = this.GetFilter();
            // dtInfo has exactly one row, created in StartUp.Run, and the dates are written into
            // it as dd-MM-yyyy text; CallGridVouchers copies that table into the report data set.
            StartUp.dtInfo.Rows[0]["StartDate"] = string.Format("{0:dd-MM-yyyy}", Convert.ToDateTime(TxtStartDateTime.Value));
            StartUp.dtInfo.Rows[0]["EndDate"] = string.Format("{0:dd-MM-yyyy}", Convert.ToDateTime(TxtEndDateTime.Value));
            // The form is hidden rather than closed, because its Closed handler shuts down the
            // application, and a Ctrl+R refresh reads these controls again through StartUp.
            this.Hide();
            // The cbKieuLoc and cbMauBaoCao2 values must be integer text; a non-numeric value
            // throws here, where nothing catches it.
            StartUp.CallGridVouchers(true, TxtStartDateTime.Value, TxtEndDateTime.Value, txtMaVT.Text.Trim(), filter, Convert.ToInt32(cbKieuLoc.Value.ToString()), int.Parse(cbMauBaoCao2.Value.ToString()));
        }
        public string GetFilter()
        {
            int J;
            int lenSoct = BindingSysObj.GetDatabaseFieldLength("so_ct");
            // Starting with " 1=1 " lets every optional condition be added with a leading " and ",
            // and the result is still valid when no criterion is filled in.
            string filter = " 1=1 ";
            if (!string.IsNullOrEmpty(txtSoCtBatDau.Text))
            {
                // Voucher numbers are left-padded with spaces to the database length of so_ct, so
                // both sides of the text comparison have equal width: with length 3, "9" becomes "
                // 9" and sorts before " 15", whereas the unpadded "9" would sort after "15".
                filter = filter + " and so_ct >= '" + txtSoCtBatDau.Text.Trim().PadLeft(lenSoct, ' ').Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(txtSoCtKetThuc.Text))
            {
                filter = filter + " and so_ct <= '" + txtSoCtKetThuc.Text.Trim().PadLeft(lenSoct, ' ').Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(txtMaKhach.Text))
            {
                // The customer and unit codes are prefix matches, so "KH" gives ma_kh like 'KH%';
                // single quotes are doubled so that they stay inside the literal.
                filter = filter + " and ma_kh like '" + txtMaKhach.Text.Replace("'", "''") + "%'";
            }       
            if (!string.IsNullOrEmpty(txtma_dvcs.Text.Trim()))
            {
                filter = filter + " and ma_dvcs LIKE '" + txtma_dvcs.Text.Trim().Replace("'", "''") + "%'";
            }
            // A combo value that does not parse as an integer, or that parses as 0, adds no ma_gd
            // condition.
            if (int.TryParse(cbLoaiHD.Value.ToString(),out J) && J != 0)
            {
                filter += " and ma_gd = " + J;
            }
            // The grid must regenerate its SQL before arrStrFilter is read; only the first element
            // is appended, and only when it is non-empty.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
            {
                filter = filter + " and " + GridSearch.arrStrFilter[0];
            }
            
            return filter;
        }
        /// <summary>
        /// Wraps a value as a quoted SQL literal chosen by the type name: strings have their quotes
        /// doubled (O'Hara becomes 'O''Hara'), DateTime becomes 'yyyyMMdd', and any other type is
        /// quoted through its ToString. For a String type, the value must be a non-null string, or
        /// Replace throws.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string valueFormated = "";

            switch (ValueType.ToString())
            {
                case ("System.String"):
                    valueFormated = string.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;
                case ("System.DateTime"):
                    valueFormated = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    valueFormated = string.Format("'{0}'", value);
                    break;
            }
            return valueFormated;
        }

        private void TransactionFrm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(System.Windows.Input.Key.Escape))
            {
                this.Close();
            }
        }

        /// <summary>
        /// Every way of closing the form, whether Cancel, Escape or the window button, ends the
        /// application.
        /// </summary>
        private void TransactionFrm_Closed(object sender, EventArgs e)
        {
            Application.Current.Shutdown();
        }        

        private void txtMaKhach_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                // A missing or unmatched RowResult throws inside the try, and the catch turns that
                // into an empty label.
                lblTenKhach.Text = StartupBase.M_LAN.Equals("V") ? txtMaKhach.RowResult["ten_kh"].ToString() : txtMaKhach.RowResult["ten_kh2"].ToString();
            }
            catch (Exception)
            {
                lblTenKhach.Text = "";
            }
        }

        private void txtMaVT_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Empty text clears the label; text with no matched row leaves the previous name in
            // place.
            if (!string.IsNullOrEmpty(txtMaVT.Text))
            {
                if (txtMaVT.RowResult != null)
                {
                    lblTenVT.Text = StartupBase.M_LAN.Equals("V") ? txtMaVT.RowResult["ten_vt"].ToString() : txtMaVT.RowResult["ten_vt2"].ToString();
                }
            }
            else
            {
                lblTenVT.Text = string.Empty;
            }
        }       
    }

    class MyNumberBox : Infragistics.Windows.Editors.XamCurrencyEditor
    {
        public MyNumberBox()
        {
            // In the vi-VN culture, groups use "." and decimals use ","; with the symbol removed
            // and two decimals, 1234567.5 is shown as 1.234.567,50. The last group size repeats,
            // so every group has three digits.
            System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("vi-VN");
            ci.NumberFormat.CurrencySymbol = "";
            int[] CurrencyGroupSizes = { 3, 3, 3 };
            ci.NumberFormat.CurrencyGroupSizes = CurrencyGroupSizes;
            ci.NumberFormat.CurrencyDecimalDigits = 2;
            this.FormatProvider = ci;
        }
    }
}
