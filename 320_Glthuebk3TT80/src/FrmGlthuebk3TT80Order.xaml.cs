/*
 * Small dialog that asks for an order value. isOk turns true only when the confirm grid's OK is
 * pressed, so the caller can read it after Close to tell OK from cancel.
 */
using System.Windows;
using Infragistics.Windows.Editors;
using DalnoLio;
using SmReport4;

namespace Glthuebk3TT80
{
    /// <summary>
    /// Interaction logic for FrmGlthuebk3TT80Order.xaml
    /// </summary>
    public partial class FrmGlthuebk3TT80Order : FormFilter
    {
        public bool isOk = false;
        public FrmGlthuebk3TT80Order()
        {
            InitializeComponent();
            txtOrder.Focus();
        }
        private void txtVtTonkho_LostFocus(object sender, RoutedEventArgs e)
        {
            // A blank field gets "3" again on leaving focus, so the order value is never left
            // empty.
            if (string.IsNullOrEmpty(txtOrder.Text)) txtOrder.Value = "3";
        }
        private void grdConfirm_OnOk(object sender, RoutedEventArgs e)
        {
            isOk = true;
            Close();
        }

    }
}
