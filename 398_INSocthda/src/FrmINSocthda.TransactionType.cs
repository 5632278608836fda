/*
 * Adapts a transaction form to its transaction code (ma_gd_hd) and prepares detail data. When the
 * code changes, Ma_gd_hd_Changed sets which tabs, group boxes and grid columns are visible, and
 * Ma_gd_hd_UpdateDef fills header defaults. Edit-mode and e-invoice flags are copied from the form
 * to four child controls, and switching tabs swaps which of the two group boxes is shown. GopVt
 * merges detail rows that share an item, unit, price, tax code and discount rate, while
 * AddColumnTax adds per-rate total columns to a header table.
 */
using System;
using System.Linq;
using System.Data;
using SmVoucherLib;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using System.Windows.Threading;
using JalroTra;

namespace INSocthda
{
    public partial class FrmINSocthda : FormTrans
    {
        /// <summary>
        /// Adds decimal total columns for each tax bucket (free, 0, 5, 8, 10), in plain and _nt
        /// variants, plus one string ma_thue column per bucket. Each column is added only if
        /// missing, so calling this again on the same table adds nothing and keeps existing data.
        /// </summary>
        private static void AddColumnTax(DataTable tableph)
        {
            if(!tableph.Columns.Contains("t_thuefree")) tableph.Columns.Add("t_thuefree", typeof(decimal));
            if(!tableph.Columns.Contains("t_thue0")) tableph.Columns.Add("t_thue0", typeof(decimal));
            if(!tableph.Columns.Contains("t_thue5")) tableph.Columns.Add("t_thue5", typeof(decimal));
            if(!tableph.Columns.Contains("t_thue8")) tableph.Columns.Add("t_thue8", typeof(decimal));
            if(!tableph.Columns.Contains("t_thue10")) tableph.Columns.Add("t_thue10", typeof(decimal));
            if(!tableph.Columns.Contains("t_tien_hangfree")) tableph.Columns.Add("t_tien_hangfree", typeof(decimal));
            if(!tableph.Columns.Contains("t_tien_hang0")) tableph.Columns.Add("t_tien_hang0", typeof(decimal));
            if(!tableph.Columns.Contains("t_tien_hang5")) tableph.Columns.Add("t_tien_hang5", typeof(decimal));
            if(!tableph.Columns.Contains("t_tien_hang8")) tableph.Columns.Add("t_tien_hang8", typeof(decimal));
            if(!tableph.Columns.Contains("t_tien_hang10")) tableph.Columns.Add("t_tien_hang10", typeof(decimal));
            if(!tableph.Columns.Contains("t_thanh_toanfree")) tableph.Columns.Add("t_thanh_toanfree", typeof(decimal));
            if(!tableph.Columns.Contains("t_thanh_toan0")) tableph.Columns.Add("t_thanh_toan0", typeof(decimal));
            if(!tableph.Columns.Contains("t_thanh_toan5")) tableph.Columns.Add("t_thanh_toan5", typeof(decimal));
            if(!tableph.Columns.Contains("t_thanh_toan5")) tableph.Columns.Add("t_thanh_toan5", typeof(decimal));
            if(!tableph.Columns.Contains("t_thanh_toan8")) tableph.Columns.Add("t_thanh_toan8", typeof(decimal));
            if(!tableph.Columns.Contains("t_thanh_toan10")) tableph.Columns.Add("t_thanh_toan10", typeof(decimal));

            // The _nt set adds discount totals (t_ck*_nt) that the plain set above does not have.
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

            // These five columns are strings, unlike the decimal totals above.
            if (!tableph.Columns.Contains("ma_thuefree")) tableph.Columns.Add("ma_thuefree", typeof(string));
            if (!tableph.Columns.Contains("ma_thue0")) tableph.Columns.Add("ma_thue0", typeof(string));
            if (!tableph.Columns.Contains("ma_thue5")) tableph.Columns.Add("ma_thue5", typeof(string));
            if (!tableph.Columns.Contains("ma_thue8")) tableph.Columns.Add("ma_thue8", typeof(string));
            if (!tableph.Columns.Contains("ma_thue10")) tableph.Columns.Add("ma_thue10", typeof(string));
        }

       

