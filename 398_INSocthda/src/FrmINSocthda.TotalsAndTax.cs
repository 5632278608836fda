/*
 * Keeps the header totals of a WPF sales voucher in step with its detail lines, and handles the
 * focus and click events of the tax and payment fields. All the code works on one shared data set:
 * Tables[0] is the header, read and written through DefaultView[0], and Tables[1] holds the detail
 * lines. UpdateMoney and UpdateTongThue sum the lines into after-discount, tax and payable totals,
 * and UpdateKM builds the promotional totals from the same lines. PhanBoThueInCT_CBTien then
 * spreads the header tax back over the lines and puts any rounding remainder on the largest line,
 * so it needs the header tax and promotional tax to be filled in first. The stock helpers hand the
 * header row and the lines to an inventory library, or query stock for one warehouse and item.
 */
using System;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.Editors;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using SmVoucherLib;
using JalroTra;
using static JalroTra.Sys;
using Infragistics.Windows.DataPresenter;
using static JalroTra.MsgBox;



namespace INSocthda
{
    /// <summary>
    /// Interaction logic for FrmINSocthda.xaml
    /// </summary>
    public partial class FrmINSocthda : SmVoucherLib.FormTrans
    {
        #region ======== DHB ========
        /// <summary>
        /// Runs only while editing and only when the voucher is not an e-invoice. The header's
        /// ma_gd_hd chooses between two line-fetching routines.
        /// </summary>
        private void btnKt_dhb_Click(object sender, RoutedEventArgs e)
        {
            if (!IsInEditMode.Value)
                return;

            if(IsEInvoice)
                return;

            var drView = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

            string gd = drView["ma_gd_hd"].ToString().Trim();

            switch (gd)
            {
                // For code "3" only LaySLPXK runs. No totals, reference list or editability update
                // follows it here.
                case "3":
                    LaySLPXK();
                    break;
                default:
                    LaySLHDB();
                    Sum_all();

                    // Collects the distinct trimmed so_hdb values of the lines shown. For example,
                    // lines "A1", "A1", "B2" give "A1, B2".
                    var so_ct_kt = StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().Select(x => x["so_hdb"].ToString().Trim()).Distinct();
                    string so_ct_kt_info = String.Join(", ", so_ct_kt.ToArray());
                    drView["so_ct_kt_info"] = so_ct_kt_info;

                    // The customer fields stay editable only when the joined text is empty,
                    // meaning there are no lines or every so_hdb is blank. A mix such as "" and
                    // "A1" joins to ", A1", which counts as non-empty.
                    GrdLayoutInv.IsEditKH.Value = so_ct_kt_info == "";

                    SetDkloc_ma_vt(gd);
                    break;
            }
        }

        #endregion ====End of DHB====

        #region update money, tongtt, VT
        /// <summary>
        /// Rebuilds the header discount, after-discount amount, tax and payable total in local
        /// currency from the detail lines.
        /// </summary>
        private void UpdateMoney()
        {
            DataRowView drView = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            decimal thue_suat = ParseDecimal(drView["thue_suat"], 0);
            int tinh_ck = ParseInt(drView["tinh_ck"], 0);
            int sua_thue = ParseInt(drView["sua_thue"], 0);

            // Both sums cover the same columns but use different SumEx selectors. The selector-2
            // tien2 sum is the tax base when tinh_ck is 1, and the selector-3 sum is the amount
            // the discount is taken from.
            var sumv = SumEx(StartUpTrans.DsTrans.Tables[1].DefaultView, "tien_nt2;tien2".Split(';'), 2);
            var sumh = SumEx(StartUpTrans.DsTrans.Tables[1].DefaultView, "tien_nt2;tien2".Split(';'), 3);
            decimal t_tien2 = (decimal)sumv["tien2"];

            decimal t_ck = SumFunction(StartUpTrans.DsTrans.Tables[1], "ck", 0);
            drView["t_ck"] = t_ck;

            decimal t_tien_sau_ck = (decimal)sumh["tien2"] - t_ck;
            drView["t_tien_sau_ck"] = t_tien_sau_ck;

            // Gets the same filter-0 discount sum as t_ck.
            drView["t_ck_kem_km"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "ck", 0);

            decimal t_thue = ParseDecimal(drView["t_thue"], 0); ;
            // A non-zero sua_thue keeps the tax already in the header, so a manually entered tax
            // is not overwritten. In multi-tax mode the header tax is also left as it is.
            if (sua_thue == 0)
            {
                if (tinh_ck == 1)
                {
                    if (StartUp.M_MUTI_TAX_HDDT != "1")
                        t_thue = SysFunc.Round(t_tien2 * thue_suat / 100, StartUpTrans.M_ROUND);
                }
                else
                {
                    // For example, an after-discount amount of 900,000 at a rate of 10 gives
                    // 90,000 after rounding to M_ROUND.
                    if (StartUp.M_MUTI_TAX_HDDT != "1")
                        t_thue = SysFunc.Round(t_tien_sau_ck * thue_suat / 100, StartUpTrans.M_ROUND);
                }
            }

            drView["t_thue"] = t_thue;
            // The payable total always adds the tax to the after-discount amount, even when
            // tinh_ck is 1 and the tax was worked out on the pre-discount sum.
            drView["t_tt"] = t_thue + t_tien_sau_ck;
        }
        private void txtt_tien2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }

