/*
 * Year prompt: Form_Loaded presets today's year, and OK accepts it only when it is not earlier
 * than the year of Options.M_ngay_ky1. On success, bIsOK is set and the window is hidden rather
 * than closed, so ShowDialog then returns true.
 */
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using Infragistics.Windows.Editors;
using NumericTextBox=JalroTra.NumericTextBox;
using SmReport;

namespace Glctpb
{
    public partial class GlctpbLoc : FormFilter
    {
        bool bIsOK = false;
        public GlctpbLoc()
        {
            InitializeComponent();
        }
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bIsOK;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Example: with M_ngay_ky1 in 2020, entering 2019 shows the message and refocuses the
            // year box, while 2020 or later is accepted.
            if ((int)txtYear.nValue < LorlaNor.NgayTC.GetYearOfDate(Options.M_ngay_ky1))
            {
                ExMessageBox.Show(380,
                            JalroTra.StartupBase.SysObj,
                            "Năm phải lớn hơn hoặc bằng năm của kỳ mở sổ!",
                            @"",
                            System.Windows.MessageBoxButton.OK,
                            System.Windows.MessageBoxImage.Asterisk);
                this.txtYear.Focus();
            }
            else
            {
                bIsOK = true;
                this.Hide();
            }

        }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtYear.Value = System.DateTime.Today.Year;
            txtYear.Focus();
        }
        private void txtYear_GotFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox txt = sender as NumericTextBox;
            txt.SelectAll();
        }
    }
}
