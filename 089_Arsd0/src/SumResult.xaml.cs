/*
 * Shows a totals window. On load it sets the display format of the four *_nt amount boxes from the
 * M_IP_TIEN_NT option and the other four from M_IP_TIEN, and picks the title from M_LAN. Escape or
 * the Cancel button closes it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using SysLib;
using LorlaNor;

namespace Arsd0
{
    /// <summary>
    /// Interaction logic for SumResult.xaml
    /// </summary>
    public partial class SumResult : Form
    {
        #region Contructors
        public SumResult()
        {
            InitializeComponent();
        }
        #endregion Contructors

        #region Methods
        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape)) Close();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            SysFunc.LoadIcon(this);
            string M_IP_TIEN_NT = StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString();
            string M_IP_TIEN = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();
            txtdu_co_nt00.Format = txtdu_no_nt00.Format = txtdu_co_nt1.Format = txtdu_no_nt1.Format = M_IP_TIEN_NT;
            txtdu_co00.Format = txtdu_no00.Format = txtdu_co1.Format = txtdu_no1.Format = M_IP_TIEN;

            Title = StartupBase.M_LAN.Equals("V") ? "Ket qua tinh tong" : "Total result";
            // Background priority defers the focus call until loading and layout have finished, so
            // the Cancel button keeps the focus.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                this.btnCancel.Focus();
            }));
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion Methods
    }
}
