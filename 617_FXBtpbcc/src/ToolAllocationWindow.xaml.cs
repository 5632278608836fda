/*
 * A WPF filter dialog that collects a period number, a year and a unit code, checks them, and
 * writes the unit code back into the first row of the DataTable used as its DataContext. On load
 * it limits the description box to the ct00 "dien_giai" column length and fills it with a
 * language-dependent depreciation-entry text. Leaving the period box shows the period's start and
 * end dates. The OK handler runs its checks in order, sets StartUp.ngay_loc, and closes with
 * DialogResult true only when every check passes.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using System.Windows.Input;
using LordeVik;
using LorlaNor;
using SmReport;

namespace FXBtpbcc
{
    /// <summary>
    /// Interaction logic for ToolAllocationWindow.xaml
    /// </summary>
    public partial class ToolAllocationWindow : FormFilter
    {
        public ToolAllocationWindow()
        {
            InitializeComponent();
        }

        #region Prop

        /// <summary>
        /// Start date of the chosen period as dd-MM-yyyy text; it defaults to an empty string and
        /// is set only by the OK handler.
        /// </summary>
        public string sNgay_Ct1
        {
            get { return (string) GetValue(sNgay_Ct1Property); }
            set { SetValue(sNgay_Ct1Property, value); }
        }

        public static readonly DependencyProperty sNgay_Ct1Property =
            DependencyProperty.Register("sNgay_Ct1", typeof (string), typeof (ToolAllocationWindow), new UIPropertyMetadata(""));

        public string sNgay_Ct2
        {
            get { return (string) GetValue(sNgay_Ct2Property); }
            set { SetValue(sNgay_Ct2Property, value); }
        }

        public static readonly DependencyProperty sNgay_Ct2Property =
            DependencyProperty.Register("sNgay_Ct2", typeof (string), typeof (ToolAllocationWindow), new UIPropertyMetadata(""));

        #endregion

        #region var

        /// <summary>
        /// Period boundaries computed in the OK handler from Nam and Ky; they change only when both
        /// StartOfPeriod and EndOfPeriod return without throwing.
        /// </summary>
        private DateTime _ngay_ct1;
        private DateTime _ngay_ct2;

        #endregion

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {

            var source = DataContext as DataTable;
            // These row values are overwritten by the TryParse calls below, and a failed parse
            // leaves 0, which the next checks reject.
            int Ky = (int) source.Rows[0]["ky"];
            int Nam = (int) source.Rows[0]["nam"];
            int.TryParse(txtKy.nValue.ToString(), out Ky);
            int.TryParse(txtYear.nValue.ToString(), out Nam);

            // Only zero is caught here; a value such as 13 is caught by the try block instead,
            // because new DateTime(Nam, 13, 1) throws.
            if (Ky == 0)
            {
                ExMessageBox.Show(360, StartupBase.SysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtKy.Focus();
                return;
            }
            // This checks the text box value directly against an inclusive range of 1900 to 2079.
            if (txtYear.nValue < 1900 || txtYear.nValue > 2079)
            {
                ExMessageBox.Show(365, StartupBase.SysObj, "Năm không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtYear.Focus();
                return;
            }
            // The year may not be earlier than the year of M_ngay_ct0.
            if (Nam == 0 || Nam < NgayTC.GetYearOfDate(StartUp.M_ngay_ct0))
            {
                ExMessageBox.Show(370, StartupBase.SysObj, "Năm phải lớn hơn năm hoặc bằng năm của kỳ mở sổ!", "", MessageBoxButton.OK,
                                  MessageBoxImage.Information);
                txtYear.Focus();
                return;
            }
            try
            {
                _ngay_ct1 = NgayTC.StartOfPeriod(Nam, Ky);
                _ngay_ct2 = NgayTC.EndOfPeriod(Nam, Ky);

                sNgay_Ct1 = String.Format("{0:dd-MM-yyyy}", _ngay_ct1);
                sNgay_Ct2 = String.Format("{0:dd-MM-yyyy}", _ngay_ct2);

                // This is the first day of calendar month Ky; for example, Nam 2024 and Ky 3 give
                // 1 March 2024. It is set before the opening-period check, so it changes even when
                // that check then fails.
                StartUp.ngay_loc = new DateTime(Nam, Ky, 1);
            }
            catch (Exception)
            {
                //In thông báo lỗi
                ExMessageBox.Show(375, StartupBase.SysObj, "Kỳ khấu hao không hợp lệ!", "", MessageBoxButton.OK,
                                  MessageBoxImage.Information);
                txtKy.Focus();

                return;
            }
            // The chosen period must not start before the start date derived from M_ngay_ct0, and
            // the message names that opening period and year.
            if (_ngay_ct1 < NgayTC.GetStartDate(StartUp.M_ngay_ct0))
            {
                //In thông báo lỗi
                ExMessageBox.Show(380, StartupBase.SysObj,
                                  string.Format("Kỳ phải lớn hơn hoặc bằng kỳ [{0}] năm [{1}]!",
                                                NgayTC.GetPeriodOfDate(StartUp.M_ngay_ct0),
                                                NgayTC.GetYearOfDate(StartUp.M_ngay_ct0))
                                  , "", MessageBoxButton.OK,
                                  MessageBoxImage.Information);
                txtYear.Focus();
                return;
            }
            if (String.IsNullOrEmpty(txtMa_dvcs.Text.Trim()))
            {
                ExMessageBox.Show(415, StartupBase.SysObj, "Mã ĐVCS không được trống!", "", MessageBoxButton.OK,
                                  MessageBoxImage.Information);
                txtMa_dvcs.Focus();
                return;
            }
            // ma_dvcs is the only row field this handler writes, and only after every check has
            // passed.
            source.Rows[0]["ma_dvcs"] = txtMa_dvcs.Text;
            DialogResult = true;
        }

        private void FrmFXBtpbccLoc_Loaded(object sender, RoutedEventArgs e)
        {
            DataTable structTable = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, "ct00");
            txtDien_giai.MaxLength = ListFunc.GetLengthColumn(structTable, "dien_giai");
            
            // This uses txtKy.Text as it stands at load time; txtKy_LostFocus rewrites the text
            // when the period changes.
            txtDien_giai.Text = string.Format(StartupBase.SysObj.GetOption("M_LAN").ToString().Equals("V")
                                                  ? "Bút toán PB CCDC của kỳ {0}"
                                                  : "FX depreciation entry of period {0}", txtKy.Text);
            txtMa_dvcs.SearchInit();
            // The handler is called with null arguments so the unit name label matches the initial
            // code.
            txtMa_dvcs_PreviewLostFocus(null, null);
            txtYear.Focus();
        }

        private void txtKy_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting all the text on focus lets a new period number replace the old one as it
            // is typed.
            var Ky = sender as NumericTextBox;
            Ky.SelectAll();
        }

        private void txtKy_LostFocus(object sender, RoutedEventArgs e)
        {
            var source = DataContext as DataTable;
            // This reads the row's values, not the text boxes', so a zero year or period in the
            // row clears both date boxes.
            int Nam = (int) source.Rows[0]["nam"];
            int Ky = (int) source.Rows[0]["ky"];
            if (Nam == 0 || Ky == 0)
            {
                txtNgay_ct1.Text = "";
                txtNgay_ct2.Text = "";
                return;
            }
            DateTime NgayBD = NgayTC.StartOfPeriod(Nam, Ky);
            DateTime NgayKT = NgayTC.EndOfPeriod(Nam, Ky);

            // ToShortDateString follows the current culture, unlike the fixed dd-MM-yyyy format
            // used on OK.
            txtNgay_ct1.Text = NgayBD.ToShortDateString();
            txtNgay_ct2.Text = NgayKT.ToShortDateString();
            txtDien_giai.Text = string.Format(StartupBase.SysObj.GetOption("M_LAN").ToString().Equals("V")
                                                  ? "Bút toán PB CCDC của kỳ {0}"
                                                  : "FX depreciation entry of period {0}", Ky);
        }

        private void txtMa_dvcs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The label is empty when the lookup found no row; otherwise it shows ten_dvcs when
            // M_LAN is "V", or ten_dvcs2 for any other language.
            lblTen_Ma_dvcs.Text = txtMa_dvcs.RowResult == null
                                      ? ""
                                      : txtMa_dvcs.RowResult[
                                          (StartupBase.SysObj.GetOption("M_LAN").ToString().Equals("V"))
                                              ? "ten_dvcs"
                                              : "ten_dvcs2"].ToString();
        }

      
    }
}