        protected override void OnIsEditModeChanged()
        {
            // The base handler runs first, then the form's IsInEditMode value is copied to both
            // group boxes and both grid layouts so all four follow the form.
            base.OnIsEditModeChanged();
            gbInv.IsInEditMode.Value = IsInEditMode.Value;
            GrdLayoutInv.IsInEditMode.Value = IsInEditMode.Value;
            gbPx.IsInEditMode.Value = IsInEditMode.Value;
            GrdLayoutpx.IsInEditMode.Value = IsInEditMode.Value;
        }

        protected override void OnIsEInvoiceChanged()
        {
            base.OnIsEInvoiceChanged();
            // Returns early when gbInv or its IsInEInvoice holder is null, so in that case none of
            // the four controls below is updated.
            if (gbInv == null || gbInv.IsInEInvoice == null) return;
            gbInv.IsInEInvoice.Value = IsInEInvoice.Value;
            GrdLayoutInv.IsInEInvoice.Value = IsInEInvoice.Value;
            gbPx.IsInEInvoice.Value = IsInEInvoice.Value;
            GrdLayoutpx.IsInEInvoice.Value = IsInEInvoice.Value;
        }

        #region Multi-lines
        /// <summary>
        /// The form's main grid is GrdLayout00.
        /// </summary>
        protected override JalroTra.GridLayout OnGetGridMain() { return GrdLayout00; }
        #endregion

