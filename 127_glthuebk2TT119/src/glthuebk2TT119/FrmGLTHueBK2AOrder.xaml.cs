/*
 * Asks for an order value before the report runs. An empty box falls back to "2" when it loses
 * focus, and OK sets isOk, which callers read after the form closes.
 */
using System.Windows;
using System.Data.SqlClient;
using SmReport4;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using DalnoLio;

namespace glthuebk2TT119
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
            txtOrder.Focus();
        }

        private void txtVtTonkho_LostFocus(object sender, RoutedEventArgs e)
        {
            // Fills in "2" if the box is left empty.
            if (string.IsNullOrEmpty(txtOrder.Text))
                txtOrder.Value = "2";
        }

        private void grdConfirm_OnOk(object sender, RoutedEventArgs e)
        {
            // Closing any other way leaves isOk false.
            isOk = true;
            Close();
        }
    }
}
