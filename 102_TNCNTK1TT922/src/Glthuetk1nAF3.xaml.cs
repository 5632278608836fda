/*
 * Modal dialog that sets the number formats of its four amount boxes on load, focuses the first
 * one, selects a box's text when it gets focus, and reports whether OK was pressed.
 */
using System.Windows;
using System.Windows.Controls;

namespace TNCNTK1_TT92_2
{
    public partial class Glthuetk1nAF3
    {
        private bool bResult = false;

        public Glthuetk1nAF3()
        {
            InitializeComponent();
        }

        public bool ShowDialog()
        {
            base.ShowDialog();
            // bResult is set to true only by the OK handler, so closing the dialog any other way
            // returns false.
            return bResult;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            bResult = true;
            Close();
        }

        private void FrmGlthuetk1nAF3_Loaded(object sender, RoutedEventArgs e)
        {
            LorlaNor.SysFunc.LoadIcon(this);
            txtDs_nt.Format = txtThue_nt.Format = StartUp.Ip_tien_nt;
            txtDs.Format = txtThue.Format = StartUp.Ip_tien;

            txtDs.Focus();
        }

        private void txtGotFocus(object sender, RoutedEventArgs e)
        {
            ((sender as JalroTra.NumericTextBox)).SelectAll();
        }
    }
}
