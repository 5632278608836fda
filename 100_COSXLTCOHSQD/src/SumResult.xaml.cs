/*
 * Shows a result window whose three numeric boxes take their display formats from system options
 * read on load. Focus goes to the Cancel button, and either that button or Escape closes the
 * window.
 */
using COSXLT.COHSQD;
using JalroTra;
using LorlaNor;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;


namespace COSXLT.COHSQD
{
    /// <summary>
    /// Interaction logic for SumResult.xaml
    /// </summary>
    public partial class SumResult : JalroTra.Form
    {
        public SumResult()
        {
            InitializeComponent();
        }
        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
                this.Close();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            SysFunc.LoadIcon(this);
            string M_IP_TIEN_NT = StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString() ?? "";
            string M_IP_TIEN = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString() ?? "";
            string M_IP_SL = StartupBase.SysObj.GetOption("M_IP_SL").ToString() ?? "";

            txtTonDau.Format = M_IP_SL;
            txtDuDauNT.Format = M_IP_TIEN_NT;
            txtDuDau.Format = M_IP_TIEN;

            // Queued at Background priority so the focus change runs after the dispatcher has
            // finished higher-priority work such as layout for the newly loaded window.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(() => { btnCancel.Focus(); }));
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
