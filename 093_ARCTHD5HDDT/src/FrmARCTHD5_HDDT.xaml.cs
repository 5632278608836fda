/*
 * Holds part of a transaction form class: a static helper that totals invoice amounts by tax rate,
 * plus handlers that keep the form's header row and layout in step with user input. CalTax2 first
 * makes sure the target table has the per-rate total columns, through AddColumnTax. Then it walks
 * each header row in StartUpTrans.DsTrans.Tables[0], sums the matching detail rows into rate
 * buckets, and stamps the totals back onto every one of those rows. The event handlers read and
 * write the first row of that same header table's DefaultView. Two of them defer follow-up UI work
 * through the Dispatcher so it runs after the current focus or tab change.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.Controls;
using JalroTra;
using static JalroTra.Sys;
using static DalnoLio.DataExtensions;
using SmVoucherLib;

namespace ARCTHD5_HDDT
{
    /// Interaction logic for FrmARCTHD5_HDDT.xaml
    public partial class FrmArcthd5Hddt : FormTrans
    { 
        /// <summary>
        /// Fills per-rate totals on dt, which must carry stt_rec, thue_suati, ma_thue_i, thue,
        /// thue_nt, tien2 and tien_nt2. Rows are grouped by the stt_rec of each header row, and
        /// every row in a group gets the same group totals. For example, two rows at rate 10 with
        /// tien2 1000 and 500 and thue 100 and 50 give t_tien_hang10 1500, t_thue10 150 and
        /// t_thanh_toan10 1650 on both rows.
        /// </summary>
        public static void CalTax2(DataTable dt)
        {
            AddColumnTax(dt);

            // Columns are added before this check, so they exist even when the option is off; they
            // are then left unfilled and AcceptChanges is not called.
            if (!StartupBase.SysObj.GetOption("M_MUTI_TAX_HDDT").ToString().Trim().Equals("1"))
                return;

            // Groups are driven by the header table, not by dt, so dt rows whose stt_rec matches
            // no header row are never touched.
            foreach (DataRow row in StartUpTrans.DsTrans.Tables[0].Rows)
            {
#region ThueThueSuat_KhacThueSuat
                string rec = row["stt_rec"].ToString();

                if (string.IsNullOrEmpty(rec))
                    continue;

                // This is a deferred LINQ query, so it re-filters dt each time it is enumerated,
                // both here and again in the write-back loop; the writes do not change stt_rec, so
                // both passes see the same rows.
                var data = dt.AsEnumerable().Where(s => s.Field<string>("stt_rec") == rec);
                decimal _t_thue10_nt = 0;
                decimal _t_tien_hang10_nt = 0;
                decimal _t_thanh_toan10_nt = 0;

                decimal _t_thue8_nt = 0;
                decimal _t_tien_hang8_nt = 0;
                decimal _t_thanh_toan8_nt = 0;

                decimal _t_thue5_nt = 0;
                decimal _t_tien_hang5_nt = 0;
                decimal _t_thanh_toan5_nt = 0;

                decimal _t_thue0_nt = 0;
                decimal _t_tien_hang0_nt = 0;
                decimal _t_thanh_toan0_nt = 0;

                decimal _t_thuefree_nt = 0;
                decimal _t_tien_hangfree_nt = 0;
                decimal _t_thanh_toanfree_nt = 0;

                decimal _t_thue10 = 0;
                decimal _t_tien_hang10 = 0;
                decimal _t_thanh_toan10 = 0;

                decimal _t_thue8 = 0;
                decimal _t_tien_hang8 = 0;
                decimal _t_thanh_toan8 = 0;

                decimal _t_thue5 = 0;
                decimal _t_tien_hang5 = 0;
                decimal _t_thanh_toan5 = 0;

                decimal _t_thue0 = 0;
                decimal _t_tien_hang0 = 0;
                decimal _t_thanh_toan0 = 0;

                decimal _t_thuefree = 0;
                decimal _t_tien_hangfree = 0;
                decimal _t_thanh_toanfree = 0;

                string _ma_thuefree = string.Empty;
                string _ma_thue0 = string.Empty; ;
                string _ma_thue5 = string.Empty; ;
                string _ma_thue8 = string.Empty; ;
                string _ma_thue10 = string.Empty; ;

                // The rate checks come before the ma_thue_i check, so a row at rate 10, 5 or 8
                // lands in that rate's bucket even if its ma_thue_i is KT or TH.
                foreach (DataRow item in data)
                {
                    // Only the exact values 10, 5 and 8 have their own buckets; any other rate
                    // falls through to the KT/TH test and otherwise into the 0 bucket.
                    decimal _thue_suat = ParseDecimal(item["thue_suati"]);
                    if (_thue_suat == 10)
                    {
                        _t_thue10 = _t_thue10 + ParseDecimal(item["thue"]);
                        _t_thue10_nt = _t_thue10_nt + ParseDecimal(item["thue_nt"]);

                        _t_tien_hang10 = _t_tien_hang10 + ParseDecimal(item["tien2"]);
                        _t_tien_hang10_nt = _t_tien_hang10_nt + ParseDecimal(item["tien_nt2"]);

                        _ma_thue10 = "10";

                        continue;
                    }

                    if (_thue_suat == 5)
                    {
                        _t_thue5 = _t_thue5 + ParseDecimal(item["thue"]);
                        _t_thue5_nt = _t_thue5_nt + ParseDecimal(item["thue_nt"]);

                        _t_tien_hang5 = _t_tien_hang5 + ParseDecimal(item["tien2"]);
                        _t_tien_hang5_nt = _t_tien_hang5_nt + ParseDecimal(item["tien_nt2"]);

                        _ma_thue5 = "05";
                        continue;
                    }

                    if (_thue_suat == 8)
                    {
                        _t_thue8 = _t_thue8 + item["thue"].ToDec();
                        _t_thue8_nt = _t_thue8_nt + item["thue_nt"].ToDec();

                        _t_tien_hang8 = _t_tien_hang8 + item["tien2"].ToDec();
                        _t_tien_hang8_nt = _t_tien_hang8_nt + item["tien_nt2"].ToDec();

                        _ma_thue8 = "08";
                        continue;
                    }

                    // ma_thue_i is trimmed before comparing, so padded codes such as "KT " still
                    // match.
                    if (item["ma_thue_i"].ToString().Trim() == "KT" || item["ma_thue_i"].ToString().Trim() == "TH")
                    {
                        _t_thuefree = _t_thuefree + ParseDecimal(item["thue"]);
                        _t_thuefree_nt = _t_thuefree_nt + ParseDecimal(item["thue_nt"]);

                        _t_tien_hangfree = _t_tien_hangfree + ParseDecimal(item["tien2"]);
                        _t_tien_hangfree_nt = _t_tien_hangfree_nt + ParseDecimal(item["tien_nt2"]);

                        _ma_thuefree = "FR";
                        continue;
                    }

                    // Catch-all bucket: rate 0, empty or unparsed rates, and any rate other than
                    // 10, 5 or 8 that is not coded KT or TH.
                    _t_thue0 = _t_thue0 + ParseDecimal(item["thue"]);
                    _t_thue0_nt = _t_thue0_nt + ParseDecimal(item["thue_nt"]);

                    _t_tien_hang0 = _t_tien_hang0 + ParseDecimal(item["tien2"]);
                    _t_tien_hang0_nt = _t_tien_hang0_nt + ParseDecimal(item["tien_nt2"]);

                    _ma_thue0 = "00";
                }

                // Each payable total is goods amount plus tax for its bucket, kept separately in
                // base and _nt amounts. A bucket with no rows stays 0 and keeps an empty code.
                _t_thanh_toanfree = _t_tien_hangfree + _t_thuefree;
                _t_thanh_toanfree = _t_thanh_toanfree != 0 ? _t_thanh_toanfree : 0;
                _t_thanh_toanfree_nt = _t_tien_hangfree_nt + _t_thuefree_nt;
                _t_thanh_toanfree_nt = _t_thanh_toanfree_nt != 0 ? _t_thanh_toanfree_nt : 0;

                _t_thanh_toan0 = _t_tien_hang0 + _t_thue0;
                _t_thanh_toan0 = _t_thanh_toan0 != 0 ? _t_thanh_toan0 : 0;
                _t_thanh_toan0_nt = _t_tien_hang0_nt + _t_thue0_nt;
                _t_thanh_toan0_nt = _t_thanh_toan0_nt != 0 ? _t_thanh_toan0_nt : 0;


                _t_thanh_toan5 = _t_tien_hang5 + _t_thue5;
                _t_thanh_toan5 = _t_thanh_toan5 != 0 ? _t_thanh_toan5 : 0;
                _t_thanh_toan5_nt = _t_tien_hang5_nt + _t_thue5_nt;
                _t_thanh_toan5_nt = _t_thanh_toan5_nt != 0 ? _t_thanh_toan5_nt : 0;


                _t_thanh_toan8 = _t_tien_hang8 + _t_thue8;
                _t_thanh_toan8 = _t_thanh_toan8 != 0 ? _t_thanh_toan8 : 0;
                _t_thanh_toan8_nt = _t_tien_hang8_nt + _t_thue8_nt;
                _t_thanh_toan8_nt = _t_thanh_toan8_nt != 0 ? _t_thanh_toan8_nt : 0;

                _t_thanh_toan10 = _t_tien_hang10 + _t_thue10;
                _t_thanh_toan10 = _t_thanh_toan10 != 0 ? _t_thanh_toan10 : 0;
                _t_thanh_toan10_nt = _t_tien_hang10_nt + _t_thue10_nt;
                _t_thanh_toan10_nt = _t_thanh_toan10_nt != 0 ? _t_thanh_toan10_nt : 0;

                // Writes identical group totals and codes onto every detail row of the group, so
                // any row can supply the totals when the table is read later.
                foreach (DataRow item in data)
                {
                    if (item != null)
                    {
                        item["t_thuefree"] = _t_thuefree;
                        item["t_thue0"] = _t_thue0;
                        item["t_thue5"] = _t_thue5;
                        item["t_thue8"] = _t_thue8;
                        item["t_thue10"] = _t_thue10;

                        item["t_tien_hangfree"] = _t_tien_hangfree;
                        item["t_tien_hang0"] = _t_tien_hang0;
                        item["t_tien_hang5"] = _t_tien_hang5;
                        item["t_tien_hang8"] = _t_tien_hang8;
                        item["t_tien_hang10"] = _t_tien_hang10;

                        item["t_thanh_toanfree"] = _t_thanh_toanfree;
                        item["t_thanh_toan0"] = _t_thanh_toan0;
                        item["t_thanh_toan5"] = _t_thanh_toan5;
                        item["t_thanh_toan8"] = _t_thanh_toan8;
                        item["t_thanh_toan10"] = _t_thanh_toan10;

                        item["t_thuefree_nt"] = _t_thuefree_nt;
                        item["t_thue0_nt"] = _t_thue0_nt;
                        item["t_thue5_nt"] = _t_thue5_nt;
                        item["t_thue8_nt"] = _t_thue8_nt;
                        item["t_thue10_nt"] = _t_thue10_nt;

                        item["t_tien_hangfree_nt"] = _t_tien_hangfree_nt;
                        item["t_tien_hang0_nt"] = _t_tien_hang0_nt;
                        item["t_tien_hang5_nt"] = _t_tien_hang5_nt;
                        item["t_tien_hang8_nt"] = _t_tien_hang8_nt;
                        item["t_tien_hang10_nt"] = _t_tien_hang10_nt;

                        item["t_thanh_toanfree_nt"] = _t_thanh_toanfree_nt;
                        item["t_thanh_toan0_nt"] = _t_thanh_toan0_nt;
                        item["t_thanh_toan5_nt"] = _t_thanh_toan5_nt;
                        item["t_thanh_toan8_nt"] = _t_thanh_toan8_nt;
                        item["t_thanh_toan10_nt"] = _t_thanh_toan10_nt;

                        item["ma_thuefree"] = _ma_thuefree;
                        item["ma_thue0"] = _ma_thue0;
                        item["ma_thue5"] = _ma_thue5;
                        item["ma_thue8"] = _ma_thue8;
                        item["ma_thue10"] = _ma_thue10;
                    }
                }
#endregion
            }

            // Marks the written totals as unchanged, so they do not show up as pending row edits.
            dt.AcceptChanges();
        }

        /// <summary>
        /// Adds each total and code column only if it is missing: decimal for amounts and string
        /// for the ma_thue codes. A column that already exists keeps its current type, and calling
        /// this again does nothing.
        /// </summary>
        private static void AddColumnTax(DataTable tableph)
        {
            if (!tableph.Columns.Contains("t_thuefree")) tableph.Columns.Add("t_thuefree", typeof(decimal));
            if (!tableph.Columns.Contains("t_thue0")) tableph.Columns.Add("t_thue0", typeof(decimal));
            if (!tableph.Columns.Contains("t_thue5")) tableph.Columns.Add("t_thue5", typeof(decimal));
            if (!tableph.Columns.Contains("t_thue8")) tableph.Columns.Add("t_thue8", typeof(decimal));
            if (!tableph.Columns.Contains("t_thue10")) tableph.Columns.Add("t_thue10", typeof(decimal));

            if (!tableph.Columns.Contains("t_tien_hangfree")) tableph.Columns.Add("t_tien_hangfree", typeof(decimal));
            if (!tableph.Columns.Contains("t_tien_hang0")) tableph.Columns.Add("t_tien_hang0", typeof(decimal));
            if (!tableph.Columns.Contains("t_tien_hang5")) tableph.Columns.Add("t_tien_hang5", typeof(decimal));
            if (!tableph.Columns.Contains("t_tien_hang8")) tableph.Columns.Add("t_tien_hang8", typeof(decimal));
            if (!tableph.Columns.Contains("t_tien_hang10")) tableph.Columns.Add("t_tien_hang10", typeof(decimal));
            
            if (!tableph.Columns.Contains("t_thanh_toanfree")) tableph.Columns.Add("t_thanh_toanfree", typeof(decimal));
            if (!tableph.Columns.Contains("t_thanh_toan0")) tableph.Columns.Add("t_thanh_toan0", typeof(decimal));
            if (!tableph.Columns.Contains("t_thanh_toan5")) tableph.Columns.Add("t_thanh_toan5", typeof(decimal));
            if (!tableph.Columns.Contains("t_thanh_toan5")) tableph.Columns.Add("t_thanh_toan5", typeof(decimal));
            if (!tableph.Columns.Contains("t_thanh_toan8")) tableph.Columns.Add("t_thanh_toan8", typeof(decimal));
            if (!tableph.Columns.Contains("t_thanh_toan10")) tableph.Columns.Add("t_thanh_toan10", typeof(decimal));

            if (!tableph.Columns.Contains("t_thuefree_nt")) tableph.Columns.Add("t_thuefree_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_thue0_nt")) tableph.Columns.Add("t_thue0_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_thue5_nt")) tableph.Columns.Add("t_thue5_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_thue8_nt")) tableph.Columns.Add("t_thue8_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_thue10_nt")) tableph.Columns.Add("t_thue10_nt", typeof(decimal));

            if (!tableph.Columns.Contains("t_ckfree_nt")) tableph.Columns.Add("t_ckfree_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_ck0_nt")) tableph.Columns.Add("t_ck0_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_ck5_nt")) tableph.Columns.Add("t_ck5_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_ck8_nt")) tableph.Columns.Add("t_ck8_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_ck10_nt")) tableph.Columns.Add("t_ck10_nt", typeof(decimal));

            if (!tableph.Columns.Contains("t_tien_hangfree_nt")) tableph.Columns.Add("t_tien_hangfree_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_tien_hang0_nt")) tableph.Columns.Add("t_tien_hang0_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_tien_hang5_nt")) tableph.Columns.Add("t_tien_hang5_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_tien_hang8_nt")) tableph.Columns.Add("t_tien_hang8_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_tien_hang10_nt")) tableph.Columns.Add("t_tien_hang10_nt", typeof(decimal));

            if (!tableph.Columns.Contains("t_thanh_toanfree_nt")) tableph.Columns.Add("t_thanh_toanfree_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_thanh_toan0_nt")) tableph.Columns.Add("t_thanh_toan0_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_thanh_toan5_nt")) tableph.Columns.Add("t_thanh_toan5_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_thanh_toan8_nt")) tableph.Columns.Add("t_thanh_toan8_nt", typeof(decimal));
            if (!tableph.Columns.Contains("t_thanh_toan10_nt")) tableph.Columns.Add("t_thanh_toan10_nt", typeof(decimal));

            // These string columns receive the two-character codes set by CalTax2, or an empty
            // string when a bucket has no rows.
            if (!tableph.Columns.Contains("ma_thuefree")) tableph.Columns.Add("ma_thuefree", typeof(string));
            if (!tableph.Columns.Contains("ma_thue0")) tableph.Columns.Add("ma_thue0", typeof(string));
            if (!tableph.Columns.Contains("ma_thue5")) tableph.Columns.Add("ma_thue5", typeof(string));
            if (!tableph.Columns.Contains("ma_thue8")) tableph.Columns.Add("ma_thue8", typeof(string));
            if (!tableph.Columns.Contains("ma_thue10")) tableph.Columns.Add("ma_thue10", typeof(string));
        }

        /// <summary>
        /// When the lookup field loses focus, copies series data from the selected lookup row into
        /// the header row.
        /// </summary>
        private void txtMa_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DataRowView ph = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            DataRow qs = txtMa_qs.RowResult;

            if (!IsInEditMode.Value) return;//Xem do cai phan bo khi lay so seri tai form Add

            // Only a header whose tinh_trang_hddt is "0" takes new series data; any other status
            // keeps the values already stored.
            if (ph["tinh_trang_hddt"].ToString().Trim() != "0") return;

            // A null RowResult means nothing was picked in the lookup, so the header is left as it
            // is.
            if (qs == null) return;

            // Each field is copied only when the lookup value is non-empty, so a blank value in
            // the lookup row never clears what the header already holds; so_seri alone is trimmed.
            if (!string.IsNullOrEmpty(qs["so_seri"].ToString())) ph["so_seri"] = qs["so_seri"].ToString().Trim();
            if (!string.IsNullOrEmpty(qs["so_ct1"].ToString())) ph["so_ct1"] = qs["so_ct1"].ToString();
            if (!string.IsNullOrEmpty(qs["so_ct2"].ToString())) ph["so_ct2"] = qs["so_ct2"].ToString();
            if (!string.IsNullOrEmpty(qs["transform"].ToString())) ph["transform"] = qs["transform"].ToString();

            // Set on every pass that gets this far, so the header flag always follows the
            // currently picked lookup row.
            ph["sd_hddt_yn"] = GetSd_hddt_yn(qs["is_hddt"]);

            if (ph["sd_hddt_yn"].ToString().Trim() == "0") //Neu ko su dung HDDT thi set default ty gia = 0, 
            {
                ph["ty_gia_hd"] = 0;
                ph["xu_ly_hddt"] = 0;
                ph["gc_dc_hddt"] = string.Empty;
            }

            // Runs at Background priority, after the focus change and any pending higher-priority
            // dispatcher work, so the tax-customer controls are updated against the header values
            // just written.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(SetKHThueValue));
        }

        /// <summary>
        /// Re-runs the sua_kh_thue checkbox handlers with null arguments to reapply the UI state
        /// for the current header value. Only "1" counts as checked; any other value, including
        /// empty, takes the unchecked path.
        /// </summary>
        private void SetKHThueValue()
        {
            // sua kh_thue
            if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_kh_thue"].ToString().Trim() == "1")
                txtsua_kh_thue_Checked(null, null);
            else
                txtsua_kh_thue_Unchecked(null, null);
        }

        /// <summary>
        /// Rebuilds the date filter stored in FilterNgayQnPn whenever the date changes.
        /// </summary>
        private void txtNgay_ct_ndvf_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // An invalid or default date leaves the previous filter untouched instead of building
            // one from a meaningless value.
            if (!txtNgay_ct_ndvf.IsValueValid || txtNgay_ct_ndvf.dValue == default(DateTime))
                return;

            // The yyyyMMdd text form makes string comparison follow date order. A row matches when
            // ngay_qs1 is on or before the chosen date and ngay_qs2 is either null or on or after
            // it.
            FilterNgayQnPn = " ngay_qs1 <= '" + txtNgay_ct_ndvf.dValue.ToString("yyyyMMdd") + "' AND " +
                             "(ngay_qs2 IS NULL OR ngay_qs2 >= '" + txtNgay_ct_ndvf.dValue.ToString("yyyyMMdd") + "')"; 
        }

        /// <summary>
        /// Moves the caret back to the start of the text as the field loses keyboard focus.
        /// </summary>
        private void txtHt_tt_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            txtHt_tt.SelectionStart = 0;
        }

        /// <summary>
        /// Sends the user to the exchange-rate field, but only when all three nested conditions
        /// hold.
        /// </summary>
        private void txtHt_tt_LostFocus(object sender, RoutedEventArgs e)
        {
            // The three conditions are: sd_hddt_yn is "1", M_MA_NT0 does not contain "VND", and
            // the header's ma_nt, trimmed and upper-cased, equals M_MA_NT0.
            if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Trim() == "1")
                if (!Option.M_MA_NT0.Contains("VND"))
                    if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim().ToUpper() == Option.M_MA_NT0)
                    {
                        // Switches to the tab holding txtTy_gia_hd first, so that the field can
                        // take focus.
                        TabInfo.SelectedItem = tabHDDT;
                        // Deferred to Background priority so the selection and focus run after the
                        // tab switch has been processed.
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => 
                                               { 
                                                   txtTy_gia_hd.SelectAll();
                                                   txtTy_gia_hd.Focus();
                                               }));
                    }
        }

        /// <summary>
        /// SelectionChanged is a routed event, so this also runs when a selector inside the tabs
        /// raises it. The code only looks at TabInfo.SelectedItem, so the layout always follows the
        /// current tab.
        /// </summary>
        private void TabInfo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // On the note tab, the totals and tax panels are hidden and GrdLayout30 spans three
            // grid rows. The -12 bottom margin lets it extend into the freed space.
            if (TabInfo.SelectedItem == tabItemNote)
            {
                PanelSuathue.Visibility = Visibility.Collapsed;
                GroupTotal.Visibility = Visibility.Collapsed;
                GrdLayout30.SetValue(Grid.RowSpanProperty, 3);
                GrdLayout30.Margin = new Thickness(12, 0, 12, -12);
            }
            else 
            {
                // Any other tab restores the panels, the single-row span and the zero bottom
                // margin, undoing the note-tab layout exactly.
                PanelSuathue.Visibility = Visibility.Visible;
                GroupTotal.Visibility = Visibility.Visible;
                GrdLayout30.SetValue(Grid.RowSpanProperty, 1);
                GrdLayout30.Margin = new Thickness(12, 0, 12, 0);
            }
        }
    }
}
