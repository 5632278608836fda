/*
 * Filter dialog that collects a year, a period and optional workshop, product and order codes, and
 * shows a name or date label beside each lookup box. On OK it parses year and period into the nam
 * and ky fields, then checkValid reads them. The input is rejected if the year is before the
 * opening-period year, the period is outside 1 to 12, or the period starts before the closing
 * date. Accepted input hides the dialog and passes everything to StartUp.CallGridVouchers.
 */
using System;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using DalnoLio;

namespace COSXLSX.COTINH_GIA
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : SmReport4.FormFilter
    {
        /// <summary>
        /// Set by ConfirmGridView_OnOk just before checkValid runs, which compares nam against the
        /// opening year.
        /// </summary>
        int nam = 0;
        int ky = 0;

        public FrmLoc()
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtNam.Focus();

            // The unit code starts as the system object's current unit. The label handler is then
            // called directly with null arguments, because it ignores them and only reads
            // RowResult, so the unit name appears as soon as the form opens.
            txtMa_dvcs.Text = DalnoLio.StartupBase.SysObj.M_ma_dvcs;
            txtMa_dvcs.SearchInit();
            txtMa_dvcs_PreviewLostKeyboardFocus(null, null);
        }

        void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            nam = int.Parse(txtNam.Text.Trim().ToString());
            ky = int.Parse(txtKy.Text.Trim().ToString());
            if (checkValid())
            {
                // Hidden rather than closed, because StartUp closes _frmLoc itself once the grid
                // dialog returns.
                this.Hide();
                // The adjustment flag is parsed from text here, and txtTinhGia_dc_LostFocus keeps
                // that text from being empty.
                StartUp.CallGridVouchers(true, nam, ky, txtMa_px.Text.Trim(), txtMa_sp.Text.Trim(), txtSo_lsx.Text.Trim(), int.Parse(txtTinhGia_dc.Text.ToString()));
            }
        }

        /// <summary>
        /// The checks run in order, and the first failure shows its message, moves focus to the
        /// offending box and returns false. For example, if M_NGAY_KY1 falls in 2020 and nam is
        /// 2019, the first check fails and the period is never examined.
        /// </summary>
        public bool checkValid()
        {
            DateTime n1 = (DateTime)DalnoLio.StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
            if (nam < LorlaNor.NgayTC.GetYearOfDate(n1))
            {
                DalnoLio.ExMessageBox.Show(2105, DalnoLio.StartupBase.SysObj, "Năm phải lớn hơn hoặc bằng năm của kỳ mở sổ!", "", MessageBoxButton.OK,
                   MessageBoxImage.Asterisk); txtNam.Focus(); return false;
            }
            // The period is read again from the text box, giving the same value as ky.
            int k = 0; k = int.Parse(txtKy.Text.ToString());
            if (k < 1 || k > 12)
            {
                DalnoLio.ExMessageBox.Show(2110, DalnoLio.StartupBase.SysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK,
                  MessageBoxImage.Asterisk); txtKy.Focus();  return false;
            }
            // Only the period's first day is compared, so a period that begins before the closing
            // date is refused even if it ends after it.
            DateTime n2 = LorlaNor.NgayTC.StartOfPeriod(nam, k);
            if (n2 < (DateTime)DalnoLio.StartupBase.SysObj.GetSysVar("M_NGAY_DONG_SO"))
            {
                DalnoLio.ExMessageBox.Show(2113, DalnoLio.StartupBase.SysObj, "Số liệu đã khóa sổ không thể tính giá!", "", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk); txtNam.Focus(); return false;
            }
            return true;
        }

        private void txtNam_GotFocus(object sender, RoutedEventArgs e)
        {
            txtNam.SelectAll();
        }

        private void txtKy_GotFocus(object sender, RoutedEventArgs e)
        {
            txtKy.SelectAll();
        }

        private void txtTinhGia_dc_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty box becomes "0", so the later int.Parse in ConfirmGridView_OnOk gets a
            // number.
            if (string.IsNullOrEmpty(txtTinhGia_dc.Text.Trim())) txtTinhGia_dc.Text = "0";
        }
        
        private void txtTinhGia_dc_GotFocus(object sender, RoutedEventArgs e)
        {
            txtTinhGia_dc.SelectAll();
        }

        private void txtSo_lsx_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The order's ngay_lkh date is shown as dd-MM-yyyy. The label is blank when that value
            // is DBNull or nothing was picked.
            if (txtSo_lsx.RowResult != null)
                lblTen_lsx.Text = txtSo_lsx.RowResult["ngay_lkh"] == DBNull.Value ? "" : Convert.ToDateTime(txtSo_lsx.RowResult["ngay_lkh"]).ToString("dd-MM-yyyy");
            else lblTen_lsx.Text = "";
        }

        private void txtMa_px_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_px.RowResult != null)
            {
                // When M_LAN is "V" the ten_bpht column is used, and any other language uses
                // ten_bpht2. The product and unit labels follow the same pattern.
                if(DalnoLio.StartupBase.M_LAN == "V")
                    lblTen_px.Text = txtMa_px.RowResult["ten_bpht"].ToString();
                else lblTen_px.Text = txtMa_px.RowResult["ten_bpht2"].ToString();
            }
            else lblTen_px.Text = "";
        }

        private void txtMa_sp_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_sp.RowResult != null)
            {
                if (DalnoLio.StartupBase.M_LAN == "V")
                    lblTen_sp.Text = txtMa_sp.RowResult["ten_sp"].ToString();
                else lblTen_sp.Text = txtMa_sp.RowResult["ten_sp2"].ToString();
            }
            else lblTen_sp.Text = "";
        }

        private void txtNamKy_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // A period outside 1 to 12 is replaced by the month of StartUp.StartDate.
                if (txtKy.nValue < 1 || txtKy.nValue > 12) txtKy.Value = StartUp.StartDate.Month;
                // The range label is filled only for years 1900 to 2079 and periods 1 to 12.
                // Otherwise it keeps its previous text.
                if (!string.IsNullOrEmpty(txtNam.Text) && !string.IsNullOrEmpty(txtKy.Text)
                    && Convert.ToInt32(txtNam.Text.Trim()) >= 1900 && Convert.ToInt32(txtNam.Text.Trim()) <= 2079
                    && (Convert.ToInt32(txtKy.Text.Trim()) >= 1)
                    && !(Convert.ToInt32(txtKy.Text.Trim()) > 12))
                    lblKyDes.Text = string.Format("{0:dd-MM-yyyy}", LorlaNor.NgayTC.StartOfPeriod(Convert.ToInt32(txtNam.Text.Trim()), Convert.ToInt32(txtKy.Text.Trim())))
                            + " -> " + string.Format("{0:dd-MM-yyyy}", LorlaNor.NgayTC.EndOfPeriod(Convert.ToInt32(txtNam.Text.Trim()), Convert.ToInt32(txtKy.Text.Trim())));
            }
            catch (Exception ex)
            {
                // Errors such as Convert.ToInt32 on non-numeric text are logged rather than shown,
                // and the label is left unchanged.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        private void txtMa_dvcs_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_dvcs.RowResult == null) lbtenMa_dvcs.Text = "";
            else
            {
                if (DalnoLio.StartupBase.M_LAN == "V")
                    lbtenMa_dvcs.Text = txtMa_dvcs.RowResult["ten_dvcs"].ToString();
                else lbtenMa_dvcs.Text = txtMa_dvcs.RowResult["ten_dvcs2"].ToString();
            }
        }
    }
}
