/*
 * Shows a checklist of voucher codes and converts between the ticked rows and a
 * semicolon-separated code string. The constructor loads the rows from GetDMCT2 and binds them
 * through CommunityViewModel. On Loaded, the codes already in strVouchers are ticked. Space,
 * Ctrl+A and Ctrl+U change ticks, and on Closing the ticked codes are written back to strVouchers.
 * A caller therefore sets strVouchers before the window loads and reads it after the window
 * closes.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Data.SqlClient;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using System.Windows.Controls;
using Infragistics.Windows.Editors;
using System.Collections.Generic;
using System.Windows.Threading;
using System.ComponentModel;

using LorlaNor;
using SmErrorLib;
using LorlaNor.SM.FormBrowse;
using System.Data.SqlTypes;
using zcAutoso_ct.Properties;

namespace zcAutoso_ct
{
    public partial class DanhSachMaCT : FormList
    {
        List<VoucherViewModel> Vouchers = null;
        public string strVouchers = string.Empty;
        string[] arrVoucher = null;

        public DanhSachMaCT()
        {
            InitializeComponent();
            LoadData();
        }
        CodeValueBindingObject Voucher_Lan0;
        private void DanhSachMaCT_Loaded(object sender, RoutedEventArgs e)
        {
            Voucher_Lan0 = (CodeValueBindingObject)FindResource("Voucher_Lan0");
            // Set to true only when the session language option is exactly "V".
            Voucher_Lan0.Value = StartupBase.M_LAN.Equals("V");
            //loads
            if (strVouchers.Trim() != string.Empty)
            {
                // For example, "PT1; PN1" splits into "PT1" and " PN1", and each piece is trimmed
                // before comparison. A code with no matching row is ignored, and a repeated code
                // only ticks the same row again.
                arrVoucher = strVouchers.Trim().Split(';');
                for (int i = 0; i < arrVoucher.Count(); i++)
                {
                    bool find = false;
                    // The inner loop stops at the first row whose trimmed ma_ct matches, so only
                    // that row is ticked.
                    for (int j = 0; j < Vouchers.Count && find == false; j++)
                        if (Vouchers[j].ma_ct.Trim() == arrVoucher[i].Trim())
                        {
                            Vouchers[j].IsChecked = true;
                            find = true;
                        }
                }
            }
            if (GrdDsCT.Records.Count > 0)
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(
                    delegate()
                    {
                    }));
        }
        /// <summary>
        /// Fills the picker from GetDMCT2. On failure the error is logged and Vouchers is left empty.
        /// </summary>
        private void LoadData()
        {
            try
            {
                DataTable dt = new DataTable();
                SqlCommand cmd = new SqlCommand("Exec GetDMCT2");

                // Only the first result set of the procedure is used.
                dt = Sql.ExcuteReader(cmd).Tables[0];
                //create a list out of the data table to make binding eassier and better!
                //+ the list implements INotifyPropertyChanged that is used to change GUI propeties after checking items!
                Vouchers =
                    dt.AsEnumerable().Select(
                        v => new VoucherViewModel
                        {
                            ma_ct = v.Field<string>("ma_ct"),
                            ten_ct = v.Field<string>("ten_ct"),
                            ten_ct2 = v.Field<string>("ten_ct2")
                        }).ToList();
                //overwrite the datacontext
                GrdDsCT.DataContext = new CommunityViewModel(Vouchers);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
                // The empty list lets Loaded, Closing and the key handlers run without a null
                // list. In this case the grid's DataContext is not set.
                Vouchers = new List<VoucherViewModel>();
            }
        }
        private void DanhSachMaCT_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            string temp = string.Empty;
            for (int i = 0; i < Vouchers.Count; i++)
                if (Vouchers[i].IsChecked)
                    temp += ";" + Vouchers[i].ma_ct.Trim();
            // The leading ";" is dropped: ticked PT1 and PN1 give ";PT1;PN1", which becomes
            // "PT1;PN1". With nothing ticked, the result is the empty string.
            strVouchers = temp.Length == 0 ? temp : temp.Substring(1);
        }

        private void GrdDsCT_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            int i = -1;
            // This reads the current keyboard state rather than e.Key, so the toggle runs on any
            // key press made while Space is held.
            if (Keyboard.IsKeyDown(Key.Space))
            {
                // The active record's data item is looked up in the list.
                DataRecord rec = GrdDsCT.ActiveRecord as DataRecord;
                // IndexOf compares by reference, because VoucherViewModel does not override
                // Equals. A record whose item is not a VoucherViewModel gives null here and then
                // -1, so nothing is toggled.
                i = rec == null ? -1 : Vouchers.IndexOf(rec.DataItem as VoucherViewModel);
                if (i >= 0)
                    Vouchers[i].IsChecked = !Vouchers[i].IsChecked;
            }
        }
        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // These checks run on key-up. Escape closes the window only with no modifier held, and
            // closing runs DanhSachMaCT_Closing, which stores the ticked codes.
            if (e.Key == Key.A && Keyboard.Modifiers == ModifierKeys.Control)
                foreach (VoucherViewModel i in Vouchers)
                    i.IsChecked = true;
            if (e.Key == Key.U && Keyboard.Modifiers == ModifierKeys.Control)
                foreach (VoucherViewModel i in Vouchers)
                    i.IsChecked = false;
            if (e.Key == Key.Escape && Keyboard.Modifiers == ModifierKeys.None)
                this.Close();
        }

    }
}
