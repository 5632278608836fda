/*
 * Two-choice filter dialog: IsShowAll reads and sets the radio pair rdoAll and rdoIn, and
 * ShowDialog reports whether the user confirmed with OK.
 */
using System.Windows;
using SmReport;

namespace Gltcb
{
    /// <summary>
    /// Interaction logic for GltcbF10.xaml
    /// </summary>
    public partial class GltcbF10 : FormFilter
    {
        /// <summary>
        /// Set only by the OK handler, so closing the window any other way makes ShowDialog return
        /// false.
        /// </summary>
        bool bResult = false;
        public GltcbF10()
        {
            InitializeComponent();
        }

        private void FrmGltcbF10_Loaded(object sender, RoutedEventArgs e)
        {
            rdoIn.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            this.bResult = true;
            this.Close();
        }

        public bool ShowDialog()
        {
            base.ShowDialog();
            return this.bResult;
        }

        public bool IsShowAll
        {
            // A null or false IsChecked on rdoAll reads as false, meaning the rdoIn choice.
            get { return (rdoAll.IsChecked == true); }
            set
            {
                if (value)
                    rdoAll.IsChecked = true;
                else
                    rdoIn.IsChecked = true;
            }
        }
    }
}
