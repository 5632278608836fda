/*
 * Lets the user pick between showing all records and the other choice, and reports whether OK was
 * pressed.
 */
using System.Windows;
using SmReport;

namespace TrialBalance
{
    /// <summary>
    /// Interaction logic for ViewOptionsWindow.xaml
    /// </summary>
    public partial class ViewOptionsWindow : FormFilter
    {
        private bool bResult = false;
        public ViewOptionsWindow()
        {
            InitializeComponent();
        }
        private void FrmGltcbdvF10_Loaded(object sender, RoutedEventArgs e)
        {
            rdoIn.Focus();
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            bResult = true;
            this.Close();
        }

        /// <summary>
        /// Hides the base ShowDialog so callers get true only when OK closed the window.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }
        public bool IsShowAll
        {
            get { return rdoAll.IsChecked == true; }
            // Setting false selects rdoIn instead of rdoAll.
            set { if (value) rdoAll.IsChecked = true; else rdoIn.IsChecked = true; }
        }
    }
}
