/*
 * Filter window where the user picks a period (month), a year and a unit code before the report
 * runs. StartUp fills its DataContext with a one-row table and gives it the system object and
 * itself as XuLy. The OK handler validates the inputs, stores the period in the M_THANG1 sysvar
 * and the report properties, and sets the result flag. On the first showing it only hides, and
 * StartUp then reads the controls. When it is reopened from the browse grid, OK also rebuilds and
 * reruns the query through XuLy. DateChanged keeps a label showing the start and end dates of the
 * chosen period.
 */
using System;
using JalroTra;
using SmReport;
using System.Data;
using Infragistics.Windows.Editors;
using System.Windows.Controls;
using System.Windows;
using Britevex.Windows;
using System.Threading;
using System.Windows.Threading;
using LorlaNor;

/// <summary>
/// PBNVL_tbLoc.xaml 的交互逻辑
/// </summary>
namespace Cosxlsx.BKSLSPNK
{
    public partial class PBCPK_tbLoc : FormFilter
    {
        /// <summary>
        /// The period start and end computed by DateChanged; the OK handler overwrites _ngay_ct1
        /// with the first day of the chosen month for the lock-date check.
        /// </summary>
        DateTime _ngay_ct1;
        DateTime _ngay_ct2;

        /// <summary>
        /// Set only after OK passes every check, and returned by this class's ShowDialog.
        /// </summary>
        bool bResult = false;

        string c;
        StartUp d;
        /// <summary>
        /// True on the first showing. StartUp sets it false when Ctrl+L reopens the window, so OK
        /// then refreshes the browse grid itself.
        /// </summary>
        public bool isFirstLoad = true;
       

