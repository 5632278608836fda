/*
 * Shows a read-only summary dialog. On load it sets the number formats of txtTonDau, txtDuDauNT
 * and txtDuDau from the M_IP_SL, M_IP_TIEN_NT and M_IP_TIEN options, then moves focus to Cancel.
 * Escape or the Cancel button closes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LorlaNor;
using Infragistics;
using SmDefine;
using JalroTra;

namespace INSD0
{
    /// <summary>
    /// Interaction logic for SumResult.xaml
    /// </summary>
    public partial class SumResult : Form
    {
        public SumResult()
        {
            InitializeComponent();
        }

        private void Form_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key.Equals(System.Windows.Input.Key.Escape)) this.Close();
        }

        private void Form_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            SysFunc.LoadIcon(this);
            string M_formatMONEY_DMT = ((StartupBase.SysObj.GetOption("M_IP_TIEN_NT")).ToString()) ?? "";
            string M_formatMONEY_DMT_D = ((StartupBase.SysObj.GetOption("M_IP_TIEN")).ToString()) ?? "";
            string M_formatSL = ((StartupBase.SysObj.GetOption("M_IP_SL")).ToString()) ?? "";
            txtTonDau.Format = M_formatSL;
            txtDuDauNT.Format = M_formatMONEY_DMT;
            txtDuDau.Format = M_formatMONEY_DMT_D;
			
			// Focus is deferred to Background priority so it is set after loading and layout
			// finish, when Cancel can take it.
			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() => { btnCancel.Focus(); }));
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
