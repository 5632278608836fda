using System.Windows;
using LorlaNor;
using SmReport;

namespace Glthuebk4TT119
{
    /// <summary>
    /// The sort choice of F11 (StartUp.SapXep reads txtOrder 1 to 4 and isOk), after
    /// 069_Glthuebk4's FrmGLTHUEBK4Order.
    /// </summary>
    public partial class FrmGLTHueBK4AOrder : FormFilter
    {
        public bool isOk = false;

        public FrmGLTHueBK4AOrder()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            txtOrder.Focus();
        }

        private void txtOrder_LostFocus(object sender, RoutedEventArgs e)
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
