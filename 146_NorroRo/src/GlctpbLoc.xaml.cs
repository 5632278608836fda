/*
 * Year selection dialog that defaults to the current year. It accepts only a year no earlier than
 * the year of the opening period date.
 */
using System;
using System.Windows;


using JalroTra;

using SmReport;
using LordeVik;
using LorlaNor;
using SysLib;

namespace NorroRo
{
    public partial class GlctpbLoc : FormFilter
    {
        private bool bIsOK = false;

        public GlctpbLoc()
        {
            InitializeComponent();
        }

        public bool ShowDialog()
        {
            // Reset on each call so a result from an earlier showing cannot carry over into this
            // one.
            bIsOK = false;
            base.ShowDialog();
            return bIsOK;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if ((int)txtYear.nValue < NgayTC.GetYearOfDate(Options.M_ngay_ky1))
            {
                ExMessageBox.Show(380, StartupBase.SysObj, "Năm phải lớn hơn hoặc bằng năm của kỳ mở sổ!");
                txtYear.Focus();
                return;
            }

            bIsOK = true;
            // Hiding instead of closing keeps the window instance reusable for later ShowDialog
            // calls.
            Hide();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtYear.Value = DateTime.Today.Year;
            txtYear.Focus();
        }

        private void txtYear_GotFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox txtYear = sender as NumericTextBox;

            txtYear.SelectAll();
        }
    }
}
