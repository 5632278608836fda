/*
 * Read-only summary window: on load it sets the display formats of the opening-quantity,
 * foreign-currency and local-currency balance boxes from the options M_IP_SL, M_IP_TIEN_NT and
 * M_IP_TIEN. It then focuses Cancel. Escape or Cancel closes it.
 */
namespace ZCINSD0
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Threading;
	using Infragistics.Windows.Editors;
    using SmErrorLib;
    using LorlaNor;
    using JalroTra;
    using System.Data.SqlClient;
    using System.Windows.Controls.Primitives;
    using System.Windows.Automation;
    using System.Windows.Media.Animation;
    using LordeVik;
    using SysLib;
    using SmDefine;

    public partial class SumResult : JalroTra.Form
    {

        public SumResult()
        {
            this.InitializeComponent();
        }

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape)) Close();
        }


        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            SysFunc.LoadIcon(this);

            string M_IP_TIEN_NT = (StartUp.SysObj.GetOption("M_IP_TIEN_NT").ToString() ?? "");
            string M_IP_TIEN = (StartUp.SysObj.GetOption("M_IP_TIEN").ToString() ?? "");
            string M_IP_SL = (StartUp.SysObj.GetOption("M_IP_SL").ToString() ?? "");

            txtTonDau.Format = M_IP_SL;
            txtDuDauNT.Format = M_IP_TIEN_NT;
            txtDuDau.Format = M_IP_TIEN;

            // Deferred at Background priority so that Cancel gets focus after the window has
            // finished loading and laying out.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                btnCancel.Focus();
            }));
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

    }
}
