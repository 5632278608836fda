using System.Windows;
using JalroTra;
using static JalroTra.Sys;

namespace Glthuetk2TT28
{
    /// <summary>
    /// F3 of the declaration: edits the chosen line (chi_tieu, ds, ds_nt, thue, thue_nt) on the
    /// one-row copy StartUp passes as DataContext, after the family's Glthuetk2nAF3
    /// (484_Glthuetk2TT80). ShowDialog is true only after OK; StartUp then saves the line.
    /// </summary>
    public partial class Glthuetk2TT28F3 : Form
    {
        private bool bResult = false;

        public Glthuetk2TT28F3()
        {
            InitializeComponent();
        }

        public new bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        private void FrmGlthuetk2TT28F3_Loaded(object sender, RoutedEventArgs e)
        {
            txtDs_nt.Format = txtThue_nt.Format = Option.M_IP_TIEN_NT;
            txtDs.Format = txtThue.Format = Option.M_IP_TIEN;
            txtDs.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            bResult = true;
            Close();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void txtGotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }
    }
}
