/*
 * Order dialog that fills txtOrder with "3" when it is left empty and sets the public isOk only
 * when it is confirmed, so the caller can read the choice after it closes.
 */
using System.Windows;
using SmReport;
using LorlaNor;
using Infragistics.Windows.Editors;


namespace Glthuebk4
{
    /// <summary>
    /// Interaction logic for FrmGLTHUEBK4Order.xaml
    /// </summary>
    public partial class FrmGLTHUEBK4Order : FormFilter
    {
        /// <summary>
        /// Stays false unless OK was pressed.
        /// </summary>
        public bool isOk = false;
        public FrmGLTHUEBK4Order()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            txtOrder.Focus();

        }

        private void txtVtTonkho_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtOrder.Text)) txtOrder.Value = "3";
        }

        private void grdConfirm_OnOk(object sender, RoutedEventArgs e)
        {
            isOk = true;
            Close();
        }
    }
}
