using System.Windows;
using SmReport;

namespace Gltcb99T
{
    /// <summary>
    /// The view option of the browse (StartUp.ShowOption), after the family's GltcbF10 (075_Gltcb):
    /// the lines with data only, or all lines.
    /// </summary>
    public partial class Gltcb99TF10 : FormFilter
    {
        bool bResult = false;
        public Gltcb99TF10()
        {
            InitializeComponent();
        }

        private void FrmGltcb99TF10_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsShowAll) rdoAll.Focus(); else rdoIn.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            this.bResult = true;
            this.Close();
        }

        /// <summary>
        /// Returns true only when OK was pressed.
        /// </summary>
        public new bool ShowDialog()
        {
            base.ShowDialog();
            return this.bResult;
        }

        /// <summary>
        /// True shows all lines; false only the lines with data (in_ck = 1).
        /// </summary>
        public bool IsShowAll
        {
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
