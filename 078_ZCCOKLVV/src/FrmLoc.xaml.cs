/*
 * Dialog opened by StartUp.Run before the browse appears. The user picks a value in txtma_vv, its
 * name is shown beside it, and OK stores the value in StartUp.ma_vv.
 */
using System;
using System.Windows;
using JalroTra;
using SmErrorLib;
using SmDefine;
using SmReport;
using System.Windows.Controls;
using System.Data.SqlClient;
using LordeVik;
using SysLib;
using LorlaNor;

namespace ZCCOKLVV
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : FormList
    {
        public FrmLoc()
        {
            InitializeComponent();
            txtma_vv.IsFocus = true;
            SysFunc.LoadIcon(this);
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Run reads StartUp.ma_vv only when this dialog returns true.
            StartUp.ma_vv = txtma_vv.Text;
            this.DialogResult = true;
        }

        private void txtma_vv_LostFocus(object sender, RoutedEventArgs e)
        {
            // Column ten_vv is shown when M_LAN is "V" and ten_vv2 otherwise. With no looked-up
            // row, the label is cleared.
            tblten_vv.Text = txtma_vv.RowResult == null ? "" : txtma_vv.RowResult[StartUp.M_LAN.Equals("V")?"ten_vv":"ten_vv2"].ToString();
        }
    }
}
