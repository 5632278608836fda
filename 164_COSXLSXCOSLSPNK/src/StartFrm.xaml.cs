/*
 * Modal filter dialog that collects the year, period, transaction code and unit code before
 * StartUp loads its grid. Confirming checks the year against the opening period and the computed
 * period end against the closing date. It then writes StartDate, EndDate and ma_gd into StartUp's
 * static fields and hides the window, so ShowDialog returns with isClose still false. Cancelling
 * or closing sets isClose so that StartUp stops, and closing outside the ZalnoVel process also
 * shuts the application down.
 */
using System;
using System.Windows;
using System.Diagnostics;
using SmErrorLib;
using DalnoLio;
using LorlaNor;
using SmReport4;


namespace COSXLSX.COSLSPNK
{
    /// <summary>
    /// Interaction logic for StartFrm.xaml
    /// </summary>
    public partial class StartFrm : FormFilter
    {
        /// <summary>
        /// Read by StartUp.Run after ShowDialog returns; true means the user left without
        /// confirming, and no data is loaded.
        /// </summary>
        public bool isClose = false;
        public StartFrm()
        {
            InitializeComponent();

        }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtMa_gd.Text = "4";
            // Calling the lost-focus handlers directly with null arguments fills the name labels
            // for the preset codes without waiting for a focus change.
            txtMa_gd.SearchInit(); txtMa_gd_PreviewLostFocus(null, null);

            txtMa_dvcs.Text = DalnoLio.StartupBase.SysObj.M_ma_dvcs;
            txtMa_dvcs.SearchInit(); txtMa_dvcs_PreviewLostKeyboardFocus(null, null);
            txtNam.IsFocus = true;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            DateTime M_NGAY_KY1 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
            // A year earlier than the year of the opening-period date is refused; focus goes back
            // to the year box and the dialog stays open.
            if (txtNam.nValue < NgayTC.GetYearOfDate(M_NGAY_KY1))
            {
                ExMessageBox.Show(2010, StartupBase.SysObj, "Năm phải lớn hơn hoặc bằng năm của kỳ mở sổ!", "",
                                    MessageBoxButton.OK, MessageBoxImage.Information);
                txtNam.Focus(); txtNam.SelectAll(); return;
            }

            // The period dates and ma_gd are stored before the closing-date check, so they stay
            // set even when that check rejects the input.
            StartUp.StartDate = NgayTC.StartOfPeriod(Convert.ToInt32(txtNam.Text.Trim()), Convert.ToInt32(txtKy.Text.Trim()));
            StartUp.EndDate = NgayTC.EndOfPeriod(Convert.ToInt32(txtNam.Text.Trim()), Convert.ToInt32(txtKy.Text.Trim()));

            StartUp.ma_gd = txtMa_gd.Text.Trim();
            
            // A period ending on or before the book-closing date is refused.
            if (StartUp.EndDate <= (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_DONG_SO"))
            {
                ExMessageBox.Show(2113, StartupBase.SysObj, "Số liệu đã khóa sổ không thể tính số lượng sản phẩm nhập kho!", "",
                                    MessageBoxButton.OK, MessageBoxImage.Information);
                txtNam.Focus(); txtNam.SelectAll(); return;
            }
            // Hide rather than Close: ShowDialog returns and Form_Closed does not run, so isClose
            // stays false and Run goes on to load data.
            this.Hide();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isClose = true;
            this.Close();
        }

        private void Form_Closed(object sender, EventArgs e)
        {
            // This also covers closing from the title bar, so Run treats it the same as Cancel.
            isClose = true;

            // Outside the ZalnoVel host, closing this form ends the whole application.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) { Application.Current.Shutdown(); }
        }

        private void txtNamKy_GotFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox oControl = (sender as NumericTextBox);
            oControl.SelectAll();
        }

        private void txtNamKy_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // A period outside 1–12 is replaced by the month of StartUp.StartDate. Before any
                // confirmation that field still holds its default DateTime value, whose month is
                // 1.
                if (txtKy.nValue < 1 || txtKy.nValue > 12)
                    txtKy.Value = StartUp.StartDate.Month;

                //Lấy ngày bắt đầu kỳ và kết thúc kỳ
                if (!string.IsNullOrEmpty(txtNam.Text) && !string.IsNullOrEmpty(txtKy.Text) &&
                            Convert.ToInt32(txtNam.Text.Trim()) >= 1900 && Convert.ToInt32(txtNam.Text.Trim()) <= 2079 &&
                            Convert.ToInt32(txtKy.Text.Trim()) >= 1 && Convert.ToInt32(txtKy.Text.Trim()) <= 12)
                    lbTu_Den.Text = String.Format("{0:dd-MM-yyyy}", NgayTC.StartOfPeriod(Convert.ToInt32(txtNam.Text.Trim()), Convert.ToInt32(txtKy.Text.Trim()))) + " -> " +
                    String.Format("{0:dd-MM-yyyy}", NgayTC.EndOfPeriod(Convert.ToInt32(txtNam.Text.Trim()), Convert.ToInt32(txtKy.Text.Trim())));


            }
            catch (Exception ex)
            {
                // The range label is refreshed only for a year of 1900–2079 and a period of 1–12;
                // otherwise it keeps its previous text. Non-numeric text makes Convert.ToInt32
                // throw, and the error is only logged here.
                ErrorLog.CatchMessage(ex);
            }
        }

        private void txtMa_dvcs_PreviewLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // RowResult is null when the code matched no row, and the label is then cleared. M_LAN
            // "V" picks ten_dvcs; any other value picks ten_dvcs2.
            if (txtMa_dvcs.RowResult == null)
                lbtenMa_dvcs.Text = "";
            else
            {
                if (StartupBase.M_LAN == "V")
                    lbtenMa_dvcs.Text = txtMa_dvcs.RowResult["ten_dvcs"].ToString();
                else
                    lbtenMa_dvcs.Text = txtMa_dvcs.RowResult["ten_dvcs2"].ToString();
            }
        }

        private void txtMa_gd_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_gd.RowResult != null)
            {
                // Same language rule as the unit label: ten_gd for "V", ten_gd2 otherwise, and
                // empty when no row matched.
                tblTen_gd.Text = DalnoLio.StartupBase.M_LAN.Equals("V") ? txtMa_gd.RowResult["ten_gd"].ToString() : txtMa_gd.RowResult["ten_gd2"].ToString();
            }
            else
                tblTen_gd.Text = string.Empty;
        }
    }
}
