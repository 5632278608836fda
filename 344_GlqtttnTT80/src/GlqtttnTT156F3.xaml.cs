// F3 tax-line dialog of the TT80 declaration, as the sister module 014_GlqtttnTT156 has it (written there
// this session from the same caller, Startup.oBrowse_F3: one-row DataContext, bool ShowDialog).
using System.Windows;
using JalroTra;

namespace GlqtttnTT80
{
    /// <summary>
    /// F3 of the browse: edits the chosen line (chi_tieu, ds, ds_nt, thue, thue_nt) on the one-row
    /// copy StartUp passes as DataContext. ShowDialog is true only after OK; StartUp then saves
    /// the line (UpdateTax).
    /// </summary>
    public partial class GlqtttnTT156F3 : Form
    {
        private bool bResult = false;

        public GlqtttnTT156F3()
        {
            InitializeComponent();
        }

        public new bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        private void FrmGlqtttnTT156F3_Loaded(object sender, RoutedEventArgs e)
        {
            txtDs_nt.Format = txtThue_nt.Format = StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString();
            txtDs.Format = txtThue.Format = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();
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