        public PBCPK_tbLoc()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Holds the stored-procedure name that StartUp assigns from the command info.
        /// </summary>
        public string Procedure
        {
            get { return c; }
            set { c = value; }
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            DataTable m_DataRow = DataContext as DataTable;

            // The year is read twice. If TryParse on Value fails, nam1 becomes 0 and the zero
            // check below catches it.
            int ky1 = (int)txtPeriod1.nValue;
            int nam1 = (int)txtYear1.nValue;
            int.TryParse(this.txtYear1.Value.ToString(), out nam1);

            string so_the_ts = m_DataRow.Rows[0]["so_the_ts"].ToString().Trim() + "%";

            // A zero period or year shows the "period from 1 to 12" message and focuses the field
            // that is zero.
            if (ky1 == 0 || nam1 == 0)
            {
                ExMessageBox.Show(2325, StartupBase.SysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                
                if (ky1 == 0)
                    txtPeriod1.Focus();
                else if (nam1 == 0)
                    txtYear1.Focus();
            }
            else
            {
                try
                {
                    // The DateTime constructor throws for a month outside 1..12. For example,
                    // period 13 goes to the catch, shows the invalid-period message and returns.
                    _ngay_ct1 = new DateTime(nam1, ky1, 1);
                }
                catch (Exception er)
                {
                    ExMessageBox.Show(2330, StartupBase.SysObj, "Kỳ tính giá không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtPeriod1.Focus();
                    return;
                }

                /*kiem tra gia tri ma_dvcs*/
                if (string.IsNullOrEmpty(txtma_dvcs.Text.Trim()))
                {
                    ExMessageBox.Show(2066, StartupBase.SysObj, "Chưa vào mã đơn vị cơ sở!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtma_dvcs.IsFocus = true;
                    return;
                }

                // Months before the closing date are refused. For example, with M_NGAY_DONG_SO of
                // 30/06/2023, period 6/2023 gives 01/06/2023, which is earlier, so it is blocked.
                if (_ngay_ct1 < StartUp.M_NGAY_DONG_SO)
                {
                    ExMessageBox.Show(2340, StartupBase.SysObj, "Số liệu đã khóa sổ không thể phân bổ", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtYear1.Focus();
                    return;
                }

                StartUp.KeyFilter = "";

                // Saved so that the next load of this form and StartUp.Show prefill the same
                // period.
                BindingSysObj.SetSysvar("M_THANG1", ky1);

                Report.Properties["M_NAM"] = this.txtYear1.Value;
                Report.Properties["M_KY"] = this.txtPeriod1.Value;

                bResult = true;

                // Order matters: GenSql builds cmd from the current controls, and oBrowse_CTRL_R
                // then executes that cmd and rebinds the grid.
                if (!isFirstLoad)
                {
                    XuLy.GenSql();
                    XuLy.oBrowse_CTRL_R(null, null);
                }

                // Hide rather than Close. Hiding ends the modal ShowDialog, and StartUp reads the
                // controls afterwards and may show this same window again.
                Hide();
            }
        }

        public StartUp XuLy
        {
            get { return d; }
            set { d = value; }
        }

        // chọn xử lý báo cáo
        public bool ShowDialog()
        {
            // This hides the base method rather than overriding it, so callers get bResult only
            // through a PBCPK_tbLoc reference.
            base.ShowDialog();
            return bResult;
        }

        private void FrmPelmetroLoc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "Cosxlsx-cdspdd";

            // Language "V" uses the bar column passed through Cat_Dau; any other language uses
            // bar2.
            this.Title = (StartupBase.SysObj.GetOption("M_LAN")).ToString() == "V" ?
                SysFunc.Cat_Dau(StartUp.drCommandInfo["bar"].ToString()) :
                StartUp.drCommandInfo["bar2"].ToString();

            int ky = DateTime.Now.Month;

            // The period comes from the stored M_THANG1 sysvar. The year is always set to the
            // current year.
            int.TryParse(BindingSysObj.GetSysVar("M_THANG1").ToString(), out ky);
            this.txtPeriod1.Value = ky;
            this.txtYear1.Value = DateTime.Now.Year;
          
            txtYear1.Focus();

            // call datechanging trigger
            DateChanged();

        }

        /// <summary>
        /// Treats any XamComboEditor as an Enter-to-pass control; other controls follow the base
        /// rule.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is XamComboEditor)
                return true;
            return base.IsEnterToPassObject(sender);
        }

        private void txt_LostFocus(object sender, RoutedEventArgs e)
        {
            DateChanged();
        }

        /// <summary>
        /// Recomputes the period label. It runs on load, on lost focus and on every value change of
        /// the period or year fields.
        /// </summary>
        private void DateChanged()
        {
            DataTable m_DataRow = DataContext as DataTable;

            int ky1 = 0;
            int nam1 = 0;

            if (int.TryParse(txtPeriod1.nValue.ToString(), out ky1)
                && int.TryParse(txtYear1.nValue.ToString(), out nam1))
            {

                string so_the_ts = m_DataRow.Rows[0]["so_the_ts"].ToString().Trim() + "%";

                // A month outside 1..12 or a year before 1900 returns early and leaves the label
                // as it was.
                if (!(ky1 > 0 && ky1 <= 12 && nam1 >= 1900)) return;
                try
                {
                    _ngay_ct1 = LorlaNor.NgayTC.StartOfPeriod(nam1, ky1);
                    _ngay_ct2 = LorlaNor.NgayTC.EndOfPeriod(nam1, ky1);
                }
                catch (Exception er) { return; }
                // Takes the first 10 characters of each culture-formatted date. For example,
                // "01/03/2024 00:00:00" becomes "01/03/2024".
                lblNgay_ct1.Text =
                    _ngay_ct1.ToString(System.Threading.Thread.CurrentThread.CurrentCulture).Substring(0, 10)
                    + " -> " +
                      _ngay_ct2.ToString(System.Threading.Thread.CurrentThread.CurrentCulture).Substring(0, 10);
            }
        }

        private void txtGotFocus(object sender, RoutedEventArgs e)
        {
            (sender as XamMaskedEditor).SelectAll();
        }

        private void txtDk_cl_LostFocus(object sender, RoutedEventArgs e)
        {
            // An emptied masked box is refilled with the first character of its input mask.
            MaskedTextBox t = sender as MaskedTextBox;
            if (t.Text.Trim() == "")
                t.Text = t.InputMask.Substring(0, 1);
        }

        private void txtTinh_giatb_LostFocus(object sender, RoutedEventArgs e)
        {
            MaskedTextBox t = sender as MaskedTextBox;
            // Same refill rule as txtDk_cl_LostFocus.
            if (t.Text.Trim() == "")
                t.Text = t.InputMask.Substring(0, 1);
        }

        private void txtSo_the_ts_LostFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox t = sender as AutoCompleteTextBox;
            if (t.RowResult != null)
            {

            }
        }

        /// <summary>
        /// Selecting everything on focus lets a typed period or year replace the old value.
        /// </summary>
        private void txtNamKy_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }


        private void txtNamKy_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Keeps the label in step while typing, not only on lost focus.
            DateChanged();
        }

        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
