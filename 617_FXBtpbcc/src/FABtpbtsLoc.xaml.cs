/*
 * A WPF filter dialog that collects a year, a period range, a unit code and optional item and
 * department code prefixes before an allocation calculation. The form works on a one-row DataTable
 * held in its DataContext. Focus handlers keep the derived start and end dates and the display
 * names in step as the user edits. The OK handler validates input in a fixed order, counts
 * existing rows in v_ctpbcc for the same range, and asks before closing with DialogResult true.
 * Name labels read the M_LAN option: "V" picks the first name column, any other value the second.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Data;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Controls;
using JalroTra;
using LorlaNor;
using System.Data.SqlClient;
using System.Windows.Input;

namespace FXBtpbcc
{
    #region Utils
    #endregion
    public partial class FABtpbtsLoc : SmReport.FormFilter
    {
        #region Property
        /// <summary>
        /// Start and end dates of the first selected period, set only by the OK handler while it
        /// validates the period.
        /// </summary>
        private DateTime _ngay_ct1, _ngay_ct2;

        #endregion Property

        #region Constructor
        public FABtpbtsLoc()
        {
            InitializeComponent();
            // BindingSysObj is the system object passed to the recalculation confirmation box in
            // the OK handler.
            BindingSysObj = StartUp.SysObj;
        }
        #endregion Constructor

        #region Method

        #endregion Method

        #region Event

        #region ConfirmGridView

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            var data = this.DataContext as DataTable;
            int ky = (int)data.Rows[0]["ky"];
            int nam = (int)data.Rows[0]["nam"];
            // TryParse always assigns its out value, so ky and nam end up taken from the text
            // boxes, and text that fails to parse becomes 0, which the checks below reject.
            int.TryParse(txtKy.nValue.ToString(), out ky);
            int.TryParse(txtYear.nValue.ToString(), out nam);
            // Only zero is rejected here; a period above the valid range is caught when
            // StartOfPeriod or EndOfPeriod throws further down.
            if (ky == 0)
            {
                ExMessageBox.Show(340, StartUp.SysObj, "Kỳ từ 1 đến 12!",
                    "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtKy.Focus();
                return;
            }
            if (txtKy.nValue > txtKy2.nValue)
            {
                ExMessageBox.Show(777, StartUp.SysObj, "Từ kỳ đến kỳ không hợp lệ!",
                    "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtKy.Focus();
                return;
            } 
            // The year must lie between 1900 and 2079 inclusive.
            if (txtYear.nValue < (decimal)1900 || txtYear.nValue > (decimal)2079)
            {
                ExMessageBox.Show(345, StartUp.SysObj, "Năm không hợp lệ!",
                    "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtYear.Focus();
                return;
            }
            // The year may not be earlier than the year of the opening date StartUp.M_ngay_ct0.
            if (nam == 0 || nam < NgayTC.GetYearOfDate(StartUp.M_ngay_ct0))
            {
                ExMessageBox.Show(350, StartUp.SysObj, "Năm phải lớn hơn năm hoặc bằng năm của kỳ mở sổ!",
                    "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtYear.Focus();
                return;
            }
            // StartOfPeriod and EndOfPeriod throw for a year and period pair they cannot map to
            // dates; the catch turns that into a message and keeps the dialog open.
            try
            {
                _ngay_ct1 = NgayTC.StartOfPeriod(nam, ky);
                _ngay_ct2 = NgayTC.EndOfPeriod(nam, ky);
            }
            catch (Exception)
            {
                ExMessageBox.Show(355, StartUp.SysObj, "Kỳ khấu hao không hợp lệ!",
                    "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtKy.Focus();
                return;
            }
            // The first selected period may not begin before the start date derived from the
            // opening date.
            if (_ngay_ct1 < NgayTC.GetStartDate(StartUp.M_ngay_ct0))
            {
                ExMessageBox.Show(360, StartUp.SysObj,
                    string.Format("Kỳ phải lớn hơn hoặc bằng kỳ [{0}] năm [{1}]!",
                    NgayTC.GetPeriodOfDate(StartUp.M_ngay_ct0), NgayTC.GetYearOfDate(StartUp.M_ngay_ct0)),
                    "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtYear.Focus();
                return;
            }
            if (string.IsNullOrEmpty(txtMa_dvcs.Text.Trim()))
            {
                ExMessageBox.Show(361, StartUp.SysObj,
                     string.Format("Mã ĐVCS không được trống!",
                     NgayTC.GetPeriodOfDate(StartUp.M_ngay_ct0), NgayTC.GetYearOfDate(StartUp.M_ngay_ct0)),
                     "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtMa_dvcs.IsFocus = true;
                return;
            }
            // Each code filter is a prefix match (value + '%'), so an empty item or department
            // code matches every row; the unit code is required above.
            SqlCommand cmd = new SqlCommand("SELECT COUNT(1) FROM v_ctpbcc WHERE nam = @Nam and (ky BETWEEN @Ky AND @Ky2) AND ma_cc_me LIKE @ma_cc_me + '%' AND ma_bpcc LIKE @ma_bpcc + '%' AND ma_dvcs LIKE @Ma_dvcs + '%'");
            cmd.Parameters.Add("@Nam", SqlDbType.Int).Value = txtYear.nValue;
            cmd.Parameters.Add("@Ky", SqlDbType.Int).Value = txtKy.nValue;
            cmd.Parameters.Add("@Ky2", SqlDbType.Int).Value = txtKy2.nValue;
            cmd.Parameters.Add("@ma_cc_me", SqlDbType.VarChar).Value = txtMa_ts.Text.Trim();
            cmd.Parameters.Add("@ma_bpcc", SqlDbType.VarChar).Value = txtMa_bpts.Text.Trim();
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = txtMa_dvcs.Text.Trim();
            decimal count = 0;
            // The scalar is converted to text and parsed, and a value that does not parse leaves
            // count at 0, so no confirmation is asked.
            decimal.TryParse(StartUp.SysObj.ExcuteScalar(cmd).ToString(), out count);
            if (count > 0)
            {
                // The default answer is No; choosing No returns without setting DialogResult, so
                // the dialog stays open.
                bool yes = ExMessageBox.Show(1165, BindingSysObj, string.Format("Đã tính phân bổ, có tính lại không?"), "Tinh khau hao tai san", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.Yes;
                if (!yes)
                {
                    return;
                }
            }
            // The unit code is written back untrimmed, even though the checks and the query used
            // the trimmed text.
            data.Rows[0]["ma_dvcs"] = txtMa_dvcs.Text;
            DialogResult = true;
        }
        #endregion ConfirmGridView
        #region ExtTab

        #endregion ExtTab

        #region FormLoad
        private void FrmFABtpbtsLoc_Loaded(object sender, RoutedEventArgs e)
        {
            txtMa_dvcs.SearchInit();
            // SearchInit runs before RowResult is read, so the unit name can be shown as soon as
            // the form loads; with no match the label is cleared.
            lblTenDVCS.Text = txtMa_dvcs.RowResult == null ? "" : StartUp.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMa_dvcs.RowResult["ten_dvcs"].ToString() : txtMa_dvcs.RowResult["ten_dvcs2"].ToString();
            txtYear.Focus();
        }
        #endregion FormLoad

        /// <summary>
        /// Selecting all on focus lets typed digits replace the old period instead of adding to it.
        /// </summary>
        private void txtKy_GotFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as NumericTextBox;
            tb.SelectAll();
        }

        /// <summary>
        /// The dates come from the bound row, not the text boxes: ngay_ct1 is the start of period
        /// ky and ngay_ct2 the end of period ky2. A zero year or start period clears both date
        /// boxes.
        /// </summary>
        private void txtKy_LostFocus(object sender, RoutedEventArgs e)
        {
            var data = this.DataContext as DataTable;
            int nam = (int)data.Rows[0]["nam"];
            int ky = (int)data.Rows[0]["ky"];
            int ky2 = (int)data.Rows[0]["ky2"];
            if (nam == 0 || ky == 0)
            {
                txtNgay_ct1.Text = "";
                txtNgay_ct2.Text = "";
                return;
            }
            try
            {
                data.Rows[0]["ngay_ct1"] = NgayTC.StartOfPeriod(nam, ky);
                data.Rows[0]["ngay_ct2"] = NgayTC.EndOfPeriod(nam, ky2);
            }
            catch (Exception)
            {
                // An out-of-range period leaves the date boxes empty instead of throwing.
                txtNgay_ct1.Text = "";
                txtNgay_ct2.Text = "";
            }
        }


        private void txtMa_dvcs_LostFocus(object sender, RoutedEventArgs e)
        {
            lblTenDVCS.Text = txtMa_dvcs.RowResult == null ? "" : StartUp.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMa_dvcs.RowResult["ten_dvcs"].ToString() : txtMa_dvcs.RowResult["ten_dvcs2"].ToString();
        }

        /// <summary>
        /// Refreshes the department name from ten_bpts or ten_bpts2 before focus leaves, and clears
        /// it when no code matched.
        /// </summary>
        private void txtbpts_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {

            lblTen_bpts.Text = txtMa_bpts.RowResult == null ? "" : StartUp.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMa_bpts.RowResult["ten_bpts"].ToString() : txtMa_bpts.RowResult["ten_bpts2"].ToString();
        }

        /// <summary>
        /// Refreshes the item name from ten_cc or ten_cc2 in the same way, and clears it when no
        /// code matched.
        /// </summary>
        private void txtMa_ts_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblTen_ts.Text = txtMa_ts.RowResult == null ? "" : StartUp.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMa_ts.RowResult["ten_cc"].ToString() : txtMa_ts.RowResult["ten_cc2"].ToString();
        }

        #endregion Event

       

        #region Check for Save
        #endregion Check for Save
    }
}
