/*
 * Year filter dialog: loading fills txtYear with the current year, and ShowDialog returns true
 * only if the OK handler ran, which also hides the window.
 */
using System;





using System.Windows;


using System.Windows.Controls;

using System.Windows.Markup;






using JalroTra;

using SmReport;





namespace Gldmpb
{
    public partial class GldmpbLoc : SmReport.FormFilter
    {
        bool bIsOK = false;
        public GldmpbLoc()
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
            bIsOK = true;
            Hide();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtYear.Value = DateTime.Today.Year;
            txtYear.Focus();
        }

        private void txtYear_GotFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox txt = sender as NumericTextBox;
            // Selecting all lets typing replace the year; the cast expects a NumericTextBox
            // sender.
            txt.SelectAll();
        }

    }
}
