using System;
using System.Windows;
using System.Windows.Threading;
using JalroTra;
using LorlaNor;
using SmReport;

namespace Covvbk1
{
    /// <summary>
    /// F11 of the browse: how the job descriptions are laid out (0 flush, 1 indented by the job's
    /// level), in the pattern of the CO job family's FrmF10 (239_ZCCOVVCD2). The choice is kept for
    /// the next opening.
    /// </summary>
    public partial class FrmF10 : FormFilter
    {
        private bool isOK = false;
        private static string SortBy = "0";

        public FrmF10()
        {
            InitializeComponent();
            txtSortBy.Text = SortBy;
            SysFunc.LoadIcon(this);
            Dispatcher.BeginInvoke(new Action(() => txtSortBy.Focus()), DispatcherPriority.Background);
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            isOK = true;
            SortBy = txtSortBy.Text.Trim();
            Close();
        }

        /// <summary>True only when OK was pressed.</summary>
        public new bool ShowDialog()
        {
            base.ShowDialog();
            return isOK;
        }
    }
}
