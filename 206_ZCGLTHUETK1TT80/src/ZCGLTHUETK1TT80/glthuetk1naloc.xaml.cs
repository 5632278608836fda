/*
 * A WPF dialog that collects a from and to accounting period within one year, a unit code and a
 * grid search filter. On OK, CheckValid runs and, if it passes, the two periods are stored as
 * system variables before the window hides. ShowDialog blocks, then reports whether that OK path
 * succeeded. Lost-focus handlers read year and period values from the first row of the bound
 * DataTable and fill the start and end date boxes for each period. On load, the two period
 * handlers run once, so the date boxes are filled before focus moves to the first period box.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using Infragistics.Windows.Editors;
using DalnoLio;
using SmLib4;
using SmReport4;

namespace Zcglthuetk1TT80
{
    /// <summary>
    /// Interaction logic for glthuetk1naloc.xaml
    /// </summary>
    public partial class Glthuetk1nALoc : FormFilter, IComponentConnector
    {
        private SmLib4.SM.FormBrowse.FormBrowse oBrowse;
        static object[] arraySeletedCells;
        /// <summary>
        /// Set to true only when OK passes validation, and it is read by ShowDialog after the modal
        /// loop ends. Nothing here sets it back to false.
        /// </summary>
        bool   bResult = false;

        public Glthuetk1nALoc()
        {
            InitializeComponent();
        }

        public string AdvanceFilter
        {
            get
            {
                // The SQL filter is rebuilt from the grid's current criteria on every read, and
                // only its first entry is returned.
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                int nPeriod1, nPeriod2;
                nPeriod1 = (int)txtPeriod1.nValue;
                nPeriod2 = (int)txtPeriod2.nValue;
                
                // The window is hidden rather than closed, so its controls and AdvanceFilter can
                // still be read afterwards.
                StartupBase.SysObj.SetSysvar("M_THANG1", nPeriod1);
                StartupBase.SysObj.SetSysvar("M_THANG2", nPeriod2);
                bResult = true;
                Hide();
            }

        }

        /// <summary>
        /// Kiểm tra tinhs hợp lệ
        /// </summary>
        private bool CheckValid()
        {

            // input valid
            bool bIsValid = true;

            // get period of system year-month 
            int nSysYear = NgayTC.GetYearOfDate(StartUp.M_ngay_ct0);
            // The opening period and year come from the system opening date M_ngay_ct0, and no
            // period may start before them.
            int nSysPeriod = NgayTC.GetPeriodOfDate(StartUp.M_ngay_ct0);

            //*************** FROM  : kỳ từ, năm từ
            int nYear2 = System.Convert.ToInt16(txtYear2.Value);
            // Only the second year box is read, because both periods share that one year.
            int nPeriod1 = System.Convert.ToInt16(txtPeriod1.Value);

            if ((nPeriod1 == 0) && bIsValid)
            {

                ExMessageBox.Show(3125, "Kỳ từ 1 đến 12!", MessageBoxButton.OK,
                                    MessageBoxImage.Asterisk);
                bIsValid = false;
                txtPeriod1.Focus();
            }
            // Each check is gated on bIsValid, so only the first failure shows a message. For
            // example, with the opening period 4 in the same year, a period 3 is rejected here.
            if (bIsValid && nYear2 == nSysYear && nPeriod1 < nSysPeriod)
            {
                ExMessageBox.Show(3130, "Kỳ phải lớn hơn hoặc bằng kỳ mở sổ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                bIsValid = false;
                txtPeriod1.Focus();
            }
            if (bIsValid && (nYear2 == 0 || nYear2 < nSysYear))
            {
                ExMessageBox.Show(3135, "Năm phải lớn hơn hoặc bằng năm mở sổ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                bIsValid = false;
                txtYear2.Focus();
            }
            // This range check ignores bIsValid and returns at once. So a year of 1800 can show
            // message 3135 first, if the opening year is later, and then 4925.
            if (nYear2 < 1900 || nYear2 > 2078)
            {
                ExMessageBox.Show(4925, "Năm không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear2.Focus();
                return false;
            }
            //*************** TO   : kỳ đến, năm đến
            int nPeriod2 = System.Convert.ToInt16(txtPeriod2.Value);

            if ((nPeriod2 == 0) && bIsValid)
            {
                ExMessageBox.Show(3140, "Kỳ từ 1 đến 12!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                bIsValid = false;
                txtPeriod2.Focus();
            }
            if (bIsValid && nYear2 == nSysYear && nPeriod2 < nSysPeriod)
            {
                ExMessageBox.Show(3145, "Kỳ phải lớn hơn hoặc bằng kỳ mở sổ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                bIsValid = false;
                txtPeriod2.Focus();
            }
            // Both sides add the same nYear2 * 12, so this reduces to nPeriod2 < nPeriod1. For
            // example, periods 5 to 3 fail, because 3 < 5. It runs even after an earlier failure,
            // so it can show a second message.
            if ((nYear2 * 12 + nPeriod2) < (nYear2 * 12 + nPeriod1))
            {
                ExMessageBox.Show(3150, "Từ kỳ phải nhỏ hơn hoặc bằng đến kỳ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                bIsValid = false;
                txtYear2.Focus();
            }

            //--Kiem tra mã ĐVCS nhập có hợp lệ
            if (txtMaDVCS.Text != "" && !txtMaDVCS.CheckLostFocus())
            {
                ExMessageBox.Show(5610, "Mã ĐVCS không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaDVCS.IsFocus = true;
                bIsValid = false;
            }

            return bIsValid;
        }

        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        private void FrmGlthuetk1nALoc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.filterID = "Zcglthuetk1TT80";
            GridSearch.tableList = "ct00";

            // The handlers read neither sender nor e, so null arguments are enough to prime the
            // date boxes.
            txtPeriod1_LostFocus(null, null);
            txtPeriod2_LostFocus(null, null);

            // Background priority delays the focus call until the loaded work and layout have
            // finished.
            Dispatcher.BeginInvoke(
                        DispatcherPriority.Background,
                        new Action(() => { txtPeriod1.Focus(); }));

        }

        protected override bool IsEnterToPassObject(object sender)
        {

            // XamComboEditor controls make this return true without consulting the base class.
            if (sender is XamComboEditor) return true;
            else return base.IsEnterToPassObject(sender);

        }

        #region Date Textbox event

        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            var control = sender as NumericTextBox;
            // Assumes the handler is attached only to NumericTextBox controls, since a failed cast
            // leaves control null.
            control.SelectAll();
        }

        private void txtPeriod1_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtPeriod1.IsValueValid)
            {
                // The values come from row 0 of the DataContext table, not from the textbox
                // itself, so this relies on the binding having already written the new value back.
                DataTable dt = this.DataContext as DataTable;
                int nam1 = (int)dt.Rows[0]["nam2"];
                int ky1 = (int)dt.Rows[0]["ky1"];


                // Period boundaries are worked out by NgayTC from the shared year nam2 and period
                // ky1.
                txtNgay_ct11.Value = NgayTC.StartOfPeriod(nam1, ky1);
                txtNgay_ct12.Value = NgayTC.EndOfPeriod(nam1, ky1);
            }
        }

        private void txtPeriod2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtPeriod2.IsValueValid)
            {
                DataTable dt = this.DataContext as DataTable;
                int nam2 = (int)dt.Rows[0]["nam2"];
                int ky2 = (int)dt.Rows[0]["ky2"];

                txtNgay_ct21.Value = NgayTC.StartOfPeriod(nam2, ky2);
                txtNgay_ct22.Value = NgayTC.EndOfPeriod(nam2, ky2);

            }
        }


        private void txtYear2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtYear2.IsValueValid)
            {
                DataTable dt = this.DataContext as DataTable;
                int nam2 = (int)dt.Rows[0]["nam2"];
                int ky1 = (int)dt.Rows[0]["ky1"];
                int ky2 = (int)dt.Rows[0]["ky2"];

                // Here the period number is used directly as the calendar month. For example, year
                // 2024 with ky1 = 2 gives 1 Feb 2024 to 29 Feb 2024, since the first day of the
                // next month minus one day lands on the leap day.
                txtNgay_ct11.Value = new DateTime(nam2, ky1, 1);
                txtNgay_ct12.Value = new DateTime(nam2, ky1, 1).AddMonths(1).AddDays(-1);

                txtNgay_ct21.Value = new DateTime(nam2, ky2, 1);
                txtNgay_ct22.Value = new DateTime(nam2, ky2, 1).AddMonths(1).AddDays(-1);

            }
        }

        #endregion

    }
}
