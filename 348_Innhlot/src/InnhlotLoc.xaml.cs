/*
 * Filter dialog that asks for a loai_nh value before the browse opens. OK sets isClose false and
 * only hides, so the caller can still read txtloai; Cancel leaves it true and closes.
 */
using System.Windows;

namespace Innhlot
{
    public partial class InnhlotLoc : SmReport.FormFilter
    {
        public bool isClose = true;

        public InnhlotLoc()
        {
            InitializeComponent();
        }

        private void FrmInnhlotLoc_Loaded(object sender, RoutedEventArgs e)
        {
            txtloai.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            isClose = false;
            Hide();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isClose = true;
            Close();
        }
    }
}
