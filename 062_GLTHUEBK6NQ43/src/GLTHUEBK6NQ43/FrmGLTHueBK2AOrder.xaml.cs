/*
 * Small confirmation dialog for an order value. Leaving the box empty fills in "2", and OK sets
 * isOk before closing so the caller can tell a confirmed close from any other close.
 */
using SmReport;
using System;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Editors;
using System.Data.SqlClient;
using Infragistics.Windows.Editors.Events;
using JalroTra;

namespace GLTHUEBK6NQ43
{
    /// <summary>
    /// Interaction logic for FrmGLTHueBK2AOrder.xaml
    /// </summary>
    public partial class FrmGLTHueBK2AOrder : FormFilter
    {
        public FrmGLTHueBK2AOrder()
        {
            InitializeComponent();
            txtOrder.Focus();
        }
        /// <summary>
        /// Stays false when the window is closed by any means other than the OK handler.
        /// </summary>
        public bool isOk = false;
        private void txtVtTonkho_LostFocus(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(txtOrder.Text))
                txtOrder.Value = "2";
        }
        private void grdConfirm_OnOk(object sender, RoutedEventArgs e)
        {
            isOk = true;
            this.Close();
        }
    }
}
