/*
 * Filter dialog that collects a year, a period (Ky) and a unit code for StartUp. Its ShowDialog
 * returns a flag that only the OK handler sets. The handler first checks the year against the
 * book-opening year, then that the period is a valid month, then the period start against the
 * book-closing date. On success it saves the period to M_THANG1 and hides itself. Changing Ky
 * rewrites the dates in the bound filter row.
 */
using System;
using System.Data;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using DalnoLio;

namespace TncnTinh
{
    /// <summary>
    /// Interaction logic for TncnTinhLoc.xaml
    /// </summary>
    public partial class TncnTinhLoc : SmReport4.FormFilter
    {
        public TncnTinhLoc()
        {
            InitializeComponent();

            // The culture's short date pattern with '/' swapped for the first character of the
            // culture's separator, e.g. "M/d/yyyy" with "-" becomes "M-d-yyyy".
            txtNgay_ct1.Format =
                    Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern.Replace
                        ('/',
                         Thread.CurrentThread.CurrentCulture.DateTimeFormat.DateSeparator[0]);
            txtNgay_ct2.Format =
                Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern.Replace
                        ('/',
                         Thread.CurrentThread.CurrentCulture.DateTimeFormat.DateSeparator[0]);
        }

        private bool bIsOK = false;

        /// <summary>
        /// Hides the base ShowDialog so the caller gets bIsOK rather than the window's own result.
        /// </summary>
        public new bool ShowDialog()
        {
            base.ShowDialog();
            return bIsOK;
        }

        public int Year
        {
            get { return (int) txtYear.nValue; }
            set { txtYear.nValue = value; }
        }

        public int Ky
        {
            get { return (int) txtKy.nValue; }
            set { txtKy.nValue = value; }
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
          // A zero year returns silently and leaves the dialog open.
          if(Year == 0) return;
          DateTime minDateTime = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");

          if(Year < minDateTime.Year)
          {
              ExMessageBox.Show(2105, StartupBase.SysObj, "Năm phải lớn hơn hoặc bằng năm của kỳ mở sổ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
              txtYear.Focus();
              return;
          }

            DateTime dtNgayKy;
            try
            {
                // Throws for Ky outside 1 to 12, e.g. 13, and the catch turns that into a
                // rejection of the period.
                dtNgayKy = new DateTime(Year, Ky, 1);
            }
            catch (Exception)
            {
                ExMessageBox.Show(2330, StartupBase.SysObj, "Kỳ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear.Focus();
                return;
            }

            // Compares the period's first day: if the closing date is the last day of March,
            // period 3 starts on 1 March and is refused, while period 4 is accepted.
            if (dtNgayKy < StartUp.M_NGAY_DONG_SO)
            {
                ExMessageBox.Show(2340, StartupBase.SysObj, "Số liệu đã khóa sổ không thể tính thuế!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear.Focus();
                return;
            }
            
            // StartUp reads M_THANG1 before it shows this dialog.
            BindingSysObj.SetSysvar("M_THANG1", Ky);
            bIsOK = true;
            // Hide rather than Close keeps Year, Ky and M_MA_DVCS readable; StartUp closes the
            // window at the end.
            Hide();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Defaults an empty or zero period to 1.
            if (txtKy.nValue == 0) txtKy.Value = 1;
            txtYear.Focus();
            txtYear.SelectAll();
            txtMa_dvcs.SearchInit();
            if (txtMa_dvcs.RowResult != null)
            {
                if (StartupBase.M_LAN == "V")
                    txtTen_dvcs.Text = txtMa_dvcs.RowResult["ten_dvcs"].ToString();
                else
                    txtTen_dvcs.Text = txtMa_dvcs.RowResult["ten_dvcs2"].ToString();
            }
        }

        private void txtKy_GotFocus(object sender, RoutedEventArgs e)
        {
            var txt = sender as NumericTextBox;
            txt.SelectAll();
        }
        private void txtMa_dvcs_LostFocus(object sender, RoutedEventArgs e)
        {
            var txt = sender as AutoCompleteTextBox;
            // No matching unit clears the name so a stale one is not shown.
            if (txt.RowResult == null) txtTen_dvcs.Text = "";
            else
                try
                {
                    if (txt.RowResult != null)
                    {
                        if (StartupBase.M_LAN == "V")
                            txtTen_dvcs.Text = txt.RowResult["ten_dvcs"].ToString();
                        else
                            txtTen_dvcs.Text = txt.RowResult["ten_dvcs2"].ToString();
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex.Message);
                }
        }

        private void txtYear_GotFocus(object sender, RoutedEventArgs e)
        {
            txtYear.SelectAll();
        }

        private void txtKy_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (txtKy.nValue == 0) return;
            var dt = DataContext as DataTable;
            try
            {
                // Rebuilds the bound row's first and last day from both boxes' text, e.g. Ky 2
                // gives February's 1st and last day; parse errors or an invalid month land in the
                // empty catch and keep the previous dates.
                var ngay_ct1 = new DateTime(int.Parse(txtYear.Text.ToString()), int.Parse(txtKy.Text.Trim()), 1);
                var ngay_ct2 =
                    new DateTime(int.Parse(txtYear.Text.ToString()), int.Parse(txtKy.Text.Trim()),
                                 DateTime.DaysInMonth(int.Parse(txtYear.Text.ToString()), int.Parse(txtKy.Text.Trim())));
                dt.Rows[0]["ngay_ct1"] = ngay_ct1;
                dt.Rows[0]["ngay_ct2"] = ngay_ct2;
            }
            catch (Exception)
            {
            }
        }
    }
}
