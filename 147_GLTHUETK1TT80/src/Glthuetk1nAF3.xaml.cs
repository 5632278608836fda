/*
 * Small modal amount-entry form whose fields and layout depend on the cbmau_bc combo on
 * StartUp.loc. ShowDialog reports whether the user confirmed with OK.
 */
using JalroTra;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace GLTHUETK1TT80
{
    public partial class Glthuetk1nAF3 : Form
    {
        private bool bResult = false;
        public Glthuetk1nAF3()
        {
            InitializeComponent();
            //------------------------------
            if (StartUp.loc.cbmau_bc.SelectedIndex != 1)
                return;
            // This branch runs only when cbmau_bc is at index 1. Rows 1 and 3 get zero height and
            // are hidden, the local-currency boxes become read-only, and the _nt boxes become
            // editable.
            grdMain.RowHeights = "25,0,25,0,25,*";
            txtThue.IsReadOnly = true;
            txtThue.IsTabStop = false;
            txtDs.IsReadOnly = true;
            txtDs.IsTabStop = false;
            txtThue_nt.IsReadOnly = false;
            txtThue_nt.IsTabStop = true;
            txtDs_nt.IsReadOnly = false;
            txtDs_nt.IsTabStop = true;
            //------------------------
        }
        /// <summary>
        /// Hides the base ShowDialog. It returns true only when ConfirmGridView_OnOk ran before the
        /// form closed; any other close returns false.
        /// </summary>
        public new bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            bResult = true;
            this.Close();
        }

        private void FrmGlthuetk1nAF3_Loaded(object sender, RoutedEventArgs e)
        {
            txtThue_nt.Format = txtDs_nt.Format = Sys.Option.M_IP_TIEN_NT;
            txtThue.Format = txtDs.Format = Sys.Option.M_IP_TIEN;
            // Puts focus on the first box that the constructor left editable for the same cbmau_bc
            // index.
            if (StartUp.loc.cbmau_bc.SelectedIndex == 1)
                txtDs_nt.Focus();
            else
                txtDs.Focus();
        }
        private void txtGotFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox txt = sender as NumericTextBox;
            // Selecting all text on focus lets a typed number replace the old value.
            txt.SelectAll();
        }
    }
}