        #region Syvario doi tabs
        private void tabcontrlMain_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Selecting the issue tab refreshes the issue section from the invoice data and shows
            // gbPx in place of gbInv; any other tab restores gbInv.
            if (tabctrlMain.SelectedItem == tabIssue)
            {
                // InitVcIssue runs before UpdateDataFromInvoice so the issue layout is ready
                // before data is copied into it.
                InitVcIssue();
                GrdLayoutpx.UpdateDataFromInvoice();
                gbPx.Visibility = System.Windows.Visibility.Visible;
                gbInv.Visibility = System.Windows.Visibility.Collapsed;

                // Focus is queued at Background priority so it runs after the visibility change
                // above has been processed; a collapsed control cannot take focus.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // When the "sua ong ba" box is checked, the cursor goes to the issue's ong_ba
                    // field; otherwise it goes to gbPx's default focus target.
                    if (GrdLayoutpx.ChkSua_ong_ba.IsChecked == true)
                        GrdLayoutpx.txtOng_ba_px.Focus();
                    else
                        gbPx.txtFocus.Focus();
                }), DispatcherPriority.Background);

                // Copies the transaction code shown on the invoice layout into the issue group box
                // so both show the same code.
                if (gbPx != null && gbPx.Gdhd != null) gbPx.Gdhd.Text = GrdLayoutInv.txtMa_gd_hd.Text.Trim();
            }
            else
            {
                // Both boxes are checked for null here because this handler can run while they are
                // not yet set.
                if (gbInv == null || gbPx == null) return;
                gbInv.Visibility = System.Windows.Visibility.Visible;
                gbPx.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        #endregion

        /// <summary>
        /// Reconfigures the form for a transaction code. Values outside "1" to "5" leave tab
        /// visibility and row height as they were, but every step after the switch still runs. The
        /// order matters: tab visibility is set first because the group box, header, column and
        /// filter updates below read it.
        /// </summary>
        internal void Ma_gd_hd_Changed(string ma_gd_hd, string ma_nt)
        {
            switch (ma_gd_hd)
            {
                case "1": // xuất bán
                    tabIssue.Visibility = System.Windows.Visibility.Visible;
                    tabItemThongKe.Visibility = System.Windows.Visibility.Visible;
                    tabItemGopVt.Visibility = System.Windows.Visibility.Visible;
                    // Codes 1 and 2 show the issue tab and use a first-row height of 13; codes 3
                    // to 5 hide it and use 11.
                    grdBox.RowDefinitions[0].Height = new System.Windows.GridLength(13);
                    break;
                case "2": // cho mượn
                    tabIssue.Visibility = System.Windows.Visibility.Visible;
                    // Only code 2 also forces gbPx visible here; UpdateGroupBox below may collapse
                    // it again if the issue tab is not selected.
                    gbPx.Visibility = System.Windows.Visibility.Visible;
                    tabItemThongKe.Visibility = System.Windows.Visibility.Visible;
                    tabItemGopVt.Visibility = System.Windows.Visibility.Visible;
                    grdBox.RowDefinitions[0].Height = new System.Windows.GridLength(13);
                    break;
                case "3": // trả
                    tabIssue.Visibility = System.Windows.Visibility.Collapsed;
                    tabItemThongKe.Visibility = System.Windows.Visibility.Visible;
                    tabItemGopVt.Visibility = System.Windows.Visibility.Visible;
                    grdBox.RowDefinitions[0].Height = new System.Windows.GridLength(11);
                    break;
                case "4": // tri
                    tabIssue.Visibility = System.Windows.Visibility.Collapsed;
                    tabItemThongKe.Visibility = System.Windows.Visibility.Visible;
                    tabItemGopVt.Visibility = System.Windows.Visibility.Collapsed;
                    grdBox.RowDefinitions[0].Height = new System.Windows.GridLength(11);
                    break;
                case "5": // hang mau
                    tabIssue.Visibility = System.Windows.Visibility.Collapsed;
                    tabItemThongKe.Visibility = System.Windows.Visibility.Collapsed;
                    tabItemGopVt.Visibility = System.Windows.Visibility.Collapsed;
                    grdBox.RowDefinitions[0].Height = new System.Windows.GridLength(11);
                    break;
            }
            // A hidden tab cannot stay selected, so the first tab is selected whenever the issue
            // tab is not visible.
            if (tabIssue.Visibility != System.Windows.Visibility.Visible) tabctrlMain.SelectedIndex = 0;

            // The issue layout and its group box take the issue tab's visibility, for example
            // Collapsed for code 3.
            GrdLayoutpx.Visibility = gbPx.Visibility = tabIssue.Visibility;
            UpdateGroupBox();
            UpdateTabHeader();

            // Grid columns, the item filter and the code filter are updated for the new code
            // before the issue layout is told about it.
            UpdateVisibilityByMa_gd(ma_gd_hd, ma_nt);
            SetDkloc_ma_vt(ma_gd_hd);
            SetDkloc_ma_gd_hd(ma_gd_hd);
            if (GrdLayoutpx != null)
                GrdLayoutpx.OnMa_gd_hd_changed(ma_gd_hd); // when changed Ma_gd_hd in the grid layout xuatban

            // Keeps the issue group box's code text in step with the new code.
            if (gbPx != null && gbPx.Gdhd != null) gbPx.Gdhd.Text = ma_gd_hd;

            // For code 3 the button is a tab stop and its caption offers to pull lines from an
            // issue; for every other code it is skipped by Tab and offers a sales order. The
            // caption language follows StartUpTrans.M_LAN, with "V" giving Vietnamese.
            if (ma_gd_hd == "3") // nhap tra lai
            {
                btnChonHDB.IsTabStop = true;
                if (StartUpTrans.M_LAN == "V")
                    btnChonHDB.Content = "_Kế thừa từ px bán";
                else
                    btnChonHDB.Content = "_Get Issue";

            }
            else
            {
                btnChonHDB.IsTabStop = false;
                if (StartUpTrans.M_LAN == "V")
                    btnChonHDB.Content = "_Kế thừa từ đh bán";
                else
                    btnChonHDB.Content = "_Get SO";
            }

            // If the selected info tab has just been hidden, for example the merge tab under code
            // 4, the first info tab is selected instead.
            if (TabInfo.SelectedItem != null)
            {
                if ((TabInfo.SelectedItem as TabItem).Visibility != Visibility.Visible) TabInfo.SelectedIndex = 0;
            }

            // Deferred to Background priority so it runs after the tab changes above have been
            // applied.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The merge grid is rebound to the detail table (Tables[1]) only when its tab is
                // both visible and selected.
                if (tabItemGopVt != null && tabItemGopVt.Visibility == Visibility.Visible && TabInfo.SelectedItem == tabItemGopVt)
                grdctGopVt.UpdateDataSource(StartUpTrans.DsTrans.Tables[1].DefaultView);

                // SetDkloc_ma_vt runs again here, after the queued layout work, as well as once in
                // the synchronous part above.
                SetDkloc_ma_vt(ma_gd_hd);
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Hien thi cac cot tuy ma_gd_hd
        /// </summary>
        /// <param name="ma_gd_hd"></param>
        private void UpdateVisibilityByMa_gd(string ma_gd_hd, string ma_nt)
        {
            // Reads fields from the first field layout of GrdCt. A column is hidden by setting
            // Hidden and a CellMaxWidth of 0, and shown by setting Visible and a CellMaxWidth
            // equal to its Width. Showing a column therefore needs an explicit Width, because
            // Width.Value.Value is read.
            var fields = GrdCt.FieldLayouts[0].Fields;
            switch (ma_gd_hd)
            {
                // Code 3 shows the warehouse and so_px columns, hides the tk_vt, tk_gv and stock
                // columns, and lets StartUp.M_KM_CK decide the km columns.
                case "3":

                    fields["tk_vt"].Visibility = System.Windows.Visibility.Hidden;
                    fields["tk_vt"].Settings.CellMaxWidth = 0;

                    fields["tk_gv"].Visibility = System.Windows.Visibility.Hidden;
                    fields["tk_gv"].Settings.CellMaxWidth = 0;

                    fields["ma_kho_i"].Visibility = System.Windows.Visibility.Visible;
                    fields["ma_kho_i"].Settings.CellMaxWidth = fields["ma_kho_i"].Width.Value.Value;

                    fields["ton13"].Visibility = System.Windows.Visibility.Hidden;
                    fields["ton13"].Settings.CellMaxWidth = 0;

                    fields["ton13_dvt_hai"].Visibility = System.Windows.Visibility.Hidden;
                    fields["ton13_dvt_hai"].Settings.CellMaxWidth = 0;
                    // When M_KM_CK is 0, the km_ck and tk_km_i columns are hidden; any other value
                    // shows them. The default case below follows the same rule.
                    if (StartUp.M_KM_CK == 0)
                    {
                        fields["km_ck"].Visibility = System.Windows.Visibility.Hidden;
                        fields["km_ck"].Settings.CellMaxWidth = 0;

                        fields["tk_km_i"].Visibility = System.Windows.Visibility.Hidden;
                        fields["tk_km_i"].Settings.CellMaxWidth = 0;
                    }
                    else
                    {
                        fields["km_ck"].Visibility = System.Windows.Visibility.Visible;
                        fields["km_ck"].Settings.CellMaxWidth = fields["km_ck"].Width.Value.Value;

                        fields["tk_km_i"].Visibility = System.Windows.Visibility.Visible;
                        fields["tk_km_i"].Settings.CellMaxWidth = fields["tk_km_i"].Width.Value.Value;
                    }

                    // lot_nbr and han_sd_lot may be absent from the layout, so they are checked
                    // with Any before use. The other field names are indexed directly and must
                    // exist.
                    if (fields.Any(x => x.Name == "lot_nbr"))
                    {
                        fields["lot_nbr"].Visibility = System.Windows.Visibility.Visible;
                        fields["lot_nbr"].Settings.CellMaxWidth = fields["lot_nbr"].Width.Value.Value;
                    }
                    if (fields.Any(x => x.Name == "han_sd_lot"))
                    {
                        fields["han_sd_lot"].Visibility = System.Windows.Visibility.Visible;
                        fields["han_sd_lot"].Settings.CellMaxWidth = fields["han_sd_lot"].Width.Value.Value;
                    }

                    fields["so_px"].Visibility = System.Windows.Visibility.Visible;
                    fields["so_px"].Settings.CellMaxWidth = fields["so_px"].Width.Value.Value;

                    break;
                // Codes 4 and 5 hide all of the listed columns, including the km columns, whatever
                // M_KM_CK is.
                case "4":
                case "5":
                    fields["ma_kho_i"].Visibility = System.Windows.Visibility.Hidden;
                    fields["ma_kho_i"].Settings.CellMaxWidth = 0;

                    fields["tk_vt"].Visibility = System.Windows.Visibility.Hidden;
                    fields["tk_vt"].Settings.CellMaxWidth = 0;

                    fields["tk_gv"].Visibility = System.Windows.Visibility.Hidden;
                    fields["tk_gv"].Settings.CellMaxWidth = 0;

                    fields["ton13"].Visibility = System.Windows.Visibility.Hidden;
                    fields["ton13"].Settings.CellMaxWidth = 0;

                    fields["km_ck"].Visibility = System.Windows.Visibility.Hidden;
                    fields["km_ck"].Settings.CellMaxWidth = 0;

                    fields["tk_km_i"].Visibility = System.Windows.Visibility.Hidden;
                    fields["tk_km_i"].Settings.CellMaxWidth = 0;

                    if (fields.Any(x => x.Name == "lot_nbr"))
                    {
                        fields["lot_nbr"].Visibility = System.Windows.Visibility.Hidden;
                        fields["lot_nbr"].Settings.CellMaxWidth = 0;
                    }
                    if (fields.Any(x => x.Name == "han_sd_lot"))
                    {
                        fields["han_sd_lot"].Visibility = System.Windows.Visibility.Hidden;
                        fields["han_sd_lot"].Settings.CellMaxWidth = 0;
                    }

                    fields["so_px"].Visibility = System.Windows.Visibility.Hidden;
                    fields["so_px"].Settings.CellMaxWidth = 0;

                    break;
                // Codes 1, 2 and any other value show the warehouse, stock, account and lot
                // columns, and hide so_px, which only code 3 shows.
                default:
                    fields["ma_kho_i"].Visibility = System.Windows.Visibility.Visible;
                    fields["ma_kho_i"].Settings.CellMaxWidth = fields["ma_kho_i"].Width.Value.Value;

                    fields["ton13"].Visibility = System.Windows.Visibility.Visible;
                    fields["ton13"].Settings.CellMaxWidth = fields["ton13"].Width.Value.Value;

                    if (StartUp.M_KM_CK == 0)
                    {
                        fields["km_ck"].Visibility = System.Windows.Visibility.Hidden;
                        fields["km_ck"].Settings.CellMaxWidth = 0;

                        fields["tk_km_i"].Visibility = System.Windows.Visibility.Hidden;
                        fields["tk_km_i"].Settings.CellMaxWidth = 0;
                    }
                    else
                    {
                        fields["km_ck"].Visibility = System.Windows.Visibility.Visible;
                        fields["km_ck"].Settings.CellMaxWidth = fields["km_ck"].Width.Value.Value;

                        fields["tk_km_i"].Visibility = System.Windows.Visibility.Visible;
                        fields["tk_km_i"].Settings.CellMaxWidth = fields["tk_km_i"].Width.Value.Value;
                    }

                    if (fields.Any(x => x.Name == "lot_nbr"))
                    {
                        fields["lot_nbr"].Visibility = System.Windows.Visibility.Visible;
                        fields["lot_nbr"].Settings.CellMaxWidth = fields["lot_nbr"].Width.Value.Value;
                    }
                    if (fields.Any(x => x.Name == "han_sd_lot"))
                    {
                        fields["han_sd_lot"].Visibility = System.Windows.Visibility.Visible;
                        fields["han_sd_lot"].Settings.CellMaxWidth = fields["han_sd_lot"].Width.Value.Value;
                    }

                    fields["tk_vt"].Visibility = System.Windows.Visibility.Visible;
                    fields["tk_vt"].Settings.CellMaxWidth = fields["tk_vt"].Width.Value.Value;

                    fields["tk_gv"].Visibility = System.Windows.Visibility.Visible;
                    fields["tk_gv"].Settings.CellMaxWidth = fields["tk_gv"].Width.Value.Value;

                    fields["so_px"].Visibility = System.Windows.Visibility.Hidden;
                    fields["so_px"].Settings.CellMaxWidth = 0;

                    break;
            }
        }

        /// <summary>
        /// Shows gbPx only when the issue tab is both visible and selected. In every other case
        /// gbInv is shown and tabInv becomes the selected tab.
        /// </summary>
        private void UpdateGroupBox()
        {
            if (tabIssue.Visibility == Visibility.Visible && tabctrlMain.SelectedItem == tabIssue)
            {
                gbPx.Visibility = System.Windows.Visibility.Visible;
                gbInv.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                gbPx.Visibility = System.Windows.Visibility.Collapsed;
                gbInv.Visibility = System.Windows.Visibility.Visible;
                tabctrlMain.SelectedItem = tabInv;
            }
        }

        /// <summary>
        /// Reports whether tableph has a row with this stt_rec whose ma_gd_hd is in ma_gd_groups.
        /// The last stt_rec and its result are kept in static fields, so repeated calls for the
        /// same record skip the table scan. The cache is keyed only by stt_rec, not by table, so
        /// callers must reset last_stt_rec before using a different table.
        /// </summary>
        private static bool IsGroup(DataTable tableph, string stt_rec)
        {
            if (stt_rec == last_stt_rec)
                return last_group_result;
            else
            {
                // The key is saved before the scan, and the result is saved right after, so both
                // cache fields always describe the same record.
                last_stt_rec = stt_rec;
                last_group_result = tableph.Rows.Cast<DataRow>()
                    .Any(a => a["stt_rec"].ToString().Trim() == stt_rec
                        && ma_gd_groups.Any(b => a["ma_gd_hd"].ToString().Trim() == b ));
                return last_group_result;
            }
        }

        /// <summary>
        /// Merges detail rows in place when the M_IN_GOP_VT option is "1"; with any other value
        /// tblct is left untouched. Rows group by record, item, unit, both prices, tax code and
        /// discount rate, and quantities, amounts, discounts and taxes are summed. Example: two
        /// lines of the same item at the same price with stt_rec0 "001" and "003" and quantities 2
        /// and 3 become one line "001" with quantity 5.
        /// </summary>
        public static void GopVt(DataTable tableph, DataTable tblct)
        {
            if (Sys.Option["M_IN_GOP_VT"].ToString() != "1") return;
            // Clearing the cached key makes IsGroup recompute for this tableph rather than reuse a
            // result from an earlier call.
            last_stt_rec = "";
            // When IsGroup is true, stt_rec0 in the key is blank, so matching lines of that record
            // merge. Otherwise each line keeps its own stt_rec0 and usually stays a group of one.
            // The query is lazy; IsGroup and the sums run during the foreach below.
            var listGroups = tblct.Rows.Cast<DataRow>().GroupBy(a => new
            {
                stt_rec = a["stt_rec"].ToString().Trim(),
                stt_rec0 = IsGroup(tableph, a["stt_rec"].ToString().Trim())?"":a["stt_rec0"].ToString(),
                ma_vt = a["ma_vt"].ToString().Trim(),
                dvt = a["dvt"].ToString().Trim(),
                gia_nt2 = Sys.Data.ToDec(a["gia_nt2"]),
                gia2 = Sys.Data.ToDec(a["gia2"]),
                ma_thue_i = a["ma_thue_i"].ToString().Trim(),
                tl_ck = Sys.Data.ToDec(a["tl_ck"]),
            
            }).Select(b => new
            {
                b.Key.stt_rec,
                stt_rec0 = b.Min(x=>x["stt_rec0"].ToString()),
                b.Key.ma_vt,
                b.Key.dvt,
                ten_vt = b.First()["ten_vt"].ToString(),
                ten_vt2 = b.First()["ten_vt2"].ToString(),
                b.Key.gia_nt2,
                b.Key.gia2,
                so_luong = b.Sum(c => Sys.Data.ToDec(c["so_luong"])),
                tien_nt2 = b.Sum(c => Sys.Data.ToDec(c["tien_nt2"])),
                tien2 = b.Sum(c => Sys.Data.ToDec(c["tien2"])),
                b.Key.ma_thue_i,
                b.Key.tl_ck,
                km_ck = b.First()["km_ck"].ToString(),
                ck_nt = b.Sum(c => Sys.Data.ToDec(c["ck_nt"])),
                ck = b.Sum(c => Sys.Data.ToDec(c["ck"])),
                thue_suati = b.Max(c => Sys.Data.ToDec(c["thue_suati"])),
                thue_nt = b.Sum(c => Sys.Data.ToDec(c["thue_nt"])),
                thue = b.Sum(c => Sys.Data.ToDec(c["thue"])),
            });
            // Clone copies only the schema, so merged rows are built in an empty table with the
            // same columns.
            DataTable tableResetStt = tblct.Clone();
            // The sort on stt_rec then stt_rec0 is what lets FindRows take a two-value key below.
            DataView dvct = new DataView(tblct); dvct.Sort = "stt_rec,stt_rec0";

            foreach (var gr in listGroups)
            {
                DataRow r = tableResetStt.NewRow();

                // Starts each merged row from a copy of the source row with the smallest stt_rec0,
                // so columns not set below keep that row's values. If no row matches the trimmed
                // key, the row starts from column defaults.
                var ss = dvct.FindRows(new object[] { gr.stt_rec, gr.stt_rec0 });
                if (ss.Any()) r.ItemArray = ss[0].Row.ItemArray;

                r["stt_rec"] = gr.stt_rec;
                r["stt_rec0"] = gr.stt_rec0;
                r["ma_vt"] = gr.ma_vt;
                r["dvt"] = gr.dvt;
                r["ten_vt"] = gr.ten_vt;
                r["ten_vt2"] = gr.ten_vt2;
                // The summed and key values then overwrite the copied ones. thue_suati takes the
                // group maximum, and names and km_ck come from the group's first row.
                r["so_luong"] = gr.so_luong;
                r["gia_nt2"] = gr.gia_nt2;
                r["gia2"] = gr.gia2;
                r["tien_nt2"] = gr.tien_nt2;
                r["tien2"] = gr.tien2;
                r["ma_thue_i"] = gr.ma_thue_i;
                r["tl_ck"] = gr.tl_ck;
                r["km_ck"] = gr.km_ck;
                r["ck_nt"] = gr.ck_nt;
                r["ck"] = gr.ck;
                r["thue_suati"] = gr.thue_suati;
                r["thue_nt"] = gr.thue_nt;
                r["thue"] = gr.thue;
                tableResetStt.Rows.Add(r);
            }

            // The source is cleared only after the foreach has run the lazy query. Clearing
            // earlier would empty the rows that the grouping and the FindRows lookups read.
            tblct.Clear();
            tblct.Merge(tableResetStt, true);
            // AcceptChanges marks the merged rows as unchanged, so they are not treated as pending
            // additions.
            tblct.AcceptChanges();

        }

        internal void Ma_gd_hd_UpdateDef(string ma_gd_hd)
        {
            // The header row is the first row of the default view of Tables[0]; this needs at
            // least one row there.
            DataRowView head = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

            #region Cac truong mac dinh
            switch (ma_gd_hd)
            {
                // Codes 1, 3, 4 and 5 set no defaults.
                case "1": // xuất bán  
                    break;
                // For code 2, the ma_qs_px and so_ct_px fields are filled from ma_qs and so_ct
                // only when blank, so values already typed are kept, while ong_ba_px is always
                // overwritten from ong_ba.
                case "2": // cho muon
                    var ma_qs_px = head["ma_qs_px"].ToString().Trim();
                    var so_ct_px = head["so_ct_px"].ToString();
                    if (ma_qs_px == "") head["ma_qs_px"] = head["ma_qs"];
                    if (so_ct_px.Trim() == "") head["so_ct_px"] = head["so_ct"];
                    head["ong_ba_px"] = head["ong_ba"];
                    break;
                case "3": // nhap tra lai
                    break;
                case "4": // tri
                    break;
                case "5": // hang mau
                    break;

            }
            #endregion

        }
    }
}
