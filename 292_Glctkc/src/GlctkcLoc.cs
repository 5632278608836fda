/*
 * Filter dialog for a year, a range of periods and a unit code, reading the values straight from
 * the numeric boxes. Loading puts the system's unit code in the box, shows its name, and shows the
 * range's dates in two labels. OK validates the input and hides the window rather than closing it;
 * ShowDialog then returns whether validation passed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using Sm;
using SysLib;
using LorlaNor;
using SmErrorLib;
using SmReport;


namespace Glctkc
{
    /// <summary>
    /// Interaction logic for GlctkcLoc.xaml
    /// </summary>
    public partial class GlctkcLoc : FormFilter
    {
        /// <summary>
        /// Set only by a successful OK, so any other way of ending the dialog gives false.
        /// </summary>
        bool bIsOK = false;
        public GlctkcLoc()
        {
            InitializeComponent();

            // FindResource throws if the key is missing; the style is stored on StartUp for use
            // outside this form.
            StartUp.Ma_qsStyle = (Style)FindResource("Ma_qsStyle");
        }
        public new bool ShowDialog()
        {
            base.ShowDialog();

            return bIsOK;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Checks run in this order: year first, then the range order, then the 1 to 12 bounds,
            // so each failure gives one message.
            if (txtYear.nValue < 1900)
            {
                ExMessageBox.Show(1234, StartupBase.SysObj, @"Năm không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear.Focus();
            }
            else if (txtKy1.nValue > txtKy2.nValue)
            {
                ExMessageBox.Show(1576, StartupBase.SysObj, @"Từ kỳ đến kỳ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtKy1.Focus();
            }
            else if (txtKy1.nValue < 1 || txtKy2.nValue < 1 || txtKy2.nValue > 12)
            {
                ExMessageBox.Show(532, StartupBase.SysObj, @"Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtKy1.Focus();
            }
            else
            {
                bIsOK = true;
                Hide();
            }
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtMa_dvcs.Text = StartupBase.SysObj.M_ma_dvcs;
            txtMa_dvcs.SearchInit();
            // The box itself is passed because the handler casts sender; txtKy_LostFocus ignores
            // its sender, so null is enough there.
            txtMa_dvcs_LostFocus(txtMa_dvcs, null);
            txtKy_LostFocus(null, null);
            txtYear.Focus();
        }

        private void txtYear_GotFocus(object sender, RoutedEventArgs e)
        {
            var Ctrl = sender as NumericTextBox;
            Ctrl.SelectAll();
        }

        private void txtKy_GotFocus(object sender, RoutedEventArgs e)
        {
            var Ctrl = sender as NumericTextBox;
            Ctrl.SelectAll();
        }

        /// <summary>
        /// Recomputes the labels only when the year box has text.
        /// </summary>
        private void txtKy_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(txtYear.Text))
                {
                    int nYear, nKy1, nKy2;
                    nYear = (int)txtYear.nValue;
                    nKy1 = (int)txtKy1.nValue;
                    nKy2 = (int)txtKy2.nValue;
                    DateTime D = DateTime.Today;
                    DateTime D1 = DateTime.Today;
                    // If either NgayTC call throws, a date not yet computed stays today's date
                    // instead of failing.
                    try
                    {
                        D = NgayTC.StartOfPeriod(nYear, nKy1);
                        D1 = NgayTC.EndOfPeriod(nYear, nKy2);
                    }
                    catch { }
                    // lblTuDen shows the end of the last period and lblTuDen1 the start of the
                    // first.
                    lblTuDen.Text = D1.ToShortDateString();
                    lblTuDen1.Text = D.Date.ToShortDateString();
                }
            }
            catch (Exception E)
            {
                ErrorLog.CatchMessage(E);
            }
        }

        /// <summary>
        /// Clears the name when no row matches; an exception while reading the name column is
        /// ignored and leaves the old name.
        /// </summary>
        private void txtMa_dvcs_LostFocus(object sender, RoutedEventArgs e)
        {
            var Ctrl = sender as AutoCompleteTextBox;
            if (Ctrl.RowResult == null)
            {
                txtTen_dvcs.Text = "";
            }
            else
            {
                try
                {
                    if (Ctrl.RowResult != null)
                    {
                        if (StartupBase.M_LAN == "V")
                            txtTen_dvcs.Text = Ctrl.RowResult["ten_dvcs"].ToString();
                        else
                            txtTen_dvcs.Text = Ctrl.RowResult["ten_dvcs2"].ToString();
                    }
                }
                catch (Exception)
                {
                }
            }

        }
    }
}
