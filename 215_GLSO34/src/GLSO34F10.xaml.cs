using System.Data;
using System.Windows;
using SmReport;

namespace GLSO34
{
    /// <summary>
    /// F11 of the journal: lists of voucher codes and currency codes that StartUp keeps the grid
    /// rows to (an empty list does not filter). It starts from the last lists.
    /// </summary>
    public partial class GLSO34F10 : FormFilter
    {
        private bool isOK = false;

        /// <summary>StartUp passes no option table; the lists come from StartUp.ma_cts/ma_nts.</summary>
        public GLSO34F10(DataTable option)
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtMa_ct.Text = StartUp.ma_cts;
            txtMa_nt.Text = StartUp.ma_nts;
            txtMa_ct.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            isOK = true;
            Close();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>True only when OK closed the dialog.</summary>
        public new bool ShowDialog()
        {
            base.ShowDialog();
            return isOK;
        }
    }
}
