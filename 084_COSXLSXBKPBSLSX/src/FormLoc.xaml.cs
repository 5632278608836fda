/*
 * Filter dialog that collects the year, period, unit code and lookup codes for the report, then
 * hands them to StartUp.CallReport. On load it takes the period from the system variable M_THANG1
 * and the year from the clock. Lookup fields fill their name labels as focus leaves them.
 * Accepting hides the dialog instead of closing it, so the CTRL_L handlers of the browse windows
 * in StartUp can show it again with the same values. StartUp closes it for good once a browse
 * dialog returns.
 */
using System;
using Infragistics.Windows.Editors;
using LorlaNor.SM.FormBrowse;
using System.Windows;
using System.Windows.Input;
using SmErrorLib;
using LorlaNor.SM.FormBrowse2;
using LorlaNor;

namespace COSXLSX.BKPBSLSX
{
    public partial class FormLoc
    {
        /// <summary>
        /// Takes the connection object and display language from the StartupBase statics set during
        /// application startup.
        /// </summary>
        public FormLoc()
        {
            InitializeComponent();
            BindingSysObj = JalroTra.StartupBase.SysObj;
            DisplayLanguage = JalroTra.StartupBase.M_LAN;
        }

        #region Dinh nghia cac bien su dung trong form
        public int mNam, mDauCuoi, mKy, mMauBC;
        private string dau_cuoi = "1";
        /// <summary>
        /// Cleared by the CTRL_L handlers in StartUp when the form is shown again from a browse
        /// window, and passed on to CallReport on accept.
        /// </summary>
        public bool isFirstLoad = true;
        private int _nammax;
        #endregion
        /// <summary>
        /// GridSearch gets the same view name StartUp uses (sqlTableView), so its filter conditions
        /// are built against that view. The period comes from M_THANG1 and the year from the clock.
        /// txtKy_LostFocus is called directly so the date-range label is filled before the user
        /// types anything.
        /// </summary>
        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = JalroTra.StartupBase.SysObj;
            GridSearch.tableList = StartUp.sqlTableView;
            txtKy.Value = Convert.ToInt32(JalroTra.StartupBase.SysObj.GetSysVar("M_THANG1").ToString());
            txtNam.Value =  DateTime.Now.Year;
            txtKy_LostFocus(txtNam,null);
            txtNam.Focus();
        }

        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, focusing the bad field: the year must
        /// parse and lie in 1900–2078, the period must be 1–12, and the unit code must not be
        /// blank.
        /// </summary>
        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
           
            //Kiem tra hop le du lieu
            decimal namValue;
            if (!decimal.TryParse(txtNam.Text, out namValue) || namValue < 1900 || namValue > 2078)
            {
                JalroTra.ExMessageBox.Show(1655, JalroTra.StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNam.Focus();
                return;
            }

            if (Convert.ToDecimal(txtKy.Text) < 1 || Convert.ToDecimal(txtKy.Text) > 12)
            {
                JalroTra.ExMessageBox.Show(1660, JalroTra.StartupBase.SysObj, "Kỳ không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtKy.Focus();
                return;
            }
            if (string.IsNullOrEmpty(txtMa_dvcs.Text.Trim()))
            {
                JalroTra.ExMessageBox.Show(2000, JalroTra.StartupBase.SysObj, "Chưa vào mã đơn vị cơ sở!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_dvcs.IsFocus = true;
                return;
            }
           

            // The form is hidden, not closed, so the instance kept in StartUp._frmLoc can be shown
            // again by CTRL_L with the values already entered.
            Hide();
            StartUp.nam = int.Parse(txtNam.Text);
            StartUp.ky = int.Parse(txtKy.Text);
            // Writes the chosen period back to M_THANG1, so the next load of this form starts from
            // it.
            JalroTra.StartupBase.SysObj.SetSysvar("M_THANG1", int.Parse(txtKy.Text));
            // All text fields are trimmed before they are passed; cbMau_bc.Value must render as
            // "True" or "False" for bool.Parse.
            StartUp.CallReport(isFirstLoad, txtma_ytcp.Text.Trim(), txt_kieu_tap_hop_cp.Text.Trim(),txtma_bpht.Text.Trim(), txtso_lsx.Text.Trim(), txtma_sp.Text.Trim(),txt_kieu_trinh_bay.Text.Trim(), txtMa_dvcs.Text.Trim(), getFilter(),(bool.Parse(cbMau_bc.Value.ToString())));
        }
        /// <summary>
        /// Builds a WHERE fragment from the GridSearch conditions. Starting from " 1=1 " lets a
        /// condition be appended with " and " whether or not one exists. For example, a first
        /// condition ma_vt='A' gives " 1=1  and ma_vt='A'", while a null array or an empty first
        /// entry gives just " 1=1 ". Only the first entry of arrStrFilter is used.
        /// </summary>
        public string getFilter()
        {
            string s = " 1=1 ";
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    s += " and " + GridSearch.arrStrFilter[0];
                }
            }
            return s;
        }

