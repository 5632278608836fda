/*
 * A small modal dialog that asks for an order value; isOk turns true only through the OK button,
 * which also closes it.
 */
using System.Windows;
using Infragistics.Windows.Controls;
using LorlaNor;
using JalroTra;
namespace glthuebk2ND119
{
    public partial class FrmGLTHueBK2AOrder
    {
        public bool isOk = false;
        public FrmGLTHueBK2AOrder()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            BindingSysObj = StartupBase.SysObj;
            txtOrder.Focus();
        }

        private void txtVtTonkho_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty entry falls back to "2" when the field loses focus.
            if (string.IsNullOrEmpty(txtOrder.Text)) txtOrder.Value = "2";
        }

        private void grdConfirm_OnOk(object sender, RoutedEventArgs e)
        {
            isOk = true;
            this.Close();
        }
        
    }
}
