/*
 * Collects the year, period and optional filters for a pricing run, checks them, and hands them to
 * StartUp through its static fields. On load it fills the unit code from SysObj and shows that
 * unit's name. While the year or period changes, it shows the matching date range. OK rejects a
 * year before the opening period's year or a period at or before the closing date's period.
 * Otherwise it stores StartDate, EndDate and filter clauses and hides the window. Cancel or
 * closing the window sets isClose, which makes StartUp.Run stop without running the procedure.
 */
using System;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SmErrorLib;
using LorlaNor;

namespace COSXLSX.COAP_GT
{
    /// <summary>
    /// StartFrm.xaml 的互動邏輯
    /// </summary>
    public partial class StartFrm : SmReport.FormFilter
    {
        /// <summary>
        /// StartUp.Run reads this after ShowDialog returns; true means the user backed out, and
        /// false means OK passed its checks.
        /// </summary>
        public bool isClose = false;

        public StartFrm()
        {
            InitializeComponent();
        }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtNam.IsFocus = true;

            // The unit code starts from the session's current unit; SearchInit is called so the
            // box has a looked-up row before its name label is filled.
            txtMa_dvcs.Text = JalroTra.StartupBase.SysObj.M_ma_dvcs;
            txtMa_dvcs.SearchInit();
            // The handler reads neither argument, so passing nulls here just fills the name label
            // for the preset code.
            txtMa_dvcs_PreviewLostKeyboardFocus(null, null);
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // The opening-period date is read from SysObj here rather than from
            // StartUp.M_NGAY_KY1, though Run loads the same variable.
            DateTime M_NGAY_KY1 = (DateTime)JalroTra.StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
            if (txtNam.nValue < NgayTC.GetYearOfDate(M_NGAY_KY1))
            {
                JalroTra.ExMessageBox.Show(1570, JalroTra.StartupBase.SysObj, "Năm phải lớn hơn hoặc bằng năm của kỳ mở sổ!");
                txtNam.Focus();
                txtNam.SelectAll();
            }
            else if (txtNam.nValue * 12 + txtKy.nValue <= NgayTC.GetYearOfDate(StartUp.M_NGAY_DONG_SO) * 12 + NgayTC.GetPeriodOfDate(StartUp.M_NGAY_DONG_SO))
            {
                // Periods are compared as year*12+period. If the closing date falls in period 6 of
                // 2023, the limit is 24282, so 2023/6 is refused and 2023/7 (24283) is accepted.
                JalroTra.ExMessageBox.Show(1571, JalroTra.StartupBase.SysObj, "Không thể áp giá các chứng từ vào kỳ đã khóa sổ!");

            }
            else {
                // StartUp.Run passes these to the stored procedure once the dialog returns.
                StartUp.StartDate = NgayTC.StartOfPeriod((int)txtNam.nValue, (int)txtKy.nValue);
                StartUp.EndDate = NgayTC.EndOfPeriod((int)txtNam.nValue, (int)txtKy.nValue);
                // Each non-empty filter box appends an " and column = 'value'" clause to
                // StartUp.filter, with single quotes in the value doubled.
                if (!string.IsNullOrEmpty(txtLenhSX.Text.Trim()))
                    StartUp.filter = StartUp.filter + " and so_lsx = '" + txtLenhSX.Text.Trim().Replace("'", "''") + "'";
                if (!string.IsNullOrEmpty(txtma_bpht.Text.Trim()))
                    StartUp.filter = StartUp.filter + " and ma_bpht = '" + txtma_bpht.Text.Trim().Replace("'", "''") + "'";
                if (!string.IsNullOrEmpty(txtMaSP.Text.Trim()))
                    StartUp.filter = StartUp.filter + " and ma_vt = '" + txtMaSP.Text.Trim().Replace("'", "''") + "'";
                if (!string.IsNullOrEmpty(txtMa_dvcs.Text.Trim()))
                    StartUp.filter = StartUp.filter + " and ma_dvcs = '" + txtMa_dvcs.Text.Trim().Replace("'", "''") + "'";
                // Hide rather than Close keeps isClose false, so Run goes on to read this form's
                // text boxes.
                Hide();
                
            }
        }
        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isClose = true;
            Close();
        }
        private void Form_Closed(object sender, EventArgs e)
        {
            // Closing by any route other than OK counts as cancelling for StartUp.Run.
            isClose = true;
            // The application is shut down only when the host process is not named "ZalnoVel".
            // This also runs when the window's own close button is used.
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Application.Current.Shutdown(); // se thoat phiên làm việc Ứng dụng
        }
        private void txtNamKy_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as JalroTra.NumericTextBox).SelectAll();
        }
        private void txtNamKy_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // An out-of-range period is reset to StartDate's month, which is 1 while StartDate
                // still holds its default value.
                if (txtKy.nValue < 1 || txtKy.nValue > 12)
                    txtKy.Value = StartUp.StartDate.Month;
                // The range label is refreshed only for a year from 1900 to 2079 and a period from
                // 1 to 12; otherwise it keeps its previous text.
                if (!string.IsNullOrEmpty(txtNam.Text) && !string.IsNullOrEmpty(txtKy.Text) && Convert.ToInt32(txtNam.Text.Trim()) >= 1900 && Convert.ToInt32(txtNam.Text.Trim()) <= 2079 && Convert.ToInt32(txtKy.Text.Trim()) >= 1 && Convert.ToInt32(txtKy.Text.Trim()) <= 12)
                    lbTu_Den.Text = string.Format("{0:dd-MM-yyyy}", NgayTC.StartOfPeriod(Convert.ToInt32(txtNam.Text.Trim()), Convert.ToInt32(txtKy.Text.Trim()))) + " -> " + string.Format("{0:dd-MM-yyyy}", NgayTC.EndOfPeriod(Convert.ToInt32(txtNam.Text.Trim()), Convert.ToInt32(txtKy.Text.Trim())));
            }
            catch (Exception ex)
            {
                // Non-numeric text makes Convert.ToInt32 throw, and that ends up here and is
                // logged, not shown as a dialog.
                ErrorLog.CatchMessage(ex);
            }
        }      
        private void txtMa_dvcs_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_dvcs.RowResult == null)
                lbtenMa_dvcs.Text = "";
            else
            {
                // Language "V" shows ten_dvcs; any other value shows ten_dvcs2. The code compares
                // M_LAN exactly, without the trim and upper-casing used in the handler below.
                if (JalroTra.StartupBase.M_LAN == "V")
                    lbtenMa_dvcs.Text = txtMa_dvcs.RowResult["ten_dvcs"].ToString();
                else
                    lbtenMa_dvcs.Text = txtMa_dvcs.RowResult["ten_dvcs2"].ToString();
            }
        }

        private void AutoCompleteTexBox_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // One handler serves several lookup boxes and chooses the label to fill by the
            // sender's control name.
            JalroTra.AutoCompleteTextBox txtAutoCompleteTextBox = sender as JalroTra.AutoCompleteTextBox;

            switch (txtAutoCompleteTextBox.Name)
            {
                case "txtMaSP":
                    if (txtAutoCompleteTextBox.RowResult != null)
                    {
                        if (JalroTra.StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                            lblTenSP.Text = txtMaSP.RowResult["ten_vt"].ToString();
                        else
                            lblTenSP.Text = txtMaSP.RowResult["ten_vt2"].ToString();
                    }
                    else
                        lblTenSP.Text = "";
                    break;
                case "txtLenhSX":
                    // The production-order box shows the order's ngay_lkh date as dd-MM-yyyy, not
                    // a name, and is cleared first when no row matches.
                    lblTenLenhSX.Text = "";
                    if (txtAutoCompleteTextBox.RowResult != null)
                        lblTenLenhSX.Text = string.Format("{0:dd-MM-yyyy}", txtAutoCompleteTextBox.RowResult["ngay_lkh"]);                    
                    break;
                case "txtma_bpht":
                    if (txtAutoCompleteTextBox.RowResult != null)
                    {
                        if (JalroTra.StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                            lbTenBPHT.Text = txtma_bpht.RowResult["ten_bpht"].ToString();
                        else
                            lbTenBPHT.Text = txtma_bpht.RowResult["ten_bpht2"].ToString();
                    }
                    else
                        lbTenBPHT.Text = "";
                    break;
                // Any other box sharing this handler changes no label.
                default:
                    break;
            }
        }

    }
}
