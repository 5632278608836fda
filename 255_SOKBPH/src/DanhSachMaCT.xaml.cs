/*
 * Shows the voucher codes returned by GetDMCT in a grid and lets the user tick several of them.
 * The choice goes back to the caller as a semicolon-separated string. The caller puts the current
 * selection in strVouchers before the window loads. The Loaded handler ticks the matching rows,
 * and the Closing handler rebuilds strVouchers from the ticked rows, so the caller reads the
 * result after the dialog closes. Space toggles the active row, Ctrl+A ticks every row, Ctrl+U
 * unticks every row and Escape closes the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using JalroTra;
using System.Data.SqlClient;
using SmErrorLib;
using System.Data;
using Infragistics.Windows.DataPresenter;
using LorlaNor;
using System.Windows.Threading;
using VoucherViewModel = SOLVILOR.VoucherViewModel;
using CommunityViewModel = SOLVILOR.CommunityViewModel;
namespace SOKBPH
{
    public partial class DanhSachMaCT : FormList
    {
        /// <summary>
        /// Rows behind the grid, wrapped in a CommunityViewModel. The Space handler uses the grid
        /// record index directly as an index into this list, so both must keep the same order.
        /// </summary>
        private List<VoucherViewModel> Vouchers = new List<VoucherViewModel>(); 
        /// <summary>
        /// Both input and output: the caller sets it (for example "A;B") before Loaded runs, and
        /// Closing overwrites it with the ticked codes.
        /// </summary>
        public string strVouchers = string.Empty;
        private string[] arrVoucher = null;
        private CodeValueBindingObject Voucher_Lan0; 
        public DanhSachMaCT()
        {
            InitializeComponent();
            // Update M_LAN
            this.DisplayLanguage = StartupBase.M_LAN;
            LorlaNor.SysFunc.LoadIcon(this);
            // Loading happens in the constructor, so Vouchers is already filled when the Loaded
            // handler matches codes against it.
            LoadData();
        }

        private void DanhSachMaCT_Loaded(object sender, RoutedEventArgs e)
        {
            Voucher_Lan0 = (CodeValueBindingObject)FindResource("Voucher_Lan0");
            // Set to true only when the language option is "V", and to false for any other
            // language.
            Voucher_Lan0.Value = StartupBase.M_LAN.Equals("V"); 
            if (!strVouchers.Trim().Equals(string.Empty))
            {
                // Each token is trimmed before comparing, so "A; B" still matches A and B. Tokens
                // that match no ma_ct are ignored.
                arrVoucher = strVouchers.Trim().Split(';');

                for (int j = 0; j < arrVoucher.Count(); j++)
			    {
			      bool blnLoop=false ;
			      // The search stops at the first row whose trimmed ma_ct equals the token, so if
			      // codes repeat in the list only the first one is ticked.
			      for (int i = 0; i < Vouchers.Count && !blnLoop; i++)
			        {
                        if (Vouchers[i].ma_ct.Trim() == arrVoucher[j].Trim())
                        {
                            Vouchers[i].IsChecked = true;
                            blnLoop = true;
                        }
			        }
			    }
                
            }
            if (GrdDsCT.Records.Count>0)
            {
                // Selecting and focusing the first record is queued at Background priority, so it
                // runs after the grid has finished its pending layout work.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate()
                {
                    GrdDsCT.ActiveRecord = GrdDsCT.Records[0] as DataRecord;
                    GrdDsCT.Focus();
                }));
                
            }
        }

        private void LoadData()
        {
            try
            {
                DataTable dt = new DataTable();
                SqlCommand cmd = new SqlCommand("Exec GetDMCT");
                // Uses the first result set of GetDMCT, which must have the columns ma_ct, ten_ct
                // and ten_ct2. On any exception the error is logged and Vouchers stays empty.
                dt = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];

                Vouchers = dt.AsEnumerable().Select(v => new VoucherViewModel {
                    ma_ct = v.Field<string>("ma_ct"), 
                    ten_ct = v.Field<string>("ten_ct"),
                    ten_ct2 = v.Field<string>("ten_ct2")
                }).ToList();
                GrdDsCT.DataContext = new CommunityViewModel(Vouchers);
               
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void DanhSachMaCT_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            string retstr =string.Empty;
            for(int i=0;i< Vouchers.Count;i++) 
            {
               // Example: with A and C ticked, retstr becomes ";A;C" and Substring(1) gives "A;C".
               // With nothing ticked the result is "". This also runs when the window is closed
               // with Escape.
               if (Vouchers[i].IsChecked) retstr +=";" + Vouchers[i].ma_ct.Trim();
            }
            strVouchers = retstr.Length == 0 ? retstr : retstr.Substring(1);
        }

        private void GrdDsCT_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            int iLoc =-1 ;
            // Reads the live keyboard state rather than e.Key.
            if (Keyboard.IsKeyDown(Key.Space))
            {
                iLoc = GrdDsCT.ActiveRecord.Index;
                Vouchers[iLoc].IsChecked = !Vouchers[iLoc].IsChecked ;
            }
        }

        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            VoucherViewModel vrs;
            // Keyboard.Modifiers must equal Control exactly, so Ctrl+Shift+A does not match.
            if (e.Key == Key.A && Keyboard.Modifiers == ModifierKeys.Control)
            {
                foreach(VoucherViewModel vr in Vouchers) 
                {
                    vrs = vr;
                    vrs.IsChecked = true;
                }
            }
            if (e.Key == Key.U && Keyboard.Modifiers == ModifierKeys.Control)
            {
                foreach (VoucherViewModel vr in Vouchers)
                {
                    vrs = vr;
                    vrs.IsChecked =false ;
                }
            }
            if (e.Key == Key.Escape && Keyboard.Modifiers == ModifierKeys.None)
                this.Close();
        }

        private void grdMain_OnOk(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window, which raises Closing, and Closing writes the
            // selection into strVouchers.
            this.DialogResult = true;
        }

       
    }
}
