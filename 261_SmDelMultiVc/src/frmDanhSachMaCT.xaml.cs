/*
 * Multi-select dialog of voucher codes. The list comes from the SmDelMultiVc_GetDsct procedure,
 * and codes passed in as a semicolon-separated string start ticked. The ticked codes go back out
 * in strVouchers in the same format. The grid is bound through CommunityViewModel to the Vouchers
 * list, and the key handlers change IsChecked on that list directly. strVouchers is rebuilt on OK
 * and again in Closing, so a caller should read it only after ShowDialog returns true.
 */
using DalnoLio;
using SmErrorLib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.ComponentModel;
using System.Data.SqlClient;

namespace SmDelMultiVc
{
    public partial class DanhSachMaCT : FormList
    {
        CodeValueBindingObject Voucher_Lan0;
        private string ma_cts = "";
        List<VoucherViewModel> Vouchers = new List<VoucherViewModel>();
        public string strVouchers = string.Empty;
        private string[] arrVoucher = null;
        /// <summary>
        /// The list is loaded here, before Loaded fires, so the grid already has its records when
        /// DanhSachMaCT_Loaded selects the first one.
        /// </summary>
        public DanhSachMaCT(string _ma_cts)
        {
            InitializeComponent();
            ma_cts = _ma_cts;
            LoadData();
        }

        private void DanhSachMaCT_Loaded(object sender, RoutedEventArgs e)
        {
            Voucher_Lan0 = (CodeValueBindingObject)this.FindResource("Voucher_Lan0");
            Voucher_Lan0.Value = DalnoLio.StartupBase.M_LAN.Equals("V");
             // Activation is queued at Background priority so it runs after pending layout work;
             // with no records nothing is selected or focused.
             if (GrdDsCT.Records.Count > 0)
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        GrdDsCT.ActiveRecord = GrdDsCT.Records[0] as Infragistics.Windows.DataPresenter.DataRecord;
                        GrdDsCT.Focus();
                    }));
        }

        private void LoadData()
        {
            try
            {
                System.Data.DataTable dt = new System.Data.DataTable();
                SqlCommand cmd = new SqlCommand("Exec SmDelMultiVc_GetDsct");
                dt = Sql.ExcuteReader(cmd).Tables[0];
                Vouchers = dt.AsEnumerable().Select(v => new VoucherViewModel()
                {
                    IsChecked = false,
                    ma_ct = v.Field<string>("ma_ct"),
                    ten_ct = v.Field<string>("ten_ct"),
                    ten_ct2 = v.Field<string>("ten_ct2"),
                }
                    ).ToList();
                // Matching is exact and case-sensitive, and the split parts are not trimmed:
                // "PC1;PT1" ticks PC1 and PT1, but "PC1; PT1" leaves PT1 unticked because " PT1"
                // has a leading space.
                if (!string.IsNullOrEmpty(ma_cts))
                {
                    foreach (VoucherViewModel k in Vouchers)
                        k.IsChecked = false;

                    arrVoucher = ma_cts.Split(';');
                    for (int j = 0; j < arrVoucher.Length; j++)
                    {
                        foreach (VoucherViewModel k in Vouchers)
                        {
                            if (arrVoucher[j].Equals(k.ma_ct)) k.IsChecked = true;
                        }
                    }
                }

                GrdDsCT.DataContext = new CommunityViewModel(Vouchers);
            }
            catch (Exception ex)
            {
                // On failure the error is logged and the grid gets no DataContext, so the dialog
                // shows an empty list.
                ErrorLog.CatchMessage(ex);
            }
        }

        private void DanhSachMaCT_Closing(object sender, CancelEventArgs e)
        {
            string _return = string.Empty;

            for (int j = 0; j < Vouchers.Count; j++)
            {
                if (Vouchers[j].IsChecked)
                    _return = _return + ";" + Vouchers[j].ma_ct.Trim();
            }
            // Drops the leading separator: ticked PC1 and PT1 build ";PC1;PT1", which is returned
            // as "PC1;PT1"; with nothing ticked the result is an empty string.
            strVouchers = _return.Length == 0 ? _return : _return.Substring(1);
        }

        private void GrdDsCT_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            int index = -1;
            // The grid's active record index is used as the index into Vouchers, so this holds
            // only while the grid rows keep the list's order.
            if (Keyboard.IsKeyDown(Key.Space) && GrdDsCT.ActiveRecord != null)
            {
                index = GrdDsCT.ActiveRecord.Index;
                Vouchers[index].IsChecked = !Vouchers[index].IsChecked;
            }
        }

        /// <summary>
        /// Ctrl+A ticks every voucher and Ctrl+U clears them all. Plain Escape closes without
        /// setting DialogResult, so ShowDialog returns false.
        /// </summary>
        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.A && (Keyboard.Modifiers == ModifierKeys.Control))
            {
                foreach (VoucherViewModel k in Vouchers) 
                    k.IsChecked = true;
            }
            if (e.Key == Key.U && (Keyboard.Modifiers == ModifierKeys.Control))
            {
                foreach (VoucherViewModel k in Vouchers)
                    k.IsChecked = false;
            }
            if (e.Key == Key.Escape && (Keyboard.Modifiers == ModifierKeys.None))
                this.Close();
        }

        /// <summary>
        /// Builds strVouchers the same way as Closing and always returns true, so OK is never
        /// blocked.
        /// </summary>
        public bool CheckValid()
        {
            string _return = string.Empty;

            for (int j = 0; j < Vouchers.Count; j++)
            {
                if (Vouchers[j].IsChecked)
                    _return = _return + ";" + Vouchers[j].ma_ct.Trim();
            }
            strVouchers = _return.Length == 0 ? _return : _return.Substring(1);

            return true;
        }

        private void grdMain_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                this.DialogResult = true;
            }
        }
    }
}
