/*
 * Lets the user tick voucher codes in a grid and hands back the ticked codes as one
 * semicolon-joined string. The constructor loads the codes from the GetDMCT procedure into
 * Vouchers, which backs the grid. Any codes already in strVouchers when the window loads start out
 * ticked. Space toggles the active row, Ctrl+A ticks every row, Ctrl+U unticks every row, and
 * Escape closes the window. OK runs CheckValid, which rebuilds strVouchers and rejects the choice
 * if a code already recorded in cthhd for ma_qs is unticked; closing the window also rebuilds
 * strVouchers from the ticks.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Data.SqlClient;
using System.Collections.Generic;
using JalroTra;
using System.ComponentModel;

namespace SOLVILOR
{
    public partial class DanhSachMaCT
    {
        CodeValueBindingObject Voucher_Lan0;
        public string ma_qs = string.Empty;
        int is_hddt = 0;
        /// <summary>
        /// Row models bound to the grid. GrdDsCT_PreviewKeyDown indexes this list by the grid's
        /// active record index, so grid order is taken to be list order.
        /// </summary>
        List<VoucherViewModel> Vouchers = new List<VoucherViewModel>();
        /// <summary>
        /// Serves as both input and output: codes joined by ';' with no leading or trailing
        /// separator, for example "A;B".
        /// </summary>
        public string strVouchers = string.Empty;
        string[] arrVoucher = null;

        public DanhSachMaCT(int sd_hddt_yn,string _ma_qs)
        {
            InitializeComponent();
            ma_qs = _ma_qs;
            is_hddt = sd_hddt_yn;
            LoadData(sd_hddt_yn);
        }

        private void DanhSachMaCT_Loaded(object sender, RoutedEventArgs e)
        {
            Voucher_Lan0 = (CodeValueBindingObject)FindResource("Voucher_Lan0");
            Voucher_Lan0.Value = StartupBase.M_LAN.Equals("V");

            // Each code is trimmed and matched against the trimmed ma_ct of each row. Codes with
            // no matching row are ignored, and only the first matching row is ticked.
            if (strVouchers.Trim() != string.Empty)
            {
                arrVoucher = strVouchers.Trim().Split(';');

                for (int i = 0; i < arrVoucher.Count(); i++)
                {
                    bool founded = false;
                    for (int j = 0; j < Vouchers.Count && !founded; j++)
                    {
                        if (Vouchers[j].ma_ct.Trim() == arrVoucher[i].Trim())
                        {
                            Vouchers[j].IsChecked = true;
                            founded = true;
                        }
                    }                    
                }
            }

            if (this.GrdDsCT.Records.Count > 0)
            {
                // Runs at Background priority, after pending layout work, so the first record
                // exists as an active target before the grid takes focus.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
                {
                    this.GrdDsCT.ActiveRecord = this.GrdDsCT.Records[0] as Infragistics.Windows.DataPresenter.DataRecord;
                    this.GrdDsCT.Focus();
                }));
            }
        }

        private void LoadData(int sd_hddt_yn)
        {
            try
            {
                DataTable currentVoucher = new DataTable();
                SqlCommand sqlComm = new SqlCommand("Exec GetDMCT @sd_hddt_yn");
                sqlComm.Parameters.Add("@sd_hddt_yn", SqlDbType.Int).Value = sd_hddt_yn;                
                currentVoucher = StartupBase.SysObj.ExcuteReader(sqlComm).Tables[0];

                // Field<string> returns null for a DBNull column. A null ma_ct would later fail on
                // Trim in the loading, closing and checking code.
                Vouchers = currentVoucher.AsEnumerable().Select(v=>new VoucherViewModel() {
                    ma_ct = v.Field<string>("ma_ct"),
                    ten_ct = v.Field<string>("ten_ct"),
                    ten_ct2 = v.Field<string>("ten_ct2"),
                }).ToList();

                GrdDsCT.DataContext = new CommunityViewModel(Vouchers);
            }
            catch (Exception ex)
            {
                // On a load failure the error is only logged and Vouchers stays empty.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        private void DanhSachMaCT_Closing(object sender, CancelEventArgs e)
        {
            string VouchersSelected = string.Empty;

            for (int i = 0; i < Vouchers.Count;i++ )
            {
                if (Vouchers[i].IsChecked)
                    VouchersSelected += ";" + Vouchers[i].ma_ct.Trim();                
            }

            // Drops the leading ';' that the loop adds, so ";A;B" becomes "A;B". When nothing is
            // ticked the result stays empty.
            strVouchers = VouchersSelected.Length == 0 ? VouchersSelected : VouchersSelected.Substring(1);            
        }

        private void GrdDsCT_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var rowIndex = -1;
            // Reads the live key state rather than e.Key. The event is not marked handled, so the
            // grid still gets the key.
            if (Keyboard.IsKeyDown(Key.Space) && this.GrdDsCT.ActiveRecord != null)
            {
                rowIndex = this.GrdDsCT.ActiveRecord.Index;                
                Vouchers[rowIndex].IsChecked=!Vouchers[rowIndex].IsChecked;
            }
        }

        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {            
            // Modifiers must equal Control exactly, so Ctrl+Shift+A does nothing.
            if (e.Key == Key.A && Keyboard.Modifiers == ModifierKeys.Control)
            {
                foreach (var item in Vouchers)
                {
                    item.IsChecked = true;   
                }
            }
            
            if (e.Key == Key.U && Keyboard.Modifiers == ModifierKeys.Control)
            {
                foreach (var item in Vouchers)
                {
                    item.IsChecked = false;   
                }
            }
            
            if (e.Key == Key.Escape && Keyboard.Modifiers == ModifierKeys.None)
                this.Close();          
        }

        public bool CheckValid()
        {
            string VouchersSelected = string.Empty;
            for (int i = 0; i < Vouchers.Count; i++)
            {
                if (Vouchers[i].IsChecked)
                    VouchersSelected += ";" + Vouchers[i].ma_ct.Trim();
            }

            strVouchers = VouchersSelected.Length == 0 ? VouchersSelected : VouchersSelected.Substring(1);
            
            // Fetches the distinct non-blank codes already used in cthhd for this ma_qs. A null
            // ma_qs is sent as an empty string.
            SqlCommand sqlComm = new SqlCommand("SELECT DISTINCT ma_ct FROM cthhd WHERE ma_qs = @ma_qs AND ISNULL(ma_ct,'') != ''");
            sqlComm.Parameters.AddWithValue("@ma_qs", ma_qs ?? string.Empty);
                       
            DataTable ct = StartupBase.SysObj.ExcuteReader(sqlComm).Tables[0];

            string ctnull = string.Empty;
            if (ct.Rows.Count > 0) {

                for (int i = 0; i < ct.Rows.Count; i++)
                {
                    bool fund = false;
                    // The comparison is exact and case-sensitive: the selected codes are trimmed,
                    // but the database value is not. For example, if strVouchers is "A;B" and the
                    // rows are A and C, then ctnull becomes ",C" and the message lists "C".
                    String[] arr = strVouchers.Split(';');
                    foreach (String ss in arr)
                    {
                        if (ss.Equals(ct.Rows[i]["ma_ct"].ToString())) fund = true;
                    }

                    if (!fund)
                    {
                        ctnull += string.Format(",{0}", ct.Rows[i]["ma_ct"].ToString());
                    }
                }

                if (! string.IsNullOrEmpty(ctnull))
                {
                    // The message text depends on whether the dialog was opened with sd_hddt_yn
                    // equal to 1. Either way the selection is refused.
                    if (is_hddt==1)
                        ExMessageBox.Show(7995, StartupBase.SysObj, string.Format("Mã chứng từ [{0}] đã có phát sinh HDDT không được bỏ chọn!", ctnull.Substring(1, ctnull.Length - 1)), "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    else
                        ExMessageBox.Show(7996, StartupBase.SysObj, string.Format("Mã chứng từ [{0}] đã có phát sinh không được bỏ chọn!", ctnull.Substring(1, ctnull.Length - 1)), "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }

            return true;
        }
        
        private void grdMain_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                // When the window is shown with ShowDialog, setting DialogResult closes it. That
                // raises Closing, which rebuilds strVouchers from the same ticks.
                this.DialogResult = true;
            }
        }
    }
}
