using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using DalnoLio;
using DalnoLio.ControlLib;
using static DalnoLio.Sys;

namespace SOImexInv
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml (taken from the pasted XamlGeneratedNamespace/SOImexInv.g.cs,
    /// which stays out of the build as generated code).
    /// </summary>
    public partial class FrmLoc : SmReport4.FormFilter
    {
        public FrmLoc()
        {
          this.InitializeComponent();
        }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
          this.txtSo_ct1.Text = StartUp.So_ct1;
          this.txtSo_ct2.Text = StartUp.So_ct2;
          this.txtMa_dvcs.Text = StartUp.Ma_dvcs;
          this.cbTrang_thai_hd.Value = (object) StartUp.Trang_thai_hd;
          this.txtMa_dvcs.SearchInit();
          this.txtMa_dvcs_LostFocus((object) null, (RoutedEventArgs) null);
          this.Dispatcher.BeginInvoke(new Action(() => this.txtNgay_ct1.Focus()), DispatcherPriority.Background);
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
          if (!this.txtNgay_ct1.IsValueValid)
          {
            ExMessageBox.Show(825, "Ngày bắt đầu không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            this.txtNgay_ct1.Focus();
          }
          else if (!this.txtNgay_ct2.IsValueValid)
          {
            ExMessageBox.Show(830, "Ngày kết thúc không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            this.txtNgay_ct2.Focus();
          }
          else if (this.txtNgay_ct1.dValue > this.txtNgay_ct2.dValue)
          {
            ExMessageBox.Show(835, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            this.txtNgay_ct2.Focus();
            this.txtNgay_ct2.SelectAll();
          }
          else
            this.DialogResult = new bool?(true);
        }
        private void txtMa_dvcs_LostFocus(object sender, RoutedEventArgs e)
        {
          if (this.txtMa_dvcs.RowResult != null)
            this.lblTen_dvcs.Text = StartupBase.M_LAN.Equals("V") ? this.txtMa_dvcs.RowResult["ten_dvcs"].ToString() : this.txtMa_dvcs.RowResult["ten_dvcs2"].ToString();
          else
            this.lblTen_dvcs.Text = "";
        }
        public void txtMa_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DataRow rowResult = this.txtMa_kh.RowResult;
            if (rowResult == (DataRow)null || string.IsNullOrEmpty(this.txtMa_kh.Text.Trim()))
                return;
            this.txtTen_kh.Text = rowResult[IsVie ? "ten_kh" : "ten_kh2"].ToString();
        }
    }
}