        private void TransactionFrm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape)) Close();
         
        }
    

        private void XamMaskedEditor_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
           
        }

        private void txtNam_GotFocus(object sender, RoutedEventArgs e)
        {
            txtNam.SelectAll();
        }

        /// <summary>
        /// A blank period falls back to the current month. The label then shows the start and end
        /// dates that NgayTC returns for that year and period.
        /// </summary>
        private void txtKy_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtKy.Text.Trim()))
            {
                txtKy.Text = DateTime.Now.Month.ToString();
            }
            var start = NgayTC.StartOfPeriod((int)txtNam.nValue, (int)txtKy.nValue) ;
            DateTime end = NgayTC.EndOfPeriod((int)txtNam.nValue, (int)txtKy.nValue);
            lblNgayThang.Text = start.ToShortDateString() +" -> "+ end.ToShortDateString();
        }

        private void txtKy_GotFocus(object sender, RoutedEventArgs e)
        {
            txtKy.SelectAll();
        }



        /// <summary>
        /// When a cost item is picked, shows its name (ten_ytcp for language "V", ten_ytcp2
        /// otherwise) and copies its loai_cp into the collection-type field, which is sent to
        /// CallReport as kieu_th. With no row, both are cleared.
        /// </summary>
        private void txtma_ytcp_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtma_ytcp.RowResult != null)
            {
                lbTenYTCP.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? txtma_ytcp.RowResult["ten_ytcp"].ToString() : txtma_ytcp.RowResult["ten_ytcp2"].ToString();
                // lay kieu tap hop chi phi
                txt_kieu_tap_hop_cp.Text = txtma_ytcp.RowResult["loai_cp"].ToString().Trim();
            }
            else
            {
                lbTenYTCP.Text = "";
                txt_kieu_tap_hop_cp.Text = "";
               
            }
        }

        /// <summary>
        /// Uses the same language rule as the cost item lookup, reading ten_vt or ten_vt2.
        /// </summary>
        private void txtma_sp_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtma_sp.RowResult != null)
            {
                lbTenSP.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? txtma_sp.RowResult["ten_vt"].ToString() : txtma_sp.RowResult["ten_vt2"].ToString();
            }
            else
            {
                lbTenSP.Text = "";
            }
        }

        /// <summary>
        /// Shows the order's ngay_lkh as a short date; an empty value or no selected row leaves the
        /// label blank.
        /// </summary>
        private void txtso_lsx_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtso_lsx.RowResult != null)
            {
                if (!string.IsNullOrEmpty(txtso_lsx.RowResult["ngay_lkh"].ToString()))
                {
                    lbNgayLSX.Text = Convert.ToDateTime(txtso_lsx.RowResult["ngay_lkh"].ToString()).Date.ToShortDateString();
                }
                else
                {
                    lbNgayLSX.Text = "";
                }
              
            }
            else
            {
                lbNgayLSX.Text = "";
            }
        }

        private void txtma_bpht_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
                // Uses the same language rule, reading ten_bpht or ten_bpht2; with no row the
                // label is cleared.
                if (txtma_bpht.RowResult != null)
                {
                    lbTenBPHT.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? txtma_bpht.RowResult["ten_bpht"].ToString() : txtma_bpht.RowResult["ten_bpht2"].ToString();
                }
                else
                    lbTenBPHT.Text = "";
        }

        /// <summary>
        /// A blank layout defaults to "2", which in CallReport selects the two-level master/detail
        /// browse; any other value gives the single grid.
        /// </summary>
        private void txt_kieu_trinh_bay_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txt_kieu_trinh_bay.Text.Trim()))
            {
                txt_kieu_trinh_bay.Text = "2";
            }
        }

        private void txt_kieu_trinh_bay_GotFocus(object sender, RoutedEventArgs e)
        {
            txt_kieu_trinh_bay.SelectAll();
        }

        private void txt_kieu_tap_hop_cp_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void txt_kieu_tap_hop_cp_GotFocus(object sender, RoutedEventArgs e)
        {
        }

    }
}
