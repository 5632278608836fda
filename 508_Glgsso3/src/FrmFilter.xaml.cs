/*
 * This is the filter form for a report. On load, both year boxes get the current calendar year and
 * both period boxes get the month values StartUp holds, and each pair is shown as a date-range
 * preview. Leaving a year or period box recomputes that preview through strText, or clears it when
 * either value is "0". On OK, CheckValid rejects a zero period. If both periods pass, they are
 * stored as the system variables M_THANG1/M_THANG2, the form hides, and StartUp.CallReport
 * receives the date fields, the voucher-number range, the source-document text, the unit code and
 * the chosen template.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using System.Data.SqlClient;

using Infragistics.Windows.Editors;
using Sm;

namespace Glgsso3
{
    public partial class FrmFilter : SmReport.FormFilter
    {
        #region Khai báo biến
        //--------------------------------------------------------
        private int NowYear;
        /// <summary>
        /// These hold the document date range read from txtngay_ct1/txtngay_ct2 on OK; it is this
        /// range, not the periods, that goes to CallReport.
        /// </summary>
        public DateTime ngay_ct1, ngay_ct2;
        /// <summary>
        /// Starts true and is forwarded unchanged to CallReport; nothing in this form changes it.
        /// </summary>
        public bool isFirstLoad = true;
        //--------------------------------------------------------
        #endregion

        #region Khởi tạo Form
        /// <summary>
        /// Khởi tạo Form
        /// </summary>
        public FrmFilter()
        {
            InitializeComponent();
            this.BindingSysObj = JalroTra.StartupBase.SysObj;
            this.DisplayLanguage = JalroTra.StartupBase.M_LAN;
        }
        #endregion

        #region Sự kiện load form
        /// <summary>
        /// Sự kiện load form
        /// </summary>
        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            // Uses the machine clock's year. CheckValid declares its own local NowYear, derived
            // from StartUp.M_ngay_ct0, which hides this field.
            NowYear = DateTime.Now.Year;
            txtYear1.Value = NowYear;
            txtYear2.Value = NowYear;
            txtPeriod1.Value = StartUp.M_THANG1;
            txtPeriod2.Value = StartUp.M_THANG2;

            // The previews are computed once here; after load only the LostFocus handlers refresh
            // them.
            txtPeriod11.Text = strText(txtYear1.Value, txtPeriod1.Value);
            txtPeriod21.Text = strText(txtYear2.Value, txtPeriod2.Value);

            // GridSearch gets the same system object and table list that StartUp uses.
            GridSearch.SysObj = JalroTra.StartupBase.SysObj;
            GridSearch.tableList = StartUp.TableList;
            txtngay_ct1.Focus();
        }

        #endregion

        #region Sự kiện bấm vào nút đồng ý
        /// <summary>
        /// Sự kiện bấm vào nút đồng ý
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                // The chosen periods are saved as system variables only after validation succeeds,
                // and before the report is called.
                BindingSysObj.SetSysvar("M_THANG1", txtPeriod1.Value);
                BindingSysObj.SetSysvar("M_THANG2", txtPeriod2.Value);

                int Nam1 = Convert.ToInt16(txtYear1.Value);
                int Nam2 = Convert.ToInt16(txtYear2.Value);
                int Thang1 = Convert.ToInt16(txtPeriod1.Value);
                int Thang2 = Convert.ToInt16(txtPeriod2.Value);


                ngay_ct1 = txtngay_ct1.dValue;
                ngay_ct2 = txtngay_ct2.dValue;
                // Hide, rather than Close, keeps this instance and its public date fields alive
                // while CallReport runs.
                this.Hide();
                // All text arguments are trimmed; an empty field is passed as an empty string.
                StartUp.CallReport(isFirstLoad, ngay_ct1, ngay_ct2, txtTu_so_CTGS.Text.Trim(), txtDen_so_CTGS.Text.Trim(), txtCt_goc.Text.Trim(), txtma_dvcs.Text.Trim(), cbmau_bc.Value.ToString().Trim());
            }
        }
        #endregion

        #region Sự kiện LostFocus cho TextBox từ
        /// <summary>
        /// Sự kiện LostFocus cho TextBox từ
        /// </summary>
        private void txtPeriod1_LostFocus(object sender, RoutedEventArgs e)
        {

            // LostFocus is a routed event that can bubble up from inner parts of the editor. The
            // IsFocusWithin test skips the refresh while focus is still inside this control. A
            // value of "0" in either the period or the year blanks the preview.
            if (!txtPeriod1.IsFocusWithin)
                if (Convert.ToString(txtPeriod1.Value) == "0" || Convert.ToString(txtYear1.Value) == "0")

                    txtPeriod11.Text = ""; else
                    txtPeriod11.Text = strText(txtYear1.Value, txtPeriod1.Value);
        }
        #endregion

        #region Chuỗi ngày đầu kỳ -> ngày cuối kỳ
        /// <summary>
        /// Một là tìm ngày đầu kỳ, hai là tìm ngày cuối kỳ 
        /// </summary>
        private string strText(object year, object month)
        {
            // An empty month or year yields the placeholder text. Otherwise the period's first and
            // last days come from NgayTC and are joined as "start -> end", in the current
            // culture's short date format.
            String tempStr = "";
            if ((Convert.ToString(month) == "") || (Convert.ToString(year) == "")) { tempStr = " - -  ->  - - "; }
            else
            {
                DateTime tu_ngay = LorlaNor.NgayTC.StartOfPeriod(Convert.ToInt32(year), Convert.ToInt32(month));
                DateTime den_ngay = LorlaNor.NgayTC.EndOfPeriod(Convert.ToInt32(year), Convert.ToInt32(month));
                tempStr = tu_ngay.ToShortDateString() + " -> " + den_ngay.ToShortDateString();
            }
            return tempStr;
        }
        #endregion

        #region Sự kiện LostFocus cho TextBox đến
        /// <summary>
        /// Sự kiện LostFocus cho TextBox đến
        /// </summary>
        private void txtPeriod2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!txtPeriod2.IsFocusWithin)
                if (Convert.ToString(txtPeriod2.Value)=="0"||Convert.ToString(txtYear2.Value)=="0")
                txtPeriod21.Text = "";else
                txtPeriod21.Text = strText(txtYear2.Value, txtPeriod2.Value);
        }
        #endregion

        #region Check valid
        /// <summary>
        /// Check valid
        /// </summary>
        private bool CheckValid()
        {
            // isValid makes the second check run only when the first passed, so at most one
            // message appears and focus lands on the first bad box.
            bool isValid = true;
            // Kiểm tra  lại khai báo kỳ
            int NowYear = LorlaNor.NgayTC.GetYearOfDate(StartUp.M_ngay_ct0);
            int NowPeriod = LorlaNor.NgayTC.GetPeriodOfDate(StartUp.M_ngay_ct0);
            int Nam1 = Convert.ToInt16(txtYear1.Value);
            int Thang1 = Convert.ToInt16(txtPeriod1.Value);
            // A period of 0 shows message 1255 and sends focus back to the starting period.
            if ((Thang1 == 0) && (isValid))
            {
                ExMessageBox.Show(1255, BindingSysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                isValid = false;
                txtPeriod1.Focus();
            }
            int Nam2 = Convert.ToInt16(txtYear2.Value);
            int Thang2 = Convert.ToInt16(txtPeriod2.Value);

            // The ending period gets the same zero test, using message 1270.
            if ((Thang2 == 0) && (isValid))
            {
                ExMessageBox.Show(1270, BindingSysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                isValid = false;
                txtPeriod2.Focus();
            }
            return isValid;

        }
        #endregion

        #region Sự kiện thoát khỏi năm
        /// <summary>
        /// Sự kiện thoát khỏi năm 
        /// </summary>
        private void txtYear1_LostFocus(object sender, RoutedEventArgs e)
        {
            // Mirrors the period handler, so changing either the year or the period refreshes the
            // same preview.
            if (!txtYear1.IsFocusWithin)
                if (Convert.ToString(txtPeriod1.Value) == "0" || Convert.ToString(txtYear1.Value) == "0")
                    txtPeriod11.Text = ""; else
                    txtPeriod11.Text = strText(txtYear1.Value, txtPeriod1.Value);
        }

        private void txtYear2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!txtYear2.IsFocusWithin)
                if (Convert.ToString(txtPeriod2.Value) == "0" || Convert.ToString(txtYear2.Value) == "0")
                    txtPeriod21.Text = ""; else
                    txtPeriod21.Text = strText(txtYear2.Value, txtPeriod2.Value);
        }
        #endregion

        #region Select All
        /// <summary>
        /// Select All
        /// </summary>
        private void txtYear1_GotFocus(object sender, RoutedEventArgs e)
        {
            SelectAll(sender);
        }

        private void txtPeriod1_GotFocus(object sender, RoutedEventArgs e)
        {
            SelectAll(sender);
        }

        /// <summary>
        /// All four GotFocus handlers route here. The cast assumes the sender is a NumericTextBox,
        /// and selecting everything lets typed input replace the old value.
        /// </summary>
        private void SelectAll(object sender)
        {
            var tb = sender as JalroTra.NumericTextBox;
            tb.SelectAll();

        }

        private void txtYear2_GotFocus(object sender, RoutedEventArgs e)
        {
            SelectAll(sender);
        }

        private void txtPeriod2_GotFocus(object sender, RoutedEventArgs e)
        {
            SelectAll(sender);
        }

        #endregion
    }
}