        /// <summary>
        /// The guard keeps values pushed into the bound field outside edit mode from setting off a
        /// recalculation.
        /// </summary>
        private void txtt_ck_nt_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (IsInEditMode.Value)
                UpdateMoney_NT();
        }
        private void txtt_ck_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (IsInEditMode.Value)
                UpdateMoney();
        }

        /// <summary>
        /// After a tax code is chosen from the lookup, copies the code's rate and credit tax
        /// account into the form, then recalculates the tax totals.
        /// </summary>
        private void txtMa_thue_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!IsEditMode)
                return;
            if (txtMa_thue.Visibility != Visibility.Visible)
                return;

            if (txtMa_thue.RowResult != null && txtMa_thue.IsDataChanged)
            {
                txtThue_suat.Value = Data.ToDec(txtMa_thue.RowResult["thue_suat"]);
                txtTk_thue_co.Text = txtMa_thue.RowResult["tk_thue_co"].ToString().Trim();
                // A real focus event passes true, which forces the tax to be recalculated even
                // when sua_thue is set. A direct call with a null sender passes false, so a
                // manually edited tax is kept.
                UpdateTongThue(sender == null ? false : true);
            }
            //Text Trim
            Dispatcher.BeginInvoke(new Action(delegate
            {
                txtMa_thue.Text = txtMa_thue.Text.Trim();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }



        /// <summary>
        /// Update tổng thanh toán nt
        /// </summary>
        void UpdateTongTT_NT()
        {
            // Recomputes the foreign-currency payable total. When tax editing is on and amount
            // editing is off, it also derives the local tax from the foreign tax at the exchange
            // rate.
            try
            {
                decimal t_thue_nt = Data.ToDec(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"]);
                decimal t_thue = Data.ToDec(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"]);
                decimal t_tien_sau_ck_nt = Data.ToDec(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_sau_ck_nt"]);
                decimal t_tien_sau_ck = Data.ToDec(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_sau_ck"]);
                // Reads go through DefaultView[0] but writes go to Rows[iRow]. They affect the
                // same header row only when iRow points at the row the view shows first.
                StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tt_nt"] = t_thue_nt + t_tien_sau_ck_nt;

                if (this.ChkSua_thue.IsChecked == true && this.ChkSua_tien.IsChecked != true)
                {
                    decimal ty_gia = Data.ToDec(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ty_gia"]);
                    // For example, a foreign tax of 100.5 at a rate of 23,000 gives 2,311,500 in
                    // local tax, which then feeds the local payable total.
                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_thue"] = t_thue = SysFunc.Round(t_thue_nt * ty_gia, StartUpTrans.M_ROUND);
                }
                StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tt"] = t_thue + t_tien_sau_ck;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Sets the local payable total to tax plus after-discount amount. Errors are swallowed in
        /// the same way as in UpdateTongTT_NT.
        /// </summary>
        void UpdateTongTT()
        {
            try
            {
                decimal t_thue = Data.ToDec(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"]);
                decimal t_tien_sau_ck = Data.ToDec(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_sau_ck"]);
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tt"] = t_thue + t_tien_sau_ck;
            }
            catch (Exception)
            {
            }
        }

        void UpdateTongThue()
        {
            UpdateTongThue(false);
        }
        /// <summary>
        /// Recomputes header tax in both currencies. The flag says whether the call comes from an
        /// actual change of tax code.
        /// </summary>
        void UpdateTongThue(bool isdatachanged)
        {
            if (IsInEInvoice.Value) return;

            // In multi-tax mode the header tax is simply the sum of the line tax columns, and the
            // payable totals are not touched here.
            if (StartUp.M_MUTI_TAX_HDDT == "1")
            {
                decimal sumv_thue_nt = SumFunction(StartUpTrans.DsTrans.Tables[1], "thue_nt", 0);
                decimal sumv_thue = SumFunction(StartUpTrans.DsTrans.Tables[1], "thue", 0);
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"] = sumv_thue_nt;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"] = sumv_thue;
            }
            else
            {
                decimal thue_suat = Data.ToDec(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["thue_suat"]);
                int tinh_ck = ParseInt(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tinh_ck"], 0);
                int sua_thue = ParseInt(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_thue"], 0);

                // A manually edited tax (non-zero sua_thue) is kept unless the caller reports a
                // tax-code change.
                if (!isdatachanged && sua_thue != 0)
                    return;

                var sumv = SumEx(StartUpTrans.DsTrans.Tables[1].DefaultView, "tien_nt2;tien2;ck_nt;ck".Split(';'), 2, 1);

                decimal t_tien_nt2 = (decimal)sumv["tien_nt2"];
                decimal t_tien2 = (decimal)sumv["tien2"];
                decimal t_ck_nt = (decimal)sumv["ck_nt"];
                decimal t_ck = (decimal)sumv["ck"];

                decimal t_tien_sau_ck_nt = Data.ToDec(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_sau_ck_nt"]);
                decimal t_tien_sau_ck = Data.ToDec(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_sau_ck"]);
                decimal t_thue_nt = 0, t_thue = 0;
                // With tinh_ck 1 the tax is worked on the gross line sums, and the after-discount
                // amounts already in the header are used for the payable totals.
                if (tinh_ck == 1)
                {
                    t_thue_nt = SysFunc.Round(t_tien_nt2 * thue_suat / 100, StartUpTrans.M_ROUND_NT);
                    t_thue = SysFunc.Round(t_tien2 * thue_suat / 100, StartUpTrans.M_ROUND);
                }
                else
                {
                    // Otherwise the after-discount amounts are recomputed from the line sums. For
                    // example, 1,000,000 less a 100,000 discount is 900,000, giving 90,000 tax at
                    // 10 and a total of 990,000. These recomputed amounts go only into the totals
                    // and are not written back to their own header columns.
                    t_tien_sau_ck_nt = t_tien_nt2 - t_ck_nt;
                    t_tien_sau_ck = t_tien2 - t_ck;
                    t_thue_nt = SysFunc.Round(t_tien_sau_ck_nt * thue_suat / 100, StartUpTrans.M_ROUND_NT);
                    t_thue = SysFunc.Round(t_tien_sau_ck * thue_suat / 100, StartUpTrans.M_ROUND);
                }

                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"] = t_thue_nt;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"] = t_thue;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tt_nt"] = t_tien_sau_ck_nt + t_thue_nt;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tt"] = t_tien_sau_ck + t_thue;
            }
        }


        /// <summary>
        /// update ton kho nh VR dang dung
        /// </summary>
        void UpdateTonKho(DataRecord rec)
        {
            // Passes one grid record together with the header row to the inventory library's stock
            // update.
            InvtLib.FuncTon13.Ton.UpdateTon13(StartUpTrans.Ma_ct, rec, StartUpTrans.DsTrans.Tables[0].DefaultView[0]);
        }

        /// <summary>
        /// update ton kho dt_ctft dang dung
        /// </summary>
        void UpdateTonKho()
        {
            // Passing "1" means this runs when the M_TON_KHO13 option is "1" or "2".
            UpdateTonKho("1");
        }
        public static void UpdateTonKho(string is_updateall)
        {
            // Option "2" always updates. Any other option value updates only when it matches the
            // argument. The update passes all lines of the view together with the header row.
            if (Option.M_TON_KHO13 == "2" || Option.M_TON_KHO13 == is_updateall)
                InvtLib.FuncTon13.Ton.UpdateTon13(StartUpTrans.Ma_ct, StartUpTrans.DsTrans.Tables[1].DefaultView, StartUpTrans.DsTrans.Tables[0].DefaultView[0]);
        }

        /// <summary>
        /// Returns the ton00 stock figure for one warehouse and item as of the given date. The
        /// result is 0 when no row comes back or the query fails; a failure is logged.
        /// </summary>
        decimal GetTonKho(string ma_kho, string ma_vt, object ngay_ct)
        {
            decimal _ton = 0;
            try
            {
                // Quotes inside the codes are doubled because they are embedded in a filter string
                // for the procedure. For example, K'1 becomes 'K''1'. A null code becomes an empty
                // string.
                string advance = "ma_kho = '" + (ma_kho ?? "").Replace("'", "''") + "'";
                advance += " AND ma_vt = '" + (ma_vt ?? "").Replace("'", "''") + "'";

                SqlCommand sqlCmd = new SqlCommand("exec CheckTonXuatAm 1, @ngay_ct, @stt_rec, @advance");
                sqlCmd.Parameters.Add("@ngay_ct", System.Data.SqlDbType.SmallDateTime).Value = ngay_ct;
                // The current voucher's stt_rec is sent along with the date and filter.
                sqlCmd.Parameters.Add("@stt_rec", System.Data.SqlDbType.Char).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
                sqlCmd.Parameters.Add("@advance", System.Data.SqlDbType.VarChar).Value = advance;

                DataTable dt = Sql.ExcuteReader(sqlCmd).Tables[0];
                if (dt.Rows.Count > 0)
                    _ton = Data.ToDec(dt.Rows[0]["ton00"]);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

            return _ton;
        }
        #endregion

        /// <summary>
        /// Fills the promotional totals in the header. When the promotion checkbox is off, every
        /// promotional field is reset to zero instead.
        /// </summary>
        private void UpdateKM()
        {
            DataRowView drView = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            if (!IsCheckedCo_km.Value)
            {
                drView["t_sl_km"] = 0;
                drView["t_tien_km_nt"] = 0;
                drView["t_tien_km"] = 0;
                drView["t_thue_km_nt"] = 0;
                drView["t_thue_km"] = 0;
                drView["tien_tc_nt"] = 0;
                drView["tien_tc"] = 0;
                drView["t_tt_km_nt"] = 0;
                drView["t_tt_km"] = 0;
                return;
            }

            // Filter 1 sums give the promotional amounts. Filter 2 sums give the base that the
            // promotional tax is worked out on, at the header rate.
            decimal t_tien_km_nt = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien_nt2", 1);
            decimal t_tien_km = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2", 1);


            decimal t_tien_nt2 = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien_nt2", 2);
            decimal t_tien2 = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2", 2);


            decimal thue_suat = Data.ToDec(drView["thue_suat"]);
            decimal t_thue_km_nt = SysFunc.Round(t_tien_nt2 * thue_suat / 100, StartUpTrans.M_ROUND_NT);
            decimal t_thue_km = SysFunc.Round(t_tien2 * thue_suat / 100, StartUpTrans.M_ROUND);

            decimal t_tt_nt = Data.ToDec(drView["t_tt_nt"]);
            decimal t_tt = Data.ToDec(drView["t_tt"]);

            // When the voucher is in the base currency, the local figures are replaced by the
            // foreign ones, so both columns match exactly and no separate rounding applies.
            if (gbInv.txtMa_nt.Text == Option.M_MA_NT0)
            {
                t_tien_km = t_tien_km_nt;
                t_thue_km = t_thue_km_nt;
                t_tt = t_tt_nt;
            }

            drView["t_sl_km"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "so_luong", 1);
            drView["t_tien_km_nt"] = t_tien_km_nt;
            drView["t_tien_km"] = t_tien_km;
            drView["t_thue_km_nt"] = t_thue_km_nt;
            drView["t_thue_km"] = t_thue_km;
            drView["tien_tc_nt"] = t_tien_km_nt + t_thue_km_nt;
            drView["tien_tc"] = t_tien_km + t_thue_km;
            // For example, a payable total of 990,000, a promotion of 200,000 and 20,000
            // promotional tax give 1,210,000, with tien_tc at 220,000.
            drView["t_tt_km_nt"] = t_tt_nt + t_tien_km_nt + t_thue_km_nt;
            drView["t_tt_km"] = t_tt + t_tien_km + t_thue_km;

        }


        /// <summary>
        /// An emptied tax box is set back to 0 once focus has really left the control, so later
        /// arithmetic never reads a blank.
        /// </summary>
        private void txtT_thue_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!(txtT_thue.IsFocusWithin) && IsInEditMode.Value)
            {
                if (txtT_thue.Value == null || txtT_thue.Value.ToString() == "")
                    txtT_thue.Value = 0;
            }
        }

        private void txtT_thue_nt_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!IsInEditMode.Value)
                return;

            if (txtT_thue_nt.IsFocusWithin == false && IsInEditMode.Value)
            {
                if (txtT_thue_nt.Value == null || txtT_thue_nt.Value.ToString() == "")
                    txtT_thue_nt.Value = 0;

                // In the base currency the local tax is kept equal to the foreign tax before the
                // payable totals are rebuilt.
                if (Option.M_MA_NT0 == gbInv.txtMa_nt.Text.Trim())
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"];
            }
            // Runs on every lost focus while editing, even when focus is still inside the control.
            UpdateTongTT_NT();
        }

        private void txtTk_thue_no_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!IsEditMode)
                return;

            // When tax-account editing is off, a Tab keystroke moves focus past this field, so it
            // cannot be typed in.
            if (ChkSua_tkthue.IsChecked == false)
                Win32.SendKey(ModifierKeys.None, Key.Tab);
        }
        private void txtTk_thue_co_PreviewGotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!IsEditMode)
                return;

            // A read-only credit-account field is skipped the same way, with a Tab.
            if (txtTk_thue_co.IsReadOnly)
                Win32.SendKey(ModifierKeys.None, Key.Tab);

            //Text Trim
            Dispatcher.BeginInvoke(new Action(delegate
            {
                txtTk_thue_co.Text = txtTk_thue_co.Text.Trim();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void FormMain_Closed(object sender, EventArgs e)
        {
            // Closing while an action is under way in edit mode runs V_Huy. IsInEditMode is
            // checked for null before its Value is read.
            if (currActionTask != ActionTask.None && IsInEditMode != null && IsInEditMode.Value)
            {
                V_Huy();
            }
        }

        /// <summary>
        /// Spreads the header tax, and the promotional tax, over the detail lines in proportion to
        /// each line's amount. Any rounding remainder is put on the largest line of each group, so
        /// the line taxes add up exactly to the header figures.
        /// </summary>
        private void PhanBoThueInCT_CBTien()
        {
            try
            {
                if (IsInEInvoice.Value) return;
                if (StartUp.M_MUTI_TAX_HDDT == "1") return;

                var rvcb = StartUpTrans.DsTrans.Tables[1].DefaultView;

                // Skipped for e-invoices, in multi-tax mode, and when there are no lines.
                if (rvcb.Count == 0)
                    return;

                var drView = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                decimal ty_gia = Data.ToDec(drView["ty_gia"]);
                string stt_rec = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["stt_rec"].ToString();

                decimal t_thue_nt = Data.ToDec(drView["t_thue_nt"]);
                decimal t_thue = Data.ToDec(drView["t_thue"]);

                var sum = SumEx(StartUpTrans.DsTrans.Tables[1].DefaultView, "tien_nt2;tien2".Split(';'), 2);
                decimal t_tien_nt2 = (decimal)sum["tien_nt2"];
                decimal t_tien2 = (decimal)sum["tien2"];

                // With tinh_ck checked the line shares are based on gross amounts. Otherwise the
                // header's after-discount amounts are the denominators.
                decimal t_tien_sau_ck = t_tien2;
                decimal t_tien_sau_ck_nt = t_tien_nt2;

                if (ChkTinh_ck.IsChecked == false)
                {
                    t_tien_sau_ck = Data.ToDec(drView["t_tien_sau_ck"]);
                    t_tien_sau_ck_nt = Data.ToDec(drView["t_tien_sau_ck_nt"]);
                }

                decimal sumv_tien_nt2 = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien_nt2", 1);
                decimal sumv_tien2 = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2", 1);
                decimal sumvh_tien_nt2 = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien_nt2", 2);
                decimal sumvh_tien2 = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2", 2);

                decimal t_thue_km_nt = Data.ToDec(drView["t_thue_km_nt"]);
                decimal t_thue_km = Data.ToDec(drView["t_thue_km"]);

                // The foreign totals converted at the exchange rate give the local totals that the
                // lines should add up to. For example, 100.33 at 23,000 is 2,307,590.
                decimal t_tien_lamtron = SysFunc.Round(t_tien_nt2 * ty_gia, StartUpTrans.M_ROUND);
                decimal t_tien_km_lamtron = SysFunc.Round(sumv_tien_nt2 * ty_gia, StartUpTrans.M_ROUND);
                decimal tien_nt2 = 0, tien2 = 0, x_thue_nt = 0, x_thue = 0;
                bool is_update = false, is_update_km = false;

                // With a zero rate, or with amount editing on, both flags start as true, so no
                // local amount adjustment is made.
                if (ty_gia == 0 || ChkSua_tien.IsChecked == true)
                {
                    is_update = true;
                    is_update_km = true;
                }

                decimal sum_thue = 0, sumh_thue = 0, sum_thue_nt = 0, sumh_thue_nt = 0;

                // The temporary column holds each line's weight for picking the largest line.
                // Checking for it first covers a column left behind by an earlier failed run.
                if (!StartUpTrans.DsTrans.Tables[1].Columns.Contains("orderfield"))
                    StartUpTrans.DsTrans.Tables[1].Columns.Add(new DataColumn("orderfield", typeof(decimal)));
                for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
                {
                    DataRowView r = StartUpTrans.DsTrans.Tables[1].DefaultView[i];

                    string postclpx = r["loai_vt"].ToString().Trim();
                    string ma_loai = r["ma_loai"].ToString().Trim();

                    // Lines with ma_loai "90" get their quantity, price, discount and tax cleared,
                    // and are left out of the allocation.
                    if (ma_loai == "90")
                    {
                        r["so_luong"] = 0;
                        r["gia_nt2"] = 0;
                        r["gia2"] = 0;
                        r["tl_ck"] = 0;
                        r["ck_nt"] = 0;
                        r["ck"] = 0;
                        r["thue_suati"] = 0;
                        r["thue_nt"] = 0;
                        r["thue"] = 0;
                        r["km_ck"] = "";
                        r["ma_thue_i"] = "";
                        r["tk_thue_i"] = "";
                        continue;
                    }

                    tien_nt2 = Data.ToDec(r["tien_nt2"]);
                    tien2 = Data.ToDec(r["tien2"]);

                    int km_ck = ParseInt(r["km_ck"], 0);

                    // Only the first eligible normal line, and the first eligible promotional
                    // line, absorbs the rounding gap. For example, if the lines hold 2,307,600
                    // against a converted 2,307,590, that line's tien2 drops by 10 and the header
                    // total is set to 2,307,590.
                    if (tien_nt2 != 0 && tien2 != 0)
                    {
                        if (ParseInt(r["km_ck"], 0) == 0 && !is_update)
                        {
                            tien2 = tien2 + (t_tien_lamtron - t_tien2);
                            t_tien2 = t_tien_lamtron;
                            r["tien2"] = tien2;
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien2"] = t_tien2;
                            is_update = true;
                        }
                        else if (ParseInt(r["km_ck"], 0) != 0 && !is_update_km)
                        {
                            tien2 = tien2 + (t_tien_km_lamtron - sumv_tien2);
                            sumv_tien2 = t_tien_km_lamtron;
                            r["tien2"] = tien2;
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_km"] = sumv_tien2;
                            is_update_km = true;
                        }
                    }

                    // A normal line's share is its base divided by the total base, times the
                    // header tax. For example, 300,000 of 900,000 with a 90,000 tax gives 30,000.
                    if (km_ck == 0)
                    {
                        decimal t_tien_sau_ck2;
                        decimal t_tien_sau_ck_nt2;
                        if (ChkTinh_ck.IsChecked == true)
                        {
                            t_tien_sau_ck2 = tien2;
                            t_tien_sau_ck_nt2 = tien_nt2;
                        }
                        else
                        {
                            t_tien_sau_ck2 = tien2 - Data.ToDec(r["ck"]);
                            t_tien_sau_ck_nt2 = tien_nt2 - Data.ToDec(r["ck_nt"]);
                        }
                        if (gbInv.txtMa_nt.Text != Option.M_MA_NT0)
                        {
                            if (t_tien_sau_ck_nt2 == 0)
                                x_thue_nt = 0;
                            else
                                x_thue_nt = t_tien_sau_ck_nt == 0 ? 0 : SysFunc.Round((t_tien_sau_ck_nt2 / t_tien_sau_ck_nt) * t_thue_nt, StartUpTrans.M_ROUND_NT);

                            if (t_tien_sau_ck2 == 0)
                                x_thue = 0;
                            else
                                x_thue = t_tien_sau_ck == 0 ? 0 : SysFunc.Round((t_tien_sau_ck2 / t_tien_sau_ck) * t_thue, StartUpTrans.M_ROUND);
                        }
                        else
                        {
                            x_thue_nt = t_tien_sau_ck_nt == 0 ? 0 : SysFunc.Round((t_tien_sau_ck_nt2 / t_tien_sau_ck_nt) * t_thue_nt, StartUpTrans.M_ROUND_NT);
                            x_thue = t_tien_sau_ck == 0 ? 0 : SysFunc.Round((t_tien_sau_ck2 / t_tien_sau_ck) * t_thue, StartUpTrans.M_ROUND);
                        }

                        r["thue_nt"] = x_thue_nt;
                        r["thue"] = x_thue;

                        sum_thue += x_thue;
                        sum_thue_nt += x_thue_nt;
                        r["orderfield"] = t_tien_sau_ck_nt2;
                    }
                    else
                    {
                        // Promotional lines with km_ck 3 or 4 share the promotional tax in
                        // proportion to their amount within the filter-2 sum. Any other non-zero
                        // km_ck gets zero tax.
                        if (km_ck == 3 || km_ck == 4)
                        {
                            if (gbInv.txtMa_nt.Text != Option.M_MA_NT0)
                            {
                                if (tien_nt2 == 0)
                                    x_thue_nt = 0;
                                else
                                    x_thue_nt = sumvh_tien_nt2 == 0 ? 0 : SysFunc.Round(tien_nt2 / sumvh_tien_nt2 * t_thue_km_nt, StartUpTrans.M_ROUND_NT);

                                if (tien2 == 0)
                                    x_thue = 0;
                                else
                                    x_thue = sumvh_tien2 == 0 ? 0 : SysFunc.Round(tien2 / sumvh_tien2 * t_thue_km, StartUpTrans.M_ROUND);
                            }
                            else
                            {
                                x_thue_nt = sumvh_tien_nt2 == 0 ? 0 : SysFunc.Round(tien_nt2 / sumvh_tien_nt2 * t_thue_km_nt, StartUpTrans.M_ROUND_NT);
                                x_thue = sumvh_tien2 == 0 ? 0 : SysFunc.Round(tien2 / sumvh_tien2 * t_thue_km, StartUpTrans.M_ROUND);
                            }

                            r["thue_nt"] = x_thue_nt;
                            r["thue"] = x_thue;
                            sumh_thue += x_thue;
                            sumh_thue_nt += x_thue_nt;
                            r["orderfield"] = tien_nt2;
                        }
                        else
                        {
                            r["thue_nt"] = 0;
                            r["thue"] = 0;
                        }
                    }


                    // Every line that reaches this point takes the header's tax account, tax code
                    // and rate.
                    r["tk_thue_i"] = txtTk_thue_co.Text;
                    r["ma_thue_i"] = txtMa_thue.Text;
                    r["thue_suati"] = txtThue_suat.nValue;
                }


                // Keeps the lines of the first line's voucher whose loai_vt is not "81" and whose
                // km_ck is "0", blank, "3" or "4". It groups them as normal ("0" or blank) or
                // promotional ("3" or "4"), and takes the line with the largest orderfield from
                // each group.
                var ccc = StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                .Where(x => x["stt_rec"].ToString().Trim() == stt_rec
                    && x["loai_vt"].ToString().Trim() != "81"
                    && (x["km_ck"].ToString().Trim() == "0" || x["km_ck"].ToString().Trim() == "" || x["km_ck"].ToString().Trim() == "3" || x["km_ck"].ToString().Trim() == "4"))
                .GroupBy(x => x["km_ck"].ToString().Trim() == "0" || x["km_ck"].ToString().Trim() == "" ? "0" : "1")
                .Select(grp => grp
                        .OrderByDescending(ord => ParseDecimal(ord["orderfield"], 0))
                        .FirstOrDefault()
                );

                var re = ccc != null ? ccc.ToArray() : null;
                DataRow vatt = null, vatkm = null;
                foreach (DataRow item in re)
                {
                    if (vatt == null && item["km_ck"].ToString().Trim() == "0" || item["km_ck"].ToString().Trim() == "")
                        vatt = item;

                    if (vatkm == null && item["km_ck"].ToString().Trim() == "3" || item["km_ck"].ToString().Trim() == "4")
                        vatkm = item;
                }

                // The largest normal line takes the gap between the header tax and the summed
                // shares. For example, three thirds of 100 round to 33 each, so that line becomes
                // 34. AcceptChanges then marks the row as unchanged.
                if (vatt != null)
                {
                    if (t_thue != sum_thue)
                        vatt["thue"] = Data.ToDec(vatt["thue"]) + (t_thue - sum_thue);
                    if (t_thue_nt != sum_thue_nt)
                        vatt["thue_nt"] = Data.ToDec(vatt["thue_nt"]) + (t_thue_nt - sum_thue_nt);
                    vatt.AcceptChanges();
                }

                // The largest promotional line takes the gap between the promotional tax and its
                // summed shares in the same way.
                if (vatkm != null)
                {
                    if (t_thue_km != sumh_thue)
                        vatkm["thue"] = Data.ToDec(vatkm["thue"]) + (t_thue_km - sumh_thue);
                    if (t_thue_km_nt != sumh_thue_nt)
                        vatkm["thue_nt"] = Data.ToDec(vatkm["thue_nt"]) + (t_thue_km_nt - sumh_thue_nt);
                    vatkm.AcceptChanges();
                }
                // The temporary weight column is dropped again, so it is not kept in the table.
                if (StartUpTrans.DsTrans.Tables[1].Columns.Contains("orderfield"))
                    StartUpTrans.DsTrans.Tables[1].Columns.Remove("orderfield");
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

        }

        private void txtHan_tt_GotFocus(object sender, RoutedEventArgs e)
        {
            txtHan_tt.SelectAll();
        }

        private void txtHt_tt_LostFocus(object sender, RoutedEventArgs e)
        {
            // Runs when the voucher uses e-invoicing, the base currency code does not contain
            // "VND", and the voucher's currency equals that base currency.
            if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Trim() == "1"
                && !Option.M_MA_NT0.Contains("VND")
                && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim().ToUpper() == Option.M_MA_NT0
                )
            {
                // Switches to the e-invoice tab. Focus is set after the tab switch has been
                // handled, via a Background-priority dispatch.
                TabInfo.SelectedItem = tabHDDT;
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    txtTy_gia_hd.SelectAll();
                    txtTy_gia_hd.Focus();
                }));
            }

        }
    }
}
