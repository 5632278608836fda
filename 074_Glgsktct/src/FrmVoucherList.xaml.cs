/*
 * Checklist of voucher codes read from dmct for the filter window. The constructor loads every row
 * ordered by stt into Vouchers, and the grid binds to that list through CommunityViewModel.
 * Form_Loaded then ticks the codes listed in strVouchers, which the caller sets between
 * construction and ShowDialog. Ctrl+A, Ctrl+U and Space change the ticks, and closing by any route
 * rewrites strVouchers from them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;

namespace Glgsktct
{
    public partial class FrmVoucherList : JalroTra.Form
    {
        /// <summary>
        /// Shared by the grid and the key handlers; ticks are toggled on these objects directly.
        /// </summary>
        List<VoucherViewModel> Vouchers = new List<VoucherViewModel>();
        public string strVouchers = string.Empty;
        string[] arrVoucher = null;
        public FrmVoucherList()
        {
            InitializeComponent();
            LoadData();
            grdMain.pnlButton.btnCancel.Visibility = Visibility.Collapsed;
        }
        private void LoadData()
        {
            try
            {
                DataTable dt = new DataTable();
                // Both name columns are loaded, and one of them is hidden below according to
                // M_LAN.
                SqlCommand cmd = new SqlCommand(string.Format("select ma_ct, ten_ct, ten_ct2 from {0} order by stt", "dmct"));
                dt = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
                Vouchers = dt.AsEnumerable().Select(v => new VoucherViewModel()
                {
                    VoucherCode = v.Field<string>("ma_ct"),
                    VoucherName = v.Field<string>("ten_ct"),
                    VoucherNameSecondary = v.Field<string>("ten_ct2")
                }).ToList();
                GrdVoucherList.DataContext = new CommunityViewModel(Vouchers);
                if (StartupBase.M_LAN.Equals("V"))
                   GrdVoucherList.FieldLayouts[0].Fields["VoucherNameSecondary"].Visibility = Visibility.Collapsed;
                else GrdVoucherList.FieldLayouts[0].Fields["VoucherName"].Visibility = Visibility.Collapsed;
            }
            catch (Exception exc)
            {
                // On failure the error is logged and Vouchers stays the empty list, so the dialog
                // opens with no rows.
                SmErrorLib.ErrorLog.CatchMessage(exc);
            }
        }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on Loaded rather than in the constructor because strVouchers is assigned after
            // construction. Grid codes are trimmed but list pieces are not, so "PC1,PT1" ticks PC1
            // and PT1 while "PC1, PT1" ticks only PC1.
            if (strVouchers.Trim() != string.Empty)
            {
                arrVoucher = strVouchers.Trim().Split(',');
                for (int i = 0; i < Vouchers.Count; i++)
                {
                    if (arrVoucher.Contains(Vouchers[i].VoucherCode.Trim()))
                        Vouchers[i].IsChecked = true;
                }
            }
            if (GrdVoucherList.Records.Count > 0)
            {
                GrdVoucherList.ActiveRecord = GrdVoucherList.Records[0] as Infragistics.Windows.DataPresenter.DataRecord;
                GrdVoucherList.Focus();
            }
        }
        private void Form_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            String strResult = "";
            for (int i = 0; i < Vouchers.Count; i++)
            {
                if (Vouchers[i].IsChecked)
                    strResult = strResult + "," + Vouchers[i].VoucherCode.Trim();
            }
            // Example: ticks on PC1 and PT1 build ",PC1,PT1", and Substring(1) cuts the leading
            // comma to give "PC1,PT1"; with no ticks the result is "".
            strVouchers = strResult.Length == 0 ? strResult : strResult.Substring(1).Trim();
        }
        private void Form_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.A && Keyboard.Modifiers == ModifierKeys.Control)
            {
                foreach (VoucherViewModel voucher in Vouchers)
                {
                    voucher.IsChecked = true;
                }
            }
            if (e.Key == Key.U && Keyboard.Modifiers == ModifierKeys.Control)
            {
                foreach (VoucherViewModel voucher in Vouchers)
                {
                    voucher.IsChecked = false;
                }
            }
            if (e.Key == Key.Escape && Keyboard.Modifiers == ModifierKeys.None)
                Close();
        }
        private void GrdVoucherList_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            int iIndex = -1;
            if (Keyboard.IsKeyDown(Key.Space) && GrdVoucherList.ActiveRecord != null)
            {
                iIndex = GrdVoucherList.ActiveRecord.Index;
                // Uses the grid record index as the list index, which matches while the grid shows
                // Vouchers in load order.
                Vouchers[iIndex].IsChecked = !Vouchers[iIndex].IsChecked;
            }
        }

        private void grdMain_OnOk(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }

}
