using System.Windows;
using SmReport;
using LorlaNor;

namespace Glthuebk3TT119
{
    /// <summary>
    /// Sort dialog of the register (F11), after the family's 069_Glthuebk4 FrmGLTHUEBK4Order:
    /// StartUp.SapXep reads isOk and the order code 1-4 in txtOrder.
    /// </summary>
    public partial class FrmGLTHueBK3AOrder : FormFilter
    {
        public bool isOk = false;

        public FrmGLTHueBK3AOrder()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            txtOrder.Focus();
        }

        private void txtVtTonkho_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtOrder.Text)) txtOrder.Value = "1";
        }

        private void grdConfirm_OnOk(object sender, RoutedEventArgs e)
        {
            isOk = true;
            Close();
        }
    }
}
