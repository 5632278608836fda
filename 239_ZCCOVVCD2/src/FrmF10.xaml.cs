/*
 * Dialog that asks for a sort code and reports whether the user confirmed it. SortBy is static, so
 * the last confirmed value reappears next time in the same process, and cancelling leaves it
 * unchanged.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using JalroTra;
using LorlaNor;

namespace ZCCOVVCD2
{
    /// <summary>
    /// Interaction logic for FrmF10.xaml
    /// </summary>
    public partial class FrmF10
    {
        private bool isOK = false;
        private static string SortBy = "0";
        public FrmF10()
        {
            InitializeComponent();
            txtSortBy.Text = SortBy;
            // Called from the constructor; focus is deferred at Background priority so it runs
            // once the dispatcher is idle, after the window is shown.
            FormFilter_Loaded(this, null);
            SysFunc.LoadIcon(this);
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            isOK = true;
            SortBy = txtSortBy.Text.Trim();
            this.Close();
        }

        public bool ShowDialog()
        {
            base.ShowDialog();
            return isOK;
        }

        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            var txt = sender as NumericTextBox;
            txt.SelectAll();
        }

        private void FormFilter_Loaded(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            { 
                txtSortBy.Focus();
             }), DispatcherPriority.Background);   
        }
    }
}
