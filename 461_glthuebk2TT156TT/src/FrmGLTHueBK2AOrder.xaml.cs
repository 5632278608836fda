/*
 * Modal sort-order dialog for the browse grid. The caller reads the public isOk flag and the
 * txtOrder text after ShowDialog returns. Only the OK handler sets isOk, so closing the window any
 * other way leaves it false.
 */
using System.Windows;
using System.Windows.Controls;

using LorlaNor;
using SmReport;
using Infragistics.Windows.Editors;
using JalroTra;

namespace glthuebk2TT156TT
{
    /// <summary>
    /// Interaction logic for FrmGLTHueBK2AOrder.xaml
    /// </summary>
    public partial class FrmGLTHueBK2AOrder : FormFilter
    {
        public bool isOk = false;
        public FrmGLTHueBK2AOrder()
        {
            InitializeComponent();

            SysFunc.LoadIcon(this);

            this.BindingSysObj = StartupBase.SysObj;

            txtOrder.Focus();
        }

        private void txtVtTonkho_LostFocus(object sender, RoutedEventArgs e)
        {
            // A blank order box falls back to "2", one of the two codes the caller maps to a
            // specific sort.
            if (string.IsNullOrEmpty(((Infragistics.Windows.Editors.ValueEditor)(txtOrder)).Text)) ((Infragistics.Windows.Editors.ValueEditor)(txtOrder)).Value = "2";
        }
        private void grdConfirm_OnOk(object sender, RoutedEventArgs e)
        {
            isOk = true;
            this.Close();
        }
    }
}
